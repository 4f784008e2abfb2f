/*
 * Stores per-decoration placement settings set in the Unity inspector: flags for top-level-only,
 * uniqueness, size, exclusion from the HUB or stairs, inlet and monster-wall use, plus separate
 * position offsets for normal, stair and corner placement. Every field is exposed only through a
 * read-only property, so other code can read these settings but never change them at runtime.
 */
using System;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [Serializable]
    public class Decoration : MonoBehaviour
    {
        [SerializeField] private bool m_topLevelOnly;
        [SerializeField] private bool m_uniqueInRoom;
        [SerializeField] private bool m_unique;
        [SerializeField] private bool m_big;
        [SerializeField] private bool m_notInHUB;
        [SerializeField] private bool m_notAtStairs;
        [SerializeField] private bool m_inlet;
        [SerializeField] private bool m_monsterWall;
        
        [SerializeField] private Vector3 m_decorationOffset;
        [SerializeField] private Vector3 m_decorationStairOffset;
        [SerializeField] private Vector3 m_decorationCornerOffset;
        /// <summary>
        /// Reference to another Decoration set in the inspector; when left unassigned,
        /// FallbackDecoration returns null.
        /// </summary>
        [SerializeField] private Decoration m_fallbackDecoration;
        
        public bool TopLevelOnly => m_topLevelOnly;

        public bool UniqueInRoom => m_uniqueInRoom;

        public bool Unique => m_unique;

        public bool Big => m_big;

        public bool NotInHUB => m_notInHUB;

        public bool NotAtStairs => m_notAtStairs;

        public bool Inlet => m_inlet;

        public bool MonsterWall => m_monsterWall;

        public Vector3 DecorationOffset => m_decorationOffset;

        public Vector3 DecorationStairOffset => m_decorationStairOffset;

        public Vector3 DecorationCornerOffset => m_decorationCornerOffset;

        public Decoration FallbackDecoration => m_fallbackDecoration;
    }
}
