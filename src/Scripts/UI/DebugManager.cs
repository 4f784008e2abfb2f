/*
 * Keeps a key-to-action map and polls it each frame, running every action whose key went down in
 * that frame. Instance creates the manager on first use. A manager placed in a scene instead is
 * not kept across scene loads, since only the getter calls DontDestroyOnLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Runs actions bound to keys (for trailers and debugging): each frame, the action of every key pressed down is run.
    /// One action per key; binding a key again replaces its action.
    /// </summary>
    public class DebugManager : MonoBehaviour
    {
        #region Private Fields
        private static DebugManager m_instance;
        private readonly Dictionary<KeyCode, Action> m_debugActions = new Dictionary<KeyCode, Action>();
        #endregion

        #region Properties
        /// <summary>The debug manager; one is created (kept across scene loads) when none exists yet.</summary>
        public static DebugManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    GameObject managerObject = new GameObject("DebugManager");
                    DontDestroyOnLoad(managerObject);
                    m_instance = managerObject.AddComponent<DebugManager>();
                }
                return m_instance;
            }
        }
        #endregion

        #region Unity Functions
        private void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                // Removes only this component, not its game object, so the first manager stays the
                // one in use.
                Destroy(this);
                return;
            }
            m_instance = this;
        }

        private void Update()
        {
            if (m_debugActions.Count == 0)
                return;

            // A copy: an action may bind or remove keys
            foreach (KeyValuePair<KeyCode, Action> debugAction in m_debugActions.ToList())
            {
                // Input.GetKeyDown is true only in the frame the key is pressed, so holding a key
                // runs its action once; a null action is skipped.
                if (Input.GetKeyDown(debugAction.Key))
                    debugAction.Value?.Invoke();
            }
        }

        private void OnDestroy()
        {
            if (m_instance == this)
                m_instance = null;
        }
        #endregion

        #region Public Functions
        public void AddDebugAction(KeyCode key, Action action)
        {
            // The indexer overwrites, so binding a key again throws no exception.
            m_debugActions[key] = action;
        }
        #endregion
    }
}
