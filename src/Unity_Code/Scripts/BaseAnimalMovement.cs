/*
 * Drives an animal's horizontal walking. Start picks one movement through StartNewMovement, and
 * FixedUpdate keeps pushing the stored velocity into the rigidbody while leaving the vertical
 * speed to physics. DetermineDirection rolls idle, left or right and avoids walls found by
 * raycast, and StartNewMovement mirrors the sprite through localScale. Nothing moves while the
 * BaseAnimal is dead or held or while stunned. A stun ends by choosing a fresh movement.
 */
using LuckyTower;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PickupItem))]
public class BaseAnimalMovement : MonoBehaviour
{
    [SerializeField]
    protected float m_speed = 5f;

    [SerializeField]
    protected LayerMask m_wallLayer;

    [SerializeField]
    protected float m_wallCheckDistance = 2.5f;

    [SerializeField]
    protected LayerMask m_stairLayer;

    [SerializeField]
    protected Vector2 m_stairStep = new Vector2(.12f, .2f);

    [SerializeField]
    protected float m_stairCheckDistance = .3f;

    /// <summary>
    /// Despite the c_ prefix this is an ordinary field. It replaces the speed rather than scaling
    /// it: after a stair hit, the velocity's length becomes 1.5 whatever m_speed is.
    /// </summary>
    protected float c_stairsMovementModifier = 1.5f; //Multiplier to slow down when going in between different vertical floors

    protected Rigidbody2D m_rigidbody;
    protected BaseAnimal m_animal;
    protected bool m_stunned;
    public bool Stunned
    {
        get { return m_stunned; }
        set { m_stunned = value; }
    }
    protected bool m_moving;
    protected Vector2 m_velocity;
    /// <summary>
    /// Alternates between the last chosen direction and zero on each DetermineDirection call. The
    /// no-reversal rule applies only while it holds a direction.
    /// </summary>
    protected Vector2 m_previousDirection;

    public Vector2 Velocity
    {
        get { return m_velocity; }
        set { m_velocity = value; }
    }

    protected virtual void Start()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
        m_animal = GetComponent<BaseAnimal>();
        
        //Initialize Movement
        StartNewMovement();
    }

    protected virtual void FixedUpdate()
    {
        if (m_animal.Dead || m_animal.HeldByPlayer || !m_moving || m_stunned) return;

        //Check going up/down stairs
        if(CheckCollision(transform.position, m_velocity.normalized, m_stairCheckDistance, m_stairLayer))
        {
            //Apply the step using a MovePosition
            Vector2 newPos = transform.position;
            // Moves the animal up by one stair step, m_stairStep.x along the heading and
            // m_stairStep.y upward. Walking flat to the left with the defaults, that is about
            // (-0.12, 0.2).
            newPos.x += m_velocity.normalized.x * m_stairStep.x;
            newPos.y += m_stairStep.y;
            transform.position = newPos;

            m_velocity = m_velocity.normalized * c_stairsMovementModifier;
        }          

        //Update velocity
        m_velocity.y = m_rigidbody.velocity.y;
        m_rigidbody.velocity = m_velocity;
    }

    /// <summary>
    /// Check and return if the position in the direction has collided with something in the layer.
    /// </summary>
    protected virtual bool CheckCollision(Vector3 startPos, Vector2 direction, float distance, LayerMask layer)
    {
        //Casting a 3D thing into a 2D ray will cut it off sometimes
        RaycastHit2D hit = Physics2D.Raycast(startPos, direction.normalized, distance, layer);
        return hit.collider != null;
    }

    /// <summary>
    /// Sets the velocity depending on nearby objects and the direction choice
    /// Used in the beginning as well as when the monster reaches a wall
    /// </summary>
    protected virtual void StartNewMovement()
    {
        if (m_animal.Dead || m_animal.HeldByPlayer || m_stunned) return;

        // calc new movement
        Vector2 direction = DetermineDirection(m_wallCheckDistance) * m_speed;
        m_velocity = direction;
        if (direction != Vector2.zero)
        {
            m_moving = true;
            // Faces the sprite by the sign of x: -1 mirrors it for left, +1 for right.
            transform.localScale = new Vector3(Mathf.Sign(m_velocity.x), 1, 1);
            m_animal.InvokeMovingAnimation(); // Running animation
        }
        else
        {
            m_moving = false;
            m_animal.InvokeStayingAnimation(); // Idle animation
        }
    }

    /// <summary>
    /// Stops enemy movement incase you need to stop
    /// </summary>
    protected virtual void StopMovement()
    {
        if (m_animal == null || m_animal.Dead || m_animal.HeldByPlayer) return;

        m_moving = false;
        m_velocity = Vector2.zero;
        m_rigidbody.velocity = Vector2.zero;
    }

    protected virtual Vector2 DetermineDirection(float turnDistance)
    {

        //Unity's Random.Range is exclusive for the max value in regular ints, so a 0-100 roll is used for percentages
        float dir = UnityEngine.Random.Range(0, 101); //100 max value, percentage, 33 = 33.33...%
        if(dir <= 33f)
        {
            return Vector2.zero;
        }

        Vector2 direction;
        if(dir < 66f)
        {
            direction = Vector2.left;
        }
        else
        {
            direction = Vector2.right;
        }

        // Example: the previous call went left and this roll says right, so the direction is
        // flipped back to left. A wall within turnDistance also flips it, and walls in both
        // directions yield zero.
        if (direction == m_previousDirection * -1 || CheckCollision(transform.position, direction, turnDistance, m_wallLayer))
        {
            direction *= -1;

            // both directions are walls
            //Shouldn't happen but just in case.
            if (CheckCollision(transform.position, direction, turnDistance, m_wallLayer))
            {
                direction = Vector2.zero;
            }
        }

        // This toggle leaves the next call free to reverse.
        if(m_previousDirection == Vector2.zero)
        {
            m_previousDirection = direction;
        }
        else
        {
            m_previousDirection = Vector2.zero;
        }

        return direction;
    }

    public virtual void StunAnimal(float duration)
    {
        m_stunned = true;
        // Each call starts its own timer, and the first one to finish clears m_stunned.
        StartCoroutine(EndStunAfterDuration(duration));
    }

    protected virtual IEnumerator EndStunAfterDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        m_stunned = false;
        StartNewMovement();
    }
}
