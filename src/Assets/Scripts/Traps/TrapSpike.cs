/*
 * Drives one spike trap through repeated up and down cycles, normally set up by a
 * TrapSpikeConnector. InitializeSpikes sets the timings, damage and target mask. StartTrap then
 * launches SpikeRoutine, which runs one phase and restarts itself with the flag flipped, raising
 * WalkNow during the lowered window. Animation events report when the spikes are fully up or down
 * and switch the main collider. When a character is killed, the spikes lock in the raised state.
 * ChangeSpikeStatus switches the sorting layer and the safety and edge colliders together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace LuckyTower.Traps
{
    [RequireComponent(typeof(DamageOnTouch))]
    public class TrapSpike : Trap
    {
        /// <summary>
        /// The serialized value is overwritten in Start depending on how many spikes the connector
        /// holds.
        /// </summary>
        [SerializeField]
        float m_safetyTime = 0.2f;

        // ----- [  Serialized Private Variables  ] -----
        [SerializeField] private LuckyTower.RoomGeneration.LevelElement m_parentElement;

        [Header("Spike Specific Variables")]
        [SerializeField] private BoxCollider2D m_spikeSafetyCollider; // Directly travels up and down to close in on and block spikes only while they're in transition
        [SerializeField] private GameObject m_edgeCollider; // Will be disabled if spike safety collider / trigger is overlapping with player
        [SerializeField] private Collider2D m_npcSafetyCollider; // Will be disabled if spike safety collider / trigger is overlapping with NPC
        [SerializeField] private SpikeTypes m_spikeType = SpikeTypes.Metal;
        private bool m_up = false;
        [SerializeField] private bool m_stayUpConstantly = false;
        [SerializeField] private bool m_getUpOnce = false;
        private bool m_upCompletely = false;
        private bool m_characterDied = false;
        private Weapon.DamageSteps m_damage;
        private float m_downTime;
        private float m_upTime;
        private float m_upAnimationDuration;
        private float m_downAnimationDuration;
        /// <summary>
        /// Each animator's starting speed, so SetSpeed can multiply from this baseline instead of
        /// compounding.
        /// </summary>
        private float[] m_initAnimationSpeeds;
        private LayerMask m_targetMask;
        private TrapSpikeConnector m_spikeConnector;
        private float m_speedMultiplier = 1;
        const string c_animatorParam = "activated";
        /// <summary>
        /// Seconds after raising before WalkNow is cleared.
        /// </summary>
        const float c_spikeAnimationGracePeriod = 0.25f;

        //Component References 
        private Animator[] m_animators;
        private DamageOnTouch[] m_damageAreas;
        private Collider2D m_collider;
        private SortingGroup m_sortingGroup;

        private bool m_initialized = false;

        public System.Action OnCharacterKilled;
        public System.Action OnSpikesUp;
        public System.Action OnSpikesDown;

        // ----- [  Getter/Setter  ] -----
        // --------------------------------------------------------
        public LuckyTower.RoomGeneration.LevelElement ParentElement => m_parentElement;
        public SpikeTypes SpikeType => m_spikeType;
        public TrapSpikeConnector SpikeConnector
        {
            get
            {
                return m_spikeConnector;
            }

            set
            {
                m_spikeConnector = value;
            }
        }
        public List<Waypoint> TrapWaypoint { get; set; }
        public bool CharacterDied => m_characterDied;
        public bool WaveSpike { get; private set; }
        public bool UpCompletely { get => m_upCompletely; set => m_upCompletely = value; }
        // --------------------------------------------------------
        public override void Awake()
        {
            base.Awake();

            InitializeReferences();
        }

        /// <summary>
        /// Guarded so that Awake and InitializeSpikes can both call it, and only the first call
        /// does the work.
        /// </summary>
        private void InitializeReferences()
        {
            if (m_initialized)
            {
                return;
            }

            m_initialized = true;

            TrapWaypoint = new List<Waypoint>();

            m_animators = GetComponentsInChildren<Animator>();
            if (m_animators != null)
            {
                m_initAnimationSpeeds = new float[m_animators.Length];
                for (int i = 0; i < m_animators.Length; i++)
                {
                    m_initAnimationSpeeds[i] = m_animators[i].speed;
                }
            }

            m_collider = GetComponent<Collider2D>();

            m_sortingGroup = GetComponentInChildren<SortingGroup>();
            // Overwrites any serialized parent element with the nearest LevelElement up the
            // hierarchy.
            m_parentElement = GetComponentInParent<LuckyTower.RoomGeneration.LevelElement>();
        }
        private void Start()
        {
            // Don't deal damage properly if two or more actuated spikes get triggered at the same
            // time as they down / up cycles can get asynchron in this case.
            // For those, only assign it to all other spikes.
            if (!SpikeConnector || SpikeConnector.Spikes.Count <= 3)
            {
                m_safetyTime = 0.2f;
            }
            else
            {
                m_safetyTime = 0.05f;
            }

            if (m_stayUpConstantly)
            {
                foreach (var damageArea in m_damageAreas)
                {
                    damageArea.ApplyKnockbackToEverything = false;
                }
            }
        }

        public void OnEnable()
        {
            // Damage areas are only known after InitializeSpikes, so an earlier enable does
            // nothing here.
            if (m_damageAreas == null) { return; }

            foreach (var area in m_damageAreas)
            {
                area.EnableDamage();
            }

            if (m_stayUpConstantly)
            {
                foreach (var animator in m_animators)
                {
                    animator.SetBool(c_animatorParam, true);
                    // Starting at 90% of the up clip shows the spikes as already raised, not
                    // rising.
                    animator.Play("Base Layer.spiketrap_up", 0, 0.9f);
                }

                foreach (var area in m_damageAreas)
                {
                    area.GetComponent<Collider2D>().enabled = true;
                }
            }
            ColliderEnabled();
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        // --------------------------------------------------------
        public void InitializeSpikes(float downTime, float upTime, bool waveSpikes, Weapon.DamageSteps damage, LayerMask layerMask)
        {
            InitializeReferences();

            m_downTime = downTime;
            m_upTime = upTime;
            m_damage = damage;
            m_targetMask = layerMask;
            WaveSpike = waveSpikes;

            // Recomputes the animator speeds and clip durations with the current multiplier. The
            // connector may have set that multiplier through SetSpeed just before.
            SetSpeed(m_speedMultiplier);

            m_damageAreas = GetComponentsInChildren<DamageOnTouch>();

            foreach (var damageArea in m_damageAreas)
            {
                damageArea.DamageCaused = (int)m_damage;
                damageArea.TargetLayerMask = m_targetMask;
            }
        }

        // --------------------------------------------------------
        public void StartTrap()
        {
            StartCoroutine(SpikeRoutine(true));
        }

        public void SetSpeed(float speed)
        {
            m_speedMultiplier = speed;

            if (m_animators != null)
            {
                int i = 0;

                foreach (var animator in m_animators)
                {
                    animator.speed = m_initAnimationSpeeds[i];
                    // Duration equals clip length divided by the multiplier, so a 0.5 s clip at
                    // 1.25 takes 0.4 s. With several animators the last one's values are kept.
                    // First throws if no clip name contains "up" or "down".
                    m_upAnimationDuration = animator.runtimeAnimatorController.animationClips.First(a => a.name.Contains("up")).length / m_speedMultiplier;
                    m_downAnimationDuration = animator.runtimeAnimatorController.animationClips.First(a => a.name.Contains("down")).length / m_speedMultiplier;
                    // Reset to the baseline before multiplying, so calling SetSpeed again does not
                    // stack speeds.
                    animator.speed *= speed;

                    i++;
                }
            }
        }

        // --------------------------------------------------------
        public void ChangeSpikeStatus(bool isEnable, bool ignoreSortingLayer = false)
        {
            if (m_sortingGroup != null && !ignoreSortingLayer)
            {
                // Enabled spikes draw in front of the player and disabled ones behind.
                m_sortingGroup.sortingLayerName = isEnable ? "BeforePlayer" : "BehindPlayer";
            }
            m_spikeSafetyCollider.enabled = isEnable;

            if (m_edgeCollider != null)
            {
                // Walls
                var edges = m_edgeCollider.GetComponents<EdgeCollider2D>();
                foreach (var edge in edges)
                {
                    edge.enabled = isEnable;
                }

                // Offset UI
                var offsets = m_edgeCollider.GetComponentsInChildren<EdgeCollider2D>();
                foreach (var offset in offsets)
                {
                    offset.enabled = isEnable;
                }
            }
        }

        // --------------------------------------------------------
        public void ChangeBalconySpikes(bool isEnable)
        {
            ChangeSpikeStatus(isEnable);
            if (isEnable)
            {
                foreach (var area in m_damageAreas)
                {
                    area.EnableDamage();
                }
            }
            else
            {
                foreach (var area in m_damageAreas)
                {
                    area.DisableDamage();
                }
            }
        }


        // --------------------------------------------------------
        public void DisableAfterCharacterDeath()
        {
            // Runs once. Setting m_stayUpConstantly stops SpikeRoutine from scheduling another
            // phase.
            if (m_characterDied)
            {
                return;
            }

            m_characterDied = true;
            m_stayUpConstantly = true;

            OnCharacterKilled?.Invoke();

            foreach (var damageArea in m_damageAreas)
            {
                damageArea.ApplyKnockbackToEverything = false;
            }

            foreach (var animator in m_animators)
            {
                animator.SetTrigger("enemyDeath");
                // SpikesUp runs once per animator, so OnSpikesUp fires as many times as there are
                // animators.
                SpikesUp();
            }
        }

        // --------------------------------------------------------
        IEnumerator SpikeRoutine(bool active)
        {
            foreach (var animator in m_animators)
            {
                animator.SetBool(c_animatorParam, active);
            }

            yield return new WaitForSeconds(active ? c_spikeAnimationGracePeriod : m_downAnimationDuration);
            WalkNow = !active;

            yield return new WaitForSeconds(active ? m_upAnimationDuration + m_upTime : (m_downTime - m_safetyTime));
            // The non-short-circuit | gives the same result as || here. With m_getUpOnce, WalkNow
            // stays true after the descent.
            if (!m_getUpOnce | active)
            {
                WalkNow = false;
            }

            yield return new WaitForSeconds(active ? 0f : m_safetyTime);
            m_up = !active;

            if (!m_stayUpConstantly) // If true we do not start the coroutine another time and let it be that way.
            {
                // With m_getUpOnce, a finished down phase leaves m_up true, so the routine stops.
                // The spikes rise once, go down and stay down.
                if ((!m_getUpOnce || !m_up)) // Craziness I know, but it does some dumb logic check that prevents a spike to shoot up infinitly, as we are using coroutines.
                {
                    StartCoroutine(SpikeRoutine(!active));
                }
            }
        }

        public void SpikesUp()
        {
            UpCompletely = true;

            OnSpikesUp?.Invoke();
        }

        //Called from Animation
        public void SpikesDown()
        {
            UpCompletely = false;

            OnSpikesDown?.Invoke();
        }

        //Called from Animator
        public void ColliderEnabled()
        {
            m_collider.enabled = true;
        }
        public void ColliderDisabled()
        {
            m_collider.enabled = false;
        }

        //Called from Animator
        public void DisableAfterCharacterDeathEvent()
        {
            m_npcSafetyCollider.gameObject.SetActive(true);
            m_spikeSafetyCollider.gameObject.SetActive(true);

            if (m_edgeCollider != null)
            {
                m_edgeCollider.SetActive(false);
            }

            foreach (var damageArea in m_damageAreas)
            {
                damageArea.GetComponent<Collider2D>().enabled = false;
            }

            foreach (var animator in m_animators)
            {
                animator.enabled = false;
            }
            // This just allows it to do the knockback reaction if it's moving.
            m_spikeSafetyCollider.size = new Vector2(m_spikeSafetyCollider.size.x, 1.5f);
            m_spikeSafetyCollider.usedByComposite = true;
            WalkNow = false;
        }

        public enum SpikeTypes { Metal, Wooden }
    }
}
