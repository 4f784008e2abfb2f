/*
 * A plain flag holder: one serialized bool behind the MoveParallax property, with no code of its
 * own, so changing it only matters to the code that reads it.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Marks the main camera for the parallax elements (PivotParallaxElement) and switches their movement on and off.
    /// </summary>
    public class ParallaxCamera_NoCorgi : MonoBehaviour
    {
        #region Fields
        [Tooltip("Parallax elements follow this camera's movement while set.")]
        [SerializeField] private bool m_moveParallax = true;
        #endregion

        #region Properties
        public bool MoveParallax { get => m_moveParallax; set => m_moveParallax = value; }
        #endregion
    }
}
