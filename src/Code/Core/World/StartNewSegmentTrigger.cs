/*
 * Collects what falls into the gap before the player and hands it over when the player arrives. A
 * one-shot flag stops the trigger after the hand-over, and a list holds the objects kept aside
 * until then.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// The trigger in the gap at the end of a segment's exit room. SegmentManager sets TargetRoom to the first room of
    /// the next segment once that segment exists. Whatever else falls in first (companions, enemies, loose items) is
    /// kept aside, inactive; when the player falls in, GameManager.EnterNextSegment takes the player and those objects
    /// to TargetRoom.
    /// </summary>
    public class StartNewSegmentTrigger : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField] private Room m_targetRoom;
        #endregion

        #region Private Fields
        /// <summary>
        /// Objects that were deactivated while waiting for the player. Only Characters and
        /// PickupItems are added, each once.
        /// </summary>
        private readonly List<GameObject> m_objectsInGap = new List<GameObject>();
        /// <summary>
        /// Once set, every later entry into the trigger is ignored, whoever enters.
        /// </summary>
        private bool m_triggered;
        #endregion

        #region Properties
        public Room TargetRoom { get => m_targetRoom; set => m_targetRoom = value; }
        public bool Triggered => m_triggered;
        #endregion

        #region Unity Methods
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (m_triggered || collision == null)
            {
                return;
            }

            // A collider may sit on a child of the body, so the object holding the Rigidbody2D is
            // taken as the one that fell.
            GameObject fallen = collision.attachedRigidbody != null ? collision.attachedRigidbody.gameObject : collision.gameObject;

            // A Player that is not GameManager's current player skips this branch and is handled
            // by the checks below like any other object.
            if (fallen.TryGetComponent(out Player player) && (GameManager.Instance.Player == null || GameManager.Instance.Player == player))
            {
                if (m_targetRoom == null)
                {
                    DebugX.LogWarning("StartNewSegmentTrigger: the next segment has no start room yet", DebugX.Team.All, this);
                    // Returning without setting m_triggered keeps the trigger armed, so a later
                    // entry can still take the player across once the room is set.
                    return;
                }

                // A dead player, or one already going through a door, is ignored, and the trigger
                // stays armed.
                if (player.Stats.Dead || GameManager.Instance.InEnterDoor)
                {
                    return;
                }

                m_triggered = true;
                // Objects destroyed while waiting compare equal to null under Unity's object
                // equality and are dropped before the hand-over.
                m_objectsInGap.RemoveAll(a => a == null);
                // A copy is passed, so clearing the list on the next line does not empty what
                // EnterNextSegment received.
                GameManager.Instance.EnterNextSegment(m_targetRoom, new List<GameObject>(m_objectsInGap));
                m_objectsInGap.Clear();
                return;
            }

            // Something carried by a character falls with its carrier.
            if (fallen.transform.parent != null && fallen.transform.parent.GetComponentInParent<Character>() != null)
            {
                return;
            }

            // Anything that is neither a Character nor a PickupItem is left alone and stays
            // active.
            if ((fallen.GetComponent<Character>() != null || fallen.GetComponent<PickupItem>() != null) && !m_objectsInGap.Contains(fallen))
            {
                m_objectsInGap.Add(fallen);
                fallen.SetActive(false);
            }
        }
        #endregion
    }
}
