/*
 * Drives a walker that moves at a constant target speed until a raycast one unit above its body
 * hits a wall facing it. It then stops movement and sets its dead animation state.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

public class Hammerguy : PhysicsObject
{
	public Animator animator;
    public LayerMask wallLayerMask;
    public LayerMask StairLayerMask;
    public float maxSpeed = 7.0f;
    public float wallCheckDistance = 1f;
    bool hitWall = false;
    RaycastHit2D[] rayResults = new RaycastHit2D[8];

    void Start()
    {
        animator.SetBool("dead", false);
    }

    protected override void ComputeVelocity()
    {
        Debug.DrawRay(rb2d.position + Vector2.up, Vector2.right * Mathf.Sign(maxSpeed) * wallCheckDistance, Color.white);

        // check walls
        if (Physics2D.RaycastNonAlloc(rb2d.position + Vector2.up, Vector2.right * maxSpeed, rayResults, wallCheckDistance, wallLayerMask) > 0)
        {
            for (int i = 0; i < rayResults.Length; i++)
            {
                // A hit counts only when its normal points against the movement, e.g. moving right
                // with positive speed needs a normal whose x is negative.
                if (Mathf.Sign(rayResults[i].normal.x) == -Mathf.Sign(maxSpeed))
                {
                    hitWall = true;
                    break;
                }
            }
        }

        // Once set, hitWall stays true, so every later step repeats the stop.
        if (hitWall)
        {
            animator.SetFloat("velocityX", 0f);
            animator.SetBool("dead", true);
            Debug.Log("Hammerguy: autsch");
            targetVelocity.x = 0;
            enableMovement = false;
        }
        else
        {
            animator.SetFloat("velocityX", Mathf.Abs(velocity.x) / maxSpeed);
            targetVelocity.x = maxSpeed;
        }

    }


}
