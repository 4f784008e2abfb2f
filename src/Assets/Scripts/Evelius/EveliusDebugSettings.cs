/*
 * Keeps a set of on/off switches in a ScriptableObject asset, grouped under inspector headers, and
 * exposes each one through a getter-only property. The fields are private and have no setters, so
 * the shown code never changes them, and their values come only from the asset as edited in the
 * inspector.
 */
namespace LuckyTower.Evelius
{
    using UnityEngine;

    /// <summary>
    /// The attribute adds an entry to the Unity Create menu that makes a new asset named after
    /// fileName; order only sets where that entry sits in the menu.
    /// </summary>
    [CreateAssetMenu(fileName = "EveliusDebug Settings", menuName = "Lucky Tower/Evelius Debug Settings", order = 0)]
    public class EveliusDebugSettings : ScriptableObject
    {
        #region Serialized Fields

        /// <summary>
        /// Every switch starts as true, but Unity saves the value into the asset, so these
        /// initializers apply only when an asset is created or a field is first added; later
        /// inspector edits override them.
        /// </summary>
        [Header("Good")]
        [SerializeField] private bool m_giveItem = true;

        [Header("General Smalltalk")]
        [SerializeField] private bool m_uniqueSmalltalk = true;
        [SerializeField] private bool m_dynamicSmalltalk = true;

        [Header("Unique Smalltalk")]
        [SerializeField] private bool m_smalltalkWeather = true;
        [SerializeField] private bool m_smalltalkRightDoor = true;
        [SerializeField] private bool m_smalltalkJoke = true;
        [SerializeField] private bool m_smalltalkSurvey = true;
        [SerializeField] private bool m_smalltalkFamousHero = true;
        [SerializeField] private bool m_smalltalkRandomNumber = true;
        [SerializeField] private bool m_smalltalkSwordMaterial = true;

        [Header("General Tasks")]
        [SerializeField] private bool m_uniqueTask = true;
        [SerializeField] private bool m_dynamicTask = true;

        [Header("Dynamic Tasks")]
        [SerializeField] private bool m_taskDemandItem = true;
        [SerializeField] private bool m_taskDemandFood = true;
        [SerializeField] private bool m_taskDemandFoodNow = true;
        [SerializeField] private bool m_taskDemandGold = true;
        [SerializeField] private bool m_taskDemandHiddenItem = true;
        [SerializeField] private bool m_taskFetch = true;
        [SerializeField] private bool m_taskDrink = true;
        [SerializeField] private bool m_taskNude = true;
        [SerializeField] private bool m_taskHourglass = true;
        [SerializeField] private bool m_taskKillEnemies = true;
        [SerializeField] private bool m_taskCarryItem = true;

        [Header("Medium")]
        [SerializeField] private bool m_demandOffering = true;
        [SerializeField] private bool m_poisonWithAnti = true;
        [SerializeField] private bool m_poison = true;
        [SerializeField] private bool m_spawnMonsters = true;

        [Header("Any Mood Behaviours")]
        [SerializeField] private bool m_anyMood = true;
        
        /// <summary>
        /// Space only adds a gap in the inspector. The next two switches are still read separately
        /// through AnyChest and AnySleep, not through AnyMood.
        /// </summary>
        [Space]
        [SerializeField] private bool m_anyChest = true;
        [SerializeField] private bool m_anySleep = true;

        #endregion

        #region Properties

        /// <summary>
        /// Property names do not always match their fields: UniqueSmallTalk reads
        /// m_uniqueSmalltalk, UniqueGiveTask reads m_uniqueTask and DynamicGiveTask reads
        /// m_dynamicTask, so trace a switch by its field when renaming.
        /// </summary>
        public bool GiveItem => m_giveItem;
        public bool UniqueSmallTalk => m_uniqueSmalltalk;
        public bool DynamicSmallTalk => m_dynamicSmalltalk;
        public bool UniqueGiveTask => m_uniqueTask;
        public bool DynamicGiveTask => m_dynamicTask;
        public bool DemandOffering => m_demandOffering;
        public bool Poison => m_poison;
        public bool PoisonWithAnti => m_poisonWithAnti;
        public bool SpawnMonsters => m_spawnMonsters;

        /// <summary>
        /// Each smalltalk getter maps one-to-one onto the field of the same topic under the Unique
        /// Smalltalk header.
        /// </summary>
        public bool SmalltalkWeather => m_smalltalkWeather;
        public bool SmalltalkRightDoor => m_smalltalkRightDoor;
        public bool SmalltalkJoke => m_smalltalkJoke;
        public bool SmalltalkSurvey => m_smalltalkSurvey;
        public bool SmalltalkFamousHero => m_smalltalkFamousHero;
        public bool SmalltalkRandomNumber => m_smalltalkRandomNumber;
        public bool SmalltalkSwordMaterial => m_smalltalkSwordMaterial;

        /// <summary>
        /// The task getters map one-to-one onto the Dynamic Tasks fields; a new switch needs both a
        /// serialized field and a matching getter.
        /// </summary>
        public bool TaskDemandItem => m_taskDemandItem;
        public bool TaskDemandFood => m_taskDemandFood;
        public bool TaskDemandFoodNow => m_taskDemandFoodNow;
        public bool TaskDemandGold => m_taskDemandGold;
        public bool TaskDemandHiddenItem => m_taskDemandHiddenItem;
        public bool TaskFetch => m_taskFetch;
        public bool TaskDrink => m_taskDrink;
        public bool TaskNude => m_taskNude;
        public bool TaskHourglass => m_taskHourglass;
        public bool TaskKillEnemies => m_taskKillEnemies;
        public bool TaskCarryItem => m_taskCarryItem;

        public bool AnyMood => m_anyMood;
        public bool AnyChest => m_anyChest;
        public bool AnySleep => m_anySleep;

        #endregion
    }
}
