using System;
using System.Collections.Generic;
using LuckyTower;
using UnityEngine;

/// <summary>
/// The riddle NPC. Its riddles come from a RiddleDatabase; the character logic itself lives in RiddleMasterAction and RiddleMasterUtilities.
/// </summary>
public class RiddleMaster : MonoBehaviour
{
    #region Nested Types
    /// <summary>
    /// One riddle: its name is the key of its lines in the dialogue sheets, and every item of its solutions answers it.
    /// </summary>
    [Serializable]
    public class Riddle
    {
        [Tooltip("Identifier of the riddle; the dialogue sheets hold its lines under this name.")]
        [SerializeField] private string m_name;
        [Tooltip("Every item in this list is a correct answer.")]
        [SerializeField] private List<PickupItem> m_solutions = new List<PickupItem>();

        public string Name { get => m_name; set => m_name = value; }
    }
    #endregion

    #region Fields
    [SerializeField] private RiddleDatabase m_riddleDatabase;
    private Riddle m_currentRiddle;
    #endregion

    #region Properties
    public RiddleDatabase RiddleDatabase { get => m_riddleDatabase; set => m_riddleDatabase = value; }

    /// <summary>
    /// The riddle asked by this riddle master; picked from the database the first time it is read.
    /// </summary>
    public Riddle CurrentRiddle
    {
        get
        {
            if (m_currentRiddle == null && m_riddleDatabase != null)
            {
                m_currentRiddle = m_riddleDatabase.GetRandomRiddle();
            }
            return m_currentRiddle;
        }
        set => m_currentRiddle = value;
    }
    #endregion
}
