using UnityEngine;

/// <summary>
/// Kinematic platformer movement (after Unity's 2D platformer tutorial): every frame a subclass sets targetVelocity
/// in ComputeVelocity; every physics step gravity pulls velocity down, x follows targetVelocity, and the body is moved
/// along the ground and then vertically, stopping at the colliders that its layer collides with.
/// </summary>
public class PhysicsObject : MonoBehaviour
{
    #region Fields
    public float minGroundNormalY = .65f;
    public float gravityModifier = 1f;

    protected Vector2 targetVelocity;
    protected bool grounded;
    protected Vector2 groundNormal = Vector2.up;
    protected Rigidbody2D rb2d;
    protected Collider2D col2d;
    protected Vector2 velocity;
    protected bool enableMovement = true;

    protected const float minMoveDistance = 0.001f;
    protected const float shellRadius = 0.01f;
    #endregion

    #region Unity Methods
    private void OnEnable()
    {
        rb2d = GetComponent<Rigidbody2D>();
        col2d = GetComponent<Collider2D>();
        if (rb2d != null)
        {
            rb2d.bodyType = RigidbodyType2D.Kinematic;
        }
    }

    private void Update()
    {
        targetVelocity = Vector2.zero;
        ComputeVelocity();
    }

    private void FixedUpdate()
    {
        if (!enableMovement || rb2d == null)
        {
            return;
        }

        velocity += gravityModifier * Physics2D.gravity * Time.deltaTime;
        velocity.x = targetVelocity.x;

        grounded = false;

        Vector2 deltaPosition = velocity * Time.deltaTime;
        Vector2 moveAlongGround = new Vector2(groundNormal.y, -groundNormal.x);

        Vector2 move = moveAlongGround * deltaPosition.x;
        Movement(move, false);

        move = Vector2.up * deltaPosition.y;
        Movement(move, true);
    }
    #endregion

    #region Methods
    protected virtual void ComputeVelocity()
    {
    }

    private void Movement(Vector2 move, bool yMovement)
    {
        float distance = move.magnitude;

        if (distance > minMoveDistance && col2d != null)
        {
            Bounds bounds = col2d.bounds;
            Vector2 size = new Vector2(Mathf.Max(bounds.size.x - 2f * shellRadius, 0f), Mathf.Max(bounds.size.y - 2f * shellRadius, 0f));
            RaycastHit2D[] hits = Physics2D.BoxCastAll(bounds.center, size, 0f, move / distance, distance + shellRadius, Physics2D.GetLayerCollisionMask(gameObject.layer));

            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null || hit.collider.isTrigger || hit.collider.attachedRigidbody == rb2d)
                {
                    continue;
                }

                Vector2 currentNormal = hit.normal;
                if (currentNormal.y > minGroundNormalY)
                {
                    grounded = true;
                    if (yMovement)
                    {
                        groundNormal = currentNormal;
                        currentNormal.x = 0;
                    }
                }

                float projection = Vector2.Dot(velocity, currentNormal);
                if (projection < 0)
                {
                    velocity = velocity - projection * currentNormal;
                }

                float modifiedDistance = hit.distance - shellRadius;
                distance = modifiedDistance < distance ? modifiedDistance : distance;
            }
        }

        if (distance > 0f)
        {
            rb2d.position = rb2d.position + move.normalized * distance;
        }
    }
    #endregion
}
