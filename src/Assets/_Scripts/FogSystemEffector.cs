using UnityEngine;

namespace FogSystems
{
    /// <summary>
    /// A point that clears the fog of view around it (the player, Evelius, lights in the background).
    /// A static effector keeps the place where it was; the others follow their transform.
    /// </summary>
    public class FogSystemEffector : MonoBehaviour
    {
        #region Fields
        [Tooltip("Keeps clearing the fog where it was, instead of following its transform (set while changing rooms).")]
        public bool isStatic;
        [Tooltip("Sight radius relative to the fog system's current sight range (1 = the same).")]
        [SerializeField] private float m_rangeMultiplier = 1f;

        private Vector3 m_staticPosition;
        #endregion

        #region Properties
        public float RangeMultiplier { get => m_rangeMultiplier; set => m_rangeMultiplier = value; }

        /// <summary>
        /// Where the fog is cleared: the transform, or the place where it was made static.
        /// </summary>
        public Vector3 Position => isStatic ? m_staticPosition : transform.position;
        #endregion

        #region Unity Methods
        private void Awake()
        {
            m_staticPosition = transform.position;
        }

        private void LateUpdate()
        {
            if (!isStatic)
            {
                m_staticPosition = transform.position;
            }
        }
        #endregion
    }
}
