/*
 * Acts as the trap's trigger volume: while a character on the collision mask stays inside, it
 * drives the aiming trap's state machine each physics step. It sets the state and invokes the
 * matching event to chase, to stomp when within 0.1 on x, or to go idle when the character hides
 * or leaves. A stomp blocks further stomps for m_trapAllowedDuration seconds, and going idle waits
 * until the trap is no longer triggered.
 */
using UnityEngine;
using LuckyTower;
using UnityEngine.Events;
using System.Collections;
using LuckyTower.CharacterSystem;

public class AimingTrapPlayerDetection : MonoBehaviour
{
    [SerializeField]
    private LayerMask m_collisionMask;

    private Character m_character;
    public Character Character { get => m_character; set => m_character = value; }

    [SerializeField]
    private UnityEvent m_playerNotMoving;

    [SerializeField]
    private float m_trapAllowedDuration = 1f;
    /// <summary>
    /// False from a stomp until TrapAllowed finishes waiting.
    /// </summary>
    private bool m_trapAllowed = true;

    [SerializeField]
    private AimingTrapBehaviour m_aimingTrap;

    /// <summary>
    /// Makes hiding send the trap idle only once per hide. It is cleared as soon as the trap
    /// resumes chasing.
    /// </summary>
    private bool m_idleAfterPlayerHidden = false;

    private void OnTriggerStay2D(Collider2D collider)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer))
        {
            m_character = collider.GetComponent<Character>();

            if (m_character != null)
            {
                if (m_character.Stats.Dead || m_aimingTrap.TrapTriggered)
                {
                    return;
                }

                if (!m_trapAllowed)
                {
                    return;
                }

                bool playerIsHiding = m_character.Stats.HiddenInHideout;

                if (!m_aimingTrap.TrapReachedPlayerProp && !playerIsHiding)
                {
                    m_idleAfterPlayerHidden = false;

                    m_aimingTrap.CurrentState = AimingTrapBehaviour.AimingTrapStates.moveToPlayer;
                    m_aimingTrap.OnMoveToPlayer?.Invoke();
                }

                // This runs after the move command in the same step, so a chase and a stomp can
                // both fire in one frame once the trap is within 0.1.
                if (Mathf.Abs(m_character.transform.position.x - m_aimingTrap.TrapTransform.transform.position.x) <= 0.1f && !playerIsHiding)
                {
                    m_trapAllowed = false;

                    // The curve fields are reset so the next chase begins on the start curve.
                    m_aimingTrap.TrapReachedPlayerProp = true;
                    m_aimingTrap.StartEndCurve = false;
                    m_aimingTrap.CurveProp = 0;
                    m_aimingTrap.ReachedPlayerDistance = false;

                    StartCoroutine(TrapAllowed());

                    m_aimingTrap.CurrentState = AimingTrapBehaviour.AimingTrapStates.stompPlayer;
                    m_aimingTrap.OnStomp?.Invoke();
                }

                if (playerIsHiding && !m_idleAfterPlayerHidden)
                {
                    m_idleAfterPlayerHidden = true;

                    m_character = null; //this is for idle coroutine not to start again

                    m_aimingTrap.TrapReachedPlayerProp = false;

                    StartCoroutine(TrapReachedPlayer());
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer))
        {
            m_character = null;

            m_aimingTrap.TrapReachedPlayerProp = false;
            m_aimingTrap.StartEndCurve = false;
            m_aimingTrap.CurveProp = 0;

            StartCoroutine(TrapReachedPlayer());
        }
    }

    private IEnumerator TrapReachedPlayer()
    {
        // Waits while the trap is triggered, so going idle does not interrupt an attack.
        while (m_aimingTrap.TrapTriggered == true)
        {
            yield return null;
        }

        m_aimingTrap.CurrentState = AimingTrapBehaviour.AimingTrapStates.idle;
        m_aimingTrap.OnIdle?.Invoke();
    }

    public IEnumerator TrapAllowed()
    {
        yield return new WaitForSeconds(m_trapAllowedDuration);
        m_trapAllowed = true;
    }
}
