/*
 * Placement rules as bit flags, one bit each from 1 up to 1 << 15, so one value can carry any mix
 * of them, such as KeyElement | TopLevelOnly | NoDecoration; None means no rule.
 */
using System;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// Rules for placing a level element. IsObstacle must be 64: PuzzlePortculis adds and subtracts 64 to set it.
    /// </summary>
    [Flags]
    public enum SpecialElement
    {
        None = 0,
        NoTrapItems = 1 << 0,
        Unique = 1 << 1,
        UniqueInSegment = 1 << 2,
        UniqueOnFloor = 1 << 3,
        UniqueInRoom = 1 << 4,
        KeyElement = 1 << 5,
        IsObstacle = 1 << 6,
        AfterObstacle = 1 << 7,
        RequiresReceiver = 1 << 8,
        RequiresSender = 1 << 9,
        TopLevelOnly = 1 << 10,
        BottomLevelOnly = 1 << 11,
        NoDecoration = 1 << 12,
        NoBigDecoration = 1 << 13,
        NoInlet = 1 << 14,
        NoMonsterWall = 1 << 15,
    }
}
