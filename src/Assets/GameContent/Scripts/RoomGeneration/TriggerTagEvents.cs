/*
 * Raises UnityEvents carrying the other collider's game object when a 2D trigger is entered or
 * left by a collider whose tag is in the list. Both the enter and the exit handler record that
 * object in TriggeringObject before invoking. On entry a latch is set, and while TriggerOnce is on
 * it blocks every later entry until OnEnable clears it. Exit events are never latched, so they
 * keep firing after the latched entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// A trigger that tells its listeners which object entered or left it, for colliders with one of the tags
    /// (any tag if the list is empty). With TriggerOnce only the first entry counts, until the object is enabled again.
    /// </summary>
    public class TriggerTagEvents : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField, Tooltip("Tags that trigger the events; empty for every tag")]
        private List<string> m_tags = new List<string>();
        [SerializeField]
        private bool m_triggerOnce;
        #endregion

        #region Events
        public UnityEvent<GameObject> OnTriggerEnterEvent = new UnityEvent<GameObject>();
        public UnityEvent<GameObject> OnTriggerExitEvent = new UnityEvent<GameObject>();
        #endregion

        #region Private Fields
        /// <summary>
        /// Set on every accepted entry, even while TriggerOnce is off, so switching TriggerOnce on
        /// later blocks entries at once until the next OnEnable.
        /// </summary>
        private bool m_triggered;
        #endregion

        #region Properties
        public List<string> Tags { get => m_tags; set => m_tags = value; }
        public bool TriggerOnce { get => m_triggerOnce; set => m_triggerOnce = value; }
        /// <summary>The object (the collider's game object) that entered or left last.</summary>
        public GameObject TriggeringObject { get; private set; }
        #endregion

        #region Unity Functions
        private void OnEnable()
        {
            m_triggered = false;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Unity still delivers trigger messages to a disabled component, so this check is what
            // keeps a disabled trigger silent.
            if (!enabled || !HasTag(collision))
                return;

            if (m_triggerOnce && m_triggered)
                return;

            m_triggered = true;
            TriggeringObject = collision.gameObject;
            OnTriggerEnterEvent?.Invoke(collision.gameObject);
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!enabled || !HasTag(collision))
                return;

            TriggeringObject = collision.gameObject;
            OnTriggerExitEvent?.Invoke(collision.gameObject);
        }
        #endregion

        #region Helpers
        private bool HasTag(Collider2D collision)
        {
            if (collision == null)
                return false;
            // A null or empty tag list accepts every collider; a non-empty list needs at least one
            // CompareTag match.
            if (m_tags == null || m_tags.Count == 0)
                return true;

            foreach (string tag in m_tags)
            {
                if (collision.CompareTag(tag))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
