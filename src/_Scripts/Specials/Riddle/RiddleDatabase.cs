/*
 * Stores a designer-edited list of riddles as an asset and hands out one at random when a riddle
 * starts.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a number of potential riddles. The Dialogue sheets need to have the name of each riddle, as they are serached by name upon starting the specific riddle.
/// </summary>

[CreateAssetMenu(fileName = "RiddleDatabase", menuName = "Lucky Tower/Riddle Database", order = 0)]
public class RiddleDatabase : ScriptableObject
{
    [Tooltip("To add a new riddle, just increase the size of the list. The name of the riddle is als the identifier in th dialogue sheets, so you'll have to also add it there. If the riddle is picked, all items in the solutions list of each riddle is considered correct.")]
    [SerializeField] List<RiddleMaster.Riddle> m_riddles;

    /// <summary>
    /// Returns a random riddle from its internal list. The Dialogue sheets need to have the name of each riddle, as they are serached by name upon starting the specific riddle.
    /// </summary>
    /// <returns></returns>
    public RiddleMaster.Riddle GetRandomRiddle()
    {
        // The integer Random.Range excludes its upper bound, so every index from 0 to Count - 1
        // can be picked; an empty list makes the lookup throw.
        return m_riddles[Random.Range(0, m_riddles.Count)];
    }
}
