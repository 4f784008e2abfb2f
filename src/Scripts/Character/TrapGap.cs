/*
 * Holds one character at a time. GrabCharacter freezes the character, clears its velocity, moves
 * it to the grab point if one is set, fires the animator trigger and starts a coroutine. After the
 * hold duration that coroutine calls Release, which moves the character to the release point (or
 * back to where it was grabbed) and unfreezes it. m_grabbedCharacter is the only lock: while it is
 * set, further grabs are ignored. OnDisable stops a pending hold and releases at once, so turning
 * the trap off does not leave its character frozen.
 */
using System.Collections;
using LuckyTower.CharacterSystem;
using UnityEngine;

/// <summary>
/// The gap trap. A character that falls in without armor dies (its DamageOnTouch does that); a character whose armor
/// takes the hit is grabbed instead: held at the grab point for a while, then let go at the release point (or where it
/// was grabbed), while the armor loses the damage.
/// </summary>
public class TrapGap : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField, Tooltip("Where a grabbed character is held; none: where it was grabbed")]
    private Transform m_grabPoint;
    [SerializeField, Tooltip("Where a grabbed character is let go; none: where it was grabbed")]
    private Transform m_releasePoint;
    [SerializeField] private float m_holdDuration = 1f;
    [SerializeField] private Animator m_animator;
    [SerializeField] private string m_grabTrigger = "Grab";
    #endregion

    #region Private Fields
    private Character m_grabbedCharacter;
    private Coroutine m_holdRoutine;
    #endregion

    #region Methods
    /// <summary> Holds the character for the hold duration, then lets it go. One character at a time. </summary>
    public void GrabCharacter(Character character)
    {
        // A second grab during a hold is dropped, not queued.
        if (character == null || m_grabbedCharacter != null)
        {
            return;
        }

        m_grabbedCharacter = character;
        // Taken before any snap to the grab point, so a trap without a release point puts the
        // character back where it fell in.
        Vector3 grabbedAt = character.transform.position;

        character.Utilities.Freeze();
        // Cleared so the character does not keep its fall speed while held.
        character.Components.Rigidbody.velocity = Vector2.zero;
        if (m_grabPoint != null)
        {
            character.transform.position = m_grabPoint.position;
        }

        if (m_animator != null && !string.IsNullOrEmpty(m_grabTrigger))
        {
            m_animator.SetTrigger(m_grabTrigger);
        }

        // Handle kept so OnDisable can stop the wait early.
        m_holdRoutine = StartCoroutine(HoldRoutine(grabbedAt));
    }

    private IEnumerator HoldRoutine(Vector3 grabbedAt)
    {
        yield return new WaitForSeconds(m_holdDuration);
        Release(grabbedAt);
    }

    private void Release(Vector3 grabbedAt)
    {
        // Reference cleared before the null check, so the trap can grab again even if the held
        // character was destroyed during the hold.
        m_holdRoutine = null;
        Character character = m_grabbedCharacter;
        m_grabbedCharacter = null;
        // Unity's overloaded null test also catches a character destroyed while it was held.
        if (character == null)
        {
            return;
        }

        character.transform.position = m_releasePoint != null ? m_releasePoint.position : grabbedAt;
        character.Utilities.UnFreeze();
    }

    private void OnDisable()
    {
        if (m_grabbedCharacter != null)
        {
            if (m_holdRoutine != null)
            {
                StopCoroutine(m_holdRoutine);
            }
            // The grab position is only known to the coroutine, so an early release uses the
            // current position; a set release point still takes precedence.
            Release(m_grabbedCharacter.transform.position);
        }
    }
    #endregion
}
