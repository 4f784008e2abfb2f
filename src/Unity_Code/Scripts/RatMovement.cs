/*
 * Extends animal walking with hole behaviour for rats. A freshly spawned rat stands still during
 * its exit animation, wanders normally without food, and walks toward its home hole while carrying
 * food. HoleInWall calls RatEnterWall when a rat touches a hole. Once the cooldown started in
 * OnEnable has passed, the rat snaps to the hole, plays its entry animation and stops, and an
 * animation event then destroys it.
 */
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RatMovement : BaseAnimalMovement
{
    [SerializeField]
    private Rat m_rat;

    private bool m_canEnterWall = false;

    [SerializeField]
    private float m_ratHoleCooldown = 3f;

    protected override void Start()
    {
        base.Start();
        if(!m_rat)
        {
            m_rat = GetComponent <Rat>();
        }
        // base.Start looked up a BaseAnimal; the serialized or found Rat replaces that reference.
        m_animal = m_rat;
    }

    protected void OnEnable()
    {
        //Delay the ability to re-enter a hole. This is a minor issue to fix a visual one
        StartCoroutine(LetRatReenterWall());
    }

    /// <summary>
    /// Delay the ability to re-enter a hole. This is a minor issue to fix a visual one
    /// </summary>
    private IEnumerator LetRatReenterWall()
    {
        yield return new WaitForSeconds(m_ratHoleCooldown);
        m_canEnterWall = true;
    }

    /// <summary>
    /// When a Rat is spawned, trigger the starting animation in Rat.cs
    /// </summary>
    public void RatExitWall()
    {
        // HoleInWall calls this right after Instantiate, before Start has run, so the Rat
        // reference may still be empty.
        if (!m_rat)
        {
            m_rat = GetComponent<Rat>();
        }

        m_animal = m_rat;
        m_rat.InvokeStartWallExitAnimation();
    }

    /// <summary>
    /// Invoked by the start animation. Let rat start wandering
    /// </summary>
    protected void RatDoneExittingWall()
    {
        m_rat.InvokeEndWallExitAnimation();
    }

    /// <summary>
    /// Invoked by HoleInWall stop the rat from any actions and collide with the block and play the enter animation
    /// </summary>
    public void RatEnterWall(HoleInWall hole)
    {
        // Refuses entry before the cooldown, when dead, or when blocked without food; a rat
        // carrying food may enter even while blocked.
        if(!m_canEnterWall || m_animal.Dead || m_rat.BlockedFromHole && !m_rat.HasFood) { return; }
        transform.position = new Vector2(hole.transform.position.x, transform.position.y);
        m_rat.InvokeWallEntryAnimation();
        m_rigidbody.velocity = Vector2.zero;
        // Disabling this component stops FixedUpdate from overwriting the zeroed velocity during
        // the entry animation.
        this.enabled = false;
    }

    /// <summary>
    /// Invoked by animation event at the end of the wall entry animation.
    /// </summary>
    protected void DestroyGameObject()
    {
        Destroy(gameObject);
    }

    protected override Vector2 DetermineDirection(float turnDistance)
    {
        if(m_rat.ExitingWall)
        {
            return Vector2.zero;
        }

        if(!m_rat.HasFood || m_rat.HomeHole == null)
        {
            return base.DetermineDirection(turnDistance);
        }
        else
        {
            // Example: a hole at x 2 and a rat at x 5 give sign(-3) = -1, so the rat heads left.
            // Mathf.Sign returns 1 for zero, so a rat directly under the hole heads right.
            Vector2 direction = new Vector2(Mathf.Sign(m_rat.HomeHole.transform.position.x - gameObject.transform.position.x), 0);

            if (CheckCollision(transform.position, direction, turnDistance, m_wallLayer))
            {
                direction *= -1;

                // both directions are walls
                //Shouldn't happen but just in case.
                if (CheckCollision(transform.position, direction, turnDistance, m_wallLayer))
                {
                    direction = Vector2.zero;
                }
            }

            if (m_previousDirection == Vector2.zero)
            {
                m_previousDirection = direction;
            }
            else
            {
                m_previousDirection = Vector2.zero;
            }

            return direction;
        }
    }
}
