/*
 * Reparent(true) saves the box's parent and local transform and moves it under the detached
 * parent. LateUpdate then places it each frame at the saved offset from the character, without
 * rotation. Reparent(false) restores the saved parent and local values. m_detached is the only
 * switch between the two modes, and the saved fields mean something only while it is set.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Sits on the holder of a character's text box. While the character is carried (and turned about) the holder is taken
    /// out of the character's hierarchy, so the text stays upright, and follows the character from above; afterwards it is put back.
    /// </summary>
    public class ReparentTextbox : MonoBehaviour
    {
        #region Fields
        [Tooltip("Parent while detached; none means the scene root.")]
        [SerializeField] private Transform m_detachedParent;

        /// <summary>
        /// Filled on detach and read both by LateUpdate and on reattach.
        /// </summary>
        private Transform m_originalParent;
        private Vector3 m_originalLocalPosition;
        private Quaternion m_originalLocalRotation;
        private Vector3 m_originalLocalScale;
        private bool m_detached;
        #endregion

        #region Unity Methods
        private void LateUpdate()
        {
            if (!m_detached)
            {
                return;
            }

            // A destroyed parent compares equal to null in Unity.
            if (m_originalParent == null)
            {
                // the character is gone: the text box goes with it
                Destroy(gameObject);
                return;
            }

            Vector3 scale = m_originalParent.lossyScale;
            // Absolute scale keeps the box on the same side when the character is mirrored. A
            // local x of 0.5 under a lossyScale x of -1 gives +0.5, not -0.5. The offset is
            // applied along world axes, so the character's rotation does not tilt it.
            Vector3 offset = new Vector3(m_originalLocalPosition.x * Mathf.Abs(scale.x), m_originalLocalPosition.y * Mathf.Abs(scale.y), m_originalLocalPosition.z * Mathf.Abs(scale.z));
            transform.position = m_originalParent.position + offset;
            // LateUpdate runs after every Update of the frame, so the box follows the position the
            // character has after this frame's scripts moved it.
            transform.rotation = Quaternion.identity;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Detaches the text box from the character (true) or puts it back where it was (false).
        /// </summary>
        public void Reparent(bool detach)
        {
            // Repeat calls are ignored, so a second detach cannot overwrite the saved values with
            // detached ones.
            if (detach == m_detached)
            {
                return;
            }

            if (detach)
            {
                m_originalParent = transform.parent;
                m_originalLocalPosition = transform.localPosition;
                m_originalLocalRotation = transform.localRotation;
                m_originalLocalScale = transform.localScale;

                // worldPositionStays keeps the box where it is on screen at that moment. A null
                // m_detachedParent puts it at the scene root.
                transform.SetParent(m_detachedParent, true);
                transform.rotation = Quaternion.identity;
                m_detached = true;
            }
            else
            {
                // Cleared first, so the box stops following even when the character is gone; it
                // then stays where it is under the detached parent.
                m_detached = false;

                if (m_originalParent != null)
                {
                    // worldPositionStays is false because the exact local values are set again
                    // right below.
                    transform.SetParent(m_originalParent, false);
                    transform.localPosition = m_originalLocalPosition;
                    transform.localRotation = m_originalLocalRotation;
                    transform.localScale = m_originalLocalScale;
                }
            }
        }
        #endregion
    }
}
