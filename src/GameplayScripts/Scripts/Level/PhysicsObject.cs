/*
 * Splits steering from physics: each frame a subclass writes the wanted velocity, and each physics
 * step applies only its x. Several physics steps between two frames reuse the same target.
 */
using UnityEngine;

/// <summary>
/// A walker that its subclass steers (the Hammerguy): every frame ComputeVelocity sets targetVelocity, and every physics
/// step the body walks at its x while it falls by its own gravity; with enableMovement off it stands.
/// </summary>
public class PhysicsObject : MonoBehaviour
{
    #region Fields
    protected Rigidbody2D rb2d;
    protected Vector2 targetVelocity;
    protected Vector2 velocity;
    protected bool enableMovement = true;
    #endregion

    #region Unity Methods
    private void OnEnable()
    {
        rb2d = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        // Reset every frame, so a subclass that writes nothing makes the body stand.
        targetVelocity = Vector2.zero;
        ComputeVelocity();
    }

    private void FixedUpdate()
    {
        // The body's y is kept, so gravity and jumps stay with physics. For example, (3, -2) with
        // a target x of 1.5 becomes (1.5, -2).
        velocity = rb2d.velocity;
        velocity.x = enableMovement ? targetVelocity.x : 0f;
        rb2d.velocity = velocity;
    }
    #endregion

    #region Methods
    protected virtual void ComputeVelocity()
    {
    }
    #endregion
}
