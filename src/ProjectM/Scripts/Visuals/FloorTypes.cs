/*
 * The numbers are explicit, so a cast such as (FloorTypes)2 always gives MossyStone.
 */
namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// The ground of a room, for the step particles. RoomGenerator casts 1 and 2 (Stone, MossyStone) by segment.
    /// </summary>
    public enum FloorTypes
    {
        None = 0,
        Stone = 1,
        MossyStone = 2,
        Dirt = 3,
        Grass = 4,
        StickyGoo = 5,
        SlipperyGoo = 6,
    }
}
