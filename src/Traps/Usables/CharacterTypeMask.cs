/*
 * Flags enum with one bit per character kind, from bit 0 to bit 10, so several kinds combine with
 * bitwise OR and are tested with AND or HasFlag.
 */
using System;

namespace LuckyTower.CharacterSystem
{
    /// <summary> Which characters may use a trap spot. Everything holds every flag. </summary>
    [Flags]
    public enum CharacterTypeMask
    {
        None = 0,
        Everything = ~0,
        Player = 1 << 0,
        Hubert = 1 << 1,
        Alva = 1 << 2,
        Sobu = 1 << 3,
        Rando = 1 << 4,
        Gambler = 1 << 5,
        Monster = 1 << 6,
        Witch = 1 << 7,
        Wizard = 1 << 8,
        Blob = 1 << 9,
        RiddleMaster = 1 << 10,
    }
}
