/*
 * Reports finished objectives. The only effect is a DebugX log line and nothing is stored, so
 * calling it twice logs twice.
 */
namespace LuckyTower
{
    /// <summary>
    /// The run objectives: logs each one that is reached.
    /// </summary>
    public static class ObjectivesManager
    {
        #region Nested Types
        /// <summary>
        /// RescueCompanions is the only objective kind.
        /// </summary>
        public enum ObjectiveType
        {
            RescueCompanions
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Records that the objective was reached.
        /// </summary>
        public static void OnObjectiveFinished(ObjectiveType objective)
        {
            DebugX.Log($"Objective finished: {objective}");
        }
        #endregion
    }
}
