/*
 * Bundles what a respawn needs: whether to respawn, a hand flag, a segment number, a bottle
 * object, a world position and the room to return to. It is a struct, so SetRespawnPosition and
 * SetRespawnRoom change only the instance they are called on, and a copy read out of a property or
 * field is a separate value.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower
{
    public struct RespawnSettings
    {
        private bool m_respawn;
        private bool m_respawnHand;
        private int m_segmentID;

        private GameObject m_respawnBottle;
        private Vector3 m_respawnPosition;

        private Room m_respawnRoom;

        public bool Respawn {
            get {
                return m_respawn;
            }

            set {
                m_respawn = value;
            }
        }

        public bool RespawnHand {
            get {
                return m_respawnHand;
            }

            set {
                m_respawnHand = value;
            }
        }

        public int SegmentID {
            get {
                return m_segmentID;
            }

            set {
                m_segmentID = value;
            }
        }

        public GameObject RespawnBottle {
            get {
                return m_respawnBottle;
            }

            set {
                m_respawnBottle = value;
            }
        }

        public Vector3 RespawnPosition {
            get {
                return m_respawnPosition;
            }

            set {
                m_respawnPosition = value;
            }
        }

        public Room RespawnRoom {
            get {
                return m_respawnRoom;
            }

            set {
                m_respawnRoom = value;
            }
        }

        /// <summary>
        /// A struct constructor has to assign every field before returning; the log records the
        /// room so changes to it can be traced next to SetRespawnRoom's log.
        /// </summary>
        public RespawnSettings(bool respawn, bool respawnHand, int segmentID, GameObject respawnBottle, Vector3 respawnPosition, Room respawnRoom)
        {
            DebugX.Log($"setting respawn room to {respawnRoom}");
            this.m_respawn = respawn;
            this.m_respawnHand = respawnHand;
            this.m_segmentID = segmentID;

            this.m_respawnBottle = respawnBottle;
            this.m_respawnPosition = respawnPosition;

            this.m_respawnRoom = respawnRoom;
        }

        public void SetRespawnPosition(Vector3 position)
        {
            this.m_respawnPosition = position;
        }

        /// <summary>
        /// Uses a different log message than the constructor so the two paths that set the room can
        /// be told apart in the log.
        /// </summary>
        public void SetRespawnRoom(Room room)
        {
            DebugX.Log($"setting respawn room directly to {room}");
            m_respawnRoom = room;
        }
    }
}
