/*
 * Moves its Rigidbody2D each physics step while keeping the belt itself at its start position. The
 * speed sign is chosen in Start from the room position unless overridden, and other scripts such
 * as the bridge may set Speed directly.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;

public class ConveyorBeltMovement : MonoBehaviour
{
    [SerializeField] private LayerMask m_characterMask;
    [SerializeField] private LayerMask m_itemMask;
    [Space]
    [SerializeField] private float m_speed = 2;
    [SerializeField][Range(0, 1)][Tooltip("Percentage of original speed that should be left while walking against the conveyor belt direction")]
    private float m_characterDragAgainst = 0.7f;
    [SerializeField][Range(1, 2)][Tooltip("Percentage multiplied with original speed that should be created while walking with the conveyor belt direction")]
    private float m_characterDragAlong = 1.7f;
    [SerializeField] LevelElement m_levelElement;
    [SerializeField] private bool m_overrideAutomaticDirection;
    
    private Vector3 m_startPosition;
    private ConveyorBeltManager m_conveyorBeltManager;
    private Rigidbody2D m_rigidbody;

    public ConveyorBeltManager ConveyorBeltManager { get => m_conveyorBeltManager; set => m_conveyorBeltManager = value; }
    public LayerMask CharacterMask { get => m_characterMask; set => m_characterMask = value; }
    public float CharacterDragAgainst { get => m_characterDragAgainst; set => m_characterDragAgainst = value; }
    public float CharacterDragAlong { get => m_characterDragAlong; set => m_characterDragAlong = value; }
    public LayerMask ItemMask { get => m_itemMask; set => m_itemMask = value; }
    public float Speed { get => m_speed; set => m_speed = value; }

    /// <summary>
    /// Also picks up a ConveyorBeltManager on the same object, which the detection triggers read
    /// through the ConveyorBeltManager property.
    /// </summary>
    private void Start()
    {
        m_rigidbody = GetComponent<Rigidbody2D>();
        m_startPosition = m_rigidbody.position;
        TryGetComponent(out m_conveyorBeltManager);


        // Keeps the magnitude and sets only the sign: a room left of x 100 gives +, and any other
        // room or a missing LevelElement gives −. Example: speed 2 in a room at x 150 becomes −2.
        if (!m_overrideAutomaticDirection)
        {
            bool isMovingRight = false;
            if (m_levelElement && m_levelElement.Room.transform.position.x < 100)
            {
                isMovingRight = true;
            }
            float direction = isMovingRight == true ? +1 : -1;
            m_speed = Mathf.Abs(m_speed) * direction;
        }

        if (m_levelElement == null || m_levelElement.Room == null || m_conveyorBeltManager == null)
        {
            DebugX.LogWarning(gameObject.name + ": Level Element, Room Component or ConveyorBeltManager in Exit Element are missing.");
        }

    }
    /// <summary>
    /// Each step the body is placed speed × deltaTime left of its start, then MovePosition carries
    /// it back, so it travels right by that amount for a positive speed and ends the step at the
    /// start. Example: speed 2 and deltaTime 0.02 give a 0.04 shift.
    /// </summary>
    void FixedUpdate()
    {
        Vector3 pos = m_startPosition;
        m_rigidbody.position = m_startPosition;
        m_rigidbody.position -= Vector2.right * m_speed * Time.deltaTime;
        m_rigidbody.MovePosition(pos);
    }
}
