/*
 * Stores one ColorCompound per tower segment. Each compound is a fixed set of colors for main and
 * secondary tones, platforms, sidewalls, outlines, steel variants, wood, stone, invisible areas
 * and shade. The array is filled in the inspector and returned as-is through Segments, and code
 * can only read the colors.
 */
using LuckyTower;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorLibrary", menuName = "Lucky Tower/Libraries/Color Library")]
public class ColorLibrary : ScriptableObject
{
    [SerializeField]
    private ColorCompound[] m_segments;

    public ColorCompound[] Segments => m_segments;

    [System.Serializable]
    public struct ColorCompound
    {
        [SerializeField]
        [Tooltip("This does nothing and is only for easier reading.")]
        private SegmentManager.TowerSegment m_segment;
        [SerializeField]
        private Color m_mainColor;
        [SerializeField]
        private Color m_secondaryColor;
        [SerializeField]
        private Color m_platformColor;
        [SerializeField]
        private Color m_sidewallColor;
        [SerializeField]
        private Color m_outlineColor;
        [SerializeField]
        private Color m_steelColor;
        [SerializeField]
        private Color m_trueSteelColor;
        [SerializeField]
        private Color m_trueSteelColor2;
        [SerializeField]
        private Color m_woodColor;
        [SerializeField]
        private Color m_stonesColor;
        [SerializeField]
        private Color m_invisibleColor;
        [SerializeField]
        private Color m_shadeColor;
        /// <summary>
        /// This field is declared after m_shadeColor, apart from the other true steel colors, and
        /// the inspector lists fields in declared order.
        /// </summary>
        [SerializeField]
        private Color m_trueSteelColor3;

        public Color MainColor => m_mainColor;
        public Color SecondaryColor => m_secondaryColor;
        public Color PlatformColor => m_platformColor;
        public Color SidewallColor => m_sidewallColor;
        public Color OutlineColor => m_outlineColor;
        public Color SteelColor => m_steelColor;
        public Color TrueSteelColor => m_trueSteelColor;
        public Color TrueSteelColor2 => m_trueSteelColor2;
        public Color WoodColor => m_woodColor;
        public Color StoneColor => m_stonesColor;
        public Color InvisibleColor => m_invisibleColor;
        public Color ShadeColor => m_shadeColor;
        public Color TrueSteelColor3 => m_trueSteelColor3;
    }
}
