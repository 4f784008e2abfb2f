/*
 * Moves the door once in Start to a randomly picked spot; the exclusive max of Random.Range keeps
 * the index valid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public class BonesRoomMoveDoor : MonoBehaviour
    {
        public GameObject m_door;
        public List<Transform> m_spots;

        void Start()
        {
            m_door.transform.position = m_spots[Random.Range(0, m_spots.Count)].position;
        }
    }
}
