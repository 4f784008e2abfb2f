/*
 * Bit flags, each a single bit up to 1 << 21, so any mix of them fits in an int and is tested by
 * masking.
 */
using System;

namespace LuckyTower.RoomGeneration
{
    /// <summary> What a room is; a room can be several of these at once (e.g. Companion | HUB). </summary>
    [Flags]
    public enum RoomType
    {
        None = 0,
        Regular = 1 << 0,
        HUB = 1 << 1,
        Exit = 1 << 2,
        SegmentEnd = 1 << 3,
        Companion = 1 << 4,
        CompanionHUB = 1 << 5,
        BalconyEntrance = 1 << 6,
        BalconyExit = 1 << 7,
        Balcony = 1 << 8,
        Cauldron = 1 << 9,
        Unique = 1 << 10,
        EnemyOnly = 1 << 11,
        EndGameSpawn = 1 << 12,
        LockedChest = 1 << 13,
        ChestKey = 1 << 14,
        Cave = 1 << 15,
        /// <summary>
        /// CaveUnique sets the Cave bit too, so a test for Cave with HasFlag or &amp; also matches
        /// CaveUnique rooms.
        /// </summary>
        CaveUnique = Cave | 1 << 16,
        LabHUB = 1 << 17,
        LabRegular = 1 << 18,
        LabKey = 1 << 19,
        LabExit = 1 << 20,
        TowerExit = 1 << 21,
    }
}
