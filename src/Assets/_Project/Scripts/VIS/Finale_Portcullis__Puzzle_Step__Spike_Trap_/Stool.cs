/*
 * Keeps a back reference to the weighted step it stands on, set and cleared by that step, and uses
 * it to leave the step when the stool is disabled.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// A stool that can stand on a weighted step. The step sets WeightedStep while the stool stands on it and clears
    /// it when the stool leaves (as it does for a gold sack). A stool that goes away while on the step (disabled or
    /// destroyed) takes itself off the step, so the step weighs again.
    /// </summary>
    public class Stool : MonoBehaviour
    {
        #region Properties
        public WeightedStepParent WeightedStep { get; set; }
        #endregion

        #region Unity Methods
        private void OnDisable()
        {
            if (WeightedStep != null)
            {
                // The field is cleared before RemoveItem, so a repeated OnDisable does not remove
                // the stool twice.
                WeightedStepParent step = WeightedStep;
                WeightedStep = null;
                step.RemoveItem(gameObject);
            }
        }
        #endregion
    }
}
