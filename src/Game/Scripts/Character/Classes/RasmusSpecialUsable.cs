/*
 * Holds a chance between 0 and 1 for the special usable.
 */
using UnityEngine;

namespace LuckyTower.Items
{
    /// <summary>
    /// Rasmus's special usable: when he uses it, there is a chance that an item is added (AddItemChance, 0..1).
    /// Recruiting Rasmus as a companion sets the chance to 0.66.
    /// </summary>
    public class RasmusSpecialUsable : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField, Range(0f, 1f)]
        private float m_addItemChance;
        #endregion

        #region Properties
        /// <summary>
        /// The Range attribute limits only the Inspector. The setter clamps code writes too, so 1.5
        /// becomes 1 and -0.2 becomes 0.
        /// </summary>
        public float AddItemChance { get => m_addItemChance; set => m_addItemChance = Mathf.Clamp01(value); }
        #endregion
    }
}
