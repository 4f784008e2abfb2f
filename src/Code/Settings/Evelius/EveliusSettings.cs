/*
 * Holds the designer-tuned settings for Evelius encounters together with the mutable state of the
 * current run, all in one ScriptableObject asset. Serialized lists are the authored templates.
 * Initialize copies most of them into private "Run" lists, and the public list properties return
 * those copies, so a run can remove entries without changing the templates. Initialize also clears
 * the tracking lists and resets counters, flags and the static EveliusHunter flags, so it must run
 * before the run state is read. Armors, Potions, TastyFood, PoopFood and SpawnMonsters are exposed
 * directly, with no run copy.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Utilities;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Evelius
{
  /// <summary>
  /// Fields marked SerializeField are authored in the inspector. The private fields without it
  /// further down are runtime-only state that Initialize resets.
  /// </summary>
  [CreateAssetMenu(fileName = "EveliusSettings", menuName = "Lucky Tower/Evelius Settings", order = 00)]
  public class EveliusSettings : ScriptableObject
  {
    /// <summary>
    /// The slider limits inspector input to 0–10 for both the x and y components of this integer
    /// vector.
    /// </summary>
    [Header("General")][MinMaxSlider(0f, 10f)][SerializeField] private Vector2Int m_moodRange;
    [SerializeField] private bool m_dropEachFloor;
    /// <summary>
    /// This is an integer on a 0–100 scale, unlike the 0–1 float chances around it, so comparisons
    /// against it must use the same scale.
    /// </summary>
    [SerializeField] [Range(0, 100)] private int m_eveliusChance = 67;
    [SerializeField] [Range(0, 5)] private int m_maxSkipFloors = 3;
    /// <summary>
    /// Float chance clamped to 0–1 in the inspector.
    /// </summary>
    [SerializeField] [Range(0f, 1f)] private float m_anyMoodChance = 0.1f;
    [SerializeField] private float m_cloudSpeed = 2f;
    
    [Header("Probabilities")]
    [SerializeField] private float m_giveItemChance = 0.5f;
    [SerializeField] private float m_giveTaskChance = 0.35f;
    [SerializeField] private float m_smalltalkChance = 0.15f;
    /// <summary>
    /// No Range attribute applies here, so the inspector does not clamp these two dynamic chances.
    /// </summary>
    [SerializeField] private float m_smalltalkDynamicChance = 0.8f;
    [SerializeField] private float m_taskDynamicChance = 0.85f;

    [Header("Give Items")]
    [SerializeField] private int m_usefulChance = 20;
    /// <summary>
    /// Nothing outside the class reads these authored lists. UsefulItems and SillyItems return the
    /// run copies that Initialize builds from them.
    /// </summary>
    [SerializeField] private List<WeightedElement<PickupItem>> m_usefulItems = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_sillyItems = new List<WeightedElement<PickupItem>>();
    
    [Header("Item Lists")]
    [SerializeField] private List<WeightedElement<PickupItem>> m_demandItems = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_carryItems = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_hiddenItems = new List<WeightedElement<PickupItem>>();
    
    [Header("Food")]
    [SerializeField] private List<PickupItem> m_tastyFood = new List<PickupItem>();
    [SerializeField] private List<PickupItem> m_poopFood = new List<PickupItem>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_armors = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_potions = new List<WeightedElement<PickupItem>>();

    [Header("Food Now")]
    [SerializeField] private int m_burpDelay = 2;
    
    [Header("Spawn Monsters")]
    [SerializeField] [Range(1, 101)] private int m_monsterChance = 51;

    [Header("General")]
    [SerializeField] private List<WeightedElement<Character>> m_spawnMonsters = new List<WeightedElement<Character>>();
    
    [SerializeField] private float m_poisonDuration = 60f;
    [SerializeField] private float m_hourglassDuration = 60f;


    [Header("Special Items")]
    [SerializeField] private PickupItem m_bone;
    [SerializeField] private PickupItem m_hourglass;
    [SerializeField] private PickupItem m_antiPotion;
    [SerializeField] private PickupItem m_eyeball;
    [SerializeField] private GoldSack m_goldSack;
    [SerializeField] private PickupItem m_nullItem;

    [Header("Any Mood")]
    [SerializeField] private PickupItem m_regularChest;
    [SerializeField] private PickupItem m_evelliusChest;
    [SerializeField] private PickupItem m_honkHorn;

    [Header("Reward / Punish")]
    [SerializeField] private List<WeightedElement<PickupItem>> m_rewardGoodDrop = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_rewardGoodThrow = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_rewardBadDrop = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_rewardBadThrow = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_punishGoodThrow = new List<WeightedElement<PickupItem>>();
    [SerializeField] private List<WeightedElement<PickupItem>> m_punishBadThrow = new List<WeightedElement<PickupItem>>();
    
    [Header("Hunter")]
    [SerializeField] EveliusHunter m_hunterPrefab;
    
    [Header("Debug Settings")]
    [SerializeField] private EveliusDebugSettings m_debugSettings;
    
    // Tracking states
    private List<int> m_hubEventsRemoved = new List<int>();
    /// <summary>
    /// Initialize empties these index lists with Clear rather than replacing them. Any reference to
    /// them that a caller obtained earlier sees the reset.
    /// </summary>
    private List<int> m_smallTalkRemoved = new List<int>();
    private List<int> m_taskListRemoved = new List<int>();
    private List<int> m_badMoodRemoved = new List<int>();
    private List<int> m_anyMoodRemoved = new List<int>();
    /// <summary>
    /// Like the index lists, this list is cleared in place by Initialize.
    /// </summary>
    private List<ItemData> m_itemsTaken = new List<ItemData>();
    /// <summary>
    /// This is the authored template of three keys. After Initialize, HeadroomSmalltalkKeys holds a
    /// fresh copy ("outfit", "joke", "life"), so removing a key during a run leaves the template
    /// intact.
    /// </summary>
    private List<string> m_headroomKeys = new List<string>() { "outfit", "joke", "life" };
    /// <summary>
    /// It starts empty, so HeadroomSmalltalkKeys returns no keys until Initialize has run.
    /// </summary>
    private List<string> m_headroomKeysRun = new List<string>() { };
    /// <summary>
    /// All Run lists start empty, so reading UsefulItems, RewardGoodDrop and the rest before
    /// Initialize yields empty lists.
    /// </summary>
    private List<WeightedElement<PickupItem>> m_usefulRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_sillyRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_demandItemRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_carryRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_hiddenItemsRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_rewardGoodDropRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_rewardGoodThrowRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_rewardBadDropRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_rewardBadThrowRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_punishGoodThrowRun = new List<WeightedElement<PickupItem>>();
    private List<WeightedElement<PickupItem>> m_punishBadThrowRun = new List<WeightedElement<PickupItem>>();
    /// <summary>
    /// The field default is false, but Initialize sets it to true, so after a reset it begins true.
    /// </summary>
    private bool m_freePass;
    private bool m_firstEncounter = true;
    private bool m_firstBad = true;
    /// <summary>
    /// Initialize does not reset m_killMore, m_diarrhea or m_targetKills. Their values carry over
    /// between runs unless a caller sets them.
    /// </summary>
    private bool m_killMore;
    private bool m_diarrhea;
    private bool m_huntPlayer = false;
    
    /// <summary>
    /// Both counters are set back to 0 by Initialize.
    /// </summary>
    private int m_skipCount;
    private int m_attackCount;
    private int m_targetKills;
    
    /// <summary>
    /// Initialize clears this to null.
    /// </summary>
    private PickupItem m_demandedItem;

    /// <summary>
    /// It defaults to None, the first enum member, and Initialize sets it back to None.
    /// </summary>
    private ReturnTypes m_returnType;

    public enum ReturnTypes
    {
      None,
      DemandItem,
      DemandFood,
      CarryItem,
      HiddenItem,
      PoisonPlayer,
      KillEnemies,
      Nude,
      Hourglass,
    }
    
    /// <summary>
    /// Setters on serialized fields such as this one, CloudSpeed and EveliusChance change the
    /// asset's in-memory value, and Initialize does not restore those values.
    /// </summary>
    public bool DropEachFloor
    {
      get { return m_dropEachFloor;  }
      set { m_dropEachFloor = value; }
    }
    
    public Vector2Int MoodRange { get { return m_moodRange; } set { m_moodRange = value; } }
    public EveliusHunter HunterPrefab { get { return m_hunterPrefab; } set { m_hunterPrefab = value; } }
    public int AttackCount { get { return m_attackCount; } set { m_attackCount = value; } }
    public bool FreePass { get { return m_freePass; } set { m_freePass = value; } }
    public bool FirstEncounter { get { return m_firstEncounter; } set { m_firstEncounter = value; } }
    public bool FirstBad { get { return m_firstBad; } set { m_firstBad = value; } }
    public ReturnTypes ReturnType { get { return m_returnType; } set { m_returnType = value; } }
    public float CloudSpeed
    {
      get { return m_cloudSpeed; }
      set { m_cloudSpeed = value; }
    }
    
    public int TargetKills { get { return m_targetKills; } set { m_targetKills = value; } }
    public bool KillMore { get { return m_killMore; } set { m_killMore = value; } }
    public int BurpDelay { get { return m_burpDelay; } set { m_burpDelay = value; } }
    public bool Diarrhea { get { return m_diarrhea; } set { m_diarrhea = value; } }
    
    /// <summary>
    /// The getter returns the run copy built by Initialize, not the m_headroomKeys template.
    /// </summary>
    public List<string> HeadroomSmalltalkKeys
    {
      get { return m_headroomKeysRun; }
      set { m_headroomKeysRun = value; }
    }
    
    public int EveliusChance { get { return m_eveliusChance; } set { m_eveliusChance = value; } }
    public int MaxSkipFloors { get { return m_maxSkipFloors; } set { m_maxSkipFloors = value; } }
    public int SkipCount { get { return m_skipCount; } set { m_skipCount = value; } }
    public float AnyMoodChance { get { return m_anyMoodChance; } set { m_anyMoodChance = value; } }
    public float GiveItemChance { get { return m_giveItemChance; } set { m_giveItemChance = value; } }
    public float GiveTaskChance { get { return m_giveTaskChance; } set { m_giveTaskChance = value; } }
    public float SmalltalkChance { get { return m_smalltalkChance; } set { m_smalltalkChance = value; } }
    public float TaskDynamicChance { get { return m_taskDynamicChance; } set { m_taskDynamicChance = value; } }
    public float SmalltalkDynamicChance { get { return m_smalltalkDynamicChance; } set { m_smalltalkDynamicChance = value; } }
    public int UsefulChance { get { return m_usefulChance; } set { m_usefulChance = value; } }
    /// <summary>
    /// These properties deliberately return the Run lists, not the serialized templates their names
    /// match. Assigning through them replaces only the run copy.
    /// </summary>
    public List<WeightedElement<PickupItem>> UsefulItems { get { return m_usefulRun; } set { m_usefulRun = value; } }
    public List<WeightedElement<PickupItem>> SillyItems { get { return m_sillyRun; } set { m_sillyRun = value; } }
    /// <summary>
    /// Unlike its neighbours, this returns the authored m_armors list itself.
    /// </summary>
    public List<WeightedElement<PickupItem>> Armors { get { return m_armors; } set { m_armors = value; } }
    public List<WeightedElement<PickupItem>> DemandItems { get { return m_demandItemRun; } set { m_demandItemRun = value; } }
    public List<WeightedElement<PickupItem>> CarryItems { get { return m_carryRun; } set { m_carryRun = value; } }
    public List<WeightedElement<PickupItem>> HiddenItems { get { return m_hiddenItemsRun; } set { m_hiddenItemsRun = value; } }
    public List<PickupItem> TastyFood { get { return m_tastyFood; } set { m_tastyFood = value; } }
    public List<PickupItem> PoopFood { get { return m_poopFood; } set { m_poopFood = value; } }
    public List<WeightedElement<PickupItem>> RewardGoodDrop { get { return m_rewardGoodDropRun; } set { m_rewardGoodDropRun = value; } }
    public List<WeightedElement<PickupItem>> RewardGoodThrow { get { return m_rewardGoodThrowRun; } set { m_rewardGoodThrowRun = value; } }
    public List<WeightedElement<PickupItem>> RewardBadDrop { get { return m_rewardBadDropRun; } set { m_rewardBadDropRun = value; } }
    public List<WeightedElement<PickupItem>> RewardBadThrow { get { return m_rewardBadThrowRun; } set { m_rewardBadThrowRun = value; } }
    public List<WeightedElement<PickupItem>> PunishGoodThrow { get { return m_punishGoodThrowRun; } set { m_punishGoodThrowRun = value; } }
    public List<WeightedElement<PickupItem>> PunishBadThrow { get { return m_punishBadThrowRun; } set { m_punishBadThrowRun = value; } }
    public List<WeightedElement<PickupItem>> Potions { get { return m_potions; } set { m_potions = value; } }
    
    public int MonsterChance { get { return m_monsterChance; } set { m_monsterChance = value; } }
    public List<WeightedElement<Character>> SpawnMonsters { get { return m_spawnMonsters; } set { m_spawnMonsters = value; } }
    public float PoisonDuration { get { return m_poisonDuration; } set { m_poisonDuration = value; } }
    public float HourglassDuration { get { return m_hourglassDuration; } set { m_hourglassDuration = value; } }
    public PickupItem AntiPotion { get { return m_antiPotion; } set { m_antiPotion = value; } }
    
    public bool HuntPlayer { get { return m_huntPlayer; } set { m_huntPlayer = value; } }
    public PickupItem DemandedItem { get { return m_demandedItem; } set { m_demandedItem = value; } }
    public PickupItem Eyeball { get { return m_eyeball; } set { m_eyeball = value; } }
    public PickupItem Bone { get { return m_bone; } set { m_bone = value; } }
    public PickupItem Hourglass { get { return m_hourglass; } set { m_hourglass = value; } }
    public GoldSack GoldSack { get { return m_goldSack; } set { m_goldSack = value; } }
    public PickupItem NullItem { get { return m_nullItem; } set { m_nullItem = value; } }
    public PickupItem RegularChest { get { return m_regularChest; } set { m_regularChest = value; } }
    public PickupItem EvelliusChest { get { return m_evelliusChest; } set { m_evelliusChest = value; } }
    public PickupItem HonkHorn { get { return m_honkHorn; } set { m_honkHorn = value; } }
    
    /// <summary>
    /// These setters replace the backing list. Initialize calls Clear on whatever list is assigned,
    /// so assigning null here makes Initialize throw a NullReferenceException.
    /// </summary>
    public List<int> HubEventsRemoved { get { return m_hubEventsRemoved; } set { m_hubEventsRemoved = value; } }
    public List<int> SmallTalkRemoved { get { return m_smallTalkRemoved; } set { m_smallTalkRemoved = value; } }
    public List<int> TaskRemoved { get { return m_taskListRemoved; } set { m_taskListRemoved = value; } }
    public List<int> BadMoodRemoved { get { return m_badMoodRemoved; } set { m_badMoodRemoved = value; } }
    public List<int> AnyMoodRemoved { get { return m_anyMoodRemoved; } set { m_anyMoodRemoved = value; } }
    public List<ItemData> ItemsTaken { get { return m_itemsTaken; } set { m_itemsTaken = value; } }
    
    public EveliusDebugSettings DebugSettings { get { return m_debugSettings; } set { m_debugSettings = value; } }
    /// <summary>
    /// Resets per-run state in a fixed order: clear the tracking lists, replace the run lists with
    /// fresh copies of the templates, reset the counters, flags and demanded item, then reset the
    /// static hunter flags. Serialized tuning values, the directly exposed lists, KillMore,
    /// Diarrhea and TargetKills are left as they are.
    /// </summary>
    public void Initialize()
    {
        // Each list is cleared in place rather than reallocated, so the list objects stay the
        // same.
        SmallTalkRemoved.Clear();
        TaskRemoved.Clear();
        BadMoodRemoved.Clear();
        AnyMoodRemoved.Clear();
        ItemsTaken.Clear();
        HubEventsRemoved.Clear();
        
        // Each copy is a new list holding the same element references. Later adds and removes on
        // the copy leave the template list unchanged.
        UsefulItems = new List<WeightedElement<PickupItem>>(m_usefulItems);
        SillyItems = new List<WeightedElement<PickupItem>>(m_sillyItems);
        DemandItems = new List<WeightedElement<PickupItem>>(m_demandItems);
        CarryItems = new List<WeightedElement<PickupItem>>(m_carryItems);
        HiddenItems = new List<WeightedElement<PickupItem>>(m_hiddenItems);
        // The headroom keys are restored to the full three-key template here.
        HeadroomSmalltalkKeys = new List<string>(m_headroomKeys);
        RewardGoodDrop = new List<WeightedElement<PickupItem>>(m_rewardGoodDrop);
        RewardGoodThrow = new List<WeightedElement<PickupItem>>(m_rewardGoodThrow);
        RewardBadDrop = new List<WeightedElement<PickupItem>>(m_rewardBadDrop);
        RewardBadThrow = new List<WeightedElement<PickupItem>>(m_rewardBadThrow);
        PunishGoodThrow = new List<WeightedElement<PickupItem>>(m_punishGoodThrow);
        PunishBadThrow = new List<WeightedElement<PickupItem>>(m_punishBadThrow);
        
        AttackCount = 0;
        SkipCount = 0;
        // This overrides the field's false default, so every run after Initialize starts with
        // FreePass set.
        FreePass = true;
        FirstEncounter = true;
        ReturnType = ReturnTypes.None;
        DemandedItem = null;
        HuntPlayer = false;
        FirstBad = true;
        
        // These are static members of EveliusHunter, shared by all instances, so this resets them
        // for every hunter and not just one object.
        EveliusHunter.OnTheHunt = false;
        EveliusHunter.HunterDead = false;
    }
  }
}
