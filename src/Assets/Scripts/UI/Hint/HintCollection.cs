/*
 * Holds the list of hints and decides which ones to spawn near the player. HintManager passes in
 * the names still unfinished, and InitializeHints resolves each name to its entry. It drops
 * entries that are held back by another listed hint's TriggerBefore, already Initialized, or
 * marked DontInitialize. It then instantiates the rest under HintManager and flags them
 * Initialized. ResetHints clears those flags so the hints can spawn again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.UI
{
    [CreateAssetMenu(fileName = "New Hint Collection", menuName = "Lucky Tower/UI/Hints", order = 1)]
    public class HintCollection : ScriptableObject
    {
        [SerializeField] private List<Hint> m_hints = new List<Hint>();
        public List<Hint> Hints { get => m_hints; set => m_hints = value; }

        private List<Hint> m_hintsToInitialize = new List<Hint>();
        private List<int> m_removeIndices = new List<int>();

        private Vector2 m_offset;

        public void ResetHints()
        {
            foreach (var hint in m_hints)
            {
                hint.Initialized = false;
            }
        }
        
        public void SetHintInitialized(string name)
        {
            // A name with no matching entry is ignored; with duplicate names only the first entry
            // is marked.
            if (!m_hints.Any(a => a.HintObject.HintName == name)) return;

            m_hints.First(a => a.HintObject.HintName == name).Initialized = true;
        }

        public void InitializeHints(List<string> toInit)
        {
            m_hintsToInitialize.Clear();
            m_removeIndices.Clear();

            foreach(var name in toInit)
            {
                if(m_hints.Any(a => a.HintObject.HintName == name)) {
                    m_hintsToInitialize.Add(m_hints.First(a => a.HintObject.HintName == name));
                }
            }

            // Hints can trigger more than one hint at a time. But if a hint shouldnt trigger twice in a session, it gets removed
            foreach (var potHint in m_hintsToInitialize)
            {
                // A hint is held back while any listed hint names it in TriggerBefore. For
                // example, if A lists B, B is not spawned until A leaves the unfinished list.
                if (m_hintsToInitialize.Any(a => a.HintObject.TriggerBefore.Any(b => b.HintName == potHint.HintObject.HintName)))
                {
                    m_removeIndices.Add(m_hintsToInitialize.IndexOf(potHint));
                }
                if (m_hintsToInitialize.Any(a => a.HintObject.HintName == potHint.HintObject.HintName && (a.Initialized || a.HintObject.DontInitialize)) && !m_removeIndices.Contains(m_hintsToInitialize.IndexOf(potHint)))
                {
                    m_removeIndices.Add(m_hintsToInitialize.IndexOf(potHint));
                }
            }

            // Removing from the highest index down keeps the lower indices valid: for [1, 3],
            // RemoveAt(3) runs before RemoveAt(1).
            m_removeIndices.Sort();
            m_removeIndices.Reverse();

            foreach (var i in m_removeIndices)
            {
                m_hintsToInitialize.RemoveAt(i); 
            }

            foreach (var hint in m_hintsToInitialize)
            {
                // Multiplying by localScale.x follows the sign of the player's x scale: with a
                // scale of -1, an offset of 2 places the hint 2 units to the left of the player.
                m_offset.x = Player.CurrentPlayer.transform.position.x + hint.HintObject.HintOffset.x * Player.CurrentPlayer.transform.localScale.x;
                m_offset.y = hint.HintObject.HintOffset.y + Player.CurrentPlayer.transform.position.y;

                Instantiate(hint.HintObject, m_offset, Quaternion.identity, HintManager.Instance.transform);
                hint.Initialized = true;
            }
        }
    }
}
