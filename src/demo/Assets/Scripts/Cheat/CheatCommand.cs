/*
 * Name is recomputed on every read, so while m_commandName is empty, renaming the asset changes
 * the word that calls the command. Subclasses only supply Process.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// A command of the cheat console, kept as an asset. The console calls it by its name (the first word typed,
    /// compared without case with Name, or the asset name when Name is empty) and hands it the other words.
    /// </summary>
    public abstract class CheatCommand : ScriptableObject
    {
        #region Serialized Fields
        [SerializeField, Tooltip("The word that calls the command; the asset name if empty")]
        private string m_commandName;
        #endregion

        #region Properties
        /// <summary>
        /// A whitespace-only m_commandName counts as not empty, so it is used as the name.
        /// </summary>
        public string Name => string.IsNullOrEmpty(m_commandName) ? name : m_commandName;
        #endregion

        #region Command
        /// <summary>Runs the command with the words typed after its name. False if the arguments are not understood.</summary>
        public abstract bool Process(string[] args);
        #endregion
    }
}
