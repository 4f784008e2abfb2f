/*
 * Moves a bridge front between a start and an end transform and stretches three box colliders
 * along with it. The colliders are the bridge collider, the object detection area and the conveyor
 * movement area. MoveBridge replaces any running move with MoveBridgeCoroutine, which steps
 * m_frontBridgeTransform each frame and lerps the colliders' x size and offset by the fraction of
 * x distance covered. Every Update then reads that position back: it derives closed, opened and
 * moving flags and uses them to switch waypoints, the conveyor belt, its speed and the back and
 * middle graphics. OnEnable and OnDisable reset or snap this state around deactivation.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// WalkNow, written each frame in CheckForMovingBridge, is inherited from Trap.
/// </summary>
public class BridgePlatform : Trap
{
    [SerializeField] private GameObject m_bridge;

    [HeaderAttribute("Moving Points")]
    [SerializeField] private Transform m_frontBridgeTransform;
    [SerializeField] private Transform m_startTransform;
    [SerializeField] private Transform m_endTransform;
    /// <summary>
    /// Only its x position is used, as the threshold that CheckForBridgeGraphics compares the
    /// bridge front against.
    /// </summary>
    [SerializeField] private Transform m_VisibleGraphicsTransform;

    /// <summary>
    /// Called when the bridge is fully closed.
    /// </summary>
    [SerializeField] private UnityEngine.Events.UnityEvent m_fullyClosedAction;

    /// <summary>
    /// Defines how the bridge is activated (by step or a lever).
    /// </summary>
    [SerializeField] private TriggerType m_triggerType;

    [SerializeField] private PlayAnimationSound m_playAnimationSound;
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private AudioClip m_audioClip;

    [HeaderAttribute("Bridge Collider")]

    /// <summary>
    /// Determines the bridge's collider when it is closed or is closing.
    /// </summary>
    [SerializeField] private BoxCollider2D m_bridgeCollider;

    [HeaderAttribute("ConveyorBelt")]
    [SerializeField] private GameObject m_conveyorBelt;
    [SerializeField] private ConveyorBeltMovement m_conveyorBeltMovement;
    [SerializeField] private BoxCollider2D m_beltMovement;
    [Space]
    [SerializeField] private BoxCollider2D m_objectDetection;

    [Space]
    [SerializeField] private GameObject m_bridgeBack;
    [SerializeField] private GameObject m_bridgeMiddle;

    [Space]
    [HeaderAttribute("Waypoints")]
    [SerializeField] private GameObject m_parentObject;
    [SerializeField] private GameObject m_enterCompanionWayPoints;
    [SerializeField] private Waypoint m_returnCompanionWayPoint;
    [SerializeField] private Waypoint m_leftCompanionWayPoint;
    [SerializeField] private Waypoint m_rightCompanionWayPoint;
    [SerializeField] private GameObject m_walkLeftCompanionWayPoint;
    [SerializeField] private GameObject m_walkRightCompanionWayPoint;
    [SerializeField] private GameObject m_jumpLeftCompanionWayPoint;
    [SerializeField] private GameObject m_jumpRightCompanionWayPoint;
    [SerializeField] private Transform m_leftJumpToPoint;
    [SerializeField] private Transform m_rightJumpToPoint;
    [SerializeField] private GameObject m_enemyWayPoint1;
    [SerializeField] private GameObject m_enemyWayPoint2;

    /// <summary>
    /// Determines if the bridge has an end point or not.
    /// </summary>
    [SerializeField] private bool m_isSemi;

    /// <summary>
    /// True if the bridge is smaller and the companion has to jump in order to go over it.
    /// False if the bridge has a larger size so the companion can walk over it.
    /// </summary>
    [SerializeField] private bool m_isSmall;

#region Start/End offsets

    /// <summary>
    /// Distance per second the front travels, and also the conveyor speed magnitude through
    /// m_itemMovingSpeed.
    /// </summary>
    [SerializeField] private float m_moveSpeed = 2;
    /// <summary>
    /// Seconds a lever bridge waits after a move before checking whether it sits at the end and
    /// firing m_fullyClosedAction.
    /// </summary>
    [SerializeField] private float m_closeDuration = 1f;

    [SerializeField] private Vector2 m_startColliderOffset = new Vector2(2.25f, 0.219f);
    [SerializeField] private Vector2 m_startColliderSize = new Vector2(0.0001f, 0.16f);

    /// <summary>
    /// Only the x is read, as the collider's target size x when moving to the end.
    /// </summary>
    [SerializeField] private Vector2 m_maxColliderOffset = new Vector2(4.15f, 0.219f);

    /// <summary>
    /// The end offsets and sizes are applied only by SetOnDisableProperties when it snaps a step
    /// bridge to the end.
    /// </summary>
    [SerializeField] private Vector2 m_endColliderOffset = new Vector2(4.15f, 0.219f);
    [SerializeField] private Vector2 m_endColliderSize = new Vector2(4.15f, 0.219f);

    [SerializeField] private Vector2 m_startBeltMovementOffset = new Vector2(-1.78f, 0.052f);
    [SerializeField] private Vector2 m_startBeltMovementSize = new Vector2(0f, 0.538f);

    [SerializeField] private Vector2 m_maxBeltMovementOffset = new Vector2(3.5f, 0.052f);

    [SerializeField] private Vector2 m_endBeltMovementOffset = new Vector2(3.5f, 0.052f);
    [SerializeField] private Vector2 m_endBeltMovementSize = new Vector2(3.5f, 0.052f);

    [SerializeField] private Vector2 m_startObjectDetectionOffset = new Vector2(-1.65f, 0.292f);
    [SerializeField] private Vector2 m_startObjectDetectionSize = new Vector2(0f, 0.24f);

    [SerializeField] private Vector2 m_maxObjectDetectionOffset = new Vector2(3.324f, 0.292f);

    [SerializeField] private Vector2 m_endObjectDetectionOffset = new Vector2(3.324f, 0.292f);
    [SerializeField] private Vector2 m_endObjectDetectionSize = new Vector2(3.324f, 0.292f);

    #endregion
    private bool m_moveBridgePlatform;
    /// <summary>
    /// Recomputed every Update from distances within 0.001. m_isClosed is also set in
    /// SetOnDisableProperties, so the next OnEnable can see that a step bridge finished closed.
    /// </summary>
    private bool m_isClosed;
    private bool m_isOpened;
    private bool m_isMoving;
    /// <summary>
    /// The direction of the last requested move; it keeps its value after the coroutine ends.
    /// </summary>
    private bool m_isMovingToEnd;

    // moving direction of the moveable objects (only x axis)
    private Vector3 m_movingDirection;
    /// <summary>
    /// Copied from m_moveSpeed in OnEnable and multiplied by the direction sign each frame to give
    /// the conveyor speed.
    /// </summary>
    private float m_itemMovingSpeed;

    // position points of the bridge
    private Vector2 m_middlePoint;
    /// <summary>
    /// World positions of the start and end transforms. m_middlePoint takes the x halfway between
    /// them, e.g. start x 0 and end x 4 give 2, and the start's y.
    /// </summary>
    private Vector2 m_startPoint;
    private Vector2 m_endPoint;

    private bool soundPlayed = false;

    /// <summary>
    /// Makes the mirrored swap in SetOnEnableProperties happen once. Repeated enables would
    /// otherwise swap the left and right targets back.
    /// </summary>
    private bool m_setJumpTargets;

    public enum TriggerType { Step, Lever }

    private void OnEnable()
    {
        SetOnEnableProperties();
    }
    
    void OnDisable()
    {
        SetOnDisableProperties();
    }

    void Update()
    {
        CheckForMovingBridge();
        CheckForBridgeGraphics();
    }

    private void Start()
    {

    }

    /// <summary>
    /// Sets collider offsets, sizes and points.
    /// </summary>
    private void SetOnEnableProperties()
    {
        // Lever bridges always reset to the start on enable. Step bridges reset only if not
        // closed, so a closed step bridge stays closed across a disable/enable.
        if ((!m_isClosed && m_triggerType == TriggerType.Step) || m_triggerType == TriggerType.Lever)
        {
            m_frontBridgeTransform.transform.position = new Vector3(m_startTransform.position.x,
                m_startTransform.position.y, m_startTransform.position.z);

            m_itemMovingSpeed = m_moveSpeed;

            m_objectDetection.offset = m_startObjectDetectionOffset;
            m_objectDetection.size = m_startObjectDetectionSize;
            m_beltMovement.offset = m_startBeltMovementOffset;
            m_beltMovement.size = m_startBeltMovementSize;
            m_bridgeCollider.offset = m_startColliderOffset;
            m_bridgeCollider.size = m_startColliderSize;

            // TransformPoint of the zero vector yields each transform's world position.
            m_startPoint = m_startTransform.TransformPoint(Vector3.zero);
            m_endPoint = m_endTransform.TransformPoint(Vector3.zero);
            m_middlePoint = new Vector2((m_startPoint.x + m_endPoint.x) / 2, m_startTransform.position.y);
        }

        // mirrored bridge, reverse companion animations
        if (m_parentObject.transform.localScale.x == -1 && m_setJumpTargets == false)
        {
            // The flag is set before swapping, and the test is an exact comparison of scale x with
            // -1.
            m_setJumpTargets = true;
            var tempWayPoint = m_leftJumpToPoint;
            m_leftJumpToPoint = m_rightJumpToPoint;
            m_rightJumpToPoint = tempWayPoint;

            Waypoint tempCompanionWayPoint = m_leftCompanionWayPoint;
            m_leftCompanionWayPoint = m_rightCompanionWayPoint;
            m_rightCompanionWayPoint = tempCompanionWayPoint;
        }
    }

    private void SetOnDisableProperties()
    {
        // Deactivating the GameObject stops its coroutines. A step bridge whose last move headed
        // to the end is therefore snapped to its full end state here rather than left partway;
        // lever bridges are not snapped.
        if (m_isMovingToEnd && m_triggerType == TriggerType.Step)
        {
            m_isClosed = true;

            m_frontBridgeTransform.transform.position = new Vector3(m_endTransform.position.x, m_endTransform.position.y, m_endTransform.position.z);

            m_bridgeCollider.offset = m_endColliderOffset;
            m_bridgeCollider.size = m_endColliderSize;

            m_objectDetection.offset = m_endObjectDetectionOffset;
            m_objectDetection.size = m_endObjectDetectionSize;
            m_beltMovement.offset = m_endBeltMovementOffset;
            m_beltMovement.size = m_endBeltMovementSize;
        }
    }

    /// <summary>
    /// Determines if the bridge graphics should be visible or not.
    /// </summary>
    private void CheckForBridgeGraphics()
    {
        bool graphicsAreVisible;
        // An unmirrored bridge hides the graphics while the front is left of the threshold. For
        // example, front x 1.0 and threshold x 1.5 give hidden; a mirrored parent flips the
        // comparison.
        if (m_parentObject.transform.localScale.x == 1)
        {
            if (m_frontBridgeTransform.position.x < m_VisibleGraphicsTransform.position.x)
            {
                graphicsAreVisible = false;
            }
            else
            {
                graphicsAreVisible = true;
            }
        }
        else
        {
            if (m_frontBridgeTransform.position.x > m_VisibleGraphicsTransform.position.x)
            {
                graphicsAreVisible = false;
            }
            else
            {
                graphicsAreVisible = true;
            }
        }

        m_bridgeBack.SetActive(graphicsAreVisible);
        m_bridgeMiddle.SetActive(graphicsAreVisible);
    }

    private void CheckForMovingBridge()
    {
        // set bools
        m_isClosed = Vector3.Distance(m_frontBridgeTransform.transform.position, m_endTransform.transform.position) <= 0.001f;
        m_isOpened = Vector3.Distance(m_frontBridgeTransform.transform.position, m_startTransform.transform.position) <= 0.001f;
        // Moving means the front is more than 0.001 from both ends, the same tolerance the
        // coroutine loop stops at, so a finished move always registers as closed or opened.
        m_isMoving = !m_isClosed && !m_isOpened;

        // change waypoints
        if (m_returnCompanionWayPoint != null)
        {
            // Requires ActivateAfter and TargetPoints to have a first element. The left targets
            // are chosen while the front is left of m_middlePoint, e.g. front x 1.5 with middle x
            // 2.
            m_returnCompanionWayPoint.ActivateAfter[0] = m_frontBridgeTransform.position.x < m_middlePoint.x ? m_leftCompanionWayPoint : m_rightCompanionWayPoint;
        }
        if (m_returnCompanionWayPoint != null)
        {
            m_returnCompanionWayPoint.TargetPoints[0] = m_frontBridgeTransform.position.x < m_middlePoint.x ? m_leftJumpToPoint : m_rightJumpToPoint;
        }

        // When closed, small bridges switch the companion from jump to walk waypoints and the
        // enemy waypoints are hidden. WalkNow becomes true only for non-semi bridges; for semi
        // bridges it keeps its previous value.
        if (m_isClosed)
        {
            if (m_isSmall)
            {
                if (m_jumpLeftCompanionWayPoint != null && m_jumpRightCompanionWayPoint != null)
                {
                    m_jumpLeftCompanionWayPoint.SetActive(false);
                    m_jumpRightCompanionWayPoint.SetActive(false);
                }
                if (m_walkLeftCompanionWayPoint != null && m_walkRightCompanionWayPoint != null)
                {
                    m_walkLeftCompanionWayPoint.SetActive(true);
                    m_walkRightCompanionWayPoint.SetActive(true);
                }
            }
            if (m_enemyWayPoint1 != null && m_enemyWayPoint2 != null)
            {
                m_enemyWayPoint1.SetActive(false);
                m_enemyWayPoint2.SetActive(false);
            }
            if (!m_isSemi)
            {
                WalkNow = true;
            }
        }
        else
        {
            // Any non-closed state, opened or moving, restores the jump waypoints and enemy
            // waypoints.
            if (m_isSmall)
            {
                if (m_jumpLeftCompanionWayPoint != null && m_jumpRightCompanionWayPoint != null)
                {
                    m_jumpLeftCompanionWayPoint.SetActive(true);
                    m_jumpRightCompanionWayPoint.SetActive(true);
                }
                if (m_walkLeftCompanionWayPoint != null && m_walkRightCompanionWayPoint != null)
                {
                    m_walkLeftCompanionWayPoint.SetActive(false);
                    m_walkRightCompanionWayPoint.SetActive(false);
                }
            }
            if (m_enemyWayPoint1 != null && m_enemyWayPoint2 != null)
            {
                m_enemyWayPoint1.SetActive(true);
                m_enemyWayPoint2.SetActive(true);
            }
            // The tag is reassigned every frame the bridge is not closed; nothing here changes it
            // when closed.
            m_bridge.tag = "Bridge";
            WalkNow = false;
        }

        // The conveyor belt and the return waypoint are active only while the front is between the
        // two ends.
        if (m_isClosed || m_isOpened)
        {
            if (m_returnCompanionWayPoint != null) { m_returnCompanionWayPoint.gameObject.SetActive(false); }
            m_conveyorBelt.SetActive(false);
        }
        else
        {
            if (m_returnCompanionWayPoint != null) { m_returnCompanionWayPoint.gameObject.SetActive(true); }
            m_conveyorBelt.SetActive(true);
        }

        // inverted moving speed if we need to
        float movingDirectionMultiplier = m_movingDirection.x == -1 ? -1 : 1;
        m_conveyorBeltMovement.Speed = m_itemMovingSpeed * movingDirectionMultiplier;
    }

    /// <summary>
    /// Move the bridge to given end point of the bridge.
    /// </summary>
    public void MoveBridge(bool active)
    {
        // Stopping first keeps two moves from fighting over the transform; the new move starts
        // from the current partial position and collider values. It also cancels a pending lever
        // wait, so that move's m_fullyClosedAction is not fired.
        StopAllCoroutines();
        StartCoroutine(MoveBridgeCoroutine(active));
    }

    public void TriggerOpenBridge()
    {
        // Passing true moves the front toward m_endTransform, the position CheckForMovingBridge
        // treats as closed.
        MoveBridge(true);
    }

    public void TriggerCloseBridge()
    {
        MoveBridge(false);
    }

    private IEnumerator MoveBridgeCoroutine(bool active)
    {
        // Semi bridges loop the audio until Stop after the move; other bridges play it once.
        if (m_isSemi)
        {
            m_audioSource.loop = true;
            m_audioSource.Play();
        }
        else
        {
            m_audioSource.loop = false;
            m_audioSource.Play();
        }

        m_isMovingToEnd = active;

        // Start and target values are captured once, so the lerps below interpolate from whatever
        // partial state an interrupted move left behind.
        Vector3 targetPosition = active ? m_endTransform.transform.position : m_startTransform.transform.position;
        Vector3 initialPosition = m_frontBridgeTransform.transform.position;

        //setting moving direction
        //normalize vector3 to know the direction the bridge has (always only x axis and so only 1 or -1)
        m_movingDirection = (targetPosition - initialPosition).normalized;

        Vector2 initiaColliderlSize = m_bridgeCollider.size;
        Vector2 initialColliderOffset = m_bridgeCollider.offset;
        Vector2 initialDetectionSize = m_objectDetection.size;
        Vector2 initialDetectionOffset = m_objectDetection.offset;
        Vector2 initiaMovementlSize = m_beltMovement.size;
        Vector2 initialMovementOffset = m_beltMovement.offset;

        // Moving to the end grows each size x to its max value and moves the offset x to 0. Moving
        // back shrinks the size x to 0 and returns the offset x to its start value; y components
        // are never animated.
        float targetColliderSizeX = active ? m_maxColliderOffset.x : 0;
        float targetColliderOffsetX = active ? 0 : m_startColliderOffset.x;
        float targetDetectionSizeX = active ? m_maxObjectDetectionOffset.x : 0;
        float targetDetectionOffsetX = active ? 0 : m_startObjectDetectionOffset.x;
        float targetMovementSizeX = active ? m_maxBeltMovementOffset.x : 0;
        float targetMovementOffsetX = active ? 0 : m_startBeltMovementOffset.x;

        // If the front already sits within 0.001 of the target, the loop is skipped and only the
        // sound stop and lever logic run.
        while (Vector3.Distance(m_frontBridgeTransform.transform.position, targetPosition) >= 0.001f)
        {
            Vector3 newPosition = Vector3.MoveTowards(m_frontBridgeTransform.transform.position, targetPosition, m_moveSpeed * Time.deltaTime);
            // The fraction is the x distance covered divided by the total x distance. For example,
            // going from x 0 to x 4 and now at 1 gives 0.25, so the size is a quarter of the way
            // to its target; Mathf.Lerp clamps it to 0..1.
            float newColliderSizeX = Mathf.Lerp(initiaColliderlSize.x, targetColliderSizeX,
                Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));
            float newColliderOffsetX = Mathf.Lerp(initialColliderOffset.x, targetColliderOffsetX,
                 Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));

            float newDetectionSizeX = Mathf.Lerp(initialDetectionSize.x, targetDetectionSizeX,
                Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));
            float newDetectionOffsetX = Mathf.Lerp(initialDetectionOffset.x, targetDetectionOffsetX,
                 Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));

            float newMovementSizeX = Mathf.Lerp(initiaMovementlSize.x, targetMovementSizeX,
                Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));
            float newMovementOffsetX = Mathf.Lerp(initialMovementOffset.x, targetMovementOffsetX,
                 Mathf.Abs(newPosition.x - initialPosition.x) / Mathf.Abs((targetPosition.x - initialPosition.x)));


            m_bridgeCollider.size = new Vector2(newColliderSizeX, m_bridgeCollider.size.y);
            m_bridgeCollider.offset = new Vector2(newColliderOffsetX, m_bridgeCollider.offset.y);
            m_objectDetection.size = new Vector2(newDetectionSizeX, m_objectDetection.size.y);
            m_objectDetection.offset = new Vector2(newDetectionOffsetX, m_objectDetection.offset.y);
            m_beltMovement.size = new Vector2(newMovementSizeX, m_beltMovement.size.y);
            m_beltMovement.offset = new Vector2(newMovementOffsetX, m_beltMovement.offset.y);
            // The position is written after the collider values computed from the same
            // newPosition, so both match within the frame.
            m_frontBridgeTransform.transform.position = newPosition;

            // One step per frame; MoveTowards with m_moveSpeed times deltaTime keeps the travel
            // speed independent of frame rate.
            yield return null;
        }

        soundPlayed = false;
        m_audioSource.Stop();

        // Only lever bridges wait and then fire m_fullyClosedAction, and only if the front is
        // still at the end after the wait.
        if (m_triggerType == TriggerType.Lever)
        {
            yield return new WaitForSeconds(m_closeDuration);
            if (Vector3.Distance(m_frontBridgeTransform.transform.position, m_endTransform.transform.position) <= 0.001f)
            {
                m_fullyClosedAction?.Invoke();
            }
        }
    }
}
