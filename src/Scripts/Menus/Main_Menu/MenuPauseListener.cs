/*
 * Subscribes to the UIManager menu events while enabled, waiting for UIManager to appear if
 * needed, and unsubscribes when disabled.
 */
using System;
using UnityEngine;

/// <summary>
/// Attached to an AudioSource, pauses and unpauses it on ui events's.
/// </summary>
public class MenuPauseListener : MonoBehaviour {
    private AudioSource m_audioSource;
    private Coroutine m_waitRoutine;
    private System.Action m_openMenuAction;
    private System.Action m_closeMenuAction;
    
    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();

        // Without an AudioSource there is nothing to pause, so the component removes itself.
        if (!m_audioSource)
        {
            Destroy(this);
            return;
        }
        
        // The lambdas are stored once so that OnDisable can remove the same delegate instances;
        // removing newly created lambdas would not match and would leave the handlers attached.
        m_openMenuAction = () =>m_audioSource.Pause();
        m_closeMenuAction = () => m_audioSource.UnPause();
    }

    private void OnEnable()
    {
        // If UIManager does not exist yet, subscribing waits for it and gives up after 5 seconds.
        if (LuckyTower.UIManager.Instance == null) m_waitRoutine = UtilityFunctions.WaitUntil
        (
            () => LuckyTower.UIManager.Instance != null, 
            () => {
                LuckyTower.UIManager.Instance.OnMenuOpen += m_openMenuAction;
                LuckyTower.UIManager.Instance.OnMenuClose += m_closeMenuAction;
                }, 
            coroutineLauncher: this,
            timeOut:5f 
        );
        else
        {
            LuckyTower.UIManager.Instance.OnMenuOpen += m_openMenuAction;
            LuckyTower.UIManager.Instance.OnMenuClose += m_closeMenuAction;
        }
    }

    private void OnDisable()
    {
        // Stopping the pending wait keeps it from subscribing after the component has been
        // disabled.
        if (m_waitRoutine != null)
        {
            StopCoroutine(m_waitRoutine);
            m_waitRoutine = null;
        }
        
        if (LuckyTower.UIManager.Instance == null) return;
        
        LuckyTower.UIManager.Instance.OnMenuOpen -= m_openMenuAction;
        LuckyTower.UIManager.Instance.OnMenuClose -= m_closeMenuAction;
    }
}
