/*
 * Rolls which companions appear in each tower segment and looks up their prefabs. RollIndices
 * walks m_segments in list order with one shared taken set, so an earlier entry gets first pick of
 * a companion that several entries list. Each entry's remaining candidates are shuffled, cut to
 * Count and merged into SegmentCharacters under that entry's segment. GetCharacter only searches
 * m_characters and never reads the roll.
 */
using System;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// Which companions can be found in which tower segment. For every segment a pool of candidates and how many of
    /// them appear; RollIndices draws them at the start of a run (UnityEngine.Random, so a seed gives the same
    /// companions). A companion is drawn for one segment at most. HUBChance is the chance in percent that a companion
    /// waits in a HUB room instead of a companion room of its own.
    /// </summary>
    [CreateAssetMenu(fileName = "New Companion Settings", menuName = "Lucky Tower/Room Generation/Companion Settings")]
    public class CompanionSettings : ScriptableObject
    {
        #region Nested Types
        [Serializable]
        public class SegmentCompanions
        {
            [SerializeField] private SegmentManager.TowerSegment m_segment;
            [SerializeField] private List<LocaDatabase.Characters> m_candidates = new List<LocaDatabase.Characters>();
            [SerializeField, Tooltip("How many of the candidates appear in the segment; 0 or less: all of them")]
            private int m_count = 1;

            public SegmentManager.TowerSegment Segment { get => m_segment; set => m_segment = value; }
            public List<LocaDatabase.Characters> Candidates { get => m_candidates; set => m_candidates = value; }
            public int Count { get => m_count; set => m_count = value; }
        }
        #endregion

        #region Serialized Fields
        /// <summary>
        /// Order matters, and the same segment may appear in more than one entry; RollIndices then
        /// appends the later picks to the earlier list.
        /// </summary>
        [SerializeField] private List<SegmentCompanions> m_segments = new List<SegmentCompanions>();
        /// <summary>
        /// GetCharacter returns the first non-null prefab whose CharacterName matches, so a later
        /// duplicate is never returned.
        /// </summary>
        [SerializeField] private List<Character> m_characters = new List<Character>();
        [SerializeField, Range(0, 100)] private int m_hubChance;
        #endregion

        #region Private Fields
        /// <summary>
        /// RollIndices replaces this dictionary rather than clearing it, so a reference taken from
        /// SegmentCharacters before a reroll keeps the old result.
        /// </summary>
        private Dictionary<SegmentManager.TowerSegment, List<LocaDatabase.Characters>> m_segmentCharacters =
            new Dictionary<SegmentManager.TowerSegment, List<LocaDatabase.Characters>>();
        #endregion

        #region Properties
        /// <summary> The companions drawn by the last RollIndices, per segment, in the order they appear. </summary>
        public Dictionary<SegmentManager.TowerSegment, List<LocaDatabase.Characters>> SegmentCharacters => m_segmentCharacters;

        public int HUBChance { get => m_hubChance; set => m_hubChance = value; }

        public List<SegmentCompanions> Segments { get => m_segments; set => m_segments = value; }
        #endregion

        #region Methods
        /// <summary> Draws the companions of every segment for a new run. </summary>
        public void RollIndices()
        {
            m_segmentCharacters = new Dictionary<SegmentManager.TowerSegment, List<LocaDatabase.Characters>>();
            // Shared by all entries of one roll; without it the same companion could be drawn for
            // two segments.
            HashSet<LocaDatabase.Characters> taken = new HashSet<LocaDatabase.Characters>();

            foreach (SegmentCompanions segment in m_segments)
            {
                // A null row in the serialized list adds nothing and takes no companion.
                if (segment == null)
                {
                    continue;
                }

                List<LocaDatabase.Characters> pool = new List<LocaDatabase.Characters>();
                foreach (LocaDatabase.Characters candidate in segment.Candidates)
                {
                    // Skips companions that earlier rows took and repeats within this row, so
                    // listing a candidate twice does not raise its odds.
                    if (!taken.Contains(candidate) && !pool.Contains(candidate))
                    {
                        pool.Add(candidate);
                    }
                }

                // Fisher-Yates with UnityEngine.Random.
                for (int i = pool.Count - 1; i > 0; i--)
                {
                    // The int overload of Range excludes its max, so i + 1 lets j equal i; for a
                    // pool of 3, j is drawn from 0..2 and then from 0..1.
                    int j = UnityEngine.Random.Range(0, i + 1);
                    LocaDatabase.Characters temp = pool[i];
                    pool[i] = pool[j];
                    pool[j] = temp;
                }

                // Count 2 with a pool of 5 keeps 2; Count 4 with a pool of 3 keeps 3; Count 0 or
                // less keeps the whole pool; an empty pool gives an empty list.
                int count = segment.Count > 0 ? Mathf.Min(segment.Count, pool.Count) : pool.Count;
                List<LocaDatabase.Characters> chosen = pool.GetRange(0, count);
                foreach (LocaDatabase.Characters character in chosen)
                {
                    taken.Add(character);
                }

                // A second row for the same segment appends: rows A then B, one pick each, leave
                // that segment with A's companion first and B's second.
                if (m_segmentCharacters.TryGetValue(segment.Segment, out List<LocaDatabase.Characters> existing))
                {
                    existing.AddRange(chosen);
                }
                else
                {
                    m_segmentCharacters.Add(segment.Segment, chosen);
                }
            }
        }

        /// <summary> The prefab of this companion, or null. </summary>
        public Character GetCharacter(LocaDatabase.Characters character)
        {
            foreach (Character prefab in m_characters)
            {
                if (prefab != null && prefab.CharacterName == character)
                {
                    return prefab;
                }
            }

            // A missing prefab only logs and returns null; nothing is thrown.
            DebugX.LogWarning($"CompanionSettings: no prefab for {character}", DebugX.Team.All, this);
            return null;
        }
        #endregion
    }
}
