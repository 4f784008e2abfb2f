/*
 * Spawns a copy of the assigned companion at this spot, as a child of the spot.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.UI;
using UnityEngine;
using LevelLayers = LuckyTower.LevelLayers;




public class CompanionSpawnSpot : MonoBehaviour
{
    private Character m_companion;
    public Character Companion { get => m_companion; set => m_companion = value; }

    public Character SpawnCompanion(bool captive)
    {
        // Companion must be assigned first; the copy is parented under this spot, set captive or
        // free, and only then initialized with Init(true).
        Character newChar = Instantiate(Companion, transform.position, Quaternion.identity, transform);

        newChar.Stats.SetCaptive(captive);

        newChar.Init(true);
        return newChar;
    }
}
