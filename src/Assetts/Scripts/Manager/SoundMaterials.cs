/*
 * Defines bit flags for the materials an item sounds like, so one value can combine several
 * materials. Each member owns one distinct bit, from 0 to 17.
 */
namespace LuckyTower
{
    /// <summary>
    /// Materials an item sounds of; an item may combine several. The AudioManager turns each name into the key of its
    /// sound files (lower case, '_' becomes '-'), followed by the action (drop, hit, break) and the variation number.
    /// </summary>
    [System.Flags]
    public enum SoundMaterials
    {
        /// <summary>
        /// Zero sets no bit, so AND-ing any value with None gives zero; test for it by equality. A
        /// combination simply ORs bits: METAL_SHARP | WOOD_HOLLOW is 64 + 16384 = 16448.
        /// </summary>
        None = 0,
        BODIES = (1 << 0),
        CLOTH = (1 << 1),
        GOLDSACK = (1 << 2),
        METAL_CHAINS = (1 << 3),
        METAL_HOLLOW_BIG = (1 << 4),
        METAL_HOLLOW_SMALL = (1 << 5),
        METAL_SHARP = (1 << 6),
        METAL_SOLID_BIG = (1 << 7),
        METAL_SOLID_MEDIUM = (1 << 8),
        METAL_SOLID_SMALL = (1 << 9),
        METAL_TONAL = (1 << 10),
        ORGANIC_SQUISH_BIG = (1 << 11),
        ORGANIC_SQUISH_SMALL = (1 << 12),
        VEG_SOLID = (1 << 13),
        WOOD_HOLLOW = (1 << 14),
        WOOD_SOLID_BIG = (1 << 15),
        WOOD_SOLID_MEDIUM = (1 << 16),
        WOOD_SOLID_SMALL = (1 << 17)
    }
}
