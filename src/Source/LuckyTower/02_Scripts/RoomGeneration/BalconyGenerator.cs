/*
 * Builds a procedural balcony room as a staggered grid of 9 columns by 24 rows and spawns prefabs
 * for it. Initialize calls GenerateBalcony. That method first places the entrance, sword window
 * and lair tower on a randomly chosen side. It then fills a BalconyTypes grid in a fixed order: a
 * descending window path, glass houses, paired balconies and filler windows. SpawnElements turns
 * each cell into objects and collects doors, which ConnectBalconies then links in pairs.
 * Initialize finishes by setting door fades, building the chain of lair rooms and pushing
 * projection values to shaders, and Update widens the camera's culling every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// Expects a Room component on the same GameObject, which Initialize treats as the balcony.
    /// Grid pieces, entrance and lair tower are children of this transform, while the lair, limbo
    /// and glass house bonus rooms are instantiated under m_parent.
    /// </summary>
    public class BalconyGenerator : MonoBehaviour
    {
        private Room m_balcony;
        /// <summary>
        /// When set, Initialize registers this balcony as GameManager's current room before
        /// anything is generated.
        /// </summary>
        [SerializeField]
        private bool isPlayground;

        [Header("Fixed Doors")]
        [SerializeField] private Door m_longBalconyDoor;
        /// <summary>
        /// Initialize turns fading off for every child door and then back on for this one.
        /// </summary>
        [SerializeField] private Door m_exitDoor;

        [Header("Special Rooms")]
        [SerializeField] private GameObject m_entranceBalcony;
        [SerializeField] private GameObject m_swordWindow;
        /// <summary>
        /// Every window cell in the last grid row gets this prefab instead of the window drawn for
        /// it.
        /// </summary>
        [SerializeField] private GameObject m_foldingSpot;
        [SerializeField] private GameObject m_lairTower;
        [SerializeField] private GameObject m_companion;
        /// <summary>
        /// Death trap and lair variants are drawn by weight in CreateLair and chained behind the
        /// lair tower's door.
        /// </summary>
        [SerializeField] private List<Utilities.WeightedElement<Room>> m_deathTrapRooms;
        [SerializeField] private List<Utilities.WeightedElement<Room>> m_eveliusLairs;
        [SerializeField] private Room m_limboPrefab;

        /// <summary>
        /// SpawnElements picks one of these lists by the row third of a cell, using GetYPos: rows
        /// 0–7 use top, 8–15 center and 16–23 bottom.
        /// </summary>
        [Header("Windows")]
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_windowsTop;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_windowsCenter;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_windowsBottom;

        /// <summary>
        /// Picked by column third via GetXPos, except that a balcony starting in column 2 uses the
        /// center list.
        /// </summary>
        [Header("Balconies")]
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_balconiesLeft;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_balconiesCenter;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_balconiesRight;

        /// <summary>
        /// Fixed prefab for each column third, used only for the balcony at m_exitBalconyID. Its
        /// door replaces the room's first exit door.
        /// </summary>
        [Header("Exit Balconies")]
        [SerializeField] private GameObject m_exitBalconyLeft;
        [SerializeField] private GameObject m_exitBalconyCenter;
        [SerializeField] private GameObject m_exitBalconyRight;

        /// <summary>
        /// Ordinary glass houses, which have one door that joins the balcony door pairing.
        /// </summary>
        [Header("Glasshouses")]
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_glassHousesLeft;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_glassHousesCenter;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_glassHousesRight;

        /// <summary>
        /// Glass houses that win the m_bonusChance roll use these. One random door leads to a bonus
        /// room and another joins the pairing, so each prefab needs at least two doors.
        /// </summary>
        [Header("Fixed Objects")]
        [SerializeField] private GameObject m_exitHouseLeft;
        [SerializeField] private GameObject m_exitHouseCenter;
        [SerializeField] private GameObject m_exitHouseRight;
        /// <summary>
        /// Used for window cells listed in m_bonusRoomIDs; the door in each one leads to a bonus
        /// room.
        /// </summary>
        [Space]
        [SerializeField] private GameObject m_regularWindowLeft;
        [SerializeField] private GameObject m_regularWindowCenter;
        [SerializeField] private GameObject m_regularWindowRight;

        /// <summary>
        /// Vertical pieces join a window to a window on the next row, and the list is chosen by
        /// whether that lower window lies to the lower left or lower right after the row stagger.
        /// Horizontal pieces span one empty cell between two windows.
        /// </summary>
        [Header("Connections")]
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_verticalRight;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_verticalLeft;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_horizontal;

        [Header("Bird")]
        [SerializeField] private BalconyBird m_birdPrefab;

        [Header("Hatch")]
        [SerializeField] private BalconyHatch m_hatch;

        /// <summary>
        /// Probability rolled for each empty cell in SpawnElements; a hit places a random piece
        /// from m_decoractions.
        /// </summary>
        [Header("Decoration")]
        [SerializeField, Range(0f, 1f)] private float m_decorationProbability;
        [SerializeField] private List<Utilities.WeightedElement<GameObject>> m_decoractions;

        /// <summary>
        /// The first three values are pushed once as global shader floats in Initialize, and the
        /// debug flag toggles a global shader keyword.
        /// </summary>
        [Header("Projection Effect")]
        [SerializeField, Range(0, 100f)] private float m_BalconyProjection_Amount;
        [SerializeField, Range(0, 1f)] private float m_BalconyProjection_FlatnessAmount;
        [SerializeField, Range(0, 1f)] private float m_BalconyProjection_CurvatureAmount;
        [SerializeField] private bool m_BalconyProjection_Debug;
        /// <summary>
        /// Update divides the culling matrix's x terms by this value and its y terms by the next
        /// value every frame, so 2 doubles the extent that is kept from culling.
        /// </summary>
        [SerializeField, Range(0f, 3f)] private float m_BalconyProjection_CullMatrix_X = 2f;
        [SerializeField, Range(0f, 3f)] private float m_BalconyProjection_CullMatrix_Y = 2f;

        [Header("Bonus Room")]
        [SerializeField] private List<Utilities.WeightedElement<Room>> m_bonusRoomPrefabs;
        /// <summary>
        /// Chance out of 100, rolled per glass house, that an exit house with a bonus room behind
        /// it is spawned instead.
        /// </summary>
        [SerializeField, Range(0, 100)] private int m_bonusChance;

        /// <summary>
        /// Lair, limbo and glass house bonus rooms are instantiated under this transform; it is set
        /// through the Parent property.
        /// </summary>
        private Transform m_parent;
        private Door m_entranceDoor;
        private Door m_swordDoor;
        /// <summary>
        /// Stays null in demo and early access builds, where no lair tower is spawned, so
        /// Initialize checks it before use.
        /// </summary>
        private Door m_lairDoor;
        private Room m_deathTrapRoom;
        private Room m_eveliusLair;
        private Room m_limbo;
        /// <summary>
        /// Each bonus window takes a random room out of this list, so the list must hold at least
        /// as many rooms as m_bonusRoomIDs has window cells.
        /// </summary>
        private List<Room> m_bonusRooms = new List<Room>();
        private List<Vector2Int> m_bonusRoomIDs = new List<Vector2Int>();
        /// <summary>
        /// Doors that lead to bonus rooms; Initialize turns fading back on for all of them.
        /// </summary>
        private List<Door> m_bonusDoors = new List<Door>();

        /// <summary>
        /// Which third of the grid a cell falls in. None is only the starting value before GetXPos
        /// or GetYPos assigns one.
        /// </summary>
        private enum BalconyPositionX
        {
            None, Left, Center, Right
        }
        private enum BalconyPositionY
        {
            None, Top, Center, Bottom
        }
        /// <summary>
        /// Content of one grid cell. WindowPath marks the top-to-bottom route and Window any other
        /// window. GlassHouse is the top-left cell of a 2×2 glass house, and GlassHouseBlocker
        /// marks the other cells it claims, which spawn nothing. A Balcony takes two neighbouring
        /// cells in one row.
        /// </summary>
        private enum BalconyTypes
        {
            None, Window, WindowPath, GlassHouse, GlassHouseBlocker, Balcony
        }

        /// <summary>
        /// Ordinary balcony doors and glass house doors collected by SpawnElements and consumed in
        /// pairs by ConnectBalconies.
        /// </summary>
        private List<Door> m_balconyDoors = new List<Door>();
        private List<Door> m_glassDoors = new List<Door>();
        private Door m_exitDoorBalcony;
        private Door m_topBalconyDoor;
        private Door m_bottomBalconyDoor;
        /// <summary>
        /// Cells returned by BalconySpawnHelper. Each may be either cell of its two-cell balcony,
        /// so SpawnElements compares both cells of a balcony against them.
        /// </summary>
        private Vector2Int m_exitBalconyID;
        private Vector2Int m_topBalconyID;
        private Vector2Int m_bottomBalconyID;

        /// <summary>
        /// Local positions for the two sides. SpawnLairAndEntrance picks the Left or Right value by
        /// m_lairLeft and puts the companion on the lair spot opposite the tower.
        /// </summary>
        private Vector3 lairPosLeft = new Vector3(-5.11f, -1.79f, 0f);
        private Vector3 lairPosRight = new Vector3(37.59f, -2.47f, 0f);

        private Vector3 entrancePosLeft = new Vector3(3.5f, 5.5f, 0f);
        private Vector3 entrancePosRight = new Vector3(30f, 5.5f, 0f);

        /// <summary>
        /// Three of these balconies are always the exit, top and bottom ones, and the rest are
        /// random extras.
        /// </summary>
        private int m_balconyCount = 5;
        private int m_glassHouseCount = 2;
        private int m_gridWidth = 3;
        private int m_gridHeight = 8;
        /// <summary>
        /// 3×3-cell patches in a 3 by 8 patch grid give 9 columns by 24 rows. AddExtraWindows keeps
        /// at least m_minElementsPatch cells of each patch occupied.
        /// </summary>
        private int m_patchSize = 3;
        private int m_minElementsPatch = 5;

        /// <summary>
        /// World units between neighbouring cells. Odd rows are shifted right by half of this,
        /// which is 2.
        /// </summary>
        private float m_offset = 4f;
        private bool m_initialized;
        /// <summary>
        /// Set by the coin flip in SpawnLairAndEntrance and read by GetPath, so the lair side has
        /// to be chosen first.
        /// </summary>
        private bool m_lairLeft;
        /// <summary>
        /// Set by AddConnection when the last window cell placed a horizontal piece; SpawnElements
        /// reads it to skip decoration.
        /// </summary>
        private bool m_lastConnection;
        public Room Balcony => m_balcony;
        public Room EveliusLair => m_eveliusLair;

        /// <summary>
        /// Write-only. It supplies the parent used when the lair and bonus rooms are created.
        /// </summary>
        public Transform Parent
        {
            set => m_parent = value;
        }
        public BalconyHatch Hatch => m_hatch;

        public float ProjectionAmount => m_BalconyProjection_Amount;
        public Material standardBalconyMaterial;

        void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Runs only once: the m_initialized guard lets other code call this before Start without
        /// the generation running twice. Generation has to come before the fade loop so that
        /// spawned doors are included. Fading is then switched back on only for doors that lead out
        /// of the balcony: the exit, entrance, lair, exit balcony and bonus doors.
        /// </summary>
        public void Initialize()
        {
            if (m_initialized)
            {
                return;   
            }
            m_initialized = true;

            // Fetched before GenerateBalcony, because the spawn steps register doors on this Room.
            m_balcony = GetComponent<Room>();

            if (isPlayground)
            {
                GameManager.Instance.CurrentRoom = m_balcony;
            }
            GenerateBalcony();
            var doorsAll = GetComponentsInChildren<Door>();
            foreach (var door in doorsAll)
            {
                door.UseFade = false;
            }
            m_exitDoor.UseFade = true;

            m_entranceDoor.UseFade = true;

            if (m_lairDoor != null)
            {
                m_lairDoor.UseFade = true;
            }

            // By this point ExitDoors[0] holds the exit balcony's door, which SpawnElements put
            // there.
            Balcony.ExitDoors[0].UseFade = true;   

            foreach (var item in m_bonusDoors)
            {
                item.UseFade = true;
            }

            // Same condition as the lair tower spawn, so m_lairDoor is set whenever CreateLair
            // runs.
            if (!(GameManager.Instance.IsDemo || GameManager.Instance.IsEarlyAccess))
            {
                CreateLair();
            }

            // Undoes the widening that Update applies, so that other rooms are culled with the
            // camera's normal matrix.
            Balcony.OnPlayerExits += () =>
            {
                CameraManager.Instance.MainCamera.ResetCullingMatrix();
            };

            Shader.SetGlobalFloat("_BalconyProjection_Amount", m_BalconyProjection_Amount);
            Shader.SetGlobalFloat("_BalconyProjection_FlatnessAmount", m_BalconyProjection_FlatnessAmount);
            Shader.SetGlobalFloat("_BalconyProjection_CurvatureAmount", m_BalconyProjection_CurvatureAmount);

            if (m_BalconyProjection_Debug)
            {
                Shader.EnableKeyword("_BALCONYPROJECTION_DEBUG");
            }
            else
            {
                Shader.DisableKeyword("_BALCONYPROJECTION_DEBUG");
            }
        }

        /// <summary>
        /// The order of these calls matters. GetPath needs the lair side chosen by
        /// SpawnLairAndEntrance. Glass houses claim their blocks before balconies look for free
        /// cells. AddExtraWindows only fills cells that are still None. SpawnElements fills the
        /// door lists that ConnectBalconies then empties.
        /// </summary>
        private void GenerateBalcony()
        {
            SegmentManager.Instance.ResetSeed();

            // Create Entrances
            SpawnLairAndEntrance();

            // Calculate Balcony
            BalconyTypes[,] windows = new BalconyTypes[m_patchSize * m_gridWidth, m_patchSize * m_gridHeight];
            // The first dimension is the column (3×3 = 9) and the second is the row (3×8 = 24),
            // which is the [x, y] order used everywhere else. This loop walks dimension 0 with y
            // and dimension 1 with x, so it still sets every cell to None.
            for (int y = 0; y < windows.GetLength(0); y++)
            {
                for (int x = 0; x < windows.GetLength(1); x++)
                {
                    windows[y, x] = BalconyTypes.None;
                }
            }

            GetPath(ref windows);
            AddGlasshouses(ref windows, m_glassHouseCount);
            AddBalconies(ref windows, m_balconyCount);
            AddExtraWindows(ref windows);

            SpawnElements(windows);


            // ConnectBalconies pairs each remaining balcony door with a glass door or another
            // balcony door, so with an odd total the last door finds no partner; this case is
            // logged. With the defaults, 2 extra balconies and 2 glass houses give 2 + 2 = 4
            // doors.
            if ((m_glassDoors.Count + m_balconyDoors.Count) % 2 != 0)
            {
                DebugX.Log($"DOORS ON BALCONY {gameObject.name} MESSED UP! REROLL EVERYTHING! GlassDoor Count: {m_glassDoors.Count} / BalconyDoor Count: {m_balconyDoors.Count}", DebugX.Team.All, this);
            }

            ConnectBalconies();
        }

        /// <summary>
        /// The matrix is reset first, so the division applies to the camera's default matrix and
        /// does not compound every frame. For an unrotated camera, dividing m00 and m03 by X scales
        /// clip-space x down. With X = 2, an object has to be twice as far from the view centre
        /// horizontally before it leaves the culling range, and m11 with m13 do the same
        /// vertically.
        /// </summary>
        private void Update()
        {
            if (CameraManager.Instance.MainCamera != null)
            {
                var camera = CameraManager.Instance.MainCamera;
                camera.ResetCullingMatrix();
                var m = camera.cullingMatrix;
                m.m00 /= m_BalconyProjection_CullMatrix_X;
                m.m11 /= m_BalconyProjection_CullMatrix_Y;

                m.m03 /= m_BalconyProjection_CullMatrix_X;
                m.m13 /= m_BalconyProjection_CullMatrix_Y;
                camera.cullingMatrix = m;
            }
        }

        /// <summary>
        /// A coin flip picks the lair side. The entrance balcony goes on that side, moved 6 units
        /// inward, and the sword window goes on the other side. Pieces placed on the right are
        /// mirrored by negating their x scale. The tower appears only outside demo and early access
        /// builds, and the companion appears only when spawnCompanion is true.
        /// </summary>
        private void SpawnLairAndEntrance(bool spawnCompanion = false)
        {
            m_lairLeft = UtilityFunctions.CoinFlip();
            if (m_lairLeft)
            {
                var entrance = Instantiate(m_entranceBalcony, transform.position, Quaternion.identity, transform);
                var sword = Instantiate(m_swordWindow, transform.position, Quaternion.identity, transform);
                // entrancePosLeft plus 6 on x gives (9.5, 5.5); in the other branch
                // entrancePosRight minus 6 gives (24, 5.5).
                entrance.transform.localPosition = entrancePosLeft + new Vector3(6f, 0f, 0f);
                sword.transform.localPosition = entrancePosRight;

                m_entranceDoor = entrance.GetComponentInChildren<Door>();
                m_swordDoor = sword.GetComponentInChildren<Door>();

                // The entrance becomes the room's EntranceDoor and points back at this room.
                m_balcony.EntranceDoor = m_entranceDoor;
                m_entranceDoor.Room = m_balcony;

                if (!(GameManager.Instance.IsDemo || GameManager.Instance.IsEarlyAccess))
                {
                    var tower = Instantiate(m_lairTower, transform.position, Quaternion.identity, transform);
                    tower.transform.localPosition = lairPosLeft;
                    m_lairDoor = tower.GetComponentInChildren<Door>();
                    if (spawnCompanion)
                    {
                        var companion = Instantiate(m_companion, transform.position, Quaternion.identity, transform);
                        companion.transform.localPosition = lairPosRight;
                    }
                }
            }
            else
            {
                var entrance = Instantiate(m_entranceBalcony, transform.position, Quaternion.identity, transform);
                var sword = Instantiate(m_swordWindow, transform.position, Quaternion.identity, transform);
                entrance.transform.localPosition = entrancePosRight + new Vector3(-6f, 0f, 0f);
                entrance.transform.localScale = new Vector3(entrance.transform.localScale.x * -1, entrance.transform.localScale.y, entrance.transform.localScale.z);
                sword.transform.localPosition = entrancePosLeft;

                m_entranceDoor = entrance.GetComponentInChildren<Door>();
                m_swordDoor = sword.GetComponentInChildren<Door>();

                m_balcony.EntranceDoor = m_entranceDoor;
                m_entranceDoor.Room = m_balcony;

                if (!(GameManager.Instance.IsDemo || GameManager.Instance.IsEarlyAccess))
                {
                    var tower = Instantiate(m_lairTower, transform.position, Quaternion.identity, transform);
                    tower.transform.localPosition = lairPosRight;
                    tower.transform.localScale = new Vector3(tower.transform.localScale.x * -1, tower.transform.localScale.y, tower.transform.localScale.z);
                    m_lairDoor = tower.GetComponentInChildren<Door>();
                    if (spawnCompanion)
                    {
                        var companion = Instantiate(m_companion, transform.position, Quaternion.identity, transform);
                        companion.transform.localPosition = lairPosLeft;
                        companion.transform.localScale = new Vector3(companion.transform.localScale.x * -1, companion.transform.localScale.y, companion.transform.localScale.z);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the grid row by row. A cell (x, y) is placed at x·4 horizontally, plus 2 on odd
        /// rows, and at −y·4 vertically, so column 1 of row 3 lands at (6, −12) relative to the
        /// generator. Filling the door lists and m_lastConnection is a side effect that later steps
        /// rely on.
        /// </summary>
        private void SpawnElements(BalconyTypes[,] windows)
        {
            PrintWindows(windows);

            var xPos = BalconyPositionX.None;
            var yPos = BalconyPositionY.None;

            for (int y = 0; y < (windows.GetLength(1)); y++)
            {
                // Groups one row's pieces under its own object. Instantiate is given world
                // positions, so this parent does not move them.
                GameObject row = new GameObject();
                row.transform.SetParent(transform);
                row.name = $"Row {y}";
                row.transform.localPosition = Vector3.zero;

                yPos = GetYPos(y);
                for (int x = 0; x < (windows.GetLength(0)); x++)
                {
                    float offset = y % 2 == 0 ? 0 : m_offset / 2f;
                    xPos = GetXPos(x);

                    switch (windows[x, y])
                    {
                        case BalconyTypes.Window:
                        case BalconyTypes.WindowPath:
                            // Bonus windows use the fixed regular window for their column third.
                            // Their door is linked to a random remaining bonus room and joins
                            // m_bonusDoors.
                            if (m_bonusRoomIDs.Contains(new Vector2Int(x, y)))
                            {
                                GameObject Window = m_regularWindowLeft;
                                if (xPos == BalconyPositionX.Center)
                                {
                                    Window = m_regularWindowCenter;
                                }
                                else if (xPos == BalconyPositionX.Right)
                                {
                                    Window = m_regularWindowRight;
                                }

                                var windowElement = Instantiate(Window, transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, row.transform);
                                windowElement.name = $"Window {x}/{y}";

                                var door = windowElement.GetComponentInChildren<Door>();
                                door.OwnLayer = 0;
                                m_bonusDoors.Add(door);

                                // Each bonus room is used only once. An empty m_bonusRooms at this
                                // point would make the index access throw.
                                var randomIndex = Random.Range(0, m_bonusRooms.Count);
                                var randomRoom = m_bonusRooms[randomIndex];
                                RoomGenerator.ConnectDoors(door, Balcony, randomRoom.EntranceDoor, randomRoom);

                                m_bonusRooms.RemoveAt(randomIndex);
                            }
                            else
                            {
                                // Skips a window whose neighbouring two cells are both glass house
                                // blockers: the two to the right on a shifted row, or the two to
                                // the left on an unshifted row. The continue moves on to the next
                                // cell, so no connection is added and m_lastConnection keeps its
                                // old value.
                                if ((offset == m_offset / 2f && x < windows.GetLength(0) - 2 && windows[x + 1, y] == BalconyTypes.GlassHouseBlocker && windows[x + 2, y] == BalconyTypes.GlassHouseBlocker) ||
                                    (offset == 0 && x > 1 && windows[x - 1, y] == BalconyTypes.GlassHouseBlocker && windows[x - 2, y] == BalconyTypes.GlassHouseBlocker))
                                {
                                    continue;
                                }
                                // Top is the fallback; the checks below choose by row third.
                                List<Utilities.WeightedElement<GameObject>> currentList = m_windowsTop;

                                if (yPos == BalconyPositionY.Top)
                                {
                                    currentList = m_windowsTop;
                                }
                                else if (yPos == BalconyPositionY.Center)
                                {
                                    currentList = m_windowsCenter;
                                }
                                else if (yPos == BalconyPositionY.Bottom)
                                {
                                    currentList = m_windowsBottom;
                                }

                                var windowElement = Utilities.WeightedElement<GameObject>.GetRandomElement(currentList);

                                // Path cells draw again until the prefab has no
                                // DungeonEndCrumblingStep among its children. The list must hold
                                // at least one prefab without one, or this loop never ends.
                                while (windows[x, y] == BalconyTypes.WindowPath && UtilityFunctions.TryGetComponentInChildren<DungeonEndCrumblingStep>(windowElement, out var crumblingStep))
                                {
                                    windowElement = Utilities.WeightedElement<GameObject>.GetRandomElement(currentList);
                                }

                                // Applied after the draw, so every window on the last row becomes
                                // the folding spot, path cells included.
                                if (y == windows.GetLength(1) - 1)
                                {
                                    windowElement = m_foldingSpot;
                                }

                                var window = Instantiate(windowElement, transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, row.transform);
                                window.name = $"Window {x}/{y}";
                            }

                            // Runs for bonus and regular windows alike.
                            AddConnection(windows, y, x, row.transform, out m_lastConnection);
                            break;

                        case BalconyTypes.Balcony:
                            // A balcony starting in column 2 reaches into column 3, so it uses the
                            // center prefab even though GetXPos reports Left.
                            if (x == 2)
                            {
                                xPos = BalconyPositionX.Center;
                            }

                            GameObject prefab;
                            // BalconySpawnHelper may return either cell of the pair, so both cells
                            // of the balcony that starts at x are compared.
                            if (m_exitBalconyID == new Vector2Int(x, y) || m_exitBalconyID == new Vector2Int(x + 1, y))
                            {
                                switch (xPos)
                                {
                                    case BalconyPositionX.Right:
                                        prefab = m_exitBalconyRight;
                                        break;
                                    default:
                                    case BalconyPositionX.Left:
                                        prefab = m_exitBalconyLeft;
                                        break;
                                    case BalconyPositionX.Center:
                                        prefab = m_exitBalconyCenter;
                                        break;
                                }
                            }
                            else
                            {
                                switch (xPos)
                                {
                                    case BalconyPositionX.Right:
                                        prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_balconiesRight);
                                        break;
                                    default:
                                    case BalconyPositionX.Left:
                                        prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_balconiesLeft);
                                        break;
                                    case BalconyPositionX.Center:
                                        prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_balconiesCenter);
                                        break;
                                }
                            }

                            var balcony = Instantiate(prefab, transform.position + new Vector3(x * m_offset + offset + 2.5f, -y * m_offset, 1f), Quaternion.identity, row.transform);
                            // Skips the second cell of the pair so it is not spawned again; the
                            // name and the checks below therefore use the incremented x.
                            x++;
                            balcony.name = $"Balcony {x}/{y}";

                            if (m_exitBalconyID == new Vector2Int(x - 1, y) || m_exitBalconyID == new Vector2Int(x, y))
                            {
                                // The exit balcony's door replaces the room's first exit door.
                                // Leaving through it sets EnableOnEnable on the balcony's depth
                                // switch.
                                m_exitDoorBalcony = balcony.GetComponentInChildren<Door>();
                                Balcony.ExitDoors[0] = m_exitDoorBalcony;
                                BalconyDepthSwitch dSwitch = balcony.GetComponentInChildren<BalconyDepthSwitch>();
                                m_exitDoorBalcony.OnExitDoor.AddListener(() =>
                                {
                                    dSwitch.EnableOnEnable = true;
                                });
                            }
                            else if (m_topBalconyID == new Vector2Int(x - 1, y) || m_topBalconyID == new Vector2Int(x, y))
                            {
                                m_topBalconyDoor = balcony.GetComponentInChildren<Door>();
                            }
                            else if (m_bottomBalconyID == new Vector2Int(x - 1, y) || m_bottomBalconyID == new Vector2Int(x, y))
                            {
                                m_bottomBalconyDoor = balcony.GetComponentInChildren<Door>();
                            }
                            else
                            {
                                // Every balcony that is not the exit, top or bottom one goes into
                                // the pool that ConnectBalconies pairs.
                                m_balconyDoors.Add(balcony.GetComponentInChildren<Door>());
                            }
                            break;

                        case BalconyTypes.GlassHouse:

                            if (x == 2)
                            {
                                xPos = BalconyPositionX.Center;
                            }

                            // Bonus glass house: an exit house whose doors are split between a
                            // bonus room and the pairing pool.
                            if (UtilityFunctions.RollChance(m_bonusChance))
                            {
                                switch (xPos)
                                {
                                    case BalconyPositionX.Right:
                                        prefab = m_exitHouseRight;
                                        break;
                                    default:
                                    case BalconyPositionX.Left:
                                        prefab = m_exitHouseLeft;
                                        break;
                                    case BalconyPositionX.Center:
                                        prefab = m_exitHouseCenter;
                                        break;
                                }

                                var house = Instantiate(prefab, transform.position + new Vector3(x * m_offset + offset + 2.5f, -y * m_offset - 2.5f, 1f), Quaternion.identity, row.transform);
                                house.name = $"Glasshouse {x}/{y}";
                                var doors = house.GetComponentsInChildren<Door>();

                                // The bonus room starts inactive under m_parent.
                                var room = Instantiate(Utilities.WeightedElement<Room>.GetRandomElement(m_bonusRoomPrefabs), m_parent);
                                room.gameObject.SetActive(false);

                                // With two doors, rand 0 sends door 0 to the bonus room and door 1
                                // to m_glassDoors, and rand 1 does the reverse.
                                var rand = Random.Range(0, doors.Length);
                                m_bonusDoors.Add(doors[rand]);
                                RoomGenerator.ConnectDoors(doors[rand], Balcony, room.EntranceDoor, room);

                                m_glassDoors.Add(doors[rand == 0 ? 1 : 0]);

                                break;
                            }

                            switch (xPos)
                            {
                                case BalconyPositionX.Right:
                                    prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_glassHousesRight);
                                    break;
                                default:
                                case BalconyPositionX.Left:
                                    prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_glassHousesLeft);
                                    break;
                                case BalconyPositionX.Center:
                                    prefab = Utilities.WeightedElement<GameObject>.GetRandomElement(m_glassHousesCenter);
                                    break;
                            }

                            // Placed at the same offset as an exit house. Its single door joins
                            // the pairing pool.
                            var glashouse = Instantiate(prefab, transform.position + new Vector3(x * m_offset + offset + 2.5f, -y * m_offset - 2.5f, 1f), Quaternion.identity, row.transform);
                            glashouse.name = $"Glasshouse {x}/{y}";
                            m_glassDoors.Add(glashouse.GetComponentInChildren<Door>());
                            break;

                        case BalconyTypes.None:
                            // No decoration follows a window that placed a horizontal piece, since
                            // that piece sits over the following empty cell. The flag only changes
                            // at window cells, so it can also hold across later empty cells and
                            // into the next row.
                            if (UtilityFunctions.RollChance(m_decorationProbability) && !m_lastConnection)
                            {
                                // Same blocker rule as for windows, so decoration is not placed
                                // beside a glass house's two blocker cells either.
                                if ((offset == m_offset / 2f && x < windows.GetLength(0) - 2 && windows[x + 1, y] == BalconyTypes.GlassHouseBlocker && windows[x + 2, y] == BalconyTypes.GlassHouseBlocker) ||
                                    (offset == 0 && x > 1 && windows[x - 1, y] == BalconyTypes.GlassHouseBlocker && windows[x - 2, y] == BalconyTypes.GlassHouseBlocker))
                                {
                                    continue;
                                }

                                var decoration = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_decoractions), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, row.transform);
                                decoration.name = $"Decoration {x}/{y}";
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// With the default width of 3: columns 0–2 are Left, 3–5 Center and 6–8 Right.
        /// </summary>
        private BalconyPositionX GetXPos(int x)
        {
            if (x < m_gridWidth)
            {
                return BalconyPositionX.Left;
            }
            else if (x >= m_gridWidth * 2)
            {
                return BalconyPositionX.Right;
            }

            return BalconyPositionX.Center;
        }
        /// <summary>
        /// With the default height of 8: rows 0–7 are Top, 8–15 Center and 16–23 Bottom.
        /// </summary>
        private BalconyPositionY GetYPos(int y)
        {
            if (y < m_gridHeight)
            {
                return BalconyPositionY.Top;
            }
            else if (y >= m_gridHeight * 2)
            {
                return BalconyPositionY.Bottom;
            }

            return BalconyPositionY.Center;
        }

        /// <summary>
        /// Carves a WindowPath from a random column of row 0 down to the last row, then marks extra
        /// Window cells starting at the lair's side on row 2. Neighbours follow the stagger. A cell
        /// x on an unshifted even row sits above odd-row cells x−1 and x, and a cell x on a shifted
        /// odd row sits above even-row cells x and x+1.
        /// </summary>
        private void GetPath(ref BalconyTypes[,] windows)
        {
            var lastPath = new List<Vector2Int>();
            var steps = new List<Vector2Int>();
            // Get BalconyWindows
            int xLength = windows.GetLength(0);
            int yLength = windows.GetLength(1);

            // The integer Random.Range excludes its maximum, so the start column is 0–8.
            var currentStep = new Vector2Int(UnityEngine.Random.Range(0, xLength), 0);
            windows[currentStep.x, currentStep.y] = BalconyTypes.WindowPath;

            // Candidates are left, right, straight down and the one diagonal the stagger allows.
            // Cells already visited are removed, so the walk cannot go back sideways. The walk can
            // only enter a row from the row above, so the cell straight below is always unvisited
            // and a candidate always remains. The loop therefore ends on the last row.
            while (currentStep.y < yLength - 1)
            {
                steps.Clear();

                if (currentStep.x - 1 >= 0)
                {
                    steps.Add(new Vector2Int(currentStep.x - 1, currentStep.y));
                }
                if (currentStep.x + 1 < xLength)
                {
                    steps.Add(new Vector2Int(currentStep.x + 1, currentStep.y));
                }
                // For example, from (4, 2) on an even row the candidates are (3, 2), (5, 2), (3,
                // 3) and (4, 3); from (4, 3) the diagonal candidate is (5, 4).
                if (currentStep.x - 1 >= 0 && currentStep.y + 1 < yLength && currentStep.y % 2 == 0)
                {
                    steps.Add(new Vector2Int(currentStep.x - 1, currentStep.y + 1));
                    steps.Add(new Vector2Int(currentStep.x - 1, currentStep.y + 1));
                }
                if (currentStep.y + 1 < yLength )
                {
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y + 1));
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y + 1));
                }
                if (currentStep.x + 1 < xLength && currentStep.y + 1 < yLength 
                    && currentStep.y % 2 != 0)
                {
                    steps.Add(new Vector2Int(currentStep.x + 1, currentStep.y + 1));
                    steps.Add(new Vector2Int(currentStep.x + 1, currentStep.y + 1));
                }

                steps = steps.Except(lastPath).ToList();
                currentStep = steps.GetRandomElement();
                lastPath.Add(currentStep);

                windows[currentStep.x, currentStep.y] = BalconyTypes.WindowPath;
            }

            // lookRight is +1 when the lair is on the left, so this walk moves inward from column
            // 0, or from column 8 with −1 in the other case.
            var lookRight = m_lairLeft ? 1 : -1;
            bool endPointFound = false;
            if (m_lairLeft)
            {
                currentStep = new Vector2Int(0, 2);
            }
            else
            {
                currentStep = new Vector2Int(xLength - 1, 2);
            }

            // Each cell visited becomes a Window. The walk stops once the cell toward the other
            // side, below or above is already a Window, or when it steps onto a Window cell. Only
            // Window counts here, not WindowPath.
            while (!endPointFound && windows[currentStep.x, currentStep.y] != BalconyTypes.Window)
            {
                steps.Clear();

                windows[currentStep.x, currentStep.y] = BalconyTypes.Window;

                if (windows[currentStep.x + lookRight, currentStep.y] == BalconyTypes.Window)
                {
                    steps.Add(new Vector2Int(currentStep.x + lookRight, currentStep.y));
                }
                if (windows[currentStep.x, currentStep.y + 1] == BalconyTypes.Window)
                {
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y + 1));
                }
                if (windows[currentStep.x, currentStep.y - 1] == BalconyTypes.Window)
                {
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y - 1));
                }

                if (steps.Count <= 0)
                {
                    steps.Clear();
                    steps.Add(new Vector2Int(currentStep.x + lookRight, currentStep.y));
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y + 1));
                    steps.Add(new Vector2Int(currentStep.x, currentStep.y - 1));
                    currentStep = steps.GetRandomElement();
                }
                else
                {
                    endPointFound = true;
                }
            }
        }

        /// <summary>
        /// Keeps drawing random None cells until glasshouseCount houses are placed. For each cell,
        /// the four layouts are tried in order 0 to 3 and the first that fits is used, so
        /// availableOptions never holds more than one entry; if none fits, a new cell is drawn. A
        /// layout needs the other three cells of a 2×2 block, plus one extra cell on the block's
        /// lower row, to be None. Both loops repeat until they succeed.
        /// </summary>
        private void AddGlasshouses(ref BalconyTypes[,] windows, int glasshouseCount)
        {
            var availableOptions = new List<int>();
            var houses = new List<Vector2Int>();

            int xLength = windows.GetLength(0);
            // Draws only rows 0–20, which keeps the bottom rows clear of glass houses.
            int yLength = windows.GetLength(1) - 3;
            while (houses.Count < glasshouseCount)
            {
                availableOptions.Clear();
                var currentWindow = new Vector2Int(Random.Range(0, xLength), Random.Range(0, yLength));

                while (windows[currentWindow.x, currentWindow.y] != BalconyTypes.None)
                {
                    currentWindow = new Vector2Int(Random.Range(0, xLength), Random.Range(0, yLength));
                }

                // Shift of the drawn cell's row: 0 on even rows and 2 on odd rows. It decides on
                // which side the extra lower-row cell is checked and claimed.
                float offset = currentWindow.y % 2 == 0 ? 0 : m_offset / 2f;

                // Layout 0 makes the drawn cell the bottom-right corner of the block.
                if (currentWindow.x - 1 >= 0 && currentWindow.y - 1 >= 0)
                {
                    if (windows[currentWindow.x - 1, currentWindow.y] == BalconyTypes.None &&
                    windows[currentWindow.x - 1, currentWindow.y - 1] == BalconyTypes.None &&
                    windows[currentWindow.x, currentWindow.y - 1] == BalconyTypes.None &&
                    ((offset == 0 && currentWindow.x + 1 < xLength && windows[currentWindow.x + 1, currentWindow.y] == BalconyTypes.None) ||
                    (offset != 0 && (currentWindow.x - 2) >= 0 && windows[currentWindow.x - 2, currentWindow.y] == BalconyTypes.None)))
                    {
                        availableOptions.Add(0);
                    }
                }
                // Layout 1 makes the drawn cell the bottom-left corner of the block.
                if (availableOptions.Count == 0 && currentWindow.x + 1 < xLength && currentWindow.y - 1 >= 0)
                {
                    if (windows[currentWindow.x, currentWindow.y - 1] == BalconyTypes.None &&
                        windows[currentWindow.x + 1, currentWindow.y - 1] == BalconyTypes.None &&
                        windows[currentWindow.x + 1, currentWindow.y] == BalconyTypes.None &&
                        ((offset == 0 && currentWindow.x - 1 >= 0 && windows[currentWindow.x - 1, currentWindow.y] == BalconyTypes.None) ||
                        (offset != 0 && (currentWindow.x + 2) < xLength && windows[currentWindow.x + 2, currentWindow.y] == BalconyTypes.None)))
                    {
                        availableOptions.Add(1);
                    }
                }
                // Layout 2 makes the drawn cell the top-left corner of the block. The lower row
                // may be at most row 21.
                if (availableOptions.Count == 0 && currentWindow.x + 1 < xLength && currentWindow.y + 1 < (yLength + 1))
                {
                    if (windows[currentWindow.x + 1, currentWindow.y] == BalconyTypes.None &&
                        windows[currentWindow.x + 1, currentWindow.y + 1] == BalconyTypes.None &&
                        windows[currentWindow.x, currentWindow.y + 1] == BalconyTypes.None &&
                        ((offset == 0 && currentWindow.x - 1 >= 0 && windows[currentWindow.x - 1, currentWindow.y + 1] == BalconyTypes.None) ||
                        (offset != 0 && (currentWindow.x + 2) < xLength && windows[currentWindow.x + 2, currentWindow.y + 1] == BalconyTypes.None)))
                    {
                        availableOptions.Add(2);
                    }
                }
                // Layout 3 makes the drawn cell the top-right corner of the block, with the same
                // row limit as layout 2.
                if (availableOptions.Count == 0 && currentWindow.x - 1 >= 0 && currentWindow.y + 1 < (yLength + 1))
                {
                    if (windows[currentWindow.x, currentWindow.y + 1] == BalconyTypes.None &&
                        windows[currentWindow.x - 1, currentWindow.y + 1] == BalconyTypes.None &&
                        windows[currentWindow.x - 1, currentWindow.y] == BalconyTypes.None &&
                        ((offset == 0 && currentWindow.x + 1 < xLength && windows[currentWindow.x + 1, currentWindow.y + 1] == BalconyTypes.None) ||
                        (offset != 0 && (currentWindow.x - 2) >= 0 && windows[currentWindow.x - 2, currentWindow.y + 1] == BalconyTypes.None)))
                    {
                        availableOptions.Add(3);
                    }
                }

                if (availableOptions.Count > 0)
                {
                    int randomNumber = UtilityFunctions.GetRandomElement(availableOptions);
                    switch (randomNumber)
                    {
                        // In every layout the GlassHouse value ends up on the block's top-left
                        // cell, and that cell is recorded in houses.
                        case 0:
                            windows[currentWindow.x, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x - 1, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x - 1, currentWindow.y - 1] = BalconyTypes.GlassHouse;
                            windows[currentWindow.x, currentWindow.y - 1] = BalconyTypes.GlassHouseBlocker;

                            if (offset == 0 && currentWindow.x + 1 < xLength)
                            {
                                windows[currentWindow.x + 1, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            }
                            else if (offset != 0 && (currentWindow.x - 2) >= 0)
                            {
                                windows[currentWindow.x - 2, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            }

                            houses.Add(new Vector2Int(currentWindow.x - 1, currentWindow.y - 1));
                            break;
                        case 1:
                            windows[currentWindow.x, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x, currentWindow.y - 1] = BalconyTypes.GlassHouse;
                            windows[currentWindow.x + 1, currentWindow.y - 1] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x + 1, currentWindow.y] = BalconyTypes.GlassHouseBlocker;

                            if (offset == 0 && currentWindow.x - 1 >= 0)
                            {
                                windows[currentWindow.x - 1, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            }
                            else if (offset != 0 && currentWindow.x + 2 < xLength)
                            {
                                windows[currentWindow.x + 2, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            }
                            

                            houses.Add(new Vector2Int(currentWindow.x, currentWindow.y - 1));
                            break;
                        case 2:
                            windows[currentWindow.x, currentWindow.y] = BalconyTypes.GlassHouse;
                            windows[currentWindow.x + 1, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x + 1, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;

                            if (offset == 0 && currentWindow.x - 1 >= 0)
                            {
                                windows[currentWindow.x - 1, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            }
                            else if (offset != 0 && currentWindow.x + 2 < xLength)
                            {
                                windows[currentWindow.x + 2, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            }


                            houses.Add(new Vector2Int(currentWindow.x, currentWindow.y));
                            break;
                        case 3:
                            windows[currentWindow.x, currentWindow.y] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x - 1, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            windows[currentWindow.x - 1, currentWindow.y] = BalconyTypes.GlassHouse;

                            if (offset == 0 && currentWindow.x + 1 < xLength)
                            {
                                windows[currentWindow.x + 1, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            }
                            else if (offset != 0 && currentWindow.x - 2 >= 0)
                            {
                                windows[currentWindow.x - 2, currentWindow.y + 1] = BalconyTypes.GlassHouseBlocker;
                            }

                            houses.Add(new Vector2Int(currentWindow.x - 1, currentWindow.y));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Places the exit, top and bottom balconies first, then random extras until balconyCount
        /// is reached. index starts at 3 to account for those three, so the default count of 5 adds
        /// 2 extras.
        /// </summary>
        private void AddBalconies(ref BalconyTypes[,] windows, int balconyCount)
        {
            int index = 3;

            int xLength = windows.GetLength(0);

            // Draws a None cell in rows minY to maxY−1, rejecting rows 0–2. It tries to pair the
            // cell with its neighbour on the CoinFlipInt side, then with the opposite side, and
            // marks both cells Balcony. The drawn cell is returned in the first case and its
            // partner in the second. If the range has no free cell, this never returns.
            Vector2Int BalconySpawnHelper(BalconyTypes[,] current, int minY, int maxY)
            {
                var currentPos = new Vector2Int(UnityEngine.Random.Range(0, xLength), UnityEngine.Random.Range(minY, maxY));
                while (currentPos.y <= 2 || current[currentPos.x, currentPos.y] != BalconyTypes.None)
                {
                    currentPos = new Vector2Int(UnityEngine.Random.Range(0, xLength), UnityEngine.Random.Range(minY, maxY));
                }

                int flip = UtilityFunctions.CoinFlipInt();
                if (currentPos.x + flip >= 0 && currentPos.x + flip < xLength &&
                    current[currentPos.x + flip, currentPos.y] == BalconyTypes.None)
                {
                    current[currentPos.x, currentPos.y] = BalconyTypes.Balcony;
                    current[currentPos.x + flip, currentPos.y] = BalconyTypes.Balcony;

                    return currentPos;
                }
                else if (currentPos.x - flip >= 0 && currentPos.x - flip < xLength &&
                    current[currentPos.x - flip, currentPos.y] == BalconyTypes.None)
                {
                    current[currentPos.x, currentPos.y] = BalconyTypes.Balcony;
                    current[currentPos.x - flip, currentPos.y] = BalconyTypes.Balcony;
                    currentPos = new Vector2Int(currentPos.x - flip, currentPos.y);
                    return currentPos;
                }
                else
                {
                    // Neither neighbour is free, so the helper logs and starts over with a fresh
                    // draw.
                    DebugX.Log("THIS SHOULDN'T HAPPEN");
                    return (BalconySpawnHelper(current, minY, maxY));
                }
            }

            int yLength = windows.GetLength(1);

            // The exit balcony can only land on row 23, before AddExtraWindows fills the rest of
            // that row with windows. The top balcony lands on rows 3–7 and the bottom one on rows
            // 15–22.
            m_exitBalconyID = BalconySpawnHelper(windows, yLength - 1, yLength);
            m_topBalconyID = BalconySpawnHelper(windows, 0, m_gridHeight);
            m_bottomBalconyID = BalconySpawnHelper(windows, (m_gridHeight * 2) - 1, yLength - 1);

            while (index < balconyCount)
            {
                // Extras can land on rows 3–23. Their return value is not kept, so their doors end
                // up in m_balconyDoors.
                BalconySpawnHelper(windows, 0, yLength);
                index++;
            }
        }

        /// <summary>
        /// Turns every empty cell of the last row into a Window. At each patch origin, where x and
        /// y are both multiples of 3, it tops up the 3×3 patch to at least 5 occupied cells. With 9
        /// columns and 24 rows there are 3 by 8 = 24 patches, all fully inside the grid.
        /// </summary>
        private void AddExtraWindows(ref BalconyTypes[,] windows)
        {
            for (int x = 0; x < windows.GetLength(0); x++)
            {
                for (int y = 0; y < windows.GetLength(1); y++)
                {
                    if (y == windows.GetLength(1) - 1 && windows[x, y] == BalconyTypes.None)
                    {
                        windows[x, y] = BalconyTypes.Window;
                    }
                    else if (x % m_patchSize == 0 && y % m_patchSize == 0)
                    {
                        int windowCount = 0;
                        var patchList = new List<Vector2Int>();
                        for (int i = 0; i < m_patchSize; i++)
                        {
                            for (int j = 0; j < m_patchSize; j++)
                            {
                                patchList.Add(new Vector2Int(x + i, y + j));
                            }
                        }

                        foreach (var item in patchList)
                        {
                            if (windows[item.x, item.y] != BalconyTypes.None)
                            {
                                windowCount++;
                            }
                        }

                        // A patch with 2 occupied cells gets 3 new windows placed in random empty
                        // cells.
                        if (windowCount < m_minElementsPatch)
                        {
                            for (int i = windowCount; i < m_minElementsPatch; i++)
                            {
                                var item = UtilityFunctions.GetRandomElement(patchList);
                                // At most 4 cells of the patch are occupied whenever this search
                                // runs, so at least 5 empty cells remain and the search always
                                // ends.
                                while (windows[item.x, item.y] != BalconyTypes.None)
                                {
                                    item = UtilityFunctions.GetRandomElement(patchList);
                                }

                                windows[item.x, item.y] = BalconyTypes.Window;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places connectors for the window at (x, y). A horizontal piece goes over the next cell
        /// when that cell is empty and the one after it is a Window. A vertical piece links to a
        /// window on the row below. On an even row the lower cell with the same x lies to the lower
        /// right, so it gets verticalRight and x−1 gets verticalLeft. On an odd row the same x lies
        /// to the lower left and x+1 to the lower right. The straight-below window takes priority.
        /// </summary>
        private void AddConnection(BalconyTypes[,] windows, int y, int x, Transform parent, out bool connection)
        {
            float offset = y % 2 == 0 ? 0 : m_offset / 2f;

            if (x < (windows.GetLength(0)) - 2 && windows[x + 1, y] == BalconyTypes.None && windows[x + 2, y] == BalconyTypes.Window)
            {
                var connectionHorizontal = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_horizontal), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f) + new Vector3(4.3f, -1.2f, 0f), Quaternion.identity, parent);
                connectionHorizontal.name = $"Horizontal [{x}][{y}]";
                connection = true;
            }
            else
            {
                connection = false;
            }

            // The last row has nothing below it, so only the horizontal check applies there.
            if (y >= windows.GetLength(1) - 1)
            {
                return;
            }

            if (offset == 0)
            {
                if (windows[x, y + 1] == BalconyTypes.Window || windows[x, y + 1] == BalconyTypes.WindowPath)
                {
                    var connectionRes = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_verticalRight), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, parent);
                    connectionRes.name = $"Vertical [{x}][{y}]";
                }
                else if (x > 0 && (windows[x - 1, y + 1] == BalconyTypes.Window || windows[x - 1, y + 1] == BalconyTypes.WindowPath))
                {
                    var connectionRes = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_verticalLeft), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, parent);
                    connectionRes.name = $"Vertical [{x}][{y}]";
                }
            }
            else if (offset == m_offset / 2f)
            {
                if (windows[x, y + 1] == BalconyTypes.Window || windows[x, y + 1] == BalconyTypes.WindowPath)
                {
                    var connectionRes = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_verticalLeft), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, parent);
                    connectionRes.name = $"Vertical [{x}][{y}]";
                }
                else if ((x < (windows.GetLength(0)) - 1))
                {
                    if (windows[x + 1, y + 1] == BalconyTypes.Window || windows[x + 1, y + 1] == BalconyTypes.WindowPath)
                    {
                        var connectionRes = Instantiate(Utilities.WeightedElement<GameObject>.GetRandomElement(m_verticalRight), transform.position + new Vector3(x * m_offset + offset, -y * m_offset, 1f), Quaternion.identity, parent);
                        connectionRes.name = $"Vertical [{x}][{y}]";
                    }
                }
            }
        }
        /// <summary>
        /// Links the top and bottom balcony doors to each other first. Each loop pass then draws a
        /// random balcony door and pairs it with a random glass door while any remain, otherwise
        /// with another balcony door. With 2 balcony doors and 2 glass doors, each balcony door
        /// leads to a glass house. Glass doors left after the balcony doors run out stay
        /// unconnected.
        /// </summary>
        private void ConnectBalconies()
        {
            RoomGenerator.ConnectDoors(m_topBalconyDoor, Balcony, m_bottomBalconyDoor, Balcony);

            while (m_balconyDoors.Count > 0)
            {
                var index = UnityEngine.Random.Range(0, m_balconyDoors.Count);
                var balcony1 = m_balconyDoors[index];
                Door balcony2;
                m_balconyDoors.RemoveAt(index);
                if (m_glassDoors.Count > 0)
                {
                    index = UnityEngine.Random.Range(0, m_glassDoors.Count);
                    balcony2 = m_glassDoors[index];
                    m_glassDoors.RemoveAt(index);
                }
                else
                {
                    index = UnityEngine.Random.Range(0, m_balconyDoors.Count);
                    balcony2 = m_balconyDoors[index];
                    m_balconyDoors.RemoveAt(index);
                }

                // Both doors of each pair get OwnLayer 0.
                balcony1.OwnLayer = 0;
                balcony2.OwnLayer = 0;

                RoomGenerator.ConnectDoors(balcony1, Balcony, balcony2, Balcony);
            }
        }

        /// <summary>
        /// Instantiates a death trap room, a lair and limbo, then chains them. The lair tower door
        /// leads to the death trap entrance, the death trap's ExitDoors[0] leads to the lair
        /// entrance, and the lair's ExitDoors[1] leads to the limbo entrance. This needs m_lairDoor
        /// from SpawnLairAndEntrance and a lair prefab with at least two exit doors. All three
        /// rooms start inactive.
        /// </summary>
        private void CreateLair()
        {
            m_deathTrapRoom = Instantiate(Utilities.WeightedElement<Room>.GetRandomElement(m_deathTrapRooms), m_parent);
            m_eveliusLair = Instantiate(Utilities.WeightedElement<Room>.GetRandomElement(m_eveliusLairs), m_parent);
            m_limbo = Instantiate(m_limboPrefab, m_parent);

            RoomGenerator.ConnectDoors(m_lairDoor, m_balcony, m_deathTrapRoom.EntranceDoor, m_deathTrapRoom);
            RoomGenerator.ConnectDoors(m_deathTrapRoom.ExitDoors[0], m_deathTrapRoom, m_eveliusLair.EntranceDoor, m_eveliusLair);
            RoomGenerator.ConnectDoors(m_limbo.EntranceDoor, m_limbo, m_eveliusLair.ExitDoors[1], m_eveliusLair);

            m_deathTrapRoom.SegmentType = SegmentManager.SegmentType.Lair;
            m_deathTrapRoom.SegmentID = SegmentManager.Instance.LairID;
            // Only the death trap room also gets the Balcony room-type flag; |= keeps its existing
            // flags.
            m_deathTrapRoom.RoomType |= RoomType.Balcony;

            m_eveliusLair.SegmentType = SegmentManager.SegmentType.Lair;
            m_eveliusLair.SegmentID = SegmentManager.Instance.LairID;

            m_limbo.SegmentType = SegmentManager.SegmentType.Lair;
            m_limbo.SegmentID = SegmentManager.Instance.LairID;

            // Leaving limbo loads the master scene, and entering that door switches the player's
            // stats into endgame mode with the same scene.
            m_limbo.ExitDoors[0].LoadSceneName = Village.VillageManager.LoadScene.MasterScene;
            var endGame = new UnityAction(() =>
            {
                GameManager.Instance.Player.Stats.EndgameMode = true;
                GameManager.Instance.Player.Stats.LoadScene = Village.VillageManager.LoadScene.MasterScene;
            });

            m_limbo.ExitDoors[0].OnEnterDoor.AddListener(endGame);

            m_deathTrapRoom.gameObject.SetActive(false);
            m_eveliusLair.gameObject.SetActive(false);
            m_limbo.gameObject.SetActive(false);
        }

        /// <summary>
        /// Passes the grid's row count (8 × 3 = 24), the cell spacing and a horizontal range from
        /// 15 units left to 50 units right of the generator.
        /// </summary>
        private void SpawnBird()
        {
            var y = m_gridHeight * m_patchSize;
            var bird = Instantiate(m_birdPrefab, transform);
            bird.Initialize(transform, y, m_offset, transform.position.x - 15f, transform.position.x + 50f);
        }

        /// <summary>
        /// Logs the grid as text, one line per row with one character per column, for example
        /// "xWWPxBBxx", using the legend in Convert.
        /// </summary>
        private void PrintWindows(BalconyTypes[,] windows)
        {
            string row = gameObject.name + "\n";
            for (int y = 0; y < windows.GetLength(1); y++)
            {
                for (int x = 0; x < windows.GetLength(0); x++)
                {
                    row += Convert(windows[x, y]);
                }
                row += "\n";
            }

            DebugX.Log(row, DebugX.Team.Belrorix);
        }
        /// <summary>
        /// Values without a case print as x, the same as None.
        /// </summary>
        private string Convert(BalconyTypes type)
        {
            switch (type)
            {
                case BalconyTypes.None:
                    return "x";
                case BalconyTypes.Window:
                    return "W";
                case BalconyTypes.WindowPath:
                    return "P";
                case BalconyTypes.Balcony:
                    return "B";
                case BalconyTypes.GlassHouse:
                    return "G";
                case BalconyTypes.GlassHouseBlocker:
                    return "o";
            }
            return "x";
        }

        /// <summary>
        /// Reading material gives this renderer its own material instance, so the projection amount
        /// is set for this sprite only.
        /// </summary>
        public void SetBalconyMaterials(SpriteRenderer itemSprite)
        {
            itemSprite.material.SetFloat("Balcony_Projection_Amount", m_BalconyProjection_Amount);
        }

        /// <summary>
        /// Sets the same per-material property back to 0 for the sprite.
        /// </summary>
        public void ResetBalconyMaterials(SpriteRenderer itemSprite)
        {
            itemSprite.material.SetFloat("Balcony_Projection_Amount", 0f);
        }
    }
}
