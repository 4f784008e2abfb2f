/*
 * Any is 0, so it is the value of an unset field.
 */
namespace LuckyTower.RoomGeneration
{
    /// <summary> The direction a level element (or a room's end) leads to. </summary>
    public enum ElementDirection
    {
        Any,
        Left,
        Right,
    }
}
