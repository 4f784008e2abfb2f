/*
 * Extends a bridge from a start point toward one of several stop points chosen by lever, and
 * retracts it when the next lever is not pulled in time or when the end point is reached.
 * ActivateNext picks the stop index and starts MoveBridgeCoroutine. That coroutine moves the front
 * transform at a fixed speed and stretches the bridge, detection and belt colliders along x in
 * step with it. Each frame, Update reads the front's position to switch the conveyor belt object
 * on or off, set its speed, and show or hide the back and middle graphics. Enabling the object
 * snaps everything back to the retracted start state.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Traps;
using UnityEngine;
using UnityEngine.Events;

public class BridgePlatformSemi : MonoBehaviour
{
    [Header("Core")]
    [SerializeField] private Transform m_frontBridgeTransform;
    [SerializeField] private Transform m_startTransform;
    /// <summary>
    /// Stop points are indexed by lever index. The collider point lists below use the same index,
    /// so each list must have an entry for every index ActivateNext can receive.
    /// </summary>
    [SerializeField] private List<Transform> m_movingToPoints;
    [SerializeField] private Transform m_endTransform;
    [SerializeField] private Transform m_VisibleGraphicsTransform;
    [SerializeField] private List<Lever> m_levers;
    [SerializeField] private Lever m_startLever;
    [SerializeField] private Lever m_endLever;
    [SerializeField] private float m_moveSpeed;
    [SerializeField] private float m_failDuration;
    [SerializeField] private float m_closeDuration;
    [SerializeField] private UnityEvent m_fullyClosedAction;
    [SerializeField] private GameObject m_parentObject;

    [Space]
    [Header("Bridge Collider")]
    [SerializeField] private BoxCollider2D m_bridgeCollider;
    /// <summary>
    /// These start values are applied on enable. The offset x values are also the retraction
    /// targets in MoveBridgeCoroutine, where the widths go back to zero.
    /// </summary>
    [SerializeField] private Vector2 m_startColliderOffset = new Vector2(2.25f, 0.219f);
    [SerializeField] private Vector2 m_startColliderSize = new Vector2(0.0001f, 0.16f);
    [Header("Bridge List Colliders Points")]
    [SerializeField] private List<Vector2> m_colliderOffsetPoints;
    [SerializeField] private List<Vector2> m_colliderSizePoints;
    
    [Header("ConveyorBelt")]
    [SerializeField] private GameObject m_conveyorBelt;
    [SerializeField] private ConveyorBeltMovement m_conveyorBeltMovement;
    [SerializeField] private BoxCollider2D m_beltMovement;
    [SerializeField] private Vector2 m_startBeltMovementOffset = new Vector2(-1.78f, 0.052f);
    [SerializeField] private Vector2 m_startBeltMovementSize = new Vector2(0f, 0.538f);
    [Header("Bridge List Colliders Points")]
    [SerializeField] private List<Vector2> m_conveyorBeltOffsetPoints;
    [SerializeField] private List<Vector2> m_conveyorBeltSizePoints;

    [Space]
    [SerializeField] private BoxCollider2D m_objectDetection;
    [SerializeField] private Vector2 m_startObjectDetectionOffset = new Vector2(-1.65f, 0.292f);
    [SerializeField] private Vector2 m_startObjectDetectionSize = new Vector2(0f, 0.24f);
    [Header("Bridge List Colliders Points")]
    [SerializeField] private List<Vector2> m_objectDetectionOffsetPoints;
    [SerializeField] private List<Vector2> m_objectDetectionSizePoints;

    [Space]
    [SerializeField] private PlayAnimationSound m_playAnimationSound;
    [SerializeField] private AudioSource m_audioSource;
    
    [Space]
    [SerializeField] private GameObject m_bridgeBack;
    [SerializeField] private GameObject m_bridgeMiddle;
    private bool soundPlayed;
    

    private bool m_isMovingToEnd;
    private bool m_isMovingToPoint;
    private float m_itemMovingSpeed;
    private Vector3 m_movingDirection;
    private Vector2 m_startPoint;
    private Vector2 m_endPoint;
    private Vector3 m_targetPosition;
    private bool m_isClosed;
    private bool m_isOpened;     
    private bool m_isMoving;
    /// <summary>
    /// Index into m_movingToPoints and into the collider point lists, set by ActivateNext.
    /// </summary>
    private int m_leverIndex = 0;
    private int m_currentPosIndex;

    private void OnEnable()
    {
        SetOnEnableProperties();
    }

    private void Start()
    {
    }

    private void Update()
    {
        CheckForMovingBridge();
        CheckForBridgeGraphics();
    }

    /// <summary>
    /// Puts the front at the start transform and all three colliders back to their start sizes and
    /// offsets. A re-enabled bridge is therefore fully retracted wherever it last stopped.
    /// </summary>
    private void SetOnEnableProperties()
    {
        m_frontBridgeTransform.position = new Vector3(m_startTransform.position.x, m_startTransform.position.y, m_startTransform.position.z);
        m_itemMovingSpeed = m_moveSpeed;
        m_objectDetection.offset = m_startObjectDetectionOffset;
        m_objectDetection.size = m_startObjectDetectionSize;
        m_beltMovement.offset = m_startBeltMovementOffset;
        m_beltMovement.size = m_startBeltMovementSize;
        m_bridgeCollider.offset = m_startColliderOffset;
        m_bridgeCollider.size = m_startColliderSize;

        // World positions of the two transforms' origins.
        m_startPoint = m_startTransform.TransformPoint(Vector3.zero);
        m_endPoint = m_endTransform.TransformPoint(Vector3.zero);
    }

    /// <summary>
    /// Shows the back and middle pieces only once the front has reached m_VisibleGraphicsTransform
    /// in the direction the parent faces. That is rightward when the parent's x scale is exactly 1,
    /// and leftward for any other scale. Example: unflipped, with the front at x 3 and the marker
    /// at x 2, both pieces are shown.
    /// </summary>
    private void CheckForBridgeGraphics()
    {
        bool graphicsCondition;
        if (m_parentObject.transform.localScale.x == 1)
        {
            if (m_frontBridgeTransform.position.x < m_VisibleGraphicsTransform.position.x)
            {
                graphicsCondition = false;
            }
            else
            {
                graphicsCondition = true;
            }
        }
        else
        {
            if (m_frontBridgeTransform.position.x > m_VisibleGraphicsTransform.position.x)
            {
                graphicsCondition = false;
            }
            else
            {
                graphicsCondition = true;
            }
        }
        m_bridgeBack.SetActive(graphicsCondition);
        m_bridgeMiddle.SetActive(graphicsCondition);
    }
    /// <summary>
    /// Derives closed, opened and moving from the front's distance to the end and start transforms,
    /// with a tolerance of 0.001. The belt object is on only between those two points. Its speed is
    /// nonzero only while m_isMovingToPoint is set, and its sign follows the move direction,
    /// overwriting whatever sign ConveyorBeltMovement chose in its Start.
    /// </summary>
    private void CheckForMovingBridge()
    {
        m_isClosed = Vector3.Distance(m_frontBridgeTransform.transform.position, m_endTransform.transform.position) <= 0.001f;
        m_isOpened = Vector3.Distance(m_frontBridgeTransform.transform.position, m_startTransform.transform.position) <= 0.001f;
        m_isMoving = !m_isClosed && !m_isOpened;

        if (m_isClosed || m_isOpened)
        {
            m_conveyorBelt.SetActive(false);
        }
        else
        {
            m_conveyorBelt.SetActive(true);
        }

        if (!m_isMovingToPoint)
        {
            m_conveyorBeltMovement.Speed = 0;
            return;
        }
        float newSpeedDirection = (float)(m_movingDirection.x < 0 ? -1 : 1);
        m_conveyorBeltMovement.Speed = m_itemMovingSpeed * newSpeedDirection;
    }

    /// <summary>
    /// Called with the stop index to extend to. It makes the start lever unpullable, along with
    /// levers 0 to next-2; for next 3 that is levers 0 and 1. m_isMovingToPoint is set here so
    /// Update drives the belt during the move.
    /// </summary>
    public void ActivateNext(int next)
    {
        m_isMovingToPoint = true;
        m_leverIndex = next;
        m_startLever.SetLeverPullable(false);
        for (int i = 0; i < m_leverIndex - 1; i++)
        {
            m_levers[i].SetLeverPullable(false);
        }
        MoveBridge(true);
    }

    /// <summary>
    /// Any running move or wait is stopped first, so only one coroutine ever drives the front
    /// transform.
    /// </summary>
    public void MoveBridge(bool active)
    {
        StopAllCoroutines();
        StartCoroutine(MoveBridgeCoroutine(active));
    }

    /// <summary>
    /// The direction is fixed when the coroutine starts: true targets the stop point at
    /// m_leverIndex, and false targets the start transform.
    /// </summary>
    private IEnumerator MoveBridgeCoroutine(bool active)
    {
        if (!active)
        {
            m_isMovingToPoint = true;
        }
        // The sound loops when m_leverIndex is 5 or more, in either direction; otherwise it plays
        // once.
        if (active && m_leverIndex >= 5 || !active && m_leverIndex >= 5)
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
        m_targetPosition = active ? m_movingToPoints[m_leverIndex].position : m_startTransform.transform.position;
        Vector3 initialPosition = m_frontBridgeTransform.transform.position;
        // Only the sign of x is used later, by CheckForMovingBridge for the belt speed.
        m_movingDirection = (m_targetPosition - initialPosition).normalized;

        // Lerp collider size and offset
        Vector2 initialColliderSize = m_bridgeCollider.size;
        Vector2 initialColliderOffset = m_bridgeCollider.offset;

        // Lerp detection size and offset
        Vector2 initialDetectionSize = m_objectDetection.size;
        Vector2 initialDetectionOffset = m_objectDetection.offset;

        // Lerp movement size and offset
        Vector2 initiaMovementlSize = m_beltMovement.size;
        Vector2 initialMovementOffset = m_beltMovement.offset;

        // Retraction targets zero width and the start offsets for all three colliders.
        float targetColliderSizeX = active ? m_colliderSizePoints[m_leverIndex].x : 0;
        float targetColliderOffsetX = active ? m_colliderOffsetPoints[m_leverIndex].x : m_startColliderOffset.x;

        float targetDetectionSizeX = active ? m_objectDetectionSizePoints[m_leverIndex].x : 0;
        float targetDetectionOffsetX = active ? m_objectDetectionOffsetPoints[m_leverIndex].x : m_startObjectDetectionOffset.x;

        float targetMovementSizeX = active ? m_conveyorBeltSizePoints[m_leverIndex].x : 0;
        float targetMovementOffsetX = active ? m_conveyorBeltOffsetPoints[m_leverIndex].x : m_startBeltMovementOffset.x;

        // Each frame the front moves m_moveSpeed × deltaTime toward the target. The collider
        // widths and offsets are interpolated by the fraction of horizontal distance covered so
        // far. Example: initial x 0, target x 4 and the front now at x 1 give 0.25, so a width
        // going from 0 to 2 becomes 0.5.
        while (Vector3.Distance(m_frontBridgeTransform.transform.position, m_targetPosition) >= 0.001f)
        {
            Vector3 currentGeneralPosition = Vector3.MoveTowards(m_frontBridgeTransform.transform.position, m_targetPosition, m_moveSpeed * Time.deltaTime);
            
            // Lerp collider size and offset
            float currentColliderSizeX = Mathf.Lerp(initialColliderSize.x, targetColliderSizeX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));
            float currentColliderOffsetX = Mathf.Lerp(initialColliderOffset.x, targetColliderOffsetX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));

            m_bridgeCollider.size = new Vector2(currentColliderSizeX, m_bridgeCollider.size.y); 
            m_bridgeCollider.offset = new Vector2(currentColliderOffsetX, m_bridgeCollider.offset.y); 

            // Lerp detection size and offset
            float currentDetectionSizeX = Mathf.Lerp(initialDetectionSize.x, targetDetectionSizeX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));
            float currentDetectionOffsetX = Mathf.Lerp(initialDetectionOffset.x, targetDetectionOffsetX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));

            float currentMovementSizeX = Mathf.Lerp(initiaMovementlSize.x, targetMovementSizeX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));
            float currentMovementOffsetX = Mathf.Lerp(initialMovementOffset.x, targetMovementOffsetX, Mathf.Abs(currentGeneralPosition.x - initialPosition.x) / Mathf.Abs(m_targetPosition.x - initialPosition.x));

            m_objectDetection.size = new Vector2(currentDetectionSizeX, m_objectDetection.size.y); 
            m_objectDetection.offset = new Vector2(currentDetectionOffsetX, m_objectDetection.offset.y); 
            
            m_beltMovement.size = new Vector2(currentMovementSizeX, m_beltMovement.size.y); 
            m_beltMovement.offset = new Vector2(currentMovementOffsetX, m_beltMovement.offset.y);

            m_frontBridgeTransform.transform.position = currentGeneralPosition;


            yield return null;
        }
        // Stops the sound, and the belt speed through m_isMovingToPoint, then waits
        // m_closeDuration before deciding whether to retract.
        soundPlayed = false;
        m_audioSource.Stop();
        m_isMovingToPoint = false;
        yield return new WaitForSeconds(m_closeDuration);
        // If the bridge rests at a stop point whose lever is not active, the levers are reset and
        // the bridge retracts. Stop indices beyond the lever list never take this branch.
        if (Vector3.Distance(m_frontBridgeTransform.transform.position, m_targetPosition) <= 0.001f && m_isMovingToEnd && m_leverIndex < m_levers.Count && !m_levers[m_leverIndex].m_active)
        {
            ResetLevers();
            // StopAllCoroutines comes before StartCoroutine so that the new retraction is not
            // stopped along with this coroutine.
            StopAllCoroutines();
            StartCoroutine(MoveBridgeCoroutine(false));
        }
        // Once fully retracted, nothing more runs.
        if (Vector3.Distance(m_frontBridgeTransform.transform.position, m_startTransform.position) <= 0.001f && !m_isMovingToEnd)
        {
            StopAllCoroutines();
        }


        // If the bridge is at the end transform while extending, the levers reset and the bridge
        // retracts after a further m_failDuration.
        if (Vector3.Distance(m_frontBridgeTransform.transform.position, m_endTransform.transform.position) <= 0.001f && m_isMovingToEnd)
        {
            yield return new WaitForSeconds(m_failDuration);
            ResetLevers();
            StopAllCoroutines();
            StartCoroutine(MoveBridgeCoroutine(false));
        }
    }

    /// <summary>
    /// Clears the start lever's trigger, un-triggers every active lever, and makes all levers and
    /// the start lever pullable again.
    /// </summary>
    private void ResetLevers()
    {
        m_startLever.SetTrigger(false);
        foreach (var item in m_levers)
        {
            if (item.m_active)
            {
                item.SetTrigger(false);
            }
            item.SetLeverPullable(true);
            m_startLever.SetLeverPullable(true);
        }
    }
}
