/*
 * Base MonoBehaviour for characters. It binds the serialized component, stats, status-effect and
 * sound objects back to itself and chooses the action and utility helpers by character and enemy
 * type. Init runs from Awake and must finish before the helpers are used. It also subscribes to
 * head-room entry and exit so that status routines pause while that mode is active. Subclasses
 * override the empty hooks for equipment, disabling and death, and Save records whether the
 * village should spawn the monster.
 */
using UnityEngine;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine.Rendering;

namespace LuckyTower.CharacterSystem
{
    public class Character : MonoBehaviour, IAffectedByPotion, ISaveHelper
    {
        [SerializeField]
        private LocaDatabase.Characters m_character;

        [SerializeField]
        private bool m_saveCustomInput;

        [SerializeField]
        private bool m_useNewJump;

        [SerializeField]
        private CharacterComponents components;

        [SerializeField]
        private CharacterStats stats;

        [SerializeField]
        private CharacterStatusEffects statusEffects;

        [SerializeField]
        private CharacterSounds sounds;
        public LocaDatabase.Characters CharacterName
        {
            get
            {
                return m_character;
            }
            set
            {
                m_character = value;
            }
        }

        public bool SaveCustomInput => m_saveCustomInput;

        public CharacterComponents Components => components;

        public CharacterStats Stats => stats;

        protected CharacterAction actions;
        protected CharacterUtilities utilities;
        public CharacterAction Actions => actions;

        public CharacterUtilities Utilities => utilities;

        public CharacterSounds Sounds => sounds;

        public CharacterStatusEffects StatusEffects => statusEffects;

        protected bool m_headroomActive;

        public bool Initialized => m_initialized;


		private bool m_initialized;

        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Public and virtual so subclasses can run it again, but each call subscribes another set
        /// of the event handlers below. Pass false to leave the action and utility objects for a
        /// derived class to create.
        /// </summary>
        public virtual void Init(bool createActionAndUtilites = true)
        {
            Stats.Character = this;
            StatusEffects.Character = this;
            Sounds.Character = this;

            components.Character = this;
            Stats.InputAllowed = true;
            Stats.AllowWalk = true;
            Components.Animator.Character = this;

            if (Components.ColorReplacer != null)
            {
                Components.ColorReplacer.Init();
            }
            
            // Actions is read at the end of this method, so every path through this branch, the
            // switch below, or a subclass must have assigned it by then.
            if(Stats.CharacterType != CharacterTypes.Enemy && createActionAndUtilites)
            {
                actions = new CharacterAction(this);
				utilities = new CharacterUtilities(this);
			}

            if (Stats.CharacterType == CharacterTypes.Enemy)
            {
                switch (Stats.EnemyType)
                {
                    case CharacterStats.EnemyTypes.Monster:
                    case CharacterStats.EnemyTypes.Witch:
                        actions = new CharacterAction(this);
                        utilities = new CharacterUtilities(this);
						break;
                    case CharacterStats.EnemyTypes.Gambler:
                        actions = new GamblerAction(this);
                        utilities = new GamblerUtilities(this);
                        // Tells the push area's DamageOnTouch to ignore this gambler's own pickup
                        // collider.
                        components.PushKnockbackArea.GetComponent<DamageOnTouch>().IgnoreCollider(Components.PickupCollider);
                        break;
                    case CharacterStats.EnemyTypes.Wizard:
                        actions = new WizardAction(this);
                        utilities = new WizardUtilities(this);
                        break;
                    case CharacterStats.EnemyTypes.Blob:
                        // The last character of the name must be a digit or int.Parse throws; a
                        // name ending in 2 gives Iteration 2.
                        Stats.Iteration = int.Parse(Stats.CharacterName[Stats.CharacterName.Length - 1].ToString());
                        actions = new BlobAction(this);
                        utilities = new BlobUtilities(this);
                        break;
                    case CharacterStats.EnemyTypes.RiddleMaster:
                        actions = new RiddleMasterAction(this);
                        utilities = new RiddleMasterUtilities(this);
                        break;
                }
            }

            // The starting Health becomes the maximum, and CurrentDamage starts equal to it. For
            // example, Health 5 gives MaximumHealth 5 and CurrentDamage 5.
            Stats.MaximumHealth = Stats.Health;
            Stats.CurrentDamage = Stats.MaximumHealth;

            // Only players reset their command pattern, passing whether custom input is kept.
            if (Stats.CommandPattern != null && Stats.CharacterType == CharacterTypes.Player)
            {
                Stats.CommandPattern.Reset(SaveCustomInput);
            }

            Components.Animator.Initialize();

            // Falls back to an ObjectLayerSet on the same GameObject when none was assigned.
            if(Components.LayerSetter == null)
            {
                Components.LayerSetter = GetComponent<ObjectLayerSet>();
            }

            Stats.CurrentFacingDirection = Stats.FacingDirection;

            if(Stats.EquipmentConfig == null)
            {
                // Blob enemies never get equipment here; every other type without a config does.
                if (Stats.CharacterType != CharacterTypes.Enemy || Stats.EnemyType != CharacterStats.EnemyTypes.Blob)
                {
                    InitializeEquipment();
                }
            }

            PotionEffects = statusEffects.PotionEffects;

            if(Stats.CharacterType == CharacterTypes.Enemy && Stats.EnemyType == CharacterStats.EnemyTypes.Monster)
            {
                // Monsters start with a Transform status of duration 0, which is the same
                // condition Save checks when deciding whether to spawn the monster in the village.
                StatusEffects.SetStatus(Status.Transform, 0f);
            }

            VonWanstHeadManager.Instance.OnEnterHead += () =>
            {
                // Unity's == treats a destroyed object as null. The handler is not removed here,
                // so it can still fire after this character is gone.
                if(this == null || stats.Dead)
                {
                    return;
                }

                m_headroomActive = true;

                // Status routines pause during the head room and resume on exit using the current
                // time.
                statusEffects.DisableStatusRoutines();

                DebugX.Log($"{this} noticed headroom entry", DebugX.Team.Galnefen);
            };

            VonWanstHeadManager.Instance.OnExitHead += (int x) =>
            {
                if (this == null || stats.Dead)
                {
                    return;
                }

                m_headroomActive = false;

                statusEffects.ReenableStatusRoutines(Time.time);

                DebugX.Log($"{this} noticed headroom exit and is enabled: {enabled}", DebugX.Team.Galnefen);
            };

            Actions.OnEnterDoor += (Door x) =>
            {
                // Waypoints ignored in one room are forgotten whenever this character goes through
                // a door.
                Stats.IgnoreWaypoints.Clear();
            };

			// Set only after every step above has run, so Initialized stays false if Init throws
			// part way through.
			m_initialized = true;
        }

        public string EffectsToString()
        {
            // Every entry, including the last, ends with a comma and a newline.
            string information = $"Can be drunk: {PotionEffects.CanBeDrunk}, \n";
            information += $"Can be fast: {PotionEffects.CanBeFast}, \n";
            information += $"Can be in love: {PotionEffects.CanBeInLove}, \n";
            information += $"Can be killed: {PotionEffects.CanBeKilled}, \n";
            information += $"Can be poisoned: {PotionEffects.CanBePoisoned}, \n";
            information += $"Can be silenced: {PotionEffects.CanBeSilenced}, \n";
            information += $"Can be strengthened: {PotionEffects.CanBeStrengthened}, \n";
            information += $"Can be transformed: {PotionEffects.CanBeTransformed}, \n";
            information += $"Can be weird: {PotionEffects.CanBeWeirdened}, \n";
            information += $"Can be cleansed: {PotionEffects.CanBeCleansed}, \n";
            information += $"Can be watered: {PotionEffects.CanBeWatered}, \n";
            information += $"Can be golden: {PotionEffects.CanBeGoldened}, \n";

            return information;
        }

        /// <summary>
        /// Empty hook for subclasses to override, like the two below.
        /// </summary>
        protected virtual void OnDisable()
        {
        }

        public virtual void DestroyOnDeath()
        {
        }

        public virtual void InitializeEquipment(float difficulty = 0)
        {
        }

        public PotionEffectBools PotionEffects { get; set; }
        public GameObject ObjectToAffect => gameObject;
        public bool UseNewJump { get => m_useNewJump; set => m_useNewJump = value; }
        public string CharacterNameString => CharacterName.ToString();
        public CharacterAction Movement => actions;
        public Behaviour Avoidance => m_avoidance;
        [SerializeField]
        private Behaviour m_avoidance;

        /// <summary>
        /// Trading is possible only when the stats report at least one item.
        /// </summary>
        public bool AbleToTradeItems() => Stats.HasAnyItem;

        public void Rejoin()
        {
            Stats.InputAllowed = true;
            // Restores input along with the walk behaviour saved in LastBehaviour.
            Stats.WalkBehaviour = Stats.LastBehaviour;
        }

        public bool Save()
        {
            // Outside the village nothing is written, and the method reports success either way.
            if(VillageManager.Instance)
            {
                DataManager.Instance.VillageData.SpawnMonster = CharacterName == LocaDatabase.Characters.Monster && StatusEffects.TransformStatus.duration == 0;
            }

            return true;
        }
    }
}
