/*
 * Holds five inspector-editable trailer switches in a plain serializable class, so they appear
 * inline under whatever component keeps a field of this type. Each private field is read and
 * written through a property of the same name without the prefix.
 */
using System;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Switches for recording trailers (GameManager.TrailerSettings): hide hints, cursor, game over screen and UI blobs,
    /// and restart the game with one key instead of the game over screen. The defaults are the regular game.
    /// </summary>
    [Serializable]
    public class TrailerSettings
    {
        #region Fields
        /// <summary>
        /// These initializers only apply to a fresh instance; values saved in a scene or prefab
        /// replace them.
        /// </summary>
        [SerializeField] private bool m_showHints = true;
        [SerializeField] private bool m_neverShowCursor = false;
        [SerializeField] private bool m_showGameOver = true;
        [SerializeField] private bool m_showUiBlobs = true;
        /// <summary>
        /// A KeyCode is stored here; the code that polls the key and restarts the game is not in
        /// this class.
        /// </summary>
        [Tooltip("Restarts the game when the game over screen is hidden.")]
        [SerializeField] private KeyCode m_restartKey = KeyCode.R;
        #endregion

        #region Properties
        public bool ShowHints { get => m_showHints; set => m_showHints = value; }
        public bool NeverShowCursor { get => m_neverShowCursor; set => m_neverShowCursor = value; }
        public bool ShowGameOver { get => m_showGameOver; set => m_showGameOver = value; }
        public bool ShowUiBlobs { get => m_showUiBlobs; set => m_showUiBlobs = value; }
        public KeyCode RestartKey { get => m_restartKey; set => m_restartKey = value; }
        #endregion
    }
}
