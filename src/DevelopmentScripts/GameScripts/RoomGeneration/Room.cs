/*
 * A room in the generated tower: it holds inspector-set identity and visuals (type, difficulty,
 * floor type, backgrounds, depth shapes, fog, camera size and post-processing, music), connection
 * points and doors, plus runtime state filled in by generation code through its properties. Start
 * optionally runs a one-shot depth-layer fetch that assigns a layer to every ObjectLayerSet and
 * LevelElement beneath the room. It then may swap in an inspector-set element list. EnterRoom and
 * ExitRoom switch the room's GameObject on and off, update shared camera and audio managers and
 * raise the entry and exit Action events, with first entry distinguished from later ones through
 * VisitedRoom.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using LuckyTower.LevelLayers;
using LuckyTower.Utilities;
using UnityEngine;
using Object = System.Object;

namespace LuckyTower.RoomGeneration
{
    public class Room : MonoBehaviour
    {
        #region Really Shitty Inspector
        [Header("Base Information")]
        [SerializeField] private RoomType m_roomType;
        [SerializeField] private int m_difficulty;
        [SerializeField] private FloorTypes m_floorType = FloorTypes.Stone;
        
        [Space]
        [SerializeField] private Transform m_levelElementParent;

        [Header("Visuals")] 
        [SerializeField] private SpriteRenderer m_background;
        [SerializeField] private SpriteRenderer m_wallPattern;
        [SerializeField] private SpriteRenderer m_rimlightPattern;
        [SerializeField] private SpriteRenderer m_rimlightPatternWindow;
        [SerializeField] private VertexShape m_depthBgShape;
        [SerializeField] private VertexShape m_depthFgShape;
        [SerializeField] private bool m_enableFog = true;
        [SerializeField] private bool m_enablePlayerViewFog = true;
        [SerializeField] private Vector3 m_roomOffset = Vector3.zero;
        [SerializeField] private CameraManager.PostProcessingPreset m_postProcessing = CameraManager.PostProcessingPreset.DungeonOne;

        [Space]
        [SerializeField] private float m_overrideCamsize = -1f;

        [Header("Bounds")] 
        [SerializeField] private BoxCollider2D m_collider;
        [SerializeField] private CompositeCollider2D m_compositeCollider;

        [SerializeField] private SpriteRenderer[] m_borders;
        [SerializeField] private Vector2 m_inPoint;
        [SerializeField] private Vector2 m_outPoint;
        
        /// <summary>
        /// Runtime-only state, not serialized: set by EnterRoom and ExitRoom, and VisitedRoom
        /// decides which entry event fires.
        /// </summary>
        private bool m_currentRoom;
        private bool m_visitedRoom;
        private int m_firstdepthLayerToIndex;
        private int m_lastDepthLayerFromIndex;
        /// <summary>
        /// Filled by the layer fetch in Start as half the number of LayerSwitch components under
        /// the room.
        /// </summary>
        private int m_depthLayers;
        /// <summary>
        /// Defaults to allowing trap walls; only changed through AllowTrapWalls.
        /// </summary>
        private bool m_allowTrapWalls = true;
        [Space]
        [SerializeField] private bool m_fetchLayers;
        /// <summary>
        /// -1 until assigned through EndgameIndex; nothing in this class reads it.
        /// </summary>
        private int m_endgameIndex = -1;
        private Bounds m_boundsLocal;
        private Bounds m_boundsWorld;
        
        private ElementDirection m_endDirection = ElementDirection.Right;
        /// <summary>
        /// These IDs start at -1 and are only written through their properties; ReadOnly shows them
        /// in the inspector without letting it edit them.
        /// </summary>
        [SerializeField] [ReadOnly] private int m_segmentID = -1;
        [SerializeField] [ReadOnly] private int m_floorID = -1;
        [SerializeField] private SegmentManager.SegmentType m_segmentType;
        [SerializeField] [ReadOnly] private SegmentManager.TowerSegment m_towerSegment;
        private List<LevelElement> m_levelElements = new List<LevelElement>();
        /// <summary>
        /// When non-empty, Start makes LevelElements refer to this same list object, so later edits
        /// through LevelElements also change this list.
        /// </summary>
        [SerializeField]private List<LevelElement> m_overrideElements = new List<LevelElement>();

        private LevelElement m_startWall;
        private LevelElement m_finalWall;
        [SerializeField] private LevelElement m_entrance;
        [SerializeField] private GameObject m_uniqueRoomClue;
        [SerializeField] private Door m_entranceDoor;
        [SerializeField] private Door m_additionalEntrance;
        [SerializeField] private UniqueRoomTypes m_uniqueRoomType;
        
        private LevelElement m_endElement;
        [SerializeField] private List<Door> m_exitDoors = new List<Door>();
        /// <summary>
        /// Plain ID lists kept for other code; this class only creates them empty and exposes them.
        /// </summary>
        private List<int> m_spawnedItemIDs = new List<int>();
        private List<int> m_potentialItemIDs = new List<int>();

        [Header("Audio")]
        [SerializeField] private AudioManager.MusicTypes m_roomMusic;
        #endregion

        internal Transform LevelElementParent
        {
            get => m_levelElementParent;
            set => m_levelElementParent = value;
        }

        public Vector3 RoomOffset
        {
            get => m_roomOffset;
            set => m_roomOffset = value;
        }

        public SpriteRenderer Background
        {
            get => m_background;
            set => m_background = value;
        }

        public VertexShape DepthBgShape
        {
            get => m_depthBgShape;
            set => m_depthBgShape = value;
        }
        
        public VertexShape DepthFgShape
        {
            get => m_depthFgShape;
            set => m_depthFgShape = value;
        }
        
        public SpriteRenderer WallPattern
        {
            get => m_wallPattern;
            set => m_wallPattern = value;
        }
        
        public SpriteRenderer RimLightPattern
        {
            get => m_rimlightPattern;
            set => m_rimlightPattern = value;
        }
        
        public SpriteRenderer RimLightPatternWindow
        {
            get => m_rimlightPatternWindow;
            set => m_rimlightPatternWindow = value;
        }
        
        public SpriteRenderer[] Borders
        {
            get => m_borders;
            set => m_borders = value;
        }
        
        public BoxCollider2D RoomCollider
        {
            get => m_collider;
            set => m_collider = value;
        }
        
        public CompositeCollider2D CompositeCollider
        {
            get => m_compositeCollider;
            set => m_compositeCollider = value;
        }
        
        public bool CurrentRoom
        {
            get => m_currentRoom;
            set => m_currentRoom = value;
        }
        
        public bool VisitedRoom
        {
            get => m_visitedRoom;
            set => m_visitedRoom = value;
        }
        
        public bool AllowTrapWalls
        {
            get => m_allowTrapWalls;
            set => m_allowTrapWalls = value;
        }
        
        public int FirstdepthLayerToIndex
        {
            get => m_firstdepthLayerToIndex;
            set => m_firstdepthLayerToIndex = value;
        }
        
        public int LastDepthLayerFromIndex
        {
            get => m_lastDepthLayerFromIndex;
            set => m_lastDepthLayerFromIndex = value;
        }

        internal int DepthLayers
        {
            get => m_depthLayers;
            set => m_depthLayers = value;
        }

        public bool EnableFog
        {
            get => m_enableFog;
            set => m_enableFog = value;
        }
        
        public bool EnablePlayerFog
        {
            get => m_enablePlayerViewFog;
            set => m_enablePlayerViewFog = value;
        }
        
        public int EndgameIndex
        {
            get => m_endgameIndex;
            set => m_endgameIndex = value;
        }

        /// <summary>
        /// Both bounds are stored as given by callers; nothing here computes or refreshes them when
        /// the room moves.
        /// </summary>
        internal Bounds BoundsLocal
        {
            get => m_boundsLocal;
            set => m_boundsLocal = value;
        }

        internal Bounds BoundsWorld
        {
            get => m_boundsWorld;
            set => m_boundsWorld = value;
        }

        public ElementDirection EndDirection
        {
            get => m_endDirection;
            set => m_endDirection = value;
        }

        public LevelElement Entrance
        {
            get => m_entrance;
            set => m_entrance = value;
        }
        
        public GameObject UniqueClue
        {
            get => m_uniqueRoomClue;
            set => m_uniqueRoomClue = value;
        }
        
        public Door EntranceDoor
        {
            get => m_entranceDoor;
            set => m_entranceDoor = value;
        }
        
        public Door AdditionalEntrance
        {
            get => m_additionalEntrance;
            set => m_additionalEntrance = value;
        }

        public LevelElement EndElement
        {
            get => m_endElement;
            set => m_endElement = value;
        }

        public List<Door> ExitDoors
        {
            get => m_exitDoors;
            set => m_exitDoors = value;
        }

        internal LevelElement StartWall
        {
            get => m_startWall;
            set => m_startWall = value;
        }

        internal LevelElement FinalWall
        {
            get => m_finalWall;
            set => m_finalWall = value;
        }

        public List<LevelElement> LevelElements
        {
            get => m_levelElements;
            set => m_levelElements = value;
        }

        public int Difficulty
        {
            get => m_difficulty;
            set => m_difficulty = value;
        }

        public bool FetchLayers
        {
            get => m_fetchLayers;
            set => m_fetchLayers = value;
        }

        public RoomType RoomType
        {
            get => m_roomType;
            set => m_roomType = value;
        }
        
        public FloorTypes FloorType
        {
            get => m_floorType;
            set => m_floorType = value;
        }

        public UniqueRoomTypes UniqueRoomType
        {
            get => m_uniqueRoomType;
            set => m_uniqueRoomType = value;
        }
        
        public Vector2 InPoint
        {
            get => m_inPoint;
            set => m_inPoint = value;
        }
        
        public Vector2 OutPoint
        {
            get => m_outPoint;
            set => m_outPoint = value;
        }
        
        public SegmentManager.SegmentType SegmentType
        {
            get => m_segmentType;
            set => m_segmentType = value;
        }

        public SegmentManager.TowerSegment TowerSegment
        {
            get => m_towerSegment;
            set => m_towerSegment = value;
        }

        public CameraManager.PostProcessingPreset PostProcessing
        {
            get => m_postProcessing;
            set => m_postProcessing = value;
        }

        public int SegmentID
        {
            get => m_segmentID;
            set => m_segmentID = value;
        }

        public int FloorID
        {
            get => m_floorID;
            set => m_floorID = value;
        }

        public float OverrideCamSize
        {
            get => m_overrideCamsize;
            set => m_overrideCamsize = value;
        }

        public List<int> SpawnedItemIDs
        {
            get => m_spawnedItemIDs;
            set => m_spawnedItemIDs = value;
        }
        
        public List<int> PotentialItemIDs
        {
            get => m_potentialItemIDs;
            set => m_potentialItemIDs = value;
        }

        /// <summary>
        /// Runs once per instance, on the frame the room first becomes active, so an inactive room
        /// does its layer fetch only when first entered.
        /// </summary>
        private void Start()
        {
            if (m_fetchLayers)
            {
                DebugX.Log(gameObject.name + " starting to fetch layers", Color.yellow, DebugX.Team.Braretra);
                // Integer division: 5 LayerSwitch children give 2 layers, and an odd leftover
                // switch is ignored.
                DepthLayers = GetComponentsInChildren<LayerSwitch>().Length / 2;
                ObjectLayerSet[] objectLayerSets = this.GetComponentsInChildren<ObjectLayerSet>();
                LevelElement[] levelElements = this.GetComponentsInChildren<LevelElement>();
                
                foreach (ObjectLayerSet objectLayerSet in objectLayerSets)
                {
                    // Each layer comes from the object's own position, so the fetch relies on the
                    // room already being placed where it will stay.
                    objectLayerSet.Layer = LayerManager.GetOwnLayerWithPosition(objectLayerSet.gameObject);
                }
                
                foreach (LevelElement element in levelElements)
                {
                    element.Layer = LayerManager.GetOwnLayerWithPosition(element.gameObject);
                }
                
                // Called only after every ObjectLayerSet and LevelElement has its layer, passing
                // the computed layer count.
                LayerManager.FinishedRoom(DepthLayers);
                DebugX.Log($"finished room with {GetComponentsInChildren<LayerSwitch>().Length}/2 = {DepthLayers} layers", Color.green, DebugX.Team.Braretra);
                // Because the flag is serialized, clearing it also means copies instantiated from
                // this object afterwards skip the fetch.
                m_fetchLayers = false;
            }

            // An empty override list leaves whatever LevelElements already holds, the empty
            // default included.
            if (m_overrideElements.Count > 0)
            {
                m_levelElements = m_overrideElements;
            }
        }


        /// <summary>
        /// The GameObject is activated before the camera is sized and the events fire, so handlers
        /// see an active room. First entry fires only OnPlayerEntersFirst and later entries fire
        /// only OnPlayerEnters, never both at once.
        /// </summary>
        public void EnterRoom()
        {
            CurrentRoom = true;
            gameObject.SetActive(true);
            SetCamSize();
            
            CameraManager.Instance.SetPostProcessing(m_postProcessing);
            
            if (!VisitedRoom)
            {
                VisitedRoom = true;
                OnPlayerEntersFirst?.Invoke();
            }
            else
            {
                OnPlayerEnters?.Invoke();
            }

            // Music changes only when this room names a track and a different one is playing, so
            // re-entering keeps a running track from restarting.
            if (m_roomMusic != AudioManager.MusicTypes.None && AudioManager.Instance.CurrentMusic != m_roomMusic)
            {
                AudioManager.Instance.PlayMusic(m_roomMusic);
            }
        }

        /// <summary>
        /// A positive override wins and returns early; otherwise the camera manager sizes the view
        /// from this room.
        /// </summary>
        public void SetCamSize()
        {
            if (m_overrideCamsize > 0)
            {
                CameraManager.Instance.SetCamSize(m_overrideCamsize);
                return;
            }
            
            CameraManager.Instance.SetCamSizeRoom(this);
            
        }

        /// <summary>
        /// OnPlayerExits fires while the room is still active and CurrentRoom is still true, so
        /// handlers can act on the room before it is switched off.
        /// </summary>
        public void ExitRoom()
        {
           OnPlayerExits?.Invoke();
           CurrentRoom = false;
           gameObject.SetActive(false);
        }

        /// <summary>
        /// Only a character parented directly to the room is detached to the scene root, which
        /// keeps it out of the room's hierarchy when ExitRoom deactivates it; deeper descendants
        /// and other characters are left alone.
        /// </summary>
        public void RemoveCharacter(CharacterSystem.Character character) { if (character.transform.parent == transform) character.transform.SetParent(null); }

        /// <summary>
        /// Public multicast delegates that stay null until something subscribes, which is why every
        /// invocation uses ?.Invoke.
        /// </summary>
        public Action OnPlayerEnters;
        public Action OnPlayerExits;
        public Action OnPlayerEntersFirst;
    }
}
