/*
 * Multiplies the monster's existing scale once, at Start, by one random factor on all axes.
 */
using UnityEngine;

namespace LuckyTower.Village
{
    /// <summary>
    /// Gives a monster a random size when it starts. The facing (sign of each axis) is kept.
    /// Components that need the prefab's own size (the monster cave) destroy it right after spawning, before Start runs.
    /// </summary>
    public class ScaleRandomizer : MonoBehaviour
    {
        #region Fields
        [SerializeField] private float m_minScale = 0.9f;
        [SerializeField] private float m_maxScale = 1.1f;
        #endregion

        #region Unity Methods
        private void Start()
        {
            // Float Random.Range includes both ends. With the defaults the factor is from 0.9 to
            // 1.1, so a scale of 2 becomes 1.8 to 2.2.
            float factor = Random.Range(m_minScale, m_maxScale);
            transform.localScale = transform.localScale * factor;
        }
        #endregion
    }
}
