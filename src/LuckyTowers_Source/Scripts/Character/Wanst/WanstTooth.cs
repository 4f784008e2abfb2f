/*
 * Models one tooth with a color, a position in the mouth and a maximum hit count. MessagePack uses
 * integer keys 0 to 2 and rebuilds a tooth through the three-argument constructor. Animator and
 * CurrentHits are ignored, so the current hit count is not saved.
 */
using System;
using UnityEngine;
using MessagePack;

namespace LuckyTower.CharacterSystem
{
    [System.Serializable]
    [MessagePackObject(false)]
    public class WanstTooth
    {
        public enum ToothColor
        {
            Normal,
            Gold,
            Diamond
        }

        [SerializeField] ToothColor m_color;
        [SerializeField] int m_maxHits;

        int m_positionInMouth;

        int m_currentHits;

        [Key(0)]
        public ToothColor Color { get => m_color; set => m_color = value; }

        [Key(1)]
        public int Position { get => m_positionInMouth;  set => m_positionInMouth = value;}

        [Key(2)]
        public int MaxHits { get => m_maxHits; }

        [IgnoreMember]
        public Animator Animator { get; set; }

        /// <summary>
        /// Stores the hits as an offset from MaxHits, so a fresh tooth reads CurrentHits ==
        /// MaxHits. For example, with MaxHits 3, setting CurrentHits to 1 stores -2, and reading it
        /// gives -2 + 3 = 1.
        /// </summary>
        [IgnoreMember]
        public int CurrentHits { get => m_currentHits + m_maxHits; set => m_currentHits = value - m_maxHits; }

        [SerializationConstructor]
        public WanstTooth(ToothColor color, int position, int hits)
        {
            m_color = color;
            m_positionInMouth = position;
            m_maxHits = hits;
        }

        /// <summary>
        /// Position stays at its default of 0.
        /// </summary>
        public WanstTooth(ToothColor color, int hits)
        {
            m_color = color;
            m_maxHits= hits;
        }

        public override string ToString()
        {
            return string.Format("{0} tooth with {1}/{2} hits in position {3}", Color, CurrentHits, MaxHits, m_positionInMouth);
        }
    }
}
