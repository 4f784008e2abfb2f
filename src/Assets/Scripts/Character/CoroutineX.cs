/*
 * Coroutine helpers; Delayed runs an action after a wait in scaled time and must be started with
 * StartCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Coroutine helpers.
    /// </summary>
    public static class CoroutineX
    {
        #region Delays
        /// <summary>Waits the given seconds (scaled time), then runs the action.</summary>
        public static IEnumerator Delayed(Action action, float delay)
        {
            // A delay of zero or less runs the action in the same frame without yielding.
            if (delay > 0f)
                yield return new WaitForSeconds(delay);

            // A null action makes the delay a plain wait.
            action?.Invoke();
        }
        #endregion
    }
}
