/*
 * Describes one semi-unique room variant as an asset made in the editor. It holds the room's name,
 * difficulty range, trap chance and optional height override. It also holds the weighted start,
 * regular, trap and end element lists and the decoration settings used to build the room, with a
 * separate start element and regular list for segment four. Everything is read through getter-only
 * properties except OverrideRoomHeight, whose setter changes the shared asset for every reader.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Utilities;

namespace LuckyTower.RoomGeneration {
    [CreateAssetMenu(fileName = "Semi-Unique Room Config", menuName = "Lucky Tower/Semi-Unique Room Config")]
    public class SemiUniqueConfig : ScriptableObject {

        [Header("Base Settings")]

        [SerializeField]
        private string m_roomName = string.Empty;
        /// <summary>
        /// This field has no initializer, so a new asset holds (0,0) until it is set in the
        /// Inspector.
        /// </summary>
        [SerializeField, MinMaxSlider(1, 15)]
        private Vector2Int m_difficultyRange;
        /// <summary>
        /// Defaults to 80 out of 100.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_trapProbability = 80;
        [Tooltip("Keep at -1, unless you want to have higher rooms (base height is 7)")]
        [SerializeField]
        private float m_overrideRoomHeight = -1;
        [SerializeField]
        private bool m_ignoreMultiplier;

        [Header("Level Elements")]
        [Tooltip("Picks Segment StartElement if this is empty.")]
        [SerializeField]
        private LevelElement m_startElement;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_regularElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_trapElements = new List<WeightedElement<LevelElement>>();
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_endElements = new List<WeightedElement<LevelElement>>();

        /// <summary>
        /// Segment four has its own start element and regular list, but no separate trap or end
        /// list.
        /// </summary>
        [Header("Segment Four Elements")]
        [SerializeField]
        private LevelElement m_startElementSegFour;
        [SerializeField]
        private List<WeightedElement<LevelElement>> m_regularElementsSegFour = new List<WeightedElement<LevelElement>>();

        [Header("Decoration")]
        [Tooltip("Picks Segment DecorationLibrary if this is empty.")]
        [SerializeField]
        private DecorationLibrary m_decorationLibrary;
        [SerializeField]
        private bool m_allowDecoration = true;
        /// <summary>
        /// Defaults to 20 out of 100. Range limits only Inspector input.
        /// </summary>
        [SerializeField, Range(0f, 100f)]
        private int m_decorationChance = 20;


        public string RoomName => m_roomName;
        public Vector2Int DifficultyRange => m_difficultyRange;

        public int TrapProbability => m_trapProbability;

        public LevelElement StartElement => m_startElement;
        public List<WeightedElement<LevelElement>> RegularElements => m_regularElements;
        public List<WeightedElement<LevelElement>> TrapElements => m_trapElements;
        public List<WeightedElement<LevelElement>> EndElements => m_endElements;

        public LevelElement StartElementSegFour => m_startElementSegFour;
        public List<WeightedElement<LevelElement>> RegularElementsSegFour => m_regularElementsSegFour;

        public DecorationLibrary DecorationLibrary => m_decorationLibrary;
        public bool AllowDecoration => m_allowDecoration;
        public int DecorationChance => m_decorationChance;
        /// <summary>
        /// The only writable property, so runtime assignments change the asset that every user of
        /// this config shares.
        /// </summary>
        public float OverrideRoomHeight { get => m_overrideRoomHeight; set => m_overrideRoomHeight = value; }
        public bool IgnoreMultiplier => m_ignoreMultiplier;
    }
}
