/*
 * Runs a hanging anvil trap through four behaviours: hanging, anticipation, fallingDown and
 * onGround. On first enable, DecideAnvilState rolls or forces a visual state from 1 to 3, which
 * picks a rip probability. While the anvil hangs, DecideIfRip repeats every m_ripFrequency seconds
 * but acts only after SetPlayerPast or Dismantle. A successful roll runs RipAnticipation, which
 * sinks the trap and sets isRipped. A sharp-weapon kill leads to the same isRipped state. AnvilRip
 * then starts AnvilFallDown, which drops the anvil with damage on, clears the trap and swaps the
 * anvil for a pickup item. OnEnable restores the look of whatever behaviour was reached before the
 * component was disabled.
 */
using System.Collections;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Traps
{
    public class Anvil : Trap
    {
        [SerializeField] private DamageOnTouch m_damageOnTouch;
        [SerializeField] private Damagable m_damagable;

        [HeaderAttribute("Anticipation Values")]
        [SerializeField] private float m_sinkDistance = 0.5f;
        [SerializeField] private float m_sinkAnticipation = 1.0f;

        [Space]
        [SerializeField] private GameObject m_anvilObject = null;
        [SerializeField] private Animator m_dustAnimator = null;
        [SerializeField] private Collider2D m_killHammerguyCollider;

        [Space]
        [SerializeField] private Transform m_groundCheck = null;
        [SerializeField] private Transform m_groundTransform = null;
        [SerializeField] private Transform m_groundPoint = null;

        [Space]
        [Range(0.0f, 1.0f)]
        [SerializeField] private float m_fallDownDuration = 0.2f;

        [Space]
        [HeaderAttribute("Anvil States - Rip probabilities")]
        [SerializeField, Range(0, 3)] private int m_forceState;

        [SerializeField, Range(0, 100)] private int m_ripProbabilityState01;
        [SerializeField, Range(0, 100)] private int m_ripProbabilityState02;
        [SerializeField, Range(0, 100)] private int m_ripProbabilityState03;

        [SerializeField] private AnimationCurve m_sinkCurve;
        [SerializeField] private AnimationCurve m_fallDownCurve;

        [SerializeField] private PickupItem m_anvilItem = null;
        [SerializeField] private GameObject m_Waypoints = null;

        [SerializeField, Space] private Animator m_anvilTriggerAnimator = null;
        [SerializeField] private bool m_isDoorAnvil;

        private PlayAnimationSound m_playAnimationSound;

        /// <summary>
        /// 0 means no state has been decided yet; OnEnable uses this to run DecideAnvilState only
        /// once.
        /// </summary>
        private int m_currentState = 0;

        private bool m_isDone = false;

        private bool m_playerWentPast = false;
        private bool saveToWalk = false;

        private float m_actualWaitTime = 0.0f;
        private float m_startSinkPositionY;
        private float m_startFallPositionY;
        private float m_ripProbability;
        /// <summary>
        /// Interval in seconds for the repeating DecideIfRip call; door anvils use 2.
        /// </summary>
        private float m_ripFrequency = 1.0f;

        private const string m_anvilStateInt = "anvilState";
        private const string m_isRippedBool = "isRipped";
        private const string m_anvilRipAnimation = "Anvil rip";

        private const string m_dustTrigger = "Dust";
        /// <summary>
        /// Method name passed to InvokeRepeating, so it must match DecideIfRip exactly.
        /// </summary>
        private const string m_decideIfRipFunction = "DecideIfRip";

        private Animator m_animator;
        private Collider2D m_damageCollider;

        private AnvilBehaviour m_currentAnvilBehaviour;

        public enum AnvilBehaviour
        {
            hanging,
            anticipation,
            fallingDown,
            onGround
        }

        /// <summary>
        /// Caches components, hooks the death event and keeps the damage collider off until the
        /// anvil actually falls.
        /// </summary>
        private void Start()
        {
            m_animator = GetComponent<Animator>();
            m_damageCollider = m_damageOnTouch.GetComponent<Collider2D>();

            m_playAnimationSound = GetComponent<PlayAnimationSound>();

            // When the damagable dies, CheckForSharpWeapon decides whether that hit rips the anvil
            // down or the anvil can be hit again.
            m_damagable.DeadEvent.AddListener(() =>
            {
                CheckForSharpWeapon();
            });

            m_currentAnvilBehaviour = AnvilBehaviour.hanging;

            m_damageCollider.enabled = false;
            m_damageOnTouch.DisableDamage();
        }

        // Here we call cyclic functionality
        private void OnEnable()
        {
            // If the state is not deciden, yet, we have to do so

            if (m_currentState == 0)
            {
                // On the first enable OnEnable runs before Start, so the animator is fetched here
                // as well.
                m_animator = GetComponent<Animator>();

                DecideAnvilState();
            }
            //based on each state, we apply a different behaviour

            if (m_playerWentPast)
            {
                m_damageOnTouch.DisableDamage();
                m_currentAnvilBehaviour = AnvilBehaviour.onGround;
                if (m_Waypoints != null)
                {
                    m_Waypoints.gameObject.SetActive(false);
                }
                WalkNow = true;
                Cleared = true;

                if (m_anvilObject != null)
                {
                    Instantiate(m_anvilItem, m_groundPoint.position, Quaternion.identity, transform);
                }
                Destroy(m_anvilObject);
            }

            switch (m_currentAnvilBehaviour)
            {
                case AnvilBehaviour.hanging:
                    m_animator.SetInteger(m_anvilStateInt, m_currentState);
                    // The first call happens at once, then one every m_ripFrequency seconds;
                    // OnDisable cancels it only while the anvil is still hanging.
                    InvokeRepeating(m_decideIfRipFunction, 0f, m_ripFrequency);
                    break;

                case AnvilBehaviour.anticipation:
                    m_animator.SetBool(m_isRippedBool, true);
                    // Restores the fully sunk position, because the sinking coroutine was stopped
                    // when the component was disabled.
                    transform.position = new Vector3(transform.position.x, m_startSinkPositionY - m_sinkDistance, transform.position.z);
                    break;

                case AnvilBehaviour.fallingDown:
                    // A fall cut short by OnDisable is finished here by jumping the animation near
                    // its end and placing the anvil on the ground.
                    m_animator.Play(m_anvilRipAnimation, 0, 0.95f);
                    m_anvilObject.transform.position = new Vector3(m_anvilObject.transform.position.x, m_groundTransform.position.y, m_anvilObject.transform.position.z);
                    m_currentAnvilBehaviour = AnvilBehaviour.onGround;
                    break;

                case AnvilBehaviour.onGround:
                    m_animator.Play(m_anvilRipAnimation, 0, 0.95f);
                    break;
            }
        }

        /// <summary>
        /// Stops the repeating rip check and any sink or fall coroutine; a fall interrupted after
        /// the player passed still gets its ground-hit camera shake.
        /// </summary>
        private void OnDisable()
        {
            if (m_currentAnvilBehaviour == AnvilBehaviour.hanging)
            {
                CancelInvoke();
            }

            StopAllCoroutines();

            if (m_playerWentPast && m_currentAnvilBehaviour != AnvilBehaviour.onGround)
            {
                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.AnvilGroundHit);
            }
        }

        private void DecideAnvilState()
        {
            int lowProb = 0;
            int highProb = 100;

            if (m_forceState != 0)
            {
                m_currentState = m_forceState;
            }
            else
            {
                // Yields 0 to 99, so rolls 0 to 30 give state 1 (31%), 31 to 60 give state 2 (30%)
                // and 61 to 99 give state 3 (39%).
                int randomProb = Random.Range(lowProb, highProb);

                if (randomProb <= 30)
                {
                    m_currentState = 1;
                }
                else if (randomProb <= 60)
                {
                    m_currentState = 2;
                }
                else
                {
                    m_currentState = 3;
                }
            }

            // We set the probability to rip depending on the state

            switch (m_currentState)
            {
                case 1:
                    m_ripProbability = m_ripProbabilityState01;
                    break;
                case 2:
                    m_ripProbability = m_ripProbabilityState02;
                    break;
                case 3:
                    m_ripProbability = m_ripProbabilityState03;
                    break;
            }

            // A certain rip always shows state 3. The door override below applies after this check
            // and also slows the rip checks to every 2 seconds.
            if (m_ripProbability == 100)
            {
                m_currentState = 3;
            }

            if (m_isDoorAnvil)
            {
                m_ripFrequency = 2.0f;
                m_currentState = 3;
            }

            m_animator.SetInteger(m_anvilStateInt, m_currentState);
        }

        /// <summary>
        /// Each tick rolls 0 to 99 against the state's probability with &lt;=, so 50 rips on 51 of
        /// 100 rolls and 0 still rips on a roll of 0. A failed roll lets characters walk on by
        /// setting WalkNow.
        /// </summary>
        private void DecideIfRip()
        {
            if (m_currentAnvilBehaviour != AnvilBehaviour.hanging || !m_playerWentPast)
            {
                return;
            }

            if (UnityEngine.Random.Range(0, 100) <= m_ripProbability)
            {
                StartCoroutine(RipAnticipation());
            }
            else
            {
                WalkNow = true;
            }
            // At probability 100 every roll succeeds; the anvil is shown as ripped and WalkNow is
            // held false until the trap is Cleared.
            if (m_ripProbability == 100)
            {
                m_animator.SetBool(m_isRippedBool, true);
                if (!Cleared)
                {
                    WalkNow = false;
                }
            }
        }
        /// <summary>
        /// The guard stops repeated calls from restarting the sink once anticipation has begun.
        /// </summary>
        private IEnumerator RipAnticipation()
        {
            if (m_currentAnvilBehaviour != AnvilBehaviour.hanging)
            {
                yield break;
            }

            float timer = 0.0f;
            m_startSinkPositionY = transform.position.y;

            m_currentAnvilBehaviour = AnvilBehaviour.anticipation;
            m_playAnimationSound.PlayAnimationAudio(3);

            while (timer < m_sinkAnticipation)
            {
                timer += Time.deltaTime;

                // Lowers the whole trap by m_sinkDistance scaled by the curve over
                // m_sinkAnticipation seconds. The two-argument Vector3 sets z to 0, and timer can
                // pass the duration on the last frame, so the curve may be sampled slightly past
                // 1.
                transform.position = new Vector3(transform.position.x, m_startSinkPositionY - (m_sinkDistance * m_sinkCurve.Evaluate(timer / m_sinkAnticipation)));
                yield return null;
            }
            m_animator.SetBool(m_isRippedBool, true);
        }

        private IEnumerator AnvilFallDown()
        {
            float timer = 0f;
            // The drop height is the gap between the ground-check point and the ground, applied
            // from the anvil object's current height.
            float fallDistance = m_groundCheck.position.y - m_groundTransform.position.y;
            m_startFallPositionY = m_anvilObject.transform.position.y;

            m_killHammerguyCollider.enabled = true;

            while (timer < m_fallDownDuration)
            {
                timer += Time.deltaTime;

                m_anvilObject.transform.position = new Vector3(m_anvilObject.transform.position.x, m_startFallPositionY - (fallDistance * m_fallDownCurve.Evaluate(timer / m_fallDownDuration)), m_anvilObject.transform.position.z);

                // Time fix for error, when anvil will be halfway into the groundTransform
                if (m_anvilObject.transform.position.y < m_groundTransform.position.y)
                {
                    // Ends the loop and clamps the anvil onto the ground whenever the curve would
                    // carry it below m_groundTransform.
                    timer = m_fallDownDuration;

                    m_anvilObject.transform.position = new Vector3(m_anvilObject.transform.position.x, m_groundTransform.position.y, m_anvilObject.transform.position.z);
                }

                yield return null;
            }

            m_damageOnTouch.DisableDamage();
            m_currentAnvilBehaviour = AnvilBehaviour.onGround;
            m_playAnimationSound.PlayAnimationAudio(1);

            // Detaches the dust animator from its parent so it keeps playing in place.
            m_dustAnimator.transform.parent = null;
            m_dustAnimator.gameObject.SetActive(true);
            m_dustAnimator.SetTrigger(m_dustTrigger);

            CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.AnvilGroundHit);

            if (m_Waypoints != null)
            {
                m_Waypoints.gameObject.SetActive(false);
            }

            WalkNow = true;
            Cleared = true;

            // The pickup item is spawned where the anvil landed before the anvil object is
            // destroyed.
            Instantiate(m_anvilItem, m_anvilObject.transform.position, Quaternion.identity, transform);
            Destroy(m_anvilObject);
        }

        public void AnvilRip()
        {
            // The damagable is switched off even when the call returns early below.
            m_damagable.enabled = false;
            if (m_currentAnvilBehaviour != AnvilBehaviour.anticipation)
            {
                return;
            }
            m_playAnimationSound.PlayAnimationAudio(2);
            m_currentAnvilBehaviour = AnvilBehaviour.fallingDown;

            m_damageOnTouch.EnableDamage();
            m_damageCollider.enabled = true;

            // Stops DecideIfRip so no further rolls start during or after the fall.
            CancelInvoke();
            StartCoroutine(AnvilFallDown());
        }

        public void CheckForSharpWeapon()
        {
            // Proceeds only while the anvil is hanging; the second test can never change the
            // result.
            if (m_currentAnvilBehaviour != AnvilBehaviour.hanging || m_currentAnvilBehaviour == AnvilBehaviour.anticipation)
            {
                return;
            }

            if (m_damagable.LastDamageSource.GameObject.GetComponent<Weapon>() != null && ((Weapon)m_damagable.LastDamageSource).Weapontype == Weapon.WeaponType.Sharp)
            {
                // A sharp weapon moves the anvil straight to anticipation without the sink motion,
                // so a following AnvilRip call can drop it.
                m_currentAnvilBehaviour = AnvilBehaviour.anticipation;

                m_animator.SetBool(m_isRippedBool, true);
            }
            else
            {
                m_damagable.ReenableDamagable();
            }

        }

        /// <summary>
        /// Plays the trigger animation if one is assigned and lets DecideIfRip begin rolling.
        /// </summary>
        public void SetPlayerPast()
        {
            if (m_anvilTriggerAnimator != null)
            {
                m_anvilTriggerAnimator.Play("Anvil trigger");
            }
            m_playerWentPast = true;
        }

        public override void Dismantle()
        {
            base.Dismantle();
            // Treats the player as having passed, so a hanging anvil starts rolling to rip and the
            // next OnEnable lands it as an item.
            m_playerWentPast = true;
        }

        /// <summary>
        /// Moves the character's pool of blood to the death element and detaches it before the
        /// character is destroyed. Then it drops the anvil item half a unit above the blood and
        /// clears the trap. Disabling this component also triggers OnDisable's cleanup.
        /// </summary>
        public override void KillCompanion(Character _character, LevelElement _deathElement)
        {
            base.KillCompanion(_character, _deathElement);

            GameObject blood = _character.Components.PoolOfBlood;

            blood.transform.parent = null;
            blood.SetActive(true);
            blood.transform.position = _deathElement.transform.position;
            blood.transform.rotation = Quaternion.Euler(0, 0, 0);

            Destroy(_character.gameObject);

            Instantiate(m_anvilItem, blood.transform.position + new Vector3(0f, 0.5f, 0.0f), Quaternion.identity, transform);
            Cleared = true;
            WalkNow = true;

            Destroy(m_anvilObject);
            this.enabled = false;
        }

    }
}
