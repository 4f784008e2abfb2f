/*
 * Room subclass holding the head room setup: the linked Room, the spawn point, a text field, the
 * time allowed in the room and the Player instance, all exposed through properties.
 * ExitHeadHandler is a public callback taking an int; m_initialized is protected and is not set
 * here.
 */
using System;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Utilities;
using TMPro;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{

    public class HeadRoom : Room
    {
        [Header("HeadRoom")]
        [SerializeField] protected HeadroomType m_headroomType = default;
        [SerializeField] private Room m_room = default;
        [SerializeField] private Transform m_spawnPosition = default;
        [SerializeField] private TMP_Text m_text = default;
        [SerializeField] private float m_timeInRoom = 30f;

        public Action<int> ExitHeadHandler;
        protected bool m_initialized;

        public Room Room { get => m_room; set => m_room = value; }
        public Transform SpawnPosition { get => m_spawnPosition; set => m_spawnPosition = value; }
        public TMP_Text Text { get => m_text; set => m_text = value; }
        public float TimeInRoom { get => m_timeInRoom; set => m_timeInRoom = value; }
        public Player InstantiatedPlayer { get => m_instantiatedPlayer; set => m_instantiatedPlayer = value; }
        private Player m_instantiatedPlayer;
        public HeadroomType HeadroomType => m_headroomType;


        /// <summary>
        /// Only resets SegmentID and FloorID to 0; it is virtual, so derived rooms can add setup.
        /// </summary>
        public virtual void Initialize()
        {
            SegmentID = 0;
            FloorID = 0;
        }
    }
}
