/*
 * Holds the village's persistent progress as one MessagePack object: counters, one-time story and
 * dialogue flags, end-screen and mood state, and collections of items, monsters and companion
 * data. Items on the ground and items the player carries are kept as ItemData records, which
 * ItemData.GetData fills from scene objects and ItemData.SpawnItem turns back into objects. Save
 * hands the whole object to FileReadWrite.WriteBinaryFile with FilePaths.VillageData as the
 * target. Print writes a readable dump of the state to the debug log.
 */
using LuckyTower.CharacterSystem;
using MessagePack;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LuckyTower.Village
{
    /// <summary>
    /// Keys are property names, so every public property here, including the collection ones, is
    /// part of the saved format, and renaming one changes its key.
    /// </summary>
    [MessagePackObject(true)]
    public class VillageData
    {
        /// <summary>
        /// Integer counters and amounts, all 0 on a new instance.
        /// </summary>
        private int m_spawnIndex;
        private int m_coinsMayor;
        private int m_coinsBank;
        private int m_monstersKilled;
        private int m_hubertGold;
        private int m_houseLevel;
        /// <summary>
        /// Changed here only through its setter or through IncreaseMaximumInvincibleCharacters.
        /// </summary>
        private int m_maximumInvincibleCharacters;
        /// <summary>
        /// Flags, all false on a new instance; this class never sets any of them, so each one's
        /// meaning comes from the code that reads and writes it.
        /// </summary>
        private bool m_houseOpened;
        private bool m_interestPayed;
        private bool m_alvaSavedRun;
        private bool m_sobuSavedRun;
        private bool m_hubertSavedRun;
        private bool m_hubertHappyRun;
        private bool m_hubertSaved;
        private bool m_hubertsHealed;
        private bool m_firstVillage;
        private bool m_firstTavern;
        private bool m_firstMayor;
        private bool m_firstFortune;
        private bool m_firstThrone;
        private bool m_bankAccount;
        private bool m_bankIntroEnd;
        private bool m_barberFirst;
        private bool m_spawnMonster;
        private bool m_citizen;
        private bool m_sobu;
        private bool m_sobuTavern;
        private bool m_king;
        private bool m_alva;
        private bool m_alvaTavern;
        private bool m_secondAlva;
        private bool m_alvaPotion;
        private bool m_alvaDisbelieve;
        private bool m_alvaRecipe;
        private bool m_potionSobu;
        private bool m_alvaOpened;
        private bool m_tavernOpened;
        private bool m_pawnshopOpened;
        private bool m_hubertOpened;
        private bool m_finalCutScene;
        private bool m_funeralCutScene;
        /// <summary>
        /// Serialized under the EndScreen key because of property-name keys; it holds whatever
        /// VillageManager.EndScreenType value was last assigned.
        /// </summary>
        private VillageManager.EndScreenType m_endScreen;
        /// <summary>
        /// Starts explicitly at Postal on a new instance instead of being left at the enum's zero
        /// value.
        /// </summary>
        private CharacterStats.LoyalityLevel m_hubertMood = CharacterStats.LoyalityLevel.Postal;

        /// <summary>
        /// Every collection is created empty up front, so a new instance can be filled and printed
        /// without null checks.
        /// </summary>
        private List<int> m_prophecy = new List<int>();
        private List<int> m_alvaItems = new List<int>();
        /// <summary>
        /// Item snapshots in ItemData form, so each entry can be respawned with its type-specific
        /// value, statuses and transform.
        /// </summary>
        private List<ItemData> m_dropAreaLeft = new List<ItemData>();
        private List<ItemData> m_dropAreaRight = new List<ItemData>();
        /// <summary>
        /// Stored as plain ints, unlike the two ItemData drop-area lists beside it.
        /// </summary>
        private List<int> m_dropAreaOld = new List<int>();
        private List<ItemData> m_playerItems = new List<ItemData>();
        /// <summary>
        /// Print reports only the number of entries in this list and in the one below.
        /// </summary>
        private List<MonsterData> m_monsterData = new List<MonsterData>();
        private List<CompanionRandomizer.RandoData> m_randoData = new List<CompanionRandomizer.RandoData>();
        /// <summary>
        /// Int-to-int map whose keys are unique, so at most one value is stored per key.
        /// </summary>
        private Dictionary<int, int> m_pawnshopItems = new Dictionary<int, int>();

        /// <summary>
        /// Each property passes straight through to its field with no validation, so any int,
        /// including a negative coin count, is accepted as set.
        /// </summary>
        public int SpawnIndex { get { return m_spawnIndex; } set { m_spawnIndex = value; } }
        public int CoinsMayor { get { return m_coinsMayor; } set { m_coinsMayor = value; } }
        public int CoinsBank { get { return m_coinsBank; } set { m_coinsBank = value; } }
        public int MonstersKilled { get { return m_monstersKilled; } set { m_monstersKilled = value; } }
        public int HubertGold { get { return m_hubertGold; } set { m_hubertGold = value; } }
        public int HouseLevel { get { return m_houseLevel; } set { m_houseLevel = value; } }
        public int MaximumInvincibleCharacters { get { return m_maximumInvincibleCharacters; } set { m_maximumInvincibleCharacters = value; } }
        public bool HubertHappyRun { get { return m_hubertHappyRun; } set { m_hubertHappyRun = value; } }
        public bool HouseOpened { get { return m_houseOpened; } set { m_houseOpened = value; } }
        public bool InterestPayed { get { return m_interestPayed; } set { m_interestPayed = value; } }
        public bool AlvaSavedRun { get { return m_alvaSavedRun; } set { m_alvaSavedRun = value; } }
        public bool SobuSavedRun { get { return m_sobuSavedRun; } set { m_sobuSavedRun = value; } }
        public bool HubertSavedRun { get { return m_hubertSavedRun; } set { m_hubertSavedRun = value; } }
        public bool HubertSaved { get { return m_hubertSaved; } set { m_hubertSaved = value; } }
        public bool HubertsHealed { get { return m_hubertsHealed; } set { m_hubertsHealed = value; } }
        public bool FirstVillage { get { return m_firstVillage; } set { m_firstVillage = value; } }
        public bool FirstTavern { get { return m_firstTavern; } set { m_firstTavern = value; } }
        public bool FirstMayor { get { return m_firstMayor; } set { m_firstMayor = value; } }
        public bool FirstFortune { get { return m_firstFortune; } set { m_firstFortune = value; } }
        public bool FirstThrone { get { return m_firstThrone; } set { m_firstThrone = value; } }
        public bool BankAccount { get { return m_bankAccount; } set { m_bankAccount = value; } }
        public bool BankIntroEnd { get { return m_bankIntroEnd; } set { m_bankIntroEnd = value; } }
        public bool BarberFirst { get { return m_barberFirst; } set { m_barberFirst = value; } }
        public bool SpawnMonster { get { return m_spawnMonster; } set { m_spawnMonster = value; } }
        public bool Citizen { get { return m_citizen; } set { m_citizen = value; } }
        public bool Sobu { get { return m_sobu; } set { m_sobu = value; } }
        public bool SobuTavern { get { return m_sobuTavern; } set { m_sobuTavern = value; } }
        public bool King { get { return m_king; } set { m_king = value; } }
        public bool Alva { get { return m_alva; } set { m_alva = value; } }
        public bool SecondAlva { get { return m_secondAlva; } set { m_secondAlva = value; } }
        public bool AlvaTavern { get { return m_alvaTavern; } set { m_alvaTavern = value; } }
        public bool AlvaPotion { get { return m_alvaPotion; } set { m_alvaPotion = value; } }
        public bool AlvaDisbelieve { get { return m_alvaDisbelieve; } set { m_alvaDisbelieve = value; } }
        public bool AlvaRecipe { get { return m_alvaRecipe; } set { m_alvaRecipe = value; } }
        public bool PotionSobu { get { return m_potionSobu; } set { m_potionSobu = value; } }
        public bool AlvaOpened { get { return m_alvaOpened; } set { m_alvaOpened = value; } }
        public bool TavernOpened { get { return m_tavernOpened; } set { m_tavernOpened = value; } }
        public bool PawnshopOpened { get { return m_pawnshopOpened; } set { m_pawnshopOpened = value; } }
        public bool HubertOpened { get { return m_hubertOpened; } set { m_hubertOpened = value; } }
        public bool FinalCutScene { get { return m_finalCutScene; } set { m_finalCutScene = value; } }
        public bool FuneralCutScene { get { return m_funeralCutScene; } set { m_funeralCutScene = value; } }
        /// <summary>
        /// Collection getters hand out the live list or dictionary, so callers that add or remove
        /// entries change this object's state directly without calling a setter.
        /// </summary>
        public List<int> Prophecy { get { return m_prophecy; } set { m_prophecy = value; } }
        public List<int> AlvaItems { get { return m_alvaItems; } set { m_alvaItems = value; } }
        public List<ItemData> PlayerItems { get { return m_playerItems; } set { m_playerItems = value; } }
        public List<ItemData> DropAreaLeft { get { return m_dropAreaLeft; } set { m_dropAreaLeft = value; } }
        public List<ItemData> DropAreaRight { get { return m_dropAreaRight; } set { m_dropAreaRight = value; } }
        public List<int> DropAreaOld { get { return m_dropAreaOld; } set { m_dropAreaOld = value; } }
        public List<CompanionRandomizer.RandoData> RandoData { get { return m_randoData; } set { m_randoData = value; } }
        public List<MonsterData> MonsterData { get { return m_monsterData; } set { m_monsterData = value; } }
        public Dictionary<int, int> PawnshopItems { get { return m_pawnshopItems; } set { m_pawnshopItems = value; } }
        public VillageManager.EndScreenType EndScreen { get { return m_endScreen; } set { m_endScreen = value; } }
        public CharacterStats.LoyalityLevel HubertMood { get { return m_hubertMood; } set { m_hubertMood = value; } }



        /// <summary>
        /// Adds exactly one per call with no upper limit; for example, 3 becomes 4.
        /// </summary>
        public void IncreaseMaximumInvincibleCharacters() => m_maximumInvincibleCharacters++;

        /// <summary>
        /// Captures the state at the moment of the call; changes made afterwards reach the file
        /// only through a later Save.
        /// </summary>
        public void Save()
        {
            FileReadWrite.WriteBinaryFile(this, FilePaths.VillageData);
        }

        /// <summary>
        /// Builds the whole dump in one StringBuilder and logs it in a single call, so its lines
        /// stay together in the log.
        /// </summary>
        public void Print()
        {
            var logMessage = new StringBuilder();
            // One line per field in the form "name: value", labelled with the backing-field names
            // rather than the property names.
            logMessage.AppendLine($"m_spawnIndex: {m_spawnIndex}");
            logMessage.AppendLine($"m_coinsMayor: {m_coinsMayor}");
            logMessage.AppendLine($"m_coinsBank: {m_coinsBank}");
            logMessage.AppendLine($"m_monstersKilled: {m_monstersKilled}");
            logMessage.AppendLine($"m_hubertGold: {m_hubertGold}");
            logMessage.AppendLine($"m_houseLevel: {m_houseLevel}");
            logMessage.AppendLine($"m_houseOpened: {m_houseOpened}");
            logMessage.AppendLine($"m_interestPayed: {m_interestPayed}");
            logMessage.AppendLine($"m_alvaSavedRun: {m_alvaSavedRun}");
            logMessage.AppendLine($"m_sobuSavedRun: {m_sobuSavedRun}");
            logMessage.AppendLine($"m_hubertSavedRun: {m_hubertSavedRun}");
            logMessage.AppendLine($"m_hubertHappyRun: {m_hubertHappyRun}");
            logMessage.AppendLine($"m_hubertSaved: {m_hubertSaved}");
            logMessage.AppendLine($"m_hubertsHealed: {m_hubertsHealed}");
            logMessage.AppendLine($"m_firstVillage: {m_firstVillage}");
            logMessage.AppendLine($"m_firstTavern: {m_firstTavern}");
            logMessage.AppendLine($"m_firstMayor: {m_firstMayor}");
            logMessage.AppendLine($"m_firstFortune: {m_firstFortune}");
            logMessage.AppendLine($"m_firstThrone: {m_firstThrone}");
            logMessage.AppendLine($"m_bankAccount: {m_bankAccount}");
            logMessage.AppendLine($"m_bankIntroEnd: {m_bankIntroEnd}");
            logMessage.AppendLine($"m_barberFirst: {m_barberFirst}");
            logMessage.AppendLine($"m_spawnMonster: {m_spawnMonster}");
            logMessage.AppendLine($"m_citizen: {m_citizen}");
            logMessage.AppendLine($"m_sobu: {m_sobu}");
            logMessage.AppendLine($"m_sobuTavern: {m_sobuTavern}");
            logMessage.AppendLine($"m_king: {m_king}");
            logMessage.AppendLine($"m_alva: {m_alva}");
            logMessage.AppendLine($"m_alvaTavern: {m_alvaTavern}");
            logMessage.AppendLine($"m_secondAlva: {m_secondAlva}");
            logMessage.AppendLine($"m_alvaPotion: {m_alvaPotion}");
            logMessage.AppendLine($"m_alvaDisbelieve: {m_alvaDisbelieve}");
            logMessage.AppendLine($"m_alvaRecipe: {m_alvaRecipe}");
            logMessage.AppendLine($"m_potionSobu: {m_potionSobu}");
            logMessage.AppendLine($"m_alvaOpened: {m_alvaOpened}");
            logMessage.AppendLine($"m_tavernOpened: {m_tavernOpened}");
            logMessage.AppendLine($"m_pawnshopOpened: {m_pawnshopOpened}");
            logMessage.AppendLine($"m_hubertOpened: {m_hubertOpened}");
            logMessage.AppendLine($"m_finalCutScene: {m_finalCutScene}");
            logMessage.AppendLine($"m_funeralCutScene: {m_funeralCutScene}");
            // Int lists are joined with ", "; an empty list prints nothing after the colon.
            logMessage.AppendLine($"m_prophecy: {string.Join(", ", m_prophecy)}");
            logMessage.AppendLine($"m_alvaItems: {string.Join(", ", m_alvaItems)}");
            // Item lists print only each ItemData's Name; for example, items named A and B print
            // as "A, B".
            logMessage.AppendLine($"m_dropAreaLeft: {string.Join(", ", m_dropAreaLeft.Select(item => item.Name))}");
            logMessage.AppendLine($"m_dropAreaRight: {string.Join(", ", m_dropAreaRight.Select(item => item.Name))}");
            logMessage.AppendLine($"m_dropAreaOld: {string.Join(", ", m_dropAreaOld)}");
            logMessage.AppendLine($"m_playerItems: {string.Join(", ", m_playerItems.Select(item => item.Name))}");
            // Monster and companion entries are summarized by count only, not by content.
            logMessage.AppendLine($"m_monsterData: {m_monsterData.Count}");
            logMessage.AppendLine($"m_randoData: {m_randoData.Count}");
            // A header line followed by one indented Key/Value line per pawnshop entry, in the
            // dictionary's enumeration order; an empty dictionary leaves just the header.
            logMessage.AppendLine($"m_pawnshopItems: ");
            foreach (var kvp in m_pawnshopItems)
            {
                logMessage.AppendLine($"    Key: {kvp.Key}, Value: {kvp.Value}");
            }
            logMessage.AppendLine($"m_endScreen: {m_endScreen}");
            logMessage.AppendLine($"m_hubertMood: {m_hubertMood}");
            // Logged through DebugX with DebugX.Team.All as the team argument.
            DebugX.Log(logMessage.ToString(), DebugX.Team.All);
        }
    }
}
