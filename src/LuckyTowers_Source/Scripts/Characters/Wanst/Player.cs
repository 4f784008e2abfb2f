/*
 * A Character subclass for players. It keeps a static table of up to four players, taking a slot
 * in OnEnable and giving it up in OnDisable. Initialize runs once per instance and is called from
 * Start, which Unity calls after OnEnable, so the slot already exists by then. Initialize sets
 * nude gear, room segment, weapons, dialogue, sound and eye tracking. Update handles movement
 * targets or input plus air time, and FixedUpdate handles collision, then movement or stairs
 * checks, then eye movement.
 */
using UnityEngine;
using Rewired;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using LuckyTower.LevelLayers;
using UnityEngine.InputSystem;

namespace LuckyTower.CharacterSystem
{
    public class Player : Character
    {
        /// <summary>
        /// Slot index equals Stats.PlayerNumber minus 1. CurrentPlayer reads slot 0, which can be
        /// null.
        /// </summary>
        public static Player[] VonWansts = new Player[4];

        public static Player CurrentPlayer
        {
            get 
            {
                return VonWansts[0];
            }		
        }
        
        bool m_initializedPlayer;
        int m_pitchChanger;

        public Rewired.Player PlayerInput { get; private set; }

        void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // The flag makes repeated calls do nothing. It is set only after the main setup below.
            if (m_initializedPlayer)
                return;

            Components.Animator.SwitchArmorAnimation(Stats.NudeArmorItem);
            Components.Animator.SwitchHelmetAnimation(Stats.NudeHelmetItem);

            if (Stats.UseRandomHair)
            {
                Components.Animator.SetHairStyle(-1, false);
            }

            if (Components.Underpants != null)
            {
                Components.Underpants.SetActive(DataManager.Instance.GlobalSettings.Underpants);
            }

            // GameManager.Instance.CurrentRoom is read without a null check here and below.
            Stats.SegmentID = GameManager.Instance.CurrentRoom.SegmentID;
            Stats.SegmentType = GameManager.Instance.CurrentRoom.SegmentType;

            if (Components.TrekParticles != null)
            {
                Components.TrekParticles.SetGround(GameManager.Instance.CurrentRoom.FloorType);
            }

            Stats.CurrentArmor = Stats.NudeArmorItem;
            Stats.CurrentHelmet = Stats.NudeHelmetItem;
            Stats.MaxFightDangerLevel = Stats.StartFightDangerLevel;
            Stats.CurrentWeaponType = WeaponType.None;

            // Only the Wanst character resets its teeth.
            if ((CharacterName == LocaDatabase.Characters.Wanst))
            {
                Stats.ResetCurrentTeeth();
            }

            // Every scene change rebinds PlayerInput to Rewired player 0.
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += (x, y) =>
            {
                PlayerInput = ReInput.players.GetPlayer(0);
            };

            // When both weapons are set, StartWeapon is equipped last.
            if (Stats.StandardWeapon != null)
                Actions.EquipWeapon(Stats.StandardWeapon, true, true);

            if (Stats.StartWeapon != null)
                Actions.EquipWeapon(Stats.StartWeapon, true, true);

            Stats.MovementSpeedMultiplier = Stats.CalculateMovementMultiplier(true);
            LayerManager.CurrentPlayerLayer = 0;

            Components.DialogueManager.Initialize();
            
            if (CharacterName != LocaDatabase.Characters.Monkey)
            {
                Sounds.TransitionToStandard();
            }

            Stats.AllowMovement = true;
            m_initializedPlayer = true;

            // The eyes' starting local positions are stored as both the start and the current
            // positions. The eye routine stops on entering a door, and the eyes follow a dropped
            // item.
            if (Components.StandartEyeTarget != null)
            {
                utilities.EyeTarget = Components.StandartEyeTarget;
                utilities.StartPositionLeft = Components.EyeLeft.transform.localPosition;
                utilities.StartPositionRight = Components.EyeRight.transform.localPosition;

                utilities.EyeLeft = Components.EyeLeft.transform.localPosition;
                utilities.EyeRight = Components.EyeRight.transform.localPosition;


                actions.OnEnterDoor += (x) =>
                {
                    utilities.StopEyeRoutine();
                };

                actions.OnDrop += (x) =>
                {
                    utilities.LookAtThrownItem(x);
                };
            }
        }

        /// <summary>
        /// Does nothing before Initialize. Afterwards it only re-initializes the dialogue manager.
        /// </summary>
        public void ResetPlayerValues()
        {            
            if (!m_initializedPlayer)
                return;
            Components.DialogueManager.Initialize();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Clears the slot only for numbers 1 to 4, and only when this instance still holds it,
            // so another player in that slot stays.
            if (Stats.PlayerNumber > 0 && Stats.PlayerNumber < 5)
            {
                if (VonWansts[Stats.PlayerNumber - 1] == this)
                    VonWansts[Stats.PlayerNumber - 1] = null;
            }

            utilities.StopEyeRoutine();
        }

        /// <summary>
        /// If a respawn is active, the player always takes slot 0 as number 1, replacing any
        /// occupant, and this happens on the first loop pass. Otherwise it takes the first empty
        /// slot: with slots 0 and 1 taken, it gets slot 2 and number 3. Every slot uses Rewired
        /// player 0 for input.
        /// </summary>
        private void OnEnable()
        {
            if (m_initializedPlayer && Stats.HasArmor)
                Components.Animator.ResetBodySkinSprite(Stats.CurrentArmor);


            for (int i = 0; i < 4; i++)
            {
                if (GameManager.Instance.RespawnSettings.Respawn)
                {
                    VonWansts[0] = this;
                    Stats.PlayerNumber = 1;
                    Debug.Log($"Set {gameObject.name} (respawn) with Id {Stats.PlayerNumber}");
                    PlayerInput = ReInput.players.GetPlayer(0);
                    ResetPlayerValues();               
                    return;
                }

                if (VonWansts[i] == null)
                {
                    VonWansts[i] = this;
                    Stats.PlayerNumber = i + 1;
                    Debug.Log($"Set {gameObject.name} with Id {Stats.PlayerNumber}");
                    PlayerInput = ReInput.players.GetPlayer(0);
                    ResetPlayerValues();
                    return;
                }
            }

            // With all four slots full, only this Player component is destroyed, not the
            // GameObject.
            Destroy(this);
        }

        void OnDestroy()
        {
            Actions.OnDestroy?.Invoke();
        }

        //Player Logic
        void Update()
        {
            // A movement target has priority over input. CheckMovementTarget runs only when
            // CheckWaypoints returns false, and air time is handled only while alive.
            if (Stats.HasMovementTarget)
            {
                if (!utilities.CheckWaypoints())
                {
                    utilities.CheckMovementTarget();
                }
            }
            else if (Stats.InputAllowed)
            {
                utilities.HandleInput();
            }

            if (!Stats.Dead)
            {
               utilities.HandleAirTime();
            }

            // Opens the cheat console when Return is pressed while C is held.
            if (Input.GetKeyDown(KeyCode.Return) && Input.GetKey(KeyCode.C))
                UIManager.Instance.ToggleCheatConsole();
        }


        /// <summary>
        /// Collision runs every step. A dead player checks stairs instead of moving.
        /// </summary>
        void FixedUpdate()
        {
            utilities.HandleCollision();

            if (!Stats.Dead)
            {
                actions.Move(transform);
            }
            else
            {
                utilities.CheckStairs();
            }
            
            if (Components.StandartEyeTarget != null)
            {            
                utilities.EyeMovement();
            }
        }
    }
}
