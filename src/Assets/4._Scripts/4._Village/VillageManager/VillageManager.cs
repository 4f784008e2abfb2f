/*
 * Drives the village scene: it builds the village from saved village data, wires its rooms
 * together through doors, spawns random townsfolk, and saves village and player state when the
 * player or the game goes away. Initialize runs once. It adjusts the village for the endgame,
 * picks the player hut, connects doors, collects the rooms' save helpers, and hooks save and reset
 * handlers onto player and game events. Those handlers share the m_dataSaved flag, so SaveAll does
 * its work only once for each player. FinalCutsceneRoutine walks companions in and out in a fixed
 * order, stores the golden ending, and moves the player into the throne room for the end screen.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Village
{
    // Manages the village scene
    public class VillageManager : MonoBehaviour
    {
        /// <summary>
        /// Scene identifiers. GetSpawnPosition compares the player's stored LoadScene against
        /// VillageCave to choose the cave spawn point over the regular one.
        /// </summary>
        public enum LoadScene
        {
            None,
            VillageRegular,
            VillageCave,
            YouDidIt,
            LoadingScene,
            MasterScene,
            Tutorial,
            TutorialEnd,
            MainMenu,
            BubbleTransition,
            FinalTower,
            TavernIntro
        }

        /// <summary>
        /// End screen kinds kept in VillageData.EndScreen. FinalCutsceneRoutine writes GoldenEnding
        /// just before it hands over to the throne room's end screen helper.
        /// </summary>
        public enum EndScreenType
        {
            None,
            Tavern,
            Cave,
            Throne,
            Funeral,
            GoldenEnding
        }

        /// <summary>
        /// Read-only access to rooms set in the inspector. The names differ from the fields:
        /// SpawnTavernRoom returns the tavern end screen room, while TavernRoom returns the
        /// playable tavern.
        /// </summary>
        public Room Overworld => m_overworld;
        public Room SpawnHutRoom => m_spawnHutRoom;
        public Room SpawnCaveRoom => m_caveRoom;
        public Room SpawnTavernRoom => m_tavernEndscreen;
        public Room SpawnThroneRoom => m_throneRoom;
        public Room SpawnFuneralRoom => m_funeralRoom;
        public Room TavernRoom => m_tavernRoom;
        public Transform ForrestSpawnPoint => m_forrestSpawnPosition;
        public List<PickupItem> AlvaIngredients => m_alvaIngredients;

        public GameObject HubertPrefab { get => m_hubertPrefab; set => m_hubertPrefab = value; }
        public GameObject AlvaPrefab { get => m_alvaPrefab; set => m_alvaPrefab = value; }
        public GameObject SobuPrefab { get => m_sobuPrefab; set => m_sobuPrefab = value; }

        /// <summary>
        /// Base room that every connected door leads out of, except the throne door, which hangs
        /// off the castle room.
        /// </summary>
        [SerializeField] private Room m_overworld = null;
        [SerializeField] private ProphecyLibrary m_prophecyLibrary = null;
        [SerializeField] private PawnshopBaseItems m_pawnshopBaseItems = null;
        /// <summary>
        /// Exposed through AlvaIngredients. Nothing in this class reads it.
        /// </summary>
        [SerializeField] private List<PickupItem> m_alvaIngredients = null;

        [Header("DEBUG")]
        [SerializeField] private bool m_resetValues = false;
        [SerializeField] private VillageDebugSettings m_debugSettings = null;

        [Header("Companion Prefabs")]
        [SerializeField] private GameObject m_hubertPrefab = null;
        [SerializeField] private GameObject m_alvaPrefab = null;
        [SerializeField] private GameObject m_sobuPrefab = null;

        [Header("Tavern")]
        [SerializeField] private Door m_tavernDoor = null;
        [SerializeField] private Room m_tavernRoom = null;
        [SerializeField] private Room m_tavernEndscreen = null;

        [Header("City Hall")]
        [SerializeField] private Door m_cityHallDoor = null;
        [SerializeField] private Room m_cityHallRoom = null;

        [Header("Bank")]
        [SerializeField] private Door m_bankDoor = null;
        [SerializeField] private Room m_bankRoom = null;

        [Header("Pawn Shop")]
        [SerializeField] private Door m_pawnshopDoor = null;
        [SerializeField] private Room m_pawnshopRoom = null;

        [Header("Spawn Hut")]
        [SerializeField] private Door m_spawnHutDoor = null;
        [SerializeField] private Room m_spawnHutRoom = null;

        [Header("Hubert Hut")]
        [SerializeField] private DialogueFakeDoor m_hubertHutFake = null;
        [SerializeField] private Door m_hubertHutDoor = null;
        [SerializeField] private Room m_hubertHutRoom = null;

        [Header("Alva Hut")]
        [SerializeField] private Door m_alvaHutDoor = null;
        [SerializeField] private Room m_alvaHutRoom = null;

        [Header("Cave")]
        [SerializeField] private Door m_caveDoor = null;
        [SerializeField] private Room m_caveRoom = null;

        [Header("Castle")]
        [SerializeField] private Door m_castleDoor = null;
        [SerializeField] private Room m_castleRoom = null;

        [Header("Barber")]
        [SerializeField] private Door m_barberDoor = null;
        [SerializeField] private Room m_barberRoom = null;

        [Header("Throne Room")]
        [SerializeField] private Door m_throneDoor = null;
        [SerializeField] private Room m_throneRoom = null;

        [Header("Secret Door")]
        [SerializeField] private Door m_secretVillage = null;
        [SerializeField] private Door m_secretThrone = null;

        [Header("Evelius Ruin")]
        [SerializeField] private Door m_towerRuinDoor = null;
        [SerializeField] private Room m_towerRuinRoom = null;

        [Header("Endgame")]
        [SerializeField] private SpriteRenderer m_tower = null;

        [Header("Cutscene Target Points")]
        [SerializeField] private Transform m_leftSpawnPoint = null;
        [SerializeField] private Transform m_rightSpawnPoint = null;
        [SerializeField] private Transform m_alvaTalkPoint = null;
        [SerializeField] private Transform m_sobuTalkPoint = null;
        [SerializeField] private Transform m_hubertTalkPoint = null;

        [Header("Funeral")]
        [SerializeField] private Door m_funeralDoor = null;
        [SerializeField] private Room m_funeralRoom = null;

        [Header("Prefabs")]
        [SerializeField] private BlockedDoor m_blockedPrefab = null;

        [Header("Spawn Points")]
        [SerializeField] private Transform m_forrestSpawnPosition = null;
        [SerializeField] private Transform m_caveSpawnPoint = null;
        [SerializeField] private Transform m_regularSpawnPoint = null;

        [Header("NPCs")]
        [SerializeField] private List<GenericVillageNPC> m_npcs = new List<GenericVillageNPC>();
        [SerializeField] private List<TownsfolkSpot> m_npcPositions = new List<TownsfolkSpot>();
        /// <summary>
        /// x is the smallest and y the excluded upper bound of the villager count. With the integer
        /// Random.Range, (3, 6) yields 3, 4 or 5.
        /// </summary>
        [SerializeField] private Vector2Int m_npcCount = new Vector2Int(3, 6);

        [Header("Item Drop Spots")]
        [SerializeField] private Transform m_leftDropSpot = null;
        [SerializeField] private Transform m_rightDropSpot = null;

        [Header("Characters")]
        [SerializeField] private Enemy m_monsterPrefab = null;

        [Header("Player Huts")]
        [SerializeField] private GameObject[] m_playerHouses = null;
        /// <summary>
        /// Indexed by HouseLevel minus one, floored at zero, so levels 0 and 1 share the first
        /// interior.
        /// </summary>
        [SerializeField] private GameObject[] m_playerHouseInside = null;

        /// <summary>
        /// Set by SaveAll so its work runs once. Cleared whenever GameManager reports a new player,
        /// which lets the next destroy save again.
        /// </summary>
        private bool m_dataSaved = false;
        private bool m_initialized = false;
        private bool m_inventorySaved = false;

        private Player m_player = null;
        /// <summary>
        /// Set to a lambda calling SaveAll during Initialize. It is subscribed to GameManager's
        /// destroy and quit actions there as a delegate value, so later reassigning this field does
        /// not change those subscriptions.
        /// </summary>
        public Action OnDestroy = null;

        private static VillageManager m_instance;
        /// <summary>
        /// Lazy singleton lookup. A cached reference to a destroyed Unity object tests false, so
        /// the scene is searched again. Null is returned with a warning when the scene has no
        /// VillageManager.
        /// </summary>
        public static VillageManager Instance
        {
            get
            {
                if (m_instance)
                {
                    return m_instance;
                }
                else
                {
                    m_instance = FindObjectOfType<VillageManager>();
                    if (m_instance)
                    {
                        return m_instance;
                    }
                    else
                    {
                        Debug.LogWarning($"No VillageManager available!");
                        return null;
                    }
                }
            }
        }

        private List<ISaveHelper> m_saveList = new List<ISaveHelper>();

        /// <summary>
        /// Townsfolk are spawned on Start, independently of Initialize, so they appear even if
        /// Initialize is never called.
        /// </summary>
        private void Start()
        {
            InitializeRandomNPCs();
        }

        // Initializes all village variables
        public void Initialize()
        {
            // Guard that makes repeated calls do nothing. The flag is set only at the very end, so
            // a call that stops partway through runs again in full next time.
            if (m_initialized) { return; }

            m_instance = this;

            m_player = Player.CurrentPlayer;
            m_player = GameManager.Instance.Player;

            // The tower only changes colour once DestroyedTower is set. The same flag also decides
            // which doors are blocked in ConnectDoors.
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                InitializeEndgameVillage();
            }

            // The hut has to be set before doors are connected. ConnectDoors reads HouseLevel
            // again to decide whether the spawn hut door leads anywhere.
            UpdatePlayerhut();
            ConnectDoors();

            // Each of these rooms, and the head manager, is expected to carry an ISaveHelper in
            // its children. SaveAll calls Save on every entry of this list.
            m_saveList.Add(m_tavernRoom.GetComponentInChildren<ISaveHelper>());
            m_saveList.Add(m_caveRoom.GetComponentInChildren<ISaveHelper>());
            m_saveList.Add(m_spawnHutRoom.GetComponentInChildren<ISaveHelper>());
            m_saveList.Add(m_bankRoom.GetComponentInChildren<ISaveHelper>());
            m_saveList.Add(m_cityHallRoom.GetComponentInChildren<ISaveHelper>());
            m_saveList.Add(VonWanstHeadManager.Instance.GetComponentInChildren<ISaveHelper>());

            OnDestroy = () => { SaveAll(); };

            // Shared death handler. When respawning is off, the next start goes back to the master
            // scene and the saved inventory is replaced by an empty one before being written.
            Action OnDeath = () =>
            {
                if (!GameManager.Instance.RespawnSettings.Respawn)
                {
                    DataManager.Instance.GameData.StartScene = GameData.SceneName.Master;
                    DataManager.Instance.GameData.Inventory = new PlayerInventory();
                    DataManager.Instance.GameData.Save();
                }
            };

            // Runs whenever GameManager swaps in a new player. It clears m_dataSaved so the next
            // shutdown saves again, and gives the new player a destroy hook that saves it alone
            // unless SaveAll has already run.
            GameManager.Instance.PlayerUpdateAction += (Player x) =>
            {
                m_player = x;
                m_dataSaved = false;
                x.Actions.OnDestroy += () =>
                {
                    if (!m_dataSaved)
                    {
                        x.Save();
                    }
                };

                x.Actions.OnDeath += OnDeath;
            };

            // Hooks for the player present at initialisation. firstPlayer is captured so the
            // destroy handler below can tell whether that player is still the current one.
            GameManager.Instance.Player.Actions.OnDeath += OnDeath;
            Player firstPlayer = GameManager.Instance.Player;
            GameManager.Instance.Player.Actions.OnDestroy += () =>
            {
                // After a replacement player has arrived through PlayerUpdateAction, this handler
                // does nothing and the replacement's own handler takes over.
                if (!object.ReferenceEquals(m_player, firstPlayer)) { return; }
                // SaveAll sets m_dataSaved and saves the player itself, so the fallback save below
                // runs only when OnDestroy is null.
                OnDestroy?.Invoke();
                if (!m_dataSaved)
                {
                    GameManager.Instance.Player.Save();
                }
            };

            GameManager.Instance.OnDestroyAction += OnDestroy;
            GameManager.Instance.OnApplicationQuitAction += OnDestroy;

            // Pawnshop Items
            if (DataManager.Instance.VillageData.PawnshopItems.Count <= 0)
            {
                DataManager.Instance.VillageData.PawnshopItems = m_pawnshopBaseItems.ItemDictionary();
            }

            // Loads Drop Areas
            foreach (ItemData item in DataManager.Instance.VillageData.DropAreaLeft)
            {
                PickupItem pickup = ItemData.SpawnItem(item, m_leftDropSpot, m_overworld.gameObject);

                if (pickup != null)
                {
                    DamageItem(pickup);
                }
            }
            foreach (ItemData item in DataManager.Instance.VillageData.DropAreaRight)
            {
                PickupItem pickup = ItemData.SpawnItem(item, m_rightDropSpot, m_overworld.gameObject);

                if (pickup != null)
                {
                    DamageItem(pickup);
                }
            }
            // Clearing and saving right after spawning means each stored drop spawns only once. It
            // lives on as a scene object from then on.
            DataManager.Instance.VillageData.DropAreaLeft.Clear();
            DataManager.Instance.VillageData.DropAreaRight.Clear();
            DataManager.Instance.VillageData.Save();

            // Debug settings
            if (m_resetValues)
            {
                DataManager.Instance.VillageData.MonstersKilled = m_debugSettings.MonstersKilled;
                DataManager.Instance.VillageData.Citizen = m_debugSettings.Citizen;
                DataManager.Instance.VillageData.King = m_debugSettings.King;
                DataManager.Instance.VillageData.Sobu = m_debugSettings.Sobu;
                DataManager.Instance.VillageData.Alva = m_debugSettings.Alva;
                DataManager.Instance.VillageData.SecondAlva = m_debugSettings.SecondAlva;
                DataManager.Instance.VillageData.CoinsMayor = m_debugSettings.CoinsMayor;
                DataManager.Instance.VillageData.CoinsBank = m_debugSettings.CoinsBank;
                DataManager.Instance.VillageData.FirstThrone = m_debugSettings.FirstThrone;
                DataManager.Instance.VillageData.BankAccount = m_debugSettings.BankAccount;
                DataManager.Instance.VillageData.FirstTavern = m_debugSettings.FirstTavern;

                if (m_debugSettings.ResetPawnshop)
                {
                    DataManager.Instance.VillageData.PawnshopItems = m_pawnshopBaseItems.ItemDictionary();
                }

                if (m_debugSettings.ResetProphey)
                {
                    DataManager.Instance.VillageData.Prophecy = m_prophecyLibrary.InitializeProphecy();
                }
            }

            m_initialized = true;
        }

        // Tries to save all village data
        public void SaveAll()
        {
            if (m_dataSaved) { return; }
            m_dataSaved = true;

            foreach (ISaveHelper helper in m_saveList)
            {
                helper.Save();
            }

            if (GameManager.Instance.Player)
            {
                GameManager.Instance.Player.Save();
            }

            DataManager.Instance.SaveAll();
        }

        // Damages an item that is in a drop area
        private void DamageItem(PickupItem item)
        {
            if (UtilityFunctions.TryGetComponentInChildren<ShieldSpecialItem>(item.gameObject, out ShieldSpecialItem shield))
            {
                shield.InitializeSpecialItem();
                shield.Value -= 2;
                DebugX.Log("SHIELD");
            }
            else
            {
                if (item.TryGetComponent<Armor>(out Armor armor))
                {
                    armor.CurrentArmorValue -= 2;
                    DebugX.Log("ARMOR");
                }
                else if (item.TryGetComponent<Helmet>(out Helmet helmet))
                {
                    helmet.CurrentArmorValue -= 2;
                    DebugX.Log("HELMET");
                }
            }
        }
   
        // Modifies connections
        public void ConnectDoors()
        {
            // PawnShop
            if (!DataManager.Instance.GameData.DestroyedTower || DataManager.Instance.VillageData.PawnshopOpened)
            {
                RoomGenerator.ConnectDoors(m_pawnshopDoor, m_overworld, m_pawnshopRoom.EntranceDoor, m_pawnshopRoom);
            }
            else
            {
                BlockedDoor blockedDoor = Instantiate(m_blockedPrefab, m_pawnshopDoor.transform.position, m_pawnshopDoor.transform.rotation, m_pawnshopDoor.transform.parent);
                RoomGenerator.ConnectDoors(blockedDoor.Door, m_overworld, m_pawnshopRoom.EntranceDoor, m_pawnshopRoom);
                blockedDoor.OnDoorOpened += () =>
                {
                    DataManager.Instance.VillageData.PawnshopOpened = true;
                    DataManager.Instance.VillageData.Save();
                };
                Destroy(m_pawnshopDoor.gameObject);
            }

            // Alva
            if (DataManager.Instance.VillageData.Alva || DataManager.Instance.VillageData.AlvaSavedRun)
            {
                ConnectAlvaDoor();

                if (UtilityFunctions.TryGetComponentInChildren<EnterDoorTrigger>(m_alvaHutDoor.gameObject, out EnterDoorTrigger trigger))
                {
                    trigger.gameObject.SetActive(true);
                }
            }
            else
            {
                if (UtilityFunctions.TryGetComponentInChildren<EnterDoorTrigger>(m_alvaHutDoor.gameObject, out EnterDoorTrigger trigger))
                {
                    trigger.gameObject.SetActive(false);
                }
            }

            // Hubert
            if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst && (DataManager.Instance.VillageData.HubertHappyRun || !DataManager.Instance.VillageData.HubertSavedRun))
            {
                m_hubertHutDoor.gameObject.SetActive(true);
                m_hubertHutFake.gameObject.SetActive(false);

                RoomGenerator.ConnectDoors(m_hubertHutDoor, m_overworld, m_hubertHutRoom.EntranceDoor, m_hubertHutRoom);
            }
            else
            {
                m_hubertHutDoor.gameObject.SetActive(false);
                m_hubertHutFake.gameObject.SetActive(true);
            }

            // Tower Ruin
            if (!DataManager.Instance.GameData.DestroyedTower)
            {
                m_towerRuinDoor.gameObject.SetActive(false);
            }
            else
            {
                RoomGenerator.ConnectDoors(m_towerRuinDoor, m_overworld, m_towerRuinRoom.EntranceDoor, m_towerRuinRoom);
            }

            // City Hall
            RoomGenerator.ConnectDoors(m_cityHallDoor, m_overworld, m_cityHallRoom.EntranceDoor, m_cityHallRoom);
            RoomGenerator.ConnectDoors(m_bankDoor, m_overworld, m_bankRoom.EntranceDoor, m_bankRoom);

            // Barber Shop
            RoomGenerator.ConnectDoors(m_barberDoor, m_overworld, m_barberRoom.EntranceDoor, m_barberRoom);

            // Spawn Hut
            if (DataManager.Instance.VillageData.HouseLevel > 0)
            {
                RoomGenerator.ConnectDoors(m_spawnHutDoor, m_overworld, m_spawnHutRoom.EntranceDoor, m_spawnHutRoom);
    
                if (UtilityFunctions.TryGetComponentInChildren<EnterDoorTrigger>(m_spawnHutDoor.gameObject, out EnterDoorTrigger trigger))
                {
                    trigger.gameObject.SetActive(true);
                }
            }
            else
            {
                if (UtilityFunctions.TryGetComponentInChildren<EnterDoorTrigger>(m_spawnHutDoor.gameObject, out EnterDoorTrigger trigger))
                {
                    trigger.gameObject.SetActive(false);
                }
            }

            // Cave
            RoomGenerator.ConnectDoors(m_caveDoor, m_overworld, m_caveRoom.EntranceDoor, m_caveRoom);

            // Castle
            RoomGenerator.ConnectDoors(m_castleDoor, m_overworld, m_castleRoom.EntranceDoor, m_castleRoom);
            // The throne room hangs off the castle room, not the overworld.
            RoomGenerator.ConnectDoors(m_throneDoor, m_castleRoom, m_throneRoom.EntranceDoor, m_throneRoom);

            // The secret passage between the overworld and the throne room is opened only once the
            // King flag is set.
            if (DataManager.Instance.VillageData.King)
            {
                RoomGenerator.ConnectDoors(m_secretVillage, m_overworld, m_secretThrone, m_throneRoom);
            }
        }

        // Connects the Alva Door
        public void ConnectAlvaDoor()
        {
            // Same locking rule as the pawnshop. The hut opens freely before the tower falls. In
            // the endgame it stays behind a blocked door until opened once, which stores
            // AlvaOpened.
            if (!DataManager.Instance.GameData.DestroyedTower)
            {
                RoomGenerator.ConnectDoors(m_alvaHutDoor, m_overworld, m_alvaHutRoom.EntranceDoor, m_alvaHutRoom);
            }
            else
            {
                if (DataManager.Instance.VillageData.AlvaOpened)
                {
                    RoomGenerator.ConnectDoors(m_alvaHutDoor, m_overworld, m_alvaHutRoom.EntranceDoor, m_alvaHutRoom);
                }
                else
                {
                    BlockedDoor blockedDoor = Instantiate(m_blockedPrefab, m_alvaHutDoor.transform.position, m_alvaHutDoor.transform.rotation, m_alvaHutDoor.transform.parent);
                    RoomGenerator.ConnectDoors(blockedDoor.Door, m_overworld, m_alvaHutRoom.EntranceDoor, m_alvaHutRoom);
                    blockedDoor.OnDoorOpened += () =>
                    {
                        DataManager.Instance.VillageData.AlvaOpened = true;
                        DataManager.Instance.VillageData.Save();
                    };
                    Destroy(m_alvaHutDoor.gameObject);
                }
            }
        }

        // Changes things for the endgame
        private void InitializeEndgameVillage()
        {
            m_tower.color = Color.red;
        }
        
        // Updates the Playerhut if necessary
        public void UpdatePlayerhut()
        {
            // Every exterior and interior variant is hidden first so that exactly one of each is
            // active. For example, HouseLevel 2 shows exterior index 2 and interior index 1, while
            // level 0 shows exterior 0 and interior 0.
            foreach (GameObject house in m_playerHouses)
            {
                house.SetActive(false);
            }
            m_playerHouses[DataManager.Instance.VillageData.HouseLevel].SetActive(true);

            foreach (GameObject house in m_playerHouseInside)
            {
                house.SetActive(false);
            }
            m_playerHouseInside[Mathf.Max(0, DataManager.Instance.VillageData.HouseLevel - 1)].SetActive(true);

            // The active interior's BoxCollider2D supplies the shape. Its offset and size are
            // copied onto the spawn hut room's own BoxCollider2D below, so the room's bounds
            // follow the current hut.
            var hutCollider = m_playerHouseInside[Mathf.Max(0, DataManager.Instance.VillageData.HouseLevel - 1)].GetComponentInChildren<BoxCollider2D>();
            var hutTrigger = m_spawnHutRoom.GetComponent<BoxCollider2D>();
            // The hut's item saver is initialised each time the hut is rebuilt.
            m_spawnHutRoom.GetComponent<BoxCollider2D>().GetComponentInChildren<PlayerHutItemSave>().Initialize();

            hutTrigger.offset = hutCollider.offset;
            hutTrigger.size = hutCollider.size;
        }

        /// <summary>
        /// Spawns a random number of copies of the first NPC prefab on townsfolk spots under the
        /// overworld. Each copy takes its Type from its spot, and any PickupCheck components are
        /// removed from it. The index array is read at positions 0 to num minus one, so it must
        /// hold at least num entries.
        /// </summary>
        public void InitializeRandomNPCs()
        {
            int num = UnityEngine.Random.Range(m_npcCount.x, m_npcCount.y);
            int[] indices = UtilityFunctions.GetUniqueIndices(0, m_npcPositions.Count, num);

            for (int i = 0; i < num; i++)
            {
                var villager = Instantiate(m_npcs[0], m_npcPositions[indices[i]].transform.position, Quaternion.identity, m_overworld.transform);

                villager.Type = m_npcPositions[indices[i]].Type;
                villager.Initialize();

                foreach (var item in villager.GetComponentsInChildren<PickupCheck>())
                {
                    Destroy(item);
                }
            }
        }

        // Creates all village data
        private void CreateVillageData()
        {
            // Replaces the village data with a fresh instance and writes it at once, so the file
            // exists on the next load.
            DataManager.Instance.VillageData = new VillageData();
            DataManager.Instance.VillageData.Save();
        }

        // Gets the start position of the player
        public Vector3 GetSpawnPosition()
        {
            if (GameManager.Instance.Player)
            {
                if (GameManager.Instance.Player.Stats.LoadScene == LoadScene.VillageCave)
                {
                    return m_caveSpawnPoint.position;
                }
                else
                {
                    return m_regularSpawnPoint.position;
                }
            }

            return m_regularSpawnPoint.position;
        }

        // Return if Monsters are meant to spawn today
        public bool SpawnMonster()
        {
            return DataManager.Instance.VillageData.SpawnMonster;
        }

        // Starts the final Cutscene
        public void FinalCutscene()
        {
            StartCoroutine(FinalCutsceneRoutine());
        }

        // Plays the final Cutscene
        private IEnumerator FinalCutsceneRoutine()
        {
            GameManager.Instance.Player.Stats.InputAllowed = false;

            string[] diaRef = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("wanst_final_cutscene");
            yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, null, diaRef, false));

            var alva = Instantiate(m_alvaPrefab, m_leftSpawnPoint.position, Quaternion.identity, m_overworld.gameObject.transform).GetComponentInChildren<Character>();
            // A one-frame wait after instantiating, so the new character's Start has run before
            // its components are read.
            yield return null;
            // The audio components are taken before the dialogue trigger is switched off. That
            // stops the player from starting the companion's normal dialogue while the cutscene
            // voices it.
            var cac = alva.Components.DialogueTrigger.AudioComponents;
            alva.Components.DialogueTrigger.gameObject.SetActive(false);
            alva.Actions.Stay(false);

            alva.Actions.MoveTo(m_alvaTalkPoint.position.x, 0, WalkBehaviours.MoveToPlayer);
            // Polls each frame until the character has no movement target left, which means it has
            // arrived.
            while (alva.Stats.HasMovementTarget)
            {
                yield return null;
            }

            alva.Components.Collider.sharedMaterial = alva.Components.StandingMaterial;

            diaRef = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("wanst_alva_final_cutscene");
            yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, cac, diaRef));
            alva.Actions.MoveTo(m_rightSpawnPoint.position.x, 0, WalkBehaviours.MoveToPlayer);

            diaRef = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("wanst_alva_final_address");
            // Deliberately not yielded, so Alva's parting line plays while she walks off to the
            // right.
            StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, cac, diaRef));

            while (alva.Stats.HasMovementTarget)
            {
                yield return null;
            }
            Destroy(alva.gameObject);

            // Sobu
            var sobu = Instantiate(m_sobuPrefab, m_leftSpawnPoint.position, Quaternion.identity, m_overworld.gameObject.transform).GetComponentInChildren<Character>();
            yield return null;
            cac = sobu.Components.DialogueTrigger.AudioComponents;
            sobu.Components.DialogueTrigger.gameObject.SetActive(false);
            sobu.Actions.Stay(false);

            sobu.Actions.MoveTo(m_sobuTalkPoint.position.x, 0, WalkBehaviours.MoveToPlayer);
            while (sobu.Stats.HasMovementTarget)
            {
                yield return null;
            }

            sobu.Components.Collider.sharedMaterial = sobu.Components.StandingMaterial;

            diaRef = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("wanst_sobu_final_cutscene");
            yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, cac, diaRef));
            sobu.Actions.MoveTo(m_rightSpawnPoint.position.x, 0, WalkBehaviours.MoveToPlayer);

            while (sobu.Stats.HasMovementTarget)
            {
                yield return null;
            }
            Destroy(sobu.gameObject);

            // Hubert
            if (DataManager.Instance.VillageData.HubertSaved)
            { 
                var hubert = Instantiate(m_hubertPrefab, m_leftSpawnPoint.position, Quaternion.identity, m_overworld.gameObject.transform).GetComponentInChildren<Character>();
                yield return null;
                cac = hubert.Components.DialogueTrigger.AudioComponents;
                hubert.Components.DialogueTrigger.gameObject.SetActive(false);
                hubert.Actions.Stay(false);

                hubert.Actions.MoveTo(m_hubertTalkPoint.position.x, 0, WalkBehaviours.MoveToPlayer);
                while (hubert.Stats.HasMovementTarget)
                {
                    yield return null;
                }

                hubert.Components.Collider.sharedMaterial = hubert.Components.StandingMaterial;
                // The dialogue key suffix and Hubert's exit side both depend on HubertsHealed. A
                // healed Hubert leaves to the left, any other to the right.
                string success = DataManager.Instance.VillageData.HubertsHealed ? "success" : "fail";

                diaRef = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"wanst_hubert_final_cutscene_{success}");
                yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, cac, diaRef));
                hubert.Actions.MoveTo(DataManager.Instance.VillageData.HubertsHealed ? m_leftSpawnPoint.position.x : m_rightSpawnPoint.position.x, 0, WalkBehaviours.MoveToPlayer);

                while (hubert.Stats.HasMovementTarget)
                {
                    yield return null;
                }
                Destroy(hubert.gameObject);
            }

            // The ending is saved before the fade. If the game stops during the fade or room
            // change, the golden ending screen and the cleared cutscene flag are already on disk.
            DataManager.Instance.VillageData.EndScreen = EndScreenType.GoldenEnding;
            DataManager.Instance.VillageData.FinalCutScene = false;
            DataManager.Instance.VillageData.Save();

            // The two-second wait matches the fade length, so the room switch happens off screen.
            CameraManager.Instance.FadeOut(2f);
            yield return new WaitForSeconds(2f);

            // The room switch mirrors a door transition: leave the current room, set the new one,
            // enter it, move the camera and its confiner, and place the player at the throne
            // room's entrance before the end screen helper runs.
            GameManager.Instance.CurrentRoom.ExitRoom();
            GameManager.Instance.CurrentRoom = m_throneRoom;
            m_throneRoom.EnterRoom();
            CameraManager.Instance.ForcePosition(m_throneRoom.EntranceDoor.transform.position);
            CameraManager.Instance.SetConfinerCollider(m_throneRoom.CompositeCollider);
            GameManager.Instance.Player.transform.position = m_throneRoom.EntranceDoor.transform.position;
            m_throneRoom.GetComponentInChildren<IEndScreenHelper>().SetEndScreen();
        }

        // Checks if the ProphecyItems match the Prophecy
        public bool ProphecyCheck()
        {
            List<int> prophecy = DataManager.Instance.VillageData.Prophecy;
            bool result;

            if (prophecy.Count == 3)
            {
                result = 
                    m_player.Stats.HasHelmet && 
                    prophecy.Contains(m_player.Stats.HelmetItem.ItemID) && 
                    m_player.Stats.HasArmor && 
                    prophecy.Contains(m_player.Stats.ArmorItem.ItemID) && 
                    m_player.Stats.HasWeapon && 
                    prophecy.Contains(m_player.Stats.WeaponItem.ItemID);
            }
            else
            {
                result = 
                    m_player.Stats.HasHelmet && 
                    prophecy.Contains(m_player.Stats.HelmetItem.ItemID) && 
                    m_player.Stats.HasArmor && 
                    prophecy.Contains(m_player.Stats.ArmorItem.ItemID) && 
                    m_player.Stats.HasWeapon && 
                    prophecy.Contains(m_player.Stats.WeaponItem.ItemID) && 
                    m_player.Stats.HasSecondItem && 
                    prophecy.Contains(m_player.Stats.ItemInSecondHand.ItemID);
            }

            if (result)
            {
                AchievementManager.Instance.TrackProphecy();
            }

            return result;
        }

        // Loads all the VillageData and applies it
        public void LoadVillageData()
        {
            // A missing file means first launch. Fresh data is created and saved, otherwise the
            // stored binary file is read into DataManager.
            if (!System.IO.File.Exists(FilePaths.VillageData))
            {
                CreateVillageData();
            }
            else
            {
                DataManager.Instance.VillageData = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData); 
            }
        }
    }
}
