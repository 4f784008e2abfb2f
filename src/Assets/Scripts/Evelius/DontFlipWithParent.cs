/*
 * Mirrors this object's x scale so that its sign follows the world x scale of a reference
 * transform, while its own magnitude is kept. It runs once in Start and, while UpdateMode is on,
 * in every LateUpdate; with UpdateMode off, other code has to call UpdateManually after a turn.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Keeps a child (a text box, a price tag, a hint) readable when the object it hangs on turns around:
    /// its x scale follows the sign of Object's x scale, so that Object's flip is undone (Invert mirrors it once more).
    /// </summary>
    public class DontFlipWithParent : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField, Tooltip("The object whose flip is undone; the parent if empty")]
        private Transform m_object;
        [SerializeField, Tooltip("Face the other way")]
        private bool m_invert;
        [SerializeField, Tooltip("Update every frame; otherwise only on start and through UpdateManually")]
        private bool m_updateMode = true;
        #endregion

        #region Properties
        public Transform Object { get => m_object; set => m_object = value; }
        public bool Invert { get => m_invert; set => m_invert = value; }
        public bool UpdateMode { get => m_updateMode; set => m_updateMode = value; }
        #endregion

        #region Unity Functions
        private void Start()
        {
            UpdateManually();
        }

        /// <summary>
        /// LateUpdate comes after every Update of the frame, so a turn made in Update is caught in
        /// the same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (m_updateMode)
                UpdateManually();
        }
        #endregion

        #region Public Functions
        /// <summary>Sets the x scale from Object's facing right now.</summary>
        public void UpdateManually()
        {
            // An explicit Object wins over the parent; with neither, there is nothing to follow
            // and the scale stays as it is.
            Transform reference = m_object != null ? m_object : transform.parent;
            if (reference == null)
                return;

            // lossyScale is the world scale, so a flip on any ancestor of the reference counts,
            // and Mathf.Sign gives 1 for 0. Example: a reference x of -2 with Invert off gives
            // sign -1, so a local x of 0.5 becomes -0.5.
            float sign = Mathf.Sign(reference.lossyScale.x) * (m_invert ? -1f : 1f);
            Vector3 scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * sign;
            transform.localScale = scale;
        }
        #endregion
    }
}
