/*
 * Defines a serializable record of one game run: its counter, seed, duration and outcome, each
 * death and how it happened, and what the player escaped with. Every value sits in a private
 * serialized field behind a plain property, because Unity's serializer reads fields, not
 * properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Without [Serializable], Unity skips instances of this plain class when they are fields of a
/// serialized object.
/// </summary>
[Serializable]
public class LoggingData
{
    [SerializeField] private int runCounter;
    public int RunCounter { get => runCounter; set => runCounter = value; }

    [SerializeField] private int seed;
    public int Seed { get => seed; set => seed = value; }

    [SerializeField] private float runDuration;
    public float RunDuration { get => runDuration; set => runDuration = value; }

    [SerializeField] private bool escaped;
    public bool Escaped { get => escaped; set => escaped = value; }

    [SerializeField] private bool eveliusKilled;
    public bool EveliusKilled { get => eveliusKilled; set => eveliusKilled = value; }

    /// <summary>
    /// Death is a struct, so reading an element of DeathsList gives a copy; changing a property on
    /// that copy leaves the list untouched until the element is assigned back.
    /// </summary>
    [Serializable] public struct Death {
        [SerializeField] private string deathRoomName;
        public string DeathRoomName { get => deathRoomName; set => deathRoomName = value; }

        [SerializeField] private string damageInstigator;
        public string DamageInstigator { get => damageInstigator; set => damageInstigator = value; }

        [SerializeField] private string damageType;
        public string DamageType { get => damageType; set => damageType = value; }

        [SerializeField] private string damageAnimationType;
        public string DamageAnimationType { get => damageAnimationType; set => damageAnimationType = value; }

        [SerializeField] private string damageCharacter;
        public string DamageCharacter { get => damageCharacter; set => damageCharacter = value; }
    }

    /// <summary>
    /// Initialized at construction so deaths can be added at once; the setter swaps in the given
    /// list itself rather than copying it.
    /// </summary>
    [SerializeField] private List<Death> deathsList = new List<Death>();
    public List<Death> DeathsList { get => deathsList; set => deathsList = value; }

    [SerializeField] private int escapeGold;
    public int EscapeGold { get => escapeGold; set => escapeGold = value; }

    /// <summary>
    /// Equipment at escape is kept as names, so the record holds no references to scene objects.
    /// </summary>
    [SerializeField] private string escapeWeaponName;
    public string EscapeWeaponName { get => escapeWeaponName; set => escapeWeaponName = value; }

    [SerializeField] private string escapeOffhandName;
    public string EscapeOffhandName { get => escapeOffhandName; set => escapeOffhandName = value; }

    [SerializeField] private string escapeHelmetName;
    public string EscapeHelmetName { get => escapeHelmetName; set => escapeHelmetName = value; }

    [SerializeField] private string escapeArmorName;
    public string EscapeArmorName { get => escapeArmorName; set => escapeArmorName = value; }

    [SerializeField] private int companionsLiberated;
    public int CompanionsLiberated { get => companionsLiberated; set => companionsLiberated = value; }

    [SerializeField] private int companionsDied;
    public int CompanionsDied { get => companionsDied; set => companionsDied = value; }

    [SerializeField] private int companionsEscaped;
    public int CompanionsEscaped { get => companionsEscaped; set => companionsEscaped = value; }
}
