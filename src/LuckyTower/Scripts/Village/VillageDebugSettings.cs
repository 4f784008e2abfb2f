/*
 * Holds inspector-edited village values, such as progress flags, coin counts, integer lists,
 * monster data and an end-screen choice, and exposes each through a read-only property. Nothing in
 * the class changes them at runtime, so every value comes straight from the asset. The first-visit
 * flags default to true; everything else defaults to zero, false or an empty collection.
 */
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Village
{
    [CreateAssetMenu(fileName = "Village Debug Settings", menuName = "Lucky Tower/Village/Village Debug Settings", order = 0)]
    public class VillageDebugSettings : ScriptableObject
    {
        /// <summary>
        /// Only a getter exists, so the spawn index can be changed in the inspector alone.
        /// </summary>
        public int SpawnIndex => m_spawnIndex;

        [SerializeField] private int m_spawnIndex;
        [SerializeField] private bool m_firstVillage = true;
        [SerializeField] private bool m_firstTavern = true;
        [SerializeField] private bool m_firstMayor = true;
        [SerializeField] private bool m_firstThrone = true;
        /// <summary>
        /// Coin counts have no range check here; whatever the inspector holds, including negative
        /// numbers, is returned as is.
        /// </summary>
        [SerializeField] private int m_coinsMayor;
        [SerializeField] private int m_coinsBank;
        [SerializeField] private bool m_bankAccount;
        [SerializeField] private bool m_spawnMonster;
        [SerializeField] private int m_monstersKilled;
        [SerializeField] private bool m_citizen;
        [SerializeField] private bool m_sobu;
        [SerializeField] private bool m_king;
        [SerializeField] private bool m_alva;
        [SerializeField] private bool m_secondAlva;
        [SerializeField] private bool m_potionAlva;
        [SerializeField] private bool m_potionSobu;
        [SerializeField] private bool m_resetProphecy;
        [SerializeField] private bool m_resetPawnshop;
        /// <summary>
        /// The list and dictionary properties return these same instances, so callers that add or
        /// remove entries change the asset's collections directly.
        /// </summary>
        [SerializeField] private List<int> m_prophecy = new List<int>();
        [SerializeField] private List<int> m_ingredients = new List<int>();
        [SerializeField] private List<int> m_playerItems = new List<int>();
        [SerializeField] private List<int> m_dropAreaLeft = new List<int>();
        [SerializeField] private List<int> m_dropAreaRight = new List<int>();
        [SerializeField] private List<int> m_dropAreaOld = new List<int>();
        [SerializeField] private List<MonsterData> m_monsterData = new List<MonsterData>();
        [SerializeField] private Dictionary<int, int> m_pawnshopItems = new Dictionary<int, int>();
        /// <summary>
        /// Defaults to the enum's zero value unless set in the inspector.
        /// </summary>
        [SerializeField] private VillageManager.EndScreenType m_endScreen;
        public int CoinsMayor => m_coinsMayor;
        public int CoinsBank => m_coinsBank;
        public int MonstersKilled => m_monstersKilled;
        public bool FirstVillage => m_firstVillage;
        public bool FirstTavern => m_firstTavern;
        public bool FirstMayor => m_firstMayor;
        public bool FirstThrone => m_firstThrone;
        public bool BankAccount => m_bankAccount;
        public bool SpawnMonster => m_spawnMonster;
        public bool Citizen => m_citizen;
        public bool Sobu => m_sobu;
        public bool King => m_king;
        public bool Alva => m_alva;
        public bool SecondAlva => m_secondAlva;
        public bool PotionAlva => m_potionAlva;
        public bool PotionSobu => m_potionSobu;
        /// <summary>
        /// The property is named ResetProphey and returns m_resetProphecy.
        /// </summary>
        public bool ResetProphey => m_resetProphecy;
        public bool ResetPawnshop => m_resetPawnshop;
        public List<int> Prophecy => m_prophecy;
        public List<int> Ingredients => m_ingredients;
        public List<int> PlayerItems => m_playerItems;
        public List<int> DropAreaLeft => m_dropAreaLeft;
        public List<int> DropAreaRight => m_dropAreaRight;
        public List<int> DropAreaOld => m_dropAreaOld;
        public List<MonsterData> MonsterData => m_monsterData;

        public Dictionary<int, int> PawnshopItems => m_pawnshopItems;
        public VillageManager.EndScreenType EndScreen => m_endScreen;
    }
}
