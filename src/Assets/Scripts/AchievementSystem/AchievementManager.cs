/*
 * Tracks game events and turns them into platform achievements. AchievementManager is a persistent
 * singleton that loads saved achievement data and registers a fixed list of bool and counter
 * achievements. For each achievement not yet achieved, it builds a tracker from the achievement's
 * tracker type by reflection. Game code calls the public Track methods, and each one is forwarded
 * by name to every tracker class that declares a matching method. A tracker decides when its goal
 * is met and calls ConfirmAchievementProgress. BoolAchievement then unlocks at once, while
 * IntAchievement adds the progress to a platform stat and, on Steam, unlocks when the stat reaches
 * its configured maximum.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LuckyTower;
using LuckyTower.Combat;
using Steamworks;
using UnityEngine;
using LuckyTower.RoomGeneration;
using LuckyTower.CharacterSystem;
using static LuckyTower.LocaDatabase;
using static LuckyTower.CharacterSystem.CharacterStats;

/// <summary>
/// Singleton MonoBehaviour that owns the achievements and their trackers and fans every tracking
/// call out to the trackers; the tracker list is only filled by Initialize, so Track calls made
/// before Awake reach no tracker.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Every registered achievement, in registration order; trackers are created only for entries
    /// whose Achieved flag is false when Initialize runs.
    /// </summary>
    private List<AbstractAchievement> m_achievements             = new List<AbstractAchievement>();
    /// <summary>
    /// Live trackers that receive Track calls, including the two dummy trackers that are always
    /// appended after the achievement-bound ones.
    /// </summary>
    private List<AchievementTracker>  m_achievementTrackers      = new List<AchievementTracker>();
    /// <summary>
    /// Loaded once in Initialize and handed by reference to every achievement-bound tracker.
    /// </summary>
    private AchievementData           m_achievementData;

    private static AchievementManager m_instance;
    /// <summary>
    /// Falls back to searching the scene when no instance registered itself in Awake; it returns
    /// null after a warning when none exists, so callers must handle a null result.
    /// </summary>
    public static AchievementManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<AchievementManager>();
                if (m_instance == null)
                {
                    Debug.LogWarning(
                        "No AchievementManager available, but you're trying to access it... Look at your Disable/Destroy methods.");
                    return null;
                }

                // A manager found this way is also kept across scene loads, the same as one that
                // registered in Awake.
                DontDestroyOnLoad(m_instance.gameObject);
            }

            return m_instance;
        }
        private set => m_instance = value;
    }

    #region Initialization

    /// <summary>
    /// The first instance claims the singleton and survives scene loads; any later instance
    /// destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (m_instance != this)
        {
            Destroy(gameObject);
        }

        Initialize();
    }

    /// <summary>
    /// Order matters: the data must be loaded before trackers are built because each tracker
    /// receives it, and achievements must exist before trackers because trackers are created from
    /// their tracker types.
    /// </summary>
    private void Initialize()
    {
        m_achievementData = AchievementData.Load();

        CreateAndAddAchievements();
        CreateAndAddAchievementTrackers();
    }

    /// <summary>
    /// The achievement constructors run Initialize themselves, so an IntAchievement has already
    /// read its stat by the time it is added here.
    /// </summary>
    private void CreateAndAddAchievements()
    {
        // Name must match achievement name in Steam and Epic
        m_achievements.Add(new BoolAchievement("Inevitable", typeof(InevitableAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Getting somewhere", typeof(GettingSomewhereAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Mostly moist moss", typeof(MostlyMoistMossAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Ominous Atmosphere", typeof(OminousAtmosphereAchievementTracker)));
        m_achievements.Add(new BoolAchievement("No fear of heights", typeof(NoFearOfHeightsAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Lucky Tower", typeof(LuckyTowerAchievementTracker)));
        // The third argument of an IntAchievement is the platform stat name its counter reads and
        // writes, here "Escapes", which is separate from the achievement name.
        m_achievements.Add(new IntAchievement("Lucky Towers", typeof(LuckyTowersAchievementTracker), "Escapes"));
        m_achievements.Add(new BoolAchievement("The long way", typeof(TheLongWayAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Looper", typeof(LooperAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Monster Schmonster", typeof(MonsterSchmonsterAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Buying in", typeof(BuyingInAchievementTracker)));
        m_achievements.Add(new BoolAchievement("The chosen one", typeof(TheChosenOneAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Something a little bit stronger", typeof(SomethingStrongerAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Lucky Tower Ultimate", typeof(LuckyTowerUltimateAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Kill yourself", typeof(KillYourselfAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Speedrun", typeof(SpeedrunAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Pacifist", typeof(PacifistAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Not a pet", typeof(NotAPetAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Witch burning is off", typeof(WitchBurningAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Free as foretold", typeof(FreeAsForetoldAchievementTracker)));
        m_achievements.Add(new BoolAchievement("The more the merrier", typeof(TheMoreTheMerrierAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Sacrifices need to be made", typeof(SacrificesAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Avenger", typeof(AvengerAchievementTracker)));
        m_achievements.Add(new IntAchievement("Slashy, Slashy!", typeof(SlashySlashyAchievementTracker), "Kills"));
        m_achievements.Add(new IntAchievement("Everything's a weapon", typeof(EverythingsAWeaponAchievementTracker), "KillingWeapons"));
        m_achievements.Add(new BoolAchievement("Sending a message", typeof(SendingAMessageAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Big breakfast", typeof(BigBreakfastAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Dance, don't fight!", typeof(DanceDontFightAchievementTracker)));
        m_achievements.Add(new BoolAchievement("It's all skill", typeof(ItsAllSkillAchievementTracker)));
        m_achievements.Add(new BoolAchievement("The last shuffle", typeof(TheLastShuffleAchievementTracker)));
        m_achievements.Add(new IntAchievement("Riddle master", typeof(RiddleMasterAchievementTracker), "Riddles"));
        m_achievements.Add(new BoolAchievement("Riddle blaster", typeof(RiddleBlasterAchievementTracker)));
        m_achievements.Add(new BoolAchievement("The tower has a new master", typeof(NewMasterAchievementTracker)));
        m_achievements.Add(new BoolAchievement("A well-spoken ape", typeof(WellSpokenApeAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Red Herring", typeof(RedHerringAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Shiny!", typeof(ShinyAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Powder kegs are dangerous", typeof(PowderKegsAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Raider of the Lucky Tower", typeof(RaiderAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Bathroom break", typeof(BathroomBreakAchievementTracker)));
        m_achievements.Add(new BoolAchievement("True friend", typeof(TrueFriendAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Home Sweet Home", typeof(HomeSweetHomeAchievementTracker)));
        m_achievements.Add(new BoolAchievement("A worthy keep", typeof(WorthyKeepAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Loaded", typeof(LoadedAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Bounty hunter", typeof(BountyHunterAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Mutabor", typeof(MutaborAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Meet your broom", typeof(MeetYourBroomAchievementTracker)));
        m_achievements.Add(new IntAchievement("Master brewer", typeof(MasterBrewerAchievementTracker), "Potions"));
        m_achievements.Add(new BoolAchievement("Assassin", typeof(AssassinAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Midas", typeof(MidasAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Welcome back", typeof(WelcomeBackAchievementTracker)));
        m_achievements.Add(new IntAchievement("Gourmet", typeof(GourmetAchievementTracker), "Food"));
        m_achievements.Add(new BoolAchievement("Wish in a bottle", typeof(WishInABottleAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Not an elephant", typeof(NotAnElephantAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Weird flex", typeof(WeirdFlexAchievementTracker)));
        m_achievements.Add(new BoolAchievement("I lift!", typeof(LiftAchievementTracker)));
        m_achievements.Add(new BoolAchievement("Locky Tower", typeof(LockyTowerAchievementTracker)));
    }

    /// <summary>
    /// An achievement already achieved at startup gets no tracker, so its events are never examined
    /// again for the rest of the session.
    /// </summary>
    private void CreateAndAddAchievementTrackers()
    {
        foreach (var achievement in m_achievements)
        {
            if (!achievement.Achieved)
            {
                // Activator.CreateInstance needs a public parameterless constructor, and the cast
                // throws if the type does not derive from AchievementTracker.
                var achievementTracker = (AchievementTracker)Activator.CreateInstance(achievement.AchievementTrackerType);
                achievementTracker.Achievement = achievement;
                achievementTracker.AchievementData = m_achievementData;
                // Initialize runs only after Achievement and AchievementData are assigned, so
                // overrides may use both.
                achievementTracker.Initialize();
                m_achievementTrackers.Add(achievementTracker);
            }
        }
        // The dummy trackers get no Achievement or data. They are added regardless of achievement
        // state and act only through their Track overrides, for example by keeping the player's
        // per-run kill counters.
        var EnemiesDeathTracker = new EnemyDeathDummyAchievementTracker();
        EnemiesDeathTracker.Initialize();
        m_achievementTrackers.Add(EnemiesDeathTracker);
        var loggingTracker = new LoggingDummyAchievementTracker();
        loggingTracker.Initialize();
        m_achievementTrackers.Add(loggingTracker);
    }

    #endregion

    #region Achievements Tracking
    /// <summary>
    /// GetMethod with DeclaredOnly finds only methods declared on the tracker's own class, so a
    /// tracker that overrides nothing for this event is skipped instead of running the empty base
    /// method. Example: TrackNewRun(3, 42) becomes a call with "TrackNewRun" and [3, 42], and
    /// EnemyDeathDummyAchievementTracker, which declares TrackNewRun, receives those two arguments
    /// while other trackers are passed over.
    /// </summary>
    private void HandleTrackingCall(string methodName, params object[] parameters)
    {
        foreach (var tracker in m_achievementTrackers)
        {
            try
            {
                // A declared overload with the same name makes the lookup ambiguous and throws,
                // which is caught below for that tracker only.
                var method = tracker.GetType().GetMethod(methodName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    // The boxed parameters must match the override's parameter count, order and
                    // types, otherwise Invoke throws.
                    method.Invoke(tracker, parameters);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the loop continues, so one failing tracker does not
                // stop the rest from receiving the event.
                DebugX.LogError($"TELL GALNEFEN: ERROR TRACKING '{methodName}' FOR TRACKER '{tracker}': {e.Message}");
                DebugX.LogError(e.StackTrace);
            }
        }
    }
    /// <summary>
    /// Every wrapper passes nameof of its own name, so a tracker method must carry exactly this
    /// name and take the arguments in this order to be found and invoked.
    /// </summary>
    public void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource) => HandleTrackingCall(nameof(TrackDeath), character, damagable, damageSource);
    /// <summary>
    /// Uses the fully qualified Characters type, which the base tracker signatures reach through
    /// the static import of LocaDatabase.
    /// </summary>
    public void TrackEscape(float time, global::LuckyTower.LocaDatabase.Characters playerCharacterName, List<global::LuckyTower.LocaDatabase.Characters> companions, Equipment currentEquipment) => HandleTrackingCall(nameof(TrackEscape), time, playerCharacterName, companions, currentEquipment);
    public void TrackRunFail(float time) => HandleTrackingCall(nameof(TrackRunFail), time);
    public void TrackNewRun(int runCounter, int seed) => HandleTrackingCall(nameof(TrackNewRun), runCounter, seed);
    public void TrackCitizenship() => HandleTrackingCall(nameof(TrackCitizenship));
    public void TrackProphecy() => HandleTrackingCall(nameof(TrackProphecy));
    public void TrackUniquePotion() => HandleTrackingCall(nameof(TrackUniquePotion));
    public void TrackAnyTrueEnding() => HandleTrackingCall(nameof(TrackAnyTrueEnding));
    public void TrackLiberate(global::LuckyTower.LocaDatabase.Characters characterName) => HandleTrackingCall(nameof(TrackLiberate), characterName);
    public void TrackEnterTavern(int friendsCount) => HandleTrackingCall(nameof(TrackEnterTavern), friendsCount);
    public void TrackSleeper(int eatenObjectCount) => HandleTrackingCall(nameof(TrackSleeper), eatenObjectCount);
    public void TrackMonsterBand() => HandleTrackingCall(nameof(TrackMonsterBand));
    public void TrackCupWin() => HandleTrackingCall(nameof(TrackCupWin));
    public void TrackRiddleWin(string riddleName) => HandleTrackingCall(nameof(TrackRiddleWin), riddleName);
    public void TrackBestMonkey() => HandleTrackingCall(nameof(TrackBestMonkey));
    public void TrackPickup(PickupItem item) => HandleTrackingCall(nameof(TrackPickup), item);
    public void TrackEquip(Equipment currentEquipment) => HandleTrackingCall(nameof(TrackEquip), currentEquipment);
    public void TrackTowerExplosion() => HandleTrackingCall(nameof(TrackTowerExplosion));
    public void TrackEnterRoom(Room currentRoom, Room newRoom, Equipment currentEquipment) => HandleTrackingCall(nameof(TrackEnterRoom), currentRoom, newRoom, currentEquipment);
    public void TrackItemSpawnPedestal(PickupItem pedestalItem1, PickupItem pedestalItem2) => HandleTrackingCall(nameof(TrackItemSpawnPedestal), pedestalItem1, pedestalItem2);
    public void TrackBathroom() => HandleTrackingCall(nameof(TrackBathroom));
    public void TrackSavedHubertsFamily() => HandleTrackingCall(nameof(TrackSavedHubertsFamily));
    public void TrackVillageBank(int currentGold) => HandleTrackingCall(nameof(TrackVillageBank), currentGold);
    public void TrackVillageHouse(int houseLevel) => HandleTrackingCall(nameof(TrackVillageHouse), houseLevel);
    public void TrackBounty() => HandleTrackingCall(nameof(TrackBounty));
    public void TrackTransformation(CharacterTypes characterType, GameObject transformationResult) => HandleTrackingCall(nameof(TrackTransformation), characterType, transformationResult);
    public void TrackBrew(PickupItem potion) => HandleTrackingCall(nameof(TrackBrew), potion);
    public void TrackAddItemStatus(Status status) => HandleTrackingCall(nameof(TrackAddItemStatus), status);
    public void TrackEat(PickupItem item) => HandleTrackingCall(nameof(TrackEat), item);
    public void TrackRebirth() => HandleTrackingCall(nameof(TrackRebirth));
    public void TrackEveliusDeath() => HandleTrackingCall(nameof(TrackEveliusDeath));
    #endregion

    #region Editor Debug
    /// <summary>
    /// Replaces the stored data with a freshly reset copy and clears each achievement's state;
    /// trackers built earlier are left in place.
    /// </summary>
    private void ResetAllAchievementsAndStats()
    {
        m_achievementData = AchievementData.Reset();

        foreach (var achievement in m_achievements)
        {
            achievement.ResetAchievement();
        }
    }
    #endregion
}

#region Achievement Trackers

/// <summary>
/// Base for per-achievement listeners. A subclass overrides only the Track methods it cares about,
/// and only those overrides are ever invoked by the manager.
/// </summary>
public class AchievementTracker
{
    protected AbstractAchievement m_achievement;
    protected AchievementData m_achievementData;

    public AbstractAchievement Achievement {
        get => m_achievement;
        set => m_achievement = value;
    }

    public AchievementData AchievementData {
        get => m_achievementData;
        set => m_achievementData = value;
    }

    public virtual void Initialize() {}
    /// <summary>
    /// Uses the default progress of 1, so for an IntAchievement each call adds one to its stat.
    /// </summary>
    protected void ConfirmAchievementProgress() => m_achievement.ConfirmAchievement();

    #region OVERWRITE ME
    public virtual void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource) { }
    public virtual void TrackEscape(float time, Characters playerCharacterName, List<Characters> companions, Equipment currentEquipment) { }
    public virtual void TrackRunFail(float time) { }
    public virtual void TrackNewRun(int runCounter, int seed) { }
    public virtual void TrackCitizenship() { }
    public virtual void TrackProphecy() { }
    public virtual void TrackUniquePotion() { }
    public virtual void TrackAnyTrueEnding() { }
    public virtual void TrackLiberate(Characters characterName) { }
    public virtual void TrackEnterTavern(int friendsCount) { }
    public virtual void TrackSleeper(int eatenObjectCount) { }
    public virtual void TrackMonsterBand() { }
    public virtual void TrackCupWin() { }
    public virtual void TrackRiddleWin(string riddleName) { }
    public virtual void TrackBestMonkey() { }
    public virtual void TrackPickup(PickupItem item) { }
    public virtual void TrackEquip(Equipment currentEquipment) { }
    public virtual void TrackTowerExplosion() { }
    public virtual void TrackEnterRoom(Room currentRoom, Room newRoom, Equipment currentEquipment) { }
    public virtual void TrackItemSpawnPedestal(PickupItem pedestalItem1, PickupItem pedestalItem2) { }
    public virtual void TrackBathroom() { }
    public virtual void TrackSavedHubertsFamily() { }
    public virtual void TrackVillageBank(int currentGold) { }
    public virtual void TrackVillageHouse(int houseLevel) { }
    public virtual void TrackBounty() { }
    public virtual void TrackTransformation(CharacterTypes characterType, GameObject transformationResult) { }
    public virtual void TrackBrew(PickupItem potion) { }
    public virtual void TrackAddItemStatus(Status status) { }
    public virtual void TrackEat(PickupItem item) { }
    public virtual void TrackRebirth() { }
    public virtual void TrackEveliusDeath() { }
    #endregion

    #region HELPERS
    /// <summary>
    /// Returns false for a null source, a source whose instigator is not a character, or a source
    /// with no damaging character; only then does it compare the attacker's character type.
    /// </summary>
    protected bool KilledByCharacterType(IDamageSource damageSource, CharacterTypes characterType)
    {
        if (damageSource == null
            || damageSource.DamageInstigator != IDamageSource.DamageInstigators.Character
            || damageSource.DamagingCharacter == null)
        {
            return false;
        }

        return damageSource.DamagingCharacter.Stats.CharacterType == characterType;
    }

    /// <summary>
    /// Null counts as not an enemy; only the Sleeper, Bat and Evelius damagable types count as
    /// enemies.
    /// </summary>
    protected bool IsDamagableEnemy(Damagable damagable)
    {
        if (damagable == null)
        {
            return false;
        }

        return damagable.DamagableType == Damagable.DamagableTypes.Sleeper
               || damagable.DamagableType == Damagable.DamagableTypes.Bat
               || damagable.DamagableType == Damagable.DamagableTypes.Evelius;
    }
    #endregion
}

/// <summary>
/// Achievement that unlocks on its first confirmation; its constructor stores the name and tracker
/// type and then runs Initialize.
/// </summary>
public class BoolAchievement : AbstractAchievement
{
    public BoolAchievement(string name, Type achievementTrackerType)
    {
        m_achievementName = name;
        m_achievementTrackerType = achievementTrackerType;
        Initialize();
    }

    /// <summary>
    /// The progress argument is ignored, and once achieved, later calls return before reaching the
    /// platform, so each unlock is sent at most once per session.
    /// </summary>
    public override void ConfirmAchievement(int progress = 1)
    {
        if (m_achieved)
        {
            return;
        }

        // The flag is set before the platform check, so with no PlatformManager the achievement is
        // still marked achieved for the session and nothing is sent.
        m_achieved = true;
        DebugX.Log("NEW ACHIEVEMENT: " + m_achievementName + " was achieved!");

        if (PlatformManager.Instance == null)
        {
            return;
        }

        switch (PlatformManager.Instance.Platform)
        {
            case PlatformManager.PlatformType.Steam:
                SteamUserStats.SetAchievement(m_achievementName);
                // SetAchievement changes Steam's local state, and StoreStats uploads it.
                SteamUserStats.StoreStats();
                break;
            case PlatformManager.PlatformType.Epic:
                // Platform values other than Steam and Epic fall through the switch and award
                // nothing.
                EpicManager.Instance.AwardAchievement(m_achievementName);
                break;
        }
    }
}

/// <summary>
/// Always-present tracker that keeps the player's per-run enemy death counters in player stats.
/// </summary>
public class EnemyDeathDummyAchievementTracker : AchievementTracker
{
    #region OVERWRITE ME
    public override void Initialize() { }
    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource)
    {
        // Only characters whose type is Enemy are counted; null characters are ignored.
        if (character == null || character.Stats.CharacterType != CharacterTypes.Enemy)
        {
            return;
        }

        // KillCount rises only when the enemy's last damage came from the current player's
        // equipped weapon GameObject, while DeadEnemyCount below counts every enemy death.
        if (character.Stats.LastDamageReceivedFrom != null
            && character.Stats.LastDamageReceivedFrom == Player.CurrentPlayer.Stats.CurrentWeapon.gameObject)
        {
            GameManager.Instance.Player.Stats.KillCount++;
        }

        GameManager.Instance.Player.Stats.DeadEnemyCount++;
    }
    /// <summary>
    /// Both counters are zeroed at the start of each run, so they always describe the current run
    /// only.
    /// </summary>
    public override void TrackNewRun(int runCounter, int seed)
    {
        GameManager.Instance.Player.Stats.KillCount = 0;
        GameManager.Instance.Player.Stats.DeadEnemyCount = 0;
    }
    #endregion
}

/// <summary>
/// Achievement backed by a numeric platform stat that grows with each confirmation.
/// </summary>
public class IntAchievement : AbstractAchievement
{
    /// <summary>
    /// Local mirror of the platform stat; it is refreshed from the platform before each increment.
    /// </summary>
    private int m_counter;
    private string m_statName;

    public int Counter {
        get => m_counter;
        set => m_counter = value;
    }

    public string StatName {
        get => m_statName;
        set => m_statName = value;
    }

    public IntAchievement(string name, Type achievementTrackerType, string statName)
    {
        m_achievementName = name;
        m_achievementTrackerType = achievementTrackerType;
        m_statName = statName;
        Initialize();
    }

    /// <summary>
    /// The base setup runs first; the counter is then read from Steam only when SteamManager is
    /// initialized and otherwise stays at 0.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (SteamManager.Initialized)
        {
            SteamUserStats.GetStat(m_statName, out m_counter);
        }
    }

    /// <summary>
    /// Unlike BoolAchievement, nothing is marked here; on Steam the achieved flag is set only once
    /// the stat reaches its maximum.
    /// </summary>
    public override void ConfirmAchievement(int progress = 1)
    {
        if (m_achieved)
        {
            return;
        }

        if (PlatformManager.Instance == null)
        {
            return;
        }

        switch (PlatformManager.Instance.Platform)
        {
            case PlatformManager.PlatformType.Steam:
                ConfirmSteamAchievement(progress);
                break;
            case PlatformManager.PlatformType.Epic:
                ConfirmEpicAchievement(progress);
                break;
        }
    }

    /// <summary>
    /// Re-reading the stat before adding keeps the count based on the platform value rather than
    /// the cached one. Example: the stat is 4 and progress is 1, so 5 is stored; if the progress
    /// limits give a max of 5, then 5 &gt;= 5 and the achievement unlocks.
    /// </summary>
    private void ConfirmSteamAchievement(int progress)
    {
        // Get current stat
        SteamUserStats.GetStat(m_statName, out m_counter);
        m_counter += progress;
        // Set stat at current + progress
        SteamUserStats.SetStat(m_statName, m_counter);
        SteamUserStats.StoreStats();
        // Get min and max of the stat
        SteamUserStats.GetAchievementProgressLimits(m_achievementName, out int min, out int max);
        // If current stat is at max
        if (m_counter >= max)
        {
            m_achieved = true;
            DebugX.Log("NEW ACHIEVEMENT: " + m_achievementName + " was achieved!");
            // Unlock achievement
            SteamUserStats.SetAchievement(m_achievementName);
            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// Reads the stat asynchronously, adds the progress and writes it back; this path sets no
    /// achieved flag and unlocks nothing itself.
    /// </summary>
    private async void ConfirmEpicAchievement(int progress)
    {
        // The awaited stat value is cast to int before the progress is added.
        m_counter = (int)await EpicManager.Instance.GetStat(m_statName);
        m_counter += progress;
        EpicManager.Instance.SetStat(m_statName, m_counter);
    }

    /// <summary>
    /// The local counter is always cleared; with no PlatformManager the method returns right after
    /// that, before the Steam stat or base reset is touched.
    /// </summary>
    public override void ResetAchievement()
    {
        m_counter = 0;

        if (PlatformManager.Instance == null)
        {
            return;
        }

        if (PlatformManager.Instance.Platform == PlatformManager.PlatformType.Steam)
        {
            // On Steam the platform stat is set back to zero before the base reset runs.
            SteamUserStats.SetStat(m_statName, 0);
        }

        base.ResetAchievement();
    }
}
#endregion
