/*
 * Drives a village townsfolk spot. Initialize must be called once, with Type already set, before
 * anything runs: it spawns stripped-down rando figures under this object and sets the animator,
 * shadow and audio references the other methods use. The Interactive type spawns one figure that
 * wanders between two points around the spawn and offers smalltalk. The idle types spawn two
 * figures that chat with each other in an endless loop. Walking and waiting run as coroutines that
 * dialogue start, dialogue end and OnDisable stop and restart.
 */
using System.Collections;
using UnityEngine;

namespace LuckyTower.Village
{

    public class GenericVillageNPC : DialogueTrigger
    {
        [SerializeField] private string m_name = string.Empty;
        [SerializeField] private CharacterSystem.Character m_randoPrefab;
        [SerializeField] private float m_idleCooldown = 10f;
        [SerializeField] private GameObject m_shadow;
        private bool m_initialized;
        private float m_speed = 2f;
        private bool m_moving = false;
        private bool m_talking = false;
        /// <summary>
        /// Ground height plus a small offset, refreshed each physics step and read by WalkRoutine
        /// every frame.
        /// </summary>
        private float m_yPoint;
        private Vector3 m_leftPoint;
        private Vector3 m_rightPoint;
        private Animator m_animator;
        private float m_moveRange = 3f;
        private string m_suffix = string.Empty;
        private Coroutine m_walkRoutine = null;
        private Coroutine m_waitRoutine = null;
        private LightsOutMonster m_leftEye;
        private LightsOutMonster m_rightEye;
        private float m_eyeDistance = 3f;
        private GameObject m_randoObject;
        private CharacterAudioComponents m_randoA;
        private CharacterAudioComponents m_randoB;

        private TownsfolkSpot.TownsfolkType m_type = TownsfolkSpot.TownsfolkType.Interactive;
        /// <summary>
        /// Must be set before Initialize, since Initialize and the enable, dialogue and walk logic
        /// all branch on it.
        /// </summary>
        public TownsfolkSpot.TownsfolkType Type { get => m_type; set => m_type = value; }
        private Animator m_shadowAnimator;

        void FixedUpdate()
        {
            // get the ground if interactive
            if (Type != TownsfolkSpot.TownsfolkType.Interactive)
                return;

            // Casts straight down on the player's ground layer; if nothing is hit, m_yPoint keeps
            // its last value, starting from 0.
            var rayCastHit2D = Physics2D.Raycast(transform.position, Vector2.down, Mathf.Infinity, GameManager.Instance.Player.Components.GroundLayer);

            if (rayCastHit2D)
                m_yPoint = rayCastHit2D.point.y + 0.1f;
        }

        /// <summary>
        /// Ignored until Initialize has run, since the animator and spawned figures do not exist
        /// before then. After a disable, it restarts wandering or the idle chat.
        /// </summary>
        void OnEnable()
        {
            if (!m_initialized)
                return;

            if (m_type == TownsfolkSpot.TownsfolkType.Interactive && m_initialized)
            {
                StartWalking(0);
            }
            else if (m_type == TownsfolkSpot.TownsfolkType.SittingIdle || m_type == TownsfolkSpot.TownsfolkType.StandingIdle)
            {
                StartDialogue();
            }
        }

        /// <summary>
        /// Stops both coroutines and cancels any dialogue, so OnEnable can start cleanly from
        /// scratch.
        /// </summary>
        void OnDisable()
        {
            if (m_walkRoutine != null)
            {
                StopCoroutine(m_walkRoutine);
            }

            if (m_waitRoutine != null)
            {
                StopCoroutine(m_waitRoutine);
            }

            m_moving = false;
            CancelThis(true);
        }

        /// <summary>
        /// Runs once per instance, guarded by m_initialized. The dialogue suffix depends on whether
        /// the tower has been destroyed. For example, an idle spot after the tower's destruction
        /// uses "idle_endgame".
        /// </summary>
        public void Initialize()
        {
            if (m_initialized)
                return;

            m_npcName = m_name;

            switch (m_type)
            {
                case TownsfolkSpot.TownsfolkType.StandingIdle:
                case TownsfolkSpot.TownsfolkType.SittingIdle:
                    m_cooldown = m_idleCooldown;
                    m_suffix = DataManager.Instance.GameData.DestroyedTower ? "idle_endgame" : "idle";

                    // Two figures are spawned for the idle chat. The second is moved one unit
                    // right and mirrored with x scale -1. Each call to SpawnRando overwrites
                    // m_audioComponents and the animator fields, so they end up pointing at the
                    // second figure.
                    var objectToSpawn = SpawnRando();
                    m_randoA = objectToSpawn.GetComponentInChildren<CharacterAudioComponents>();

                    objectToSpawn = SpawnRando();
                    objectToSpawn.transform.position += Vector3.right;
                    objectToSpawn.transform.localScale = new Vector3(-1, 1, 1);
                    m_randoB = objectToSpawn.GetComponentInChildren<CharacterAudioComponents>();

                    // TalkOverCurrent is enabled and the chat starts at once, with no player
                    // interaction.
                    m_dialogueOptions.TalkOverCurrent = true;
                    StartDialogue();

                    break;
                case TownsfolkSpot.TownsfolkType.Interactive:
                    m_suffix = DataManager.Instance.GameData.DestroyedTower ? "smalltalk_endgame" : "smalltalk";
                    // The walk range spans m_moveRange on each side of the spawn point: with the
                    // default 3, that is 6 units in total.
                    m_leftPoint = transform.position + Vector3.left * m_moveRange;
                    m_rightPoint = transform.position + Vector3.right * m_moveRange;
                    m_randoObject = SpawnRando();

                    // Start wandering
                    StartWalking(0);

                    break;
            }

            m_initialized = true;
        }

        /// <summary>
        /// Creates one rando figure as a child of this object. It swaps its shadow for the m_shadow
        /// prefab, whose first child's Animator gets the Walking flag. It then initializes the
        /// figure, dresses it and hooks up eye tracking. Finally it keeps its audio and animator
        /// references before destroying the Character logic, so only the visuals and animation
        /// remain.
        /// </summary>
        GameObject SpawnRando()
        {
            // Create new instance of NPC
            var npc = Instantiate(m_randoPrefab, transform.position, Quaternion.identity, transform);

            // Disable visual effect.
            npc.Components.ShowEquipFX = false;

            Destroy(npc.Components.Shadow.gameObject);
            var shadowGO = Instantiate(m_shadow, npc.transform.position, Quaternion.identity, npc.transform);
            // Only the last spawned shadow's animator is kept, which for idle spots is the second
            // figure's.
            m_shadowAnimator = shadowGO.transform.GetChild(0).GetComponent<Animator>();

            // Initialize NPC
            npc.Init(true);

            // Get npc gameobject.
            var result = npc.gameObject;

            // Randomize the wearables (based on barkeeper code) and properties
            npc.Stats.Loyality = UnityEngine.Random.Range(6, 9);

            // Random.Range with ints excludes the maximum, so the loyalty above comes out as 6, 7
            // or 8.
            DressRand(npc);
            SetEyes(npc);

            m_audioComponents = npc.Components.AudioComponents;

            // These references are read before the Destroy calls below. Unity runs Destroy only at
            // the end of the frame, and the animator itself is not destroyed.
            m_animator = npc.Components.Animator.AnimatorComponent;

            // Destroy non-essential components
            Destroy(npc.gameObject.GetComponentInChildren<DialogueTrigger>().gameObject);
            Destroy(npc.Components.Rigidbody);
            Destroy(npc);

            // Return the rando.
            return result;
        }

        /// <summary>
        /// Adds two LightsOutMonster components to this spot's object, not to the figure, and
        /// points them at the figure's eye containers. An EyeTrackingRangeLimiter then limits
        /// tracking to m_eyeDistance, which is 3 units by default.
        /// </summary>
        void SetEyes(CharacterSystem.Character chara)
        {
            m_leftEye = gameObject.AddComponent<LightsOutMonster>();
            m_rightEye = gameObject.AddComponent<LightsOutMonster>();

            m_leftEye.DefaultPosition = new Vector3(0.045f, 0, 0);
            m_rightEye.DefaultPosition = new Vector3(0.025f, 0, 0);

            m_leftEye.EyeContainer = chara.Components.EyeLeft;
            m_rightEye.EyeContainer = chara.Components.EyeRight;

            m_leftEye.Radius = 0.04f;
            m_rightEye.Radius = 0.03f;

            var limiterComponent = gameObject.AddComponent<EyeTrackingRangeLimiter>();
            limiterComponent.Eyetrackers.Add(m_leftEye);
            limiterComponent.Eyetrackers.Add(m_rightEye);
            limiterComponent.MaxEyetrackingRange = m_eyeDistance;
        }

        /// <summary>
        /// Removes the prefab's starting gear, destroying the dropped items. It then dresses the
        /// figure in random clothes from the item library: a 30% chance of merchant clothes,
        /// otherwise peasant clothes. A hat is added on a coin flip.
        /// </summary>
        void DressRand(CharacterSystem.Character chara)
        {
            // Drop all equipped items
            if (chara.Stats.HasHelmet)
            {
                chara.Actions.UnequipHelmet();
                Destroy(chara.Stats.LastDroppedItem.gameObject);
            }

            if (chara.Stats.HasArmor)
            {
                chara.Actions.UnequipArmor();
                Destroy(chara.Stats.LastDroppedItem.gameObject);
            }

            if (chara.Stats.HasWeapon)
            {
                chara.Actions.EquipWeapon(null);
                Destroy(chara.Stats.LastDroppedItem.gameObject);
            }

            if (UtilityFunctions.RollChance(30))
            {
                // Variation is 1 to 4 and shirt and hat share it. Variation 1 maps to the
                // unnumbered name, so 3 gives "MerchantsShirt3" and "MerchantsHat3".
                var varation = Random.Range(1, 5);
                chara.Actions.EquipArmor(Instantiate(GameManager.Instance.ItemLibrary.GetItem("MerchantsShirt" + (varation == 1 ? "" : varation.ToString()))).GetComponent<Armor>());
                chara.Stats.CurrentArmorInstance.Initialize();

                if (UtilityFunctions.CoinFlip())
                {
                    chara.Actions.EquipHelmet(Instantiate(GameManager.Instance.ItemLibrary.GetItem("MerchantsHat" + (varation == 1 ? "" : varation.ToString()))).GetComponent<Helmet>());
                    chara.Stats.CurrentHelmetInstance.Initialize();
                }
            }
            else
            {
                // Get random varation peasant armor prefab (no number is varation one)
                var varation = Random.Range(1, 12);
                chara.Actions.EquipArmor(Instantiate(GameManager.Instance.ItemLibrary.GetItem("PeasantArmor" + (varation == 1 ? "" : varation.ToString()))).GetComponent<Armor>());
                chara.Stats.CurrentArmorInstance.Initialize();

                if (UtilityFunctions.CoinFlip())
                {
                    var varation1 = Random.Range(1, 12);
                    chara.Actions.EquipHelmet(Instantiate(GameManager.Instance.ItemLibrary.GetItem("PeasantCap" + (varation1 == 1 ? "" : varation1.ToString()))).GetComponent<Helmet>());
                    chara.Stats.CurrentHelmetInstance.Initialize();
                }
            }
        }

        /// <summary>
        /// Only Interactive townsfolk offer the talk prompt, and not while already talking.
        /// Accepting freezes the player, and all three window buttons start the same dialogue.
        /// </summary>
        protected override bool OpenMenu()
        {
            if (m_talking)
                return false;

            if (m_type == TownsfolkSpot.TownsfolkType.Interactive)
            {
                System.Action OKAction = delegate
                {
                    m_talking = true;
                    DialogueOptions.Talking = true;
                    GameManager.Instance.Player.Utilities.Freeze();
                    StartDialogue();
                };

                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(OKAction, OKAction, OKAction, TalkState.TalkPrompt, 0, true, false, true, transform, Vector2.up * 2.5f, null, null, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops wandering and any pending wait, then plays a random dialogue from the key group
        /// "wanst_{name}_{suffix}". For example, a name of "farmer" before the tower falls gives
        /// "wanst_farmer_smalltalk". Interactive talk goes through the normal dialogue routine;
        /// idle chat uses PlayIndependentDialogue.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            m_moving = false;

            if (m_waitRoutine != null)
                StopCoroutine(m_waitRoutine);

            // Clearing m_moving makes a running WalkRoutine leave its step loop on the next frame,
            // and the idle animation replaces the walk.
            m_animator.Play("hubert idle");

            System.Action method = delegate
            {
                // After a talk, an Interactive figure unfreezes the player and starts walking
                // again right away.
                if (m_type == TownsfolkSpot.TownsfolkType.Interactive)
                {
                    GameManager.Instance.Player.Utilities.UnFreeze(true);
                    m_talking = false;
                    StartWalking(0);
                    CancelThis(true);
                }
                else
                {
                    CancelThis(true);
                    // For idle pairs, the speaker alternates between the two figures. After a
                    // random pause of 0 to 3 seconds the next line starts, so the chat repeats for
                    // as long as the object stays enabled.
                    m_audioComponents = m_audioComponents == m_randoA ? m_randoB : m_randoA;
                    var wait = UnityEngine.Random.Range(0f, 3f);
                    StartCoroutine(UtilityFunctions.Wait(wait,
                                       delegate
                                       {
                                           m_talking = false;
                                           StartDialogue();
                                       }));
                }
            };

            // Roll a dialogue
            var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"wanst_{m_npcName}_{m_suffix}");
            if (m_type == TownsfolkSpot.TownsfolkType.Interactive)
            {
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(method, m_audioComponents, keys));
            }
            else
            {
                yield return StartCoroutine(DialogueManager.PlayIndependentDialogue(method, m_audioComponents, keys));
            }
        }
        
        /// <summary>
        /// Stops any walk or wait already running, so only one walk loop drives the position, and
        /// then starts a new one after the delay.
        /// </summary>
        void StartWalking(float delay = 0)
        {
            if (m_walkRoutine != null)
                StopCoroutine(m_walkRoutine);

            if (m_waitRoutine != null)
                StopCoroutine(m_waitRoutine);

            m_animator.Play("walk");
            m_moving = true;

            m_walkRoutine = StartCoroutine(WalkRoutine(delay));
        }

        /// <summary>
        /// Walks one leg to a random point between the two endpoints, then idles for a random 1 to
        /// 10 seconds before StartWalking is called again. WaitForSecondsRealtime makes the start
        /// delay ignore Time.timeScale.
        /// </summary>
        IEnumerator WalkRoutine(float delay = 0)
        {
            // start walking after waiting for the delay
            yield return new WaitForSecondsRealtime(delay);

            m_shadowAnimator.SetBool("Walking", true);


            while (m_moving)
            {
                // Pick a random target within the range
                Vector3 targetPos = Vector3.Lerp(m_leftPoint, m_rightPoint, Random.value);
                float distance = Vector3.Distance(transform.position, targetPos);
                // Rerolls until the target is at least half the move range away, which is 1.5
                // units by default. Any point on the 6-unit segment has an end at least 3 units
                // away, so a valid target always exists.
                while (distance < m_moveRange / 2f)
                {
                    targetPos = Vector3.Lerp(m_leftPoint, m_rightPoint, Random.value);
                    distance = Vector3.Distance(transform.position, targetPos);
                }

                // Calculate duration based on speed and distance
                float duration = distance / m_speed;
                float elapsed = 0f;

                // Capture start position
                Vector3 start = transform.position;

                // flip to target
                m_randoObject.transform.localScale = new Vector3(targetPos.x < start.x ? -1 : 1,1,1);

                // Lerp towards target
                while (elapsed < duration)
                {
                    if (!m_moving) yield break;

                    // The y of the target is read from m_yPoint every frame, so the figure follows
                    // the ground height found by FixedUpdate as it moves.
                    Vector3 currentTarget = new Vector3(targetPos.x, m_yPoint, targetPos.z);
                    transform.position = Vector3.Lerp(start, currentTarget, elapsed / duration);
                    elapsed += Time.deltaTime;
                    yield return null;
                }

                // Snap to exact destination
                transform.position = new Vector3(targetPos.x, m_yPoint, targetPos.z);

                // Clearing the flag ends the outer loop after a single leg, so each walk covers
                // exactly one target.
                m_moving = false;
            }

            m_shadowAnimator.SetBool("Walking", false);
            m_animator.Play("hubert idle");

            // The stored wait routine lets StartWalking, DialogueLogic and OnDisable cancel the
            // pending restart.
            m_waitRoutine = StartCoroutine(UtilityFunctions.Wait(UnityEngine.Random.Range(1f, 10f), delegate
            {
                StartWalking();
            }));

        }

    }
}
