/*
 * When the player enters its trigger, moves the platform once from its start position to m_target,
 * using a coroutine that eases the motion, and takes the conveyor belt component out of play. If
 * it is re-enabled after moving and m_resetPosition is set, it returns to the start and restores
 * the belt collider's offset so it can be triggered again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    [SerializeField] private Transform m_target;
    [SerializeField] private bool m_resetPosition = true;
    [SerializeField] private ConveyorBeltMovement m_conveyorBeltMovement;
    [SerializeField] private BoxCollider2D m_beltMovement;
    [SerializeField] private float m_speed = 20f;

    private readonly float c_beltMovementModifier = 1.05f;
    private readonly float c_targetDistanceToStop = 0.05f;

    private bool m_hasMoved;
    private Vector3 m_movementDirection;
    private Vector3 m_currentMovement;
    private Vector3 m_initialPosition;
    private Vector3 m_targetPosition;
    private Vector2 m_initialBeltOffset;

    protected virtual void Start()
    {
        m_initialPosition = transform.position;
        // The target is read only once, so moving m_target later has no effect.
        m_targetPosition = m_target.position;
        m_movementDirection = (m_targetPosition - m_initialPosition).normalized;
        m_initialBeltOffset = m_beltMovement.offset;

        m_conveyorBeltMovement.Speed = 0f;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player") && !m_hasMoved)
        {
            StartMovingPlatform();
        }
    }

    private void OnEnable()
    {
        // Unity stops coroutines when the object is deactivated, so this reset also covers a move
        // cut off midway. Without m_resetPosition the platform stays where it is and m_hasMoved
        // blocks a second run.
        if (m_hasMoved && m_resetPosition)
        {
            m_hasMoved = false;
            transform.position = m_initialPosition;
            m_beltMovement.offset = m_initialBeltOffset;
        }
    }

    private void StartMovingPlatform()
    {
        m_hasMoved = true;
        m_conveyorBeltMovement.enabled = false;
        StartCoroutine(MoveBridgeCoroutine());
    }

    private void StopMovingPlatform()
    {
        m_conveyorBeltMovement.Speed = 0f;
    }

    private IEnumerator MoveBridgeCoroutine()
    {
        float elapsedTime = 0f;
        // m_speed acts as seconds per unit: a distance of 2 at 20 gives 40 s, with the first and
        // last 8 s as ease phases.
        float duration = Vector3.Distance(transform.position, m_targetPosition) * m_speed;
        float accelDuration = duration * 0.2f;
        float decelDuration = duration * 0.2f;

        while (elapsedTime < duration)
        {
            float accel = Mathf.Clamp01(elapsedTime / accelDuration);
            float decel = Mathf.Clamp01((elapsedTime - (duration - decelDuration)) / decelDuration);
            float linear = Mathf.Clamp01((elapsedTime - accelDuration) / (duration - accelDuration - decelDuration));

            float easeInCurve = accel * accel;
            float easeOutCurve = 1 - (1 - decel) * (1 - decel);

            // Lerps from the current position each frame, so the factor is a per-frame fraction of
            // the remaining gap. In the example it starts at 0, grows as (t / 8)^2 and reaches 1
            // at 8 s.
            transform.position = Vector3.Lerp(transform.position, m_targetPosition, easeInCurve + linear * (1 - easeInCurve - easeOutCurve));
            elapsedTime += Time.deltaTime;

            yield return null;
        }

        transform.position = m_targetPosition;
        StopMovingPlatform();
    }
}
