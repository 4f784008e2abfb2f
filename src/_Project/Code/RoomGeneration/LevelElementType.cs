/*
 * Bit flags, so one element can mix contents such as Stairs | Trap; None is 0.
 */
using System;

namespace LuckyTower.RoomGeneration
{
    /// <summary> What a level element holds. </summary>
    [Flags]
    public enum LevelElementType
    {
        None = 0,
        Stairs = 1 << 0,
        BigStairs = 1 << 1,
        HasWall = 1 << 2,
        Trap = 1 << 3,
        Gap = 1 << 4,
    }
}
