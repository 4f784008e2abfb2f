/*
 * Drives the snail's crawling from FixedUpdate. Off the wall, ground velocity goes to the
 * rigidbody, then a wall-climb state machine runs, and a stair-step state machine runs while no
 * wall is involved. A climb runs in this order: CheckCollision marks a side wall, MoveToWall
 * approaches it, and MoveOnWall climbs with gravity off. The snail then turns around at m_wallUp.y
 * above its start and crawls down until it meets a platform. It levels out and
 * ResetSnailAfterWallLeave restores normal movement. Stairs follow the same pattern with
 * m_stairUp.y and MoveToNextStair. Trails are snailFX instances parented to the snail:
 * PickedUpStopFX detaches and fades them, and SpawnTrail makes a new one unless Snail's isDead or
 * pickedUp forbids it.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System;
using System.Linq;
using UnityEngine;

public class SnailMovement : BaseAnimalMovement
{
    /// <summary>
    /// Min/max range from which each ground speed is drawn. MoveToWall draws from it too.
    /// </summary>
    [SerializeField]
    [MinMaxSlider(0f, 5f)]
    Vector2 m_moveGroundSpeed = new Vector2(0.5f, 1f);
    [SerializeField] private LayerMask m_platformLayer;
    
    /// <summary>
    /// Ray length at which the approach turns into a climb. It is also the length used to find the
    /// platform on the way down.
    /// </summary>
    [SerializeField] private float m_wallMoveUpDistance = 0.27f;

    /// <summary>
    /// Min/max speed range for climbing walls and stairs.
    /// </summary>
    [SerializeField] 
    [MinMaxSlider(0f, 5f)]
    private Vector2 m_moveWallUpSpeed = new Vector2(0.1f, 0.3f);
    /// <summary>
    /// Only y is read: the height climbed above the start point before turning around.
    /// </summary>
    [SerializeField] private Vector2 m_wallUp;

    /// <summary>
    /// Only y is read: the height of one stair step.
    /// </summary>
    [SerializeField] private Vector2 m_stairUp;

    private Snail m_snail;
    private bool m_movingVerOnStair;
    private bool m_isOnWall;
    private bool m_isOnStair;
    private bool m_movingToWall;
    private bool m_isOnGround;
    private bool m_turnedAround = false;
    private bool m_backToNormalMovement = false;
    private bool m_resetedSnailAfterStairs = false;
    private bool m_highEnoughOnStep;
    private bool m_isSideWall;
    private Vector2 m_wallUpStartPos;
    /// <summary>
    /// Shared by the wall and the stair logic as the target height, compared with a 0.1 tolerance.
    /// </summary>
    private Vector2 m_wallUpEndPos;
    private Vector2 m_stairStartPos;
    private Vector2 m_stairEndPos;
    /// <summary>
    /// Facing as ±1. Multiplied by 90 it gives the target rotation while climbing.
    /// </summary>
    private float m_currentDir;
    /// <summary>
    /// Velocity state for SmoothDampAngle, shared by every rotation smoothing in this class.
    /// </summary>
    private float m_refAngle;
    private readonly float c_rotateAngle = 90f;
    private bool m_animalDieable;
    [SerializeField] GameObject snailFX;
    public GameObject snailTrail;

    /// <summary>
    /// One-shot flags for landing after a climb: the first fades the old trail once, the second
    /// spawns a new trail once the body is nearly level. Both are cleared in
    /// ResetSnailAfterWallLeave.
    /// </summary>
    bool m_fxStairReset = false;
    bool m_fxStairReset2 = false;

    public bool IsOnWall { get { return m_isOnWall; } set { m_isOnWall = value; } }
    public bool MovingToWall { get { return m_movingToWall; } set { m_movingToWall = value; } }

    protected override void Start()
    {
        // m_snail is fetched before base.Start runs, so it is already set by then.
        m_snail = GetComponent<Snail>();
        base.Start();
    }

    /// <summary>
    /// Off the wall, re-enabling reruns Start and resets the body and sprite scale to unflipped. On
    /// the wall nothing is touched, so the climb orientation survives.
    /// </summary>
    private void OnEnable()
    {
        if (m_isOnWall)
        {
            return;
        }
        Start();
        GetComponentInChildren<SpriteRenderer>().transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Idle, dead or held snails are left alone. Off the wall the rigidbody keeps its own vertical
    /// speed from gravity and takes only x from m_velocity. Wall handling runs every tick, while
    /// stair handling is skipped during any climb or approach.
    /// </summary>
    protected override void FixedUpdate()
    {
        if (!m_moving || m_snail.Dead || m_snail.HeldByPlayer)
        {
            return;
        }

        if (!m_isOnWall)
        {
            m_velocity.y = m_rigidbody.velocity.y;
            m_rigidbody.velocity = m_velocity;
        }
        HandleSnailMovementOnWall();
        if (!m_isOnWall && !m_movingToWall)
        {
            HandleSnailStairMovement();
        }
    }

    /// <summary>
    /// A hit is reported for any collider. A ray on m_wallLayer that hits a "Wall" element with
    /// direction.x equal to the facing scale also latches m_isSideWall until
    /// ResetSnailAfterWallLeave. With facing 1 and velocity (0.7, 0) the normalized direction (1,
    /// 0) matches. While climbing with (0, 0.2) the x of 0 never matches.
    /// </summary>
    protected override bool CheckCollision(Vector3 startPos, Vector2 direction, float dist, LayerMask layer)
    {
        var hit = Physics2D.Raycast(startPos, direction.normalized, dist, layer);
        if (hit.collider != null)
        {
            var wall = hit.collider.transform.parent.GetComponentInParent<LevelElement>();
            if (wall.tag == "Wall" && m_wallLayer == layer && transform.localScale.x == direction.x)
            {
                if (!m_isSideWall)
                {
                    m_isSideWall = true;
                }
            }
        }
        return hit.collider != null;
    }

    /// <summary>
    /// The speed is drawn uniformly from the ground range and multiplied onto DetermineDirection. A
    /// reversal in x, or heading down while on the wall, fades the current trail so a new one
    /// starts.
    /// </summary>
    protected override void StartNewMovement()
    {
        var randomSpeed = UnityEngine.Random.Range(m_moveGroundSpeed.x, m_moveGroundSpeed.y);
        var newVelocity = DetermineDirection(m_wallCheckDistance) * randomSpeed;

        if (m_velocity.x > 0f && newVelocity.x < 0f || (m_velocity.x < 0f && newVelocity.x > 0f) || (IsOnWall && newVelocity.y < 0f))
        {
            PickedUpStopFX();
        }
        if (snailTrail == null)
        {
            SpawnTrail();
        }
        
        m_velocity = newVelocity;

        if (newVelocity != Vector2.zero)
        {
            // Mathf.Sign returns 1 for 0, so a purely vertical velocity faces right.
            transform.localScale = new Vector3(Mathf.Sign(m_velocity.x), 1f, 1f);
            m_snail.InvokeMovingAnimation();
        }
        else
        {
            m_snail.InvokeStayingAnimation();
        }
    }

    /// <summary>
    /// Restores a dynamic body with gravity and makes sure a trail exists.
    /// </summary>
    protected void StartMovement()
    {
        m_moving = true;
        m_rigidbody.gravityScale = 1f;
        m_rigidbody.bodyType = RigidbodyType2D.Dynamic;
        if (snailTrail == null)
        {
            SpawnTrail();
        }
    }

    protected override void StopMovement()
    {
        m_moving = false;
        m_velocity = Vector2.zero;
        m_rigidbody.velocity = m_velocity;
    }

    /// <summary>
    /// Runs its steps in order each tick. It leaves the stair once no stair is within 1 unit ahead
    /// and the body is level. It starts a step when a stair is within m_stairCheckDistance. It
    /// switches to horizontal at the step height, and it finishes once the body is level again. The
    /// first block resets gravity and animation once the snail has reached m_stairEndPos.x after
    /// leaving a stair.
    /// </summary>
    private void HandleSnailStairMovement()
    {
        if (Mathf.Abs(transform.position.x - m_stairEndPos.x) < 0.1 && !m_isOnStair && !m_resetedSnailAfterStairs)
        {
            m_resetedSnailAfterStairs = true;
            m_movingVerOnStair = false;
            m_highEnoughOnStep = false;
            m_rigidbody.gravityScale = 1f;
            m_snail.InvokeMovingFromWallAnimation();
        }

        if (!CheckCollision(transform.position, m_velocity.normalized, 1f, m_stairLayer) && Mathf.Abs(transform.localEulerAngles.z) < 0.01f && m_movingVerOnStair)
        {
            m_resetedSnailAfterStairs = false;
            m_isOnStair = false;
            // The end point is the current position plus 2 on both x and y. Only its x is compared
            // above.
            m_stairEndPos = transform.position + Vector3.one * 2;
        }

        if (CheckCollision(transform.position, m_velocity.normalized, m_stairCheckDistance, m_stairLayer) && m_moving && !m_movingVerOnStair)
        {
            m_isOnStair = true;
            m_movingVerOnStair = true;
            m_rigidbody.gravityScale = 0f;
            MoveOnStairs();
        }

        if (Mathf.Abs(transform.position.y - m_wallUpEndPos.y) < 0.1 &&  !m_highEnoughOnStep)
        {
            m_highEnoughOnStep = true;
            MoveToNextStair();
        }

        if (Mathf.Abs(transform.localEulerAngles.z) < 0.01f && m_highEnoughOnStep)
        {
            m_movingVerOnStair = false;
            m_highEnoughOnStep = false;

        }

        // While stepping, the body rotates toward ±90° only in the vertical phase, where x
        // velocity is 0. m_velocity is reapplied every tick because gravity is off.
        if (m_movingVerOnStair)
        {
            if (!m_highEnoughOnStep && m_rigidbody.velocity.x == 0f)
            {
                var desireRotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, m_currentDir * c_rotateAngle, ref m_refAngle, .1f);
                transform.rotation = Quaternion.Euler(0f, 0f, desireRotation);
            }
            m_rigidbody.velocity = m_velocity;
        }

        // At the top the rigidbody's y is kept and the body rotates back to 0°. Level rotation
        // then ends the step in the block above.
        if (m_highEnoughOnStep && m_movingVerOnStair)
        {
            m_velocity.y = m_rigidbody.velocity.y;
            if (m_velocity.y == 0f)
            {
                m_rigidbody.velocity = m_velocity;
            }
            var desireRotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, 0f, ref m_refAngle, .1f);
            transform.rotation = Quaternion.Euler(0f, 0f, desireRotation);
        }

    }

    /// <summary>
    /// Skipped while on a stair. The stages are: approach a marked side wall, climb once within
    /// m_wallMoveUpDistance, and leave the wall on meeting a platform after turning. Finally it
    /// resets once level with no wall within m_wallCheckDistance + 1 behind. m_backToNormalMovement
    /// stops that reset from repeating.
    /// </summary>
    private void HandleSnailMovementOnWall()
    {
        if (m_movingVerOnStair)
        {
            return;
        }
        if (CheckCollision(transform.position, m_velocity.normalized, m_wallCheckDistance, m_wallLayer) && !m_movingToWall && m_isSideWall)
        {
            m_backToNormalMovement = false;
            MoveToWall();
            m_movingToWall = true;
        }

        if (CheckCollision(transform.position, m_velocity.normalized, m_wallMoveUpDistance, m_wallLayer) && !m_isOnWall && m_movingToWall)
        {
            m_rigidbody.gravityScale = 0f;
            MoveOnWall();
            m_isOnWall = true;
        }

        if (CheckCollision(transform.position, m_velocity.normalized, m_wallMoveUpDistance, m_platformLayer) && !m_isOnGround && m_turnedAround)
        {
            m_isOnWall = false;
            // MoveToWall is reused here only to get a diagonal velocity in the facing direction
            // for the way down.
            MoveToWall();
            m_rigidbody.gravityScale = 1f;
            m_isOnGround = true;
        }

        if (!CheckCollision(transform.position, m_velocity.normalized * -1f, m_wallCheckDistance + 1f, m_wallLayer) && !m_backToNormalMovement && m_isOnGround && Mathf.Abs(transform.localEulerAngles.z) < 0.01f)
        {
            ResetSnailAfterWallLeave();
        }

        if (m_isOnWall)
        {
            if (snailTrail != null) snailTrail.transform.GetChild(0).GetComponent<SnailTrailFX>().OnStairs();
            if (Mathf.Abs(transform.position.y - m_wallUpEndPos.y) < 0.1 && !m_turnedAround)
            {
                m_turnedAround = true;
                // A body rotated to about 90° (within 1°) gets direction -1, otherwise 1. The
                // scale flip and the negated y then send the snail back down. For example, (0,
                // 0.2) becomes (0, -0.2).
                m_currentDir = Mathf.Abs(transform.eulerAngles.z - 90f) < 1f ? -1 : 1;
                transform.localScale = new Vector3(m_currentDir, 1f, 1f);
                m_velocity = new Vector2(m_velocity.x, -m_velocity.y);
                m_rigidbody.velocity = new Vector2(m_rigidbody.velocity.x, -m_rigidbody.velocity.y);
            }

            if (m_rigidbody.velocity.x == 0f && !m_turnedAround)
            {
                var desireRotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, m_currentDir * c_rotateAngle, ref m_refAngle, .1f);
                transform.rotation = Quaternion.Euler(0f, 0f, desireRotation);
            }

            // Only when the rigidbody has no x speed is m_velocity pushed back. This keeps the
            // climb going without gravity.
            m_velocity.x = m_rigidbody.velocity.x;
            if (m_velocity.x == 0f)
            {
                m_rigidbody.velocity = m_velocity;
            }
        }


        if (m_isOnGround)
        {
            // On landing the body eases back to 0°. The old trail is faded once, and a new one
            // spawns once the angle is under 0.5°.
            float desireRotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, 0f, ref m_refAngle, .1f);
            transform.rotation = Quaternion.Euler(0f, 0f, desireRotation);
            if (!m_fxStairReset)
            {
                PickedUpStopFX();
                m_fxStairReset = true;
            }
            if (desireRotation < 0.5f && !m_fxStairReset2)
            {
                SpawnTrail();
                m_fxStairReset2 = true;
            }
        }
    }

    /// <summary>
    /// Swaps in a fresh trail and re-enables its SortingGroup, which MoveOnWall disables during a
    /// climb. It then clears every wall flag. Snail calls it on death and on being set down.
    /// </summary>
    public void ResetSnailAfterWallLeave()
    {
        PickedUpStopFX();
        SpawnTrail();

        if (snailTrail != null)
        {
            snailTrail.transform.GetChild(0).gameObject.GetComponent<UnityEngine.Rendering.SortingGroup>().enabled = true;
        }
        m_backToNormalMovement = true;
        m_isOnWall = false;
        m_movingToWall = false;
        m_isOnGround = false;
        m_turnedAround = false;
        m_isSideWall = false;
        m_snail.InvokeMovingFromWallAnimation();
        m_fxStairReset = false;
        m_fxStairReset2 = false;
    }


    /// <summary>
    /// Both components equal speed × direction, so 0.8 facing left gives (-0.8, -0.8). Off the wall
    /// FixedUpdate replaces y with the rigidbody's, so only x drives the approach.
    /// </summary>
    public void MoveToWall()
    {
        m_currentDir = transform.localScale.x;
        var randomSpeed = UnityEngine.Random.Range(m_moveGroundSpeed.x, m_moveGroundSpeed.y);
        m_snail.InvokeMoveUpWallAnimation();
        m_velocity = Vector2.one * randomSpeed * m_currentDir;
    }

    /// <summary>
    /// Starts a climb. A new trail is spawned with sorting and sprite masking turned off, the
    /// target height is start + m_wallUp.y, and the velocity points straight up. The rigidbody gets
    /// this velocity later in the on-wall block.
    /// </summary>
    public void MoveOnWall()
    {
        PickedUpStopFX();
        SpawnTrail();
        snailTrail.transform.GetChild(0).gameObject.GetComponent<UnityEngine.Rendering.SortingGroup>().enabled = false;
        snailTrail.transform.GetChild(0).gameObject.GetComponent<TrailRenderer>().maskInteraction = SpriteMaskInteraction.None;
        m_currentDir = transform.localScale.x;
        m_wallUpStartPos = transform.position;
        m_wallUpEndPos.y = m_wallUpStartPos.y + m_wallUp.y;
        var randomSpeed = UnityEngine.Random.Range(m_moveWallUpSpeed.x, m_moveWallUpSpeed.y);
        transform.localScale = new Vector3(m_currentDir, 1f, 1f);
        m_snail.InvokeMoveUpWallAnimation();
        m_velocity = new Vector2(0f, randomSpeed);

    }

    /// <summary>
    /// Like MoveOnWall but uses m_stairUp.y and spawns no new trail. It also applies the velocity
    /// to the rigidbody at once.
    /// </summary>
    public void MoveOnStairs()
    {
        PickedUpStopFX();
        m_currentDir = transform.localScale.x;
        m_wallUpStartPos = transform.position;
        m_wallUpEndPos.y = m_wallUpStartPos.y + m_stairUp.y;
        var randomSpeed = UnityEngine.Random.Range(m_moveWallUpSpeed.x, m_moveWallUpSpeed.y);
        transform.localScale = new Vector3(m_currentDir, 1f, 1f);
        m_snail.InvokeMoveUpWallAnimation();
        m_velocity = new Vector2(0f, randomSpeed);
        m_rigidbody.velocity = new Vector2(m_velocity.x, m_velocity.y);
    }
    /// <summary>
    /// Moves across the step horizontally at a climb speed in the facing direction.
    /// </summary>
    public void MoveToNextStair()
    {
        PickedUpStopFX();
        m_currentDir = transform.localScale.x;
        var randomSpeed = UnityEngine.Random.Range(m_moveWallUpSpeed.x, m_moveWallUpSpeed.y);
        m_velocity = new Vector2(randomSpeed * m_currentDir, 0f);
        m_rigidbody.velocity = new Vector2(m_velocity.x, m_velocity.y);
    }

    /// <summary>
    /// Same fade and reparenting as Snail.StopFX, but it clears snailTrail and leaves pickedUp
    /// alone, so SpawnTrail can create a new trail.
    /// </summary>
    public void PickedUpStopFX()
    {
        foreach (var inst in gameObject.GetComponentsInChildren<Transform>().Where(child => child.tag == "SnailTrail").ToArray())
        {
            if (inst != null)
            {
                inst.transform.GetChild(0).GetComponent<SnailTrailFX>().FadeOut();
                inst.transform.parent = GameManager.Instance.CurrentRoom.transform;
            }
        }
        snailTrail = null;
    }

    private void SpawnTrail()
    {
        // At most one trail at a time, and none while the snail is dead or picked up. It is
        // parented to the snail so it follows until detached.
        if (!m_snail.isDead && snailTrail == null && m_snail.pickedUp == false)
        {
            snailTrail = Instantiate(snailFX, this.transform);
        }
    }
}
