/*
 * Counts solo wins per character name.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Data about the player across runs, held by the DataManager.
/// Nothing in the game writes it to disk; it lives as long as the DataManager.
/// </summary>
[Serializable]
public class PlayerData
{
    #region Fields
    /// <summary>
    /// Keyed by name string, and a character with no recorded win has no key, so reads should use
    /// TryGetValue. The setter replaces the whole dictionary.
    /// </summary>
    private Dictionary<string, int> m_timesCharacterWonSolo = new Dictionary<string, int>();
    #endregion

    #region Properties
    /// <summary>
    /// How often each character (by Character.CharacterNameString) won a run on its own.
    /// </summary>
    public Dictionary<string, int> TimesCharacterWonSolo { get => m_timesCharacterWonSolo; set => m_timesCharacterWonSolo = value; }
    #endregion
}
