/*
 * Makes an item edible, with an effect chosen by its current status. Hard food deals a tooth-only
 * hit, Poisonous food poisons, and Nutritious food detoxes and may add a configured status. Each
 * Use subscribes a one-shot OnEat handler and starts the eat animation, so the effect lands when
 * the animation raises OnEat and not at once. Potion effects on the parent weapon change the
 * status through SetStatus, and m_startStatus keeps the configured value so that hunger potions
 * can restore it.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Items
{
    public class NutritiousSpecialItem : SpecialItem
    {
        public enum NutritiousItemStatus
        {
            Nutritious,
            Hard,
            Poisonous
        }

        public enum FoodType
        {
            None,
            Tasty,
            Weird,
            Gross
        }

        [SerializeField] NutritiousItemStatus m_statusOnItem;
        /// <summary>
        /// Percent chance, 0 to 100 in the inspector, that eating nutritious food applies
        /// m_statusOnEat.
        /// </summary>
        [SerializeField][Range(0, 100)] int m_statusChance;
        [SerializeField] float m_eatStatusDuration;
        [SerializeField] Status m_statusOnEat;
        [SerializeField] FoodType m_type;
        [SerializeField] int m_detoxValue = 5;
        public Color m_eatEffectColor;

        System.Action OnEatAction = null;


        /// <summary>
        /// Status captured in Start before any potion changes it; SetStatus restores it or checks
        /// against it.
        /// </summary>
        NutritiousItemStatus m_startStatus;

        public int DetoxValue
        {
            get { return m_detoxValue; }
            set { m_detoxValue = value; }
        }
        public NutritiousItemStatus StatusOnItem
        {
            get
            {
                return m_statusOnItem;
            }
            set
            {
                m_statusOnItem = value;
            }
        }

        public Status StatusOnEat
        {
            get
            {
                return m_statusOnEat;
            }
            set
            {
                m_statusOnEat = value;
            }
        }

        public FoodType Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }

        protected override void Start()
        {
            base.Start();
            m_startStatus = m_statusOnItem;

            m_parentWeapon.OnAddPotionEffect += (Status x) => { SetStatus(x); };
        }

        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            switch (m_statusOnItem)
            {
                case NutritiousItemStatus.Hard:
                    return HardUse(character);
                case NutritiousItemStatus.Poisonous:
                    // Only Poisonous and Nutritious eats are tracked, and tracking happens before
                    // the per-character checks inside the use methods.
                    AchievementManager.Instance.TrackEat(m_parentItem);
                    return PoisonUse(character);
                case NutritiousItemStatus.Nutritious:
                    AchievementManager.Instance.TrackEat(m_parentItem);
                    return NormaUse(character);
                default:
                    return false;
            }
        }

        bool HardUse(LuckyTower.CharacterSystem.Character character)
        {
            // Hard food is refused for Monkey, for Monster and for characters with no teeth left;
            // eating it deals one point of TeethOnly damage.
            if (character.CharacterName == LocaDatabase.Characters.Monkey || character.CharacterName == LocaDatabase.Characters.Monster || character.Stats.TeethCount <= 0)
            {
                return false;
            }
            // The handler removes itself after running, so one use yields one effect even if OnEat
            // fires again later.
            OnEatAction = () => {
                character.Actions.GetDamaged(1, 0.1f, DamageOnTouch.DamageTypes.TeethOnly, DamageOnTouch.DamageAnimationTypes.Normal, null);

                character.Actions.OnEat -= OnEatAction;

                FXManager.Instance.ItemImpactFX.PlayEatFX(character, gameObject);
            };
            character.Actions.OnEat += OnEatAction;

            character.Actions.StartEatAnimation();

            return true;
        }

        bool PoisonUse(LuckyTower.CharacterSystem.Character character)
        {
            if(character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            OnEatAction = () => {
                // Poison is applied with a duration of 30.
                character.StatusEffects.AddStatusEffect(Status.Poisoned, 30);
                character.Actions.OnEat -= OnEatAction;

                FXManager.Instance.ItemImpactFX.PlayEatFX(character, gameObject);
            };
            character.Actions.OnEat += OnEatAction;

            character.Actions.StartEatAnimation();

            return true;
        }

        bool NormaUse(LuckyTower.CharacterSystem.Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            OnEatAction = () => {
                // Detox runs on every nutritious eat, before the optional status roll.
                character.StatusEffects.HealPoison(m_detoxValue);

                if (m_statusOnEat != Status.None)
                {
                    if (UtilityFunctions.RollChance(m_statusChance))
                    {
                        // The status is skipped only when this item sits under a Blob enemy and
                        // the eater already has that status. For example, food from a Blob does
                        // not reapply an active status, while any other food applies it.
                        if (!UtilityFunctions.TryGetComponentInParent(gameObject, out Enemy e) || e.Stats.EnemyType != CharacterStats.EnemyTypes.Blob || !character.StatusEffects.CurrentStatus.Contains(m_statusOnEat))
                        {
                            character.StatusEffects.AddStatusEffect(m_statusOnEat, m_eatStatusDuration);
                        }
                    }
                }

                character.Actions.OnEat -= OnEatAction;

                FXManager.Instance.ItemImpactFX.PlayEatFX(character, gameObject);
            };
            character.Actions.OnEat += OnEatAction;

            character.Actions.StartEatAnimation();

            return true;
        }

        /// <summary>
        /// Statuses not listed here leave the food unchanged.
        /// </summary>
        void SetStatus(Status potionStatus)
        {
            switch (potionStatus)
            {
                // Hunger potions undo earlier changes and return the food to its configured
                // status.
                case Status.BatHungry:
                case Status.BlobHungry:
                    m_statusOnItem = m_startStatus;
                    break;
                case Status.Poisoned:
                    // Food that started Hard cannot be poisoned: a Hard item stays Hard, while a
                    // Nutritious one becomes Poisonous.
                    if(m_startStatus != NutritiousItemStatus.Hard)
                    {
                        m_statusOnItem = NutritiousItemStatus.Poisonous;
                    }
                    break;
                case Status.Gold:
                    // Gold turns any food Hard, whatever its start status.
                    m_statusOnItem = NutritiousItemStatus.Hard;
                    break;

            }
        }
    }
}
