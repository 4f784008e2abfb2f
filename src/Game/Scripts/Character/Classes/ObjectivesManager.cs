using System;
using System.Collections.Generic;

namespace LuckyTower
{
    /// <summary>
    /// Keeps track of the run objectives that were reached and tells listeners when one is finished.
    /// </summary>
    public static class ObjectivesManager
    {
        #region Nested Types
        public enum ObjectiveType
        {
            RescueCompanions
        }
        #endregion

        #region Fields
        private static readonly Dictionary<ObjectiveType, int> s_finishedCount = new Dictionary<ObjectiveType, int>();
        #endregion

        #region Events
        /// <summary>
        /// Raised each time an objective is finished.
        /// </summary>
        public static event Action<ObjectiveType> ObjectiveFinished;
        #endregion

        #region Public Methods
        /// <summary>
        /// Records that the objective was reached and raises ObjectiveFinished.
        /// </summary>
        public static void OnObjectiveFinished(ObjectiveType objective)
        {
            s_finishedCount.TryGetValue(objective, out int count);
            s_finishedCount[objective] = count + 1;

            DebugX.Log($"Objective finished: {objective} ({count + 1}x)");
            ObjectiveFinished?.Invoke(objective);
        }

        /// <summary>
        /// True once the objective was finished at least once.
        /// </summary>
        public static bool IsFinished(ObjectiveType objective)
        {
            return s_finishedCount.TryGetValue(objective, out int count) && count > 0;
        }
        #endregion
    }
}
