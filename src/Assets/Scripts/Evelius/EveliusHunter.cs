/*
 * Runs a flying hunter that chases the player. Each FlyingBehaviour state override hands its work
 * to HunterMovement, and Awake passes this object to HunterActions and HunterMovement so they can
 * use its animator, body and effect references through the public getters. Static flags record
 * whether the hunt is on, which also drives party faces and music, and whether the hunter is dead.
 * When the player uses a door, the hunter is hidden, shown again or moved to that door, and two
 * seconds later a cloud near the player pulls it in.
 */
namespace LuckyTower.Evelius
{
    using System;
    using CharacterSystem;
    using RoomGeneration;
    using UnityEngine;
    using Village;

    public class EveliusHunter : FlyingBehaviour
    {
        #region Subtypes

        /// <summary>
        /// None is only the starting value. Awake moves the hunter to StageOne, and every later
        /// change goes through CurrentStage so the movement values follow.
        /// </summary>
        public enum HunterStage
        {
            None,
            StageOne,
            StageTwo,
            StageThree
        }

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Static, so these flags are shared by every instance and outlive a single hunter; Start
        /// resets m_hunterDead for each new one.
        /// </summary>
        private static bool m_onTheHunt;
        private static bool m_hunterDead;

        [SerializeField]
        private HunterActions m_actions;
        [SerializeField]
        private HunterMovement m_movement;
        public SpriteRenderer[] m_bodyRenderers;

        private CharacterAudioComponents m_audioComponents;

        /// <summary>
        /// Kept in a field so OnDestroy and UpdatePlayer remove the same delegate that Start added;
        /// a fresh lambda would not be equal to it, and -= would remove nothing.
        /// </summary>
        public Action<Door> OnPlayerEnter;
        public Action OnFixedUpdate;

        private static EveliusHunter m_instance;

        private const int WALL_LAYER = 12;
        private const int STAIR_LAYER = 28;
        private const int BORDER_LAYER = 24;

        private float m_talkDistance = 7;

        private HunterStage m_currentStage = HunterStage.None;

        [SerializeField]
        private HunterCloud m_appearCloud;
        [SerializeField]
        private BatBehaviour m_batPrefab;
        [SerializeField]
        private GameObject m_burpFX;
        [SerializeField]
        private GameObject m_jitterFX;

        [SerializeField]
        private Transform m_mouthPosition;

        [SerializeField]
        private ParticleSystem m_shellFX;
        [SerializeField]
        private Ragdoll m_ragdoll;

        /// <summary>
        /// Holds the pending two-second cloud routine so a new door entry can cancel it before
        /// starting another.
        /// </summary>
        private Coroutine m_cloudRoutine;

        #endregion

        #region Fields

        public static bool OnTheHunt 
        { 
            get 
            {
                return m_onTheHunt;
            } 
            set 
            {
                // Returning on an unchanged value keeps repeated assignments from restarting the
                // fight music or resetting faces.
                if (m_onTheHunt == value)
                {
                    return;
                }

                m_onTheHunt = value;

                foreach (var member in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
                {
                    if (!m_onTheHunt)
                    {
                        // Turning the hunt off restores each party member's face from their
                        // loyalty; turning it on makes every member look scared.
                        member.Components.Animator.SwitchFaceAnimationWithLoyality(member.Stats.Loyality);
                    }
                    else
                    {
                        member.Components.Animator.SetFaceEmotion(FaceEmotion.EmotionTypes.Scared);
                    }
                }

                if (value)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.EveliusFight);
                }
                else if (AudioManager.Instance.CurrentMusic == AudioManager.MusicTypes.EveliusFight)
                {
                    // The main track is restored only while the fight music is still playing, so
                    // other music started since then is left alone.
                    AudioManager.Instance.ReactivateMainTrack();
                }
            } 
        }
        public static bool HunterDead 
        { 
            get 
            {
                return m_hunterDead;
            }
            set 
            { 
                m_hunterDead = value;
            } 
        }

        public Animator Animator { get { return m_animator; } }
        public CharacterAudioComponents AudioComponents { get { return m_audioComponents; } }
        public Player CurrentPlayer { get { return m_player; } }
        public Rigidbody2D Rigidbody { get { return m_rigidbody; } }

        public HunterActions Actions { get { return m_actions; } }
        public HunterMovement Movement { get { return m_movement; } }

        public static EveliusHunter Instance { get { return m_instance; } }

        public HunterStage CurrentStage
        {
            get
            {
                return m_currentStage;
            }
            set
            {
                // Because of the equality check, UpdateValues runs only on a real stage change.
                if (m_currentStage == value)
                {
                    return;
                }

                m_currentStage = value;
                m_movement.UpdateValues(m_currentStage);
            }
        }

        public Transform MouthPosition { get { return m_mouthPosition; } }
        public GameObject BurpFX { get { return m_burpFX; } }
        public GameObject JitterFX { get { return m_jitterFX; } }
        public HunterCloud AppearCloud { get { return m_appearCloud; } }
        public BatBehaviour BatPrefab { get { return m_batPrefab; } }
        public Ragdoll Ragdoll { get { return m_ragdoll; } }

        #endregion

        #region Functions

        private void Awake()
        {
            // Actions and movement are set up before the stage is assigned because the
            // CurrentStage setter calls m_movement.UpdateValues. Starting from None, the StageOne
            // assignment always passes the equality check and pushes the first values.
            m_actions.SetupActions(this);
            m_movement.SetupMovement(this);
            m_audioComponents = GetComponent<CharacterAudioComponents>();
            CurrentStage = HunterStage.StageOne;

            // Each hunter that wakes replaces the static Instance, so it points at the most recent
            // one.
            m_instance = this;
        }

        protected override void Start()
        {
            base.Start();

            // Cleared here because the static flag would otherwise carry an earlier hunter's death
            // over to this one.
            m_hunterDead = false;

            OnPlayerEnter = (x => PlayerEntersDoor(x));
            
            CurrentPlayer.Actions.OnEnterDoor += OnPlayerEnter;

            Animator.keepAnimatorStateOnDisable = true;
            // Setting the hunt here scares the party and starts the fight music when the hunter
            // starts; OnDestroy switches it back off.
            OnTheHunt = true;
        }

        private void FixedUpdate()
        {
            OnFixedUpdate?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            OnTheHunt = false;
            CurrentPlayer.Actions.OnEnterDoor -= OnPlayerEnter;
        }

        protected override void UpdatePlayer(Player p)
        {
            // The handler is removed from CurrentPlayer before base.UpdatePlayer runs and added
            // back afterwards, so if the base call changes the player, the old one loses the
            // handler and the new one gets it.
            CurrentPlayer.Actions.OnEnterDoor -= OnPlayerEnter;
            base.UpdatePlayer(p);
            CurrentPlayer.Actions.OnEnterDoor += OnPlayerEnter;
        }


        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Wall and stair hits only count while movement asks for them through CheckForWall;
            // the border check below runs either way and zeroes the stun time.
            if (m_movement.CheckForWall)
            {
                //If we hit top or bot wall
                if (collision.gameObject.layer == WALL_LAYER || collision.gameObject.layer == STAIR_LAYER)
                {
                    m_movement.WallHit = true;
                }
            }

            if (collision.gameObject.layer == BORDER_LAYER)
            {
                Debug.Log($"restting stun duration");
                m_movement.CurrentStunDuration = 0;
            }
        }

        #endregion

        #region Behaviours

        protected override void FollowBehaviour()
        {
            m_movement.HandleFollow();

            if (GameManager.Instance.Player != null && Vector2.Distance(transform.position, GameManager.Instance.Player.transform.position) < m_talkDistance)
            {
                // partySize is 1 when the party has anyone in it, otherwise 0. ANDed with the coin
                // flip, a companion speaks only when both are 1, for example a party of three and
                // heads; an empty party or tails gives the hunter's own attack line.
                int partySize = Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Count > 0 ? 1 : 0;
                bool speakCompanion = UtilityFunctions.CoinFlip();

                if ((partySize & (speakCompanion ? 1 : 0)) != 0)
                {
                    Character randomMember = UtilityFunctions.GetRandomElement(Player.CurrentPlayer.Stats.GetCurrentPlayerGroup());
                    // The chosen member's CharacterName plus _scared forms the key, and the line
                    // plays through that member's audio components rather than the hunter's.
                    var evSpeechKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{randomMember.CharacterName}_scared", int.MaxValue);
                    GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, randomMember.Components.AudioComponents, evSpeechKeys);
                }
                else
                {
                    var evSpeechKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"eveliushunter_attack", int.MaxValue);
                    GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_audioComponents, evSpeechKeys);
                }
            }
        }

        protected override void AttackBehaviour()
        {
            m_movement.HandleAttack();
        }

        protected override void IdleBehaviour()
        {
            m_movement.HandleIdle();
        }

        protected override void TurningBehaviour()
        {
            m_movement.HandleTurn();
        }

        protected override void DashBehaviour()
        {
            m_movement.HandleDash();
        }

        protected override void DizzyBehaviour()
        {
            m_movement.HandleStun();
        }

        protected override void KnockbackBehaviour()
        {
            m_movement.HandleKnockback();
        }

        #endregion

        #region PlayerInteraction

        private void PlayerEntersDoor(Door door)
        {       
            // Doors without a target door are ignored, and the hunter stays where it is.
            if (door.TargetDoor == null)
            {
                return;
            }

            // Village scenes and any room whose type includes the Cave flag hide the hunter;
            // HasFlag also matches combined types, so a room marked Cave plus another flag hides
            // it too.
            if (door.LoadSceneName == VillageManager.LoadScene.VillageCave ||
            door.LoadSceneName == VillageManager.LoadScene.VillageRegular)
            {
                gameObject.SetActive(false);
                return;
            }

            if (door.TargetRoom.RoomType.HasFlag(RoomType.Cave))
            {
                gameObject.SetActive(false);
                return;
            }
            else if (door.TargetRoom.RoomType == RoomType.TowerExit)
            {
                // Only a TowerExit target brings a hidden hunter back; other rooms leave its
                // active state as it is, and a hunter that is still hidden stops at the next
                // check.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }

            if (!gameObject.activeSelf)
            {
                return;
            }

            // The hunter is put back to Idle, with turning and bat cooldowns reset, before it is
            // moved onto the door.
            this.State = FlyingState.Idle;
            Movement.ResetTurning(false);

            Movement.ResetBatCooldowns();

            transform.position = door.transform.position;
            this.State = FlyingState.Idle;

            // Stopping the previous routine keeps quick successive door entries from spawning more
            // than one cloud.
            if (m_cloudRoutine != null)
            {
                StopCoroutine(m_cloudRoutine);
            }
            m_cloudRoutine = this.StartCoroutine(UtilityFunctions.Wait(2f, delegate
            {
                // Two seconds after the door, a cloud is spawned one unit above the player and
                // parented to whichever room is current at that moment.
                var cloud = Instantiate(m_appearCloud, GameManager.Instance.Player.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                // When the cloud raises OnEventFired, the hunter jumps to the cloud, clears any
                // rotation and plays its room-entry animation.
                cloud.OnEventFired += delegate
                {
                    transform.position = cloud.transform.position;
                    transform.rotation = Quaternion.identity;
                    m_animator.Play("ev_flying_enter room door");
                };

                // Declared as null first so the lambda can refer to itself and unsubscribe after
                // one call. It destroys the cloud the next time that room raises OnPlayerEnters,
                // and the null checks cover a cloud that is already destroyed, which Unity reports
                // as null.
                Action PlayerExits = null;
                PlayerExits = () =>
                {
                    if (cloud != null && cloud.gameObject != null)
                    {
                        Destroy(cloud.gameObject);
                    }

                    GameManager.Instance.CurrentRoom.OnPlayerEnters -= PlayerExits;
                };
                GameManager.Instance.CurrentRoom.OnPlayerEnters += PlayerExits;
            }));

            Debug.Log($"set evelius to {transform.position} with room direction {door.TargetRoom.EndDirection}");
        }

        #endregion

        #region HelperFunctions

        private static Vector3 GetRandomPointInCameraView(Camera camera)
        {
            // Generate a random point within the camera's viewport
            float randomX = UnityEngine.Random.Range(0f, 1f);
            float randomY = UnityEngine.Random.Range(0f, 1f);

            // Convert the viewport point to world point
            Vector3 randomPoint = camera.ViewportToWorldPoint(new Vector3(randomX, randomY, camera.transform.position.z));

            return randomPoint;
        }

        public static Vector3 GetRandomPointAroundTarget(Camera camera, Vector3 targetPosition)
        {
            // An orthographic view is twice orthographicSize high and aspect times that wide, and
            // the offsets span a quarter of each in either direction. With size 5 and aspect 2,
            // the view is 20 by 10, so x varies by up to 5 and y by up to 2.5 around the target.
            float height = 2.0f * camera.orthographicSize;
            float width = height * camera.aspect;

            // Generate a random offset within half of the camera's view
            float randomX = UnityEngine.Random.Range(-width / 4, width / 4);
            float randomY = UnityEngine.Random.Range(-height / 4, height / 4);            

            // Calculate the random point considering the target position and distance
            Vector3 randomPoint = new Vector3(
                targetPosition.x + randomX,
                targetPosition.y + randomY,
                targetPosition.z + targetPosition.z - (camera.transform.position.z) // Adjust Z based on distance from the camera
            );

            return randomPoint;
        }

        /// <summary>
        /// Public hook that plays the shell particle effect; this class never calls it itself.
        /// </summary>
        public void PlayShellFX()
        {
            m_shellFX.Play();
        }


        #endregion
    }
}
