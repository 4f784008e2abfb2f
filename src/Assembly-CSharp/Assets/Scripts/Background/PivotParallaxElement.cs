/*
 * Moves a background element in proportion to the camera's movement to create parallax. Init
 * captures the main camera, computes the per-axis speed and the direction sign, and shifts the
 * element once by the camera's distance from a pivot. After that, every FixedUpdate adds the
 * camera's movement since the previous step, scaled the same way. The speed setters rebuild the
 * cached vector, so a change takes effect on the next step.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;
using Cinemachine;
using System.Linq.Expressions;
using LuckyTower;



public class PivotParallaxElement : MonoBehaviour
{
    [SerializeField] private float m_horizontalSpeed;
    [SerializeField] private float m_verticalSpeed;
    [SerializeField] private bool m_moveInOppositeDirection = true;
    /// <summary>
    /// When set, Init replaces both speeds with the absolute z position times 0.01 (z = -250 gives
    /// 2.5), overriding any values set before.
    /// </summary>
    [SerializeField] private bool m_isSpeedByZValue;
    /// <summary>
    /// Chooses when Init runs: false runs it once in Start, and true defers it to Update, which
    /// tries again every frame until Init completes.
    /// </summary>
    [SerializeField] private bool m_activateNearPlayer = true;
    [SerializeField] private Transform m_pivot;

    /// <summary>
    /// Set only at the end of Init, so an Init that returned early because no CameraManager exists
    /// is tried again on the next Update when m_activateNearPlayer is set.
    /// </summary>
    private bool m_inited;
    private float m_directionModifier;
    private Vector3 m_speed;
    private Vector3 m_difference;
    private Transform m_cameraTransform;
    private ParallaxCamera_NoCorgi m_parallaxCamera;
    /// <summary>
    /// Last seen MoveParallax value, used to detect the frame on which the camera turns parallax
    /// on.
    /// </summary>
    private bool m_previousMoveParallax;
    private Vector3 m_previousCameraPosition;

    public float HorizontalSpeed
    {
        get => m_horizontalSpeed;
        set
        {
            m_horizontalSpeed = value;
            CalculateSpeedAndDirection();
        }
    }

    public float VerticalSpeed
    {
        get => m_verticalSpeed;
        set
        {
            m_verticalSpeed = value;
            CalculateSpeedAndDirection();
        }
    }

    public bool MoveInOppositeDirection
    {
        get => m_moveInOppositeDirection;
        set
        {
            m_moveInOppositeDirection = value;
            CalculateSpeedAndDirection();
        }
    }


    protected virtual void Start()
    {
        if (m_activateNearPlayer) return;
        Init();
    }

    protected virtual void Update() {
        if (!m_activateNearPlayer || m_inited) return;
        Init();
    }


    protected virtual void Init() {
        if (LuckyTower.CameraManager.Instance == null) return;
        
        var mainCamera = LuckyTower.CameraManager.Instance.MainCamera;
        if (mainCamera != null) {
            m_parallaxCamera = mainCamera.GetComponent<ParallaxCamera_NoCorgi>();
            m_cameraTransform = mainCamera.transform;
            m_previousCameraPosition = m_cameraTransform.position;
            m_previousMoveParallax = m_parallaxCamera != null && m_parallaxCamera.MoveParallax;
        }
        
        CalculateSpeedAndDirection();
        
        if (m_isSpeedByZValue)
        {
            float tempSpeed = Mathf.Abs(transform.position.z * 0.01f);
            
            HorizontalSpeed = tempSpeed;
            VerticalSpeed = tempSpeed;
        }
        
        if (m_pivot == null)
        {
            m_pivot = gameObject.transform;
        }
        
        // Starting offset places the element as if the camera had moved from the pivot to where it
        // is now. With camera x 10, pivot x 0, speed 0.5 and the opposite direction, x shifts by
        // -5. With no pivot assigned, the element's own position is the pivot.
        var pivotDifference = m_cameraTransform.position - m_pivot.position;
        
        transform.position += Vector3.Scale(pivotDifference, m_speed) * m_directionModifier;
        
        m_inited = true;
    }

    private void CalculateSpeedAndDirection() {
        m_speed = new Vector3(m_horizontalSpeed, m_verticalSpeed, 0);

        // -1 moves the element against the camera's motion, +1 moves it with the camera.
        m_directionModifier = m_moveInOppositeDirection ? -1 : 1;
    }

    protected virtual void FixedUpdate() {
        ProcessParallax();
    }

    protected virtual void ProcessParallax()
    {
        if (m_parallaxCamera == null) return;
        // Outside play mode the element stops when MoveParallax is off; during play it keeps
        // following the camera either way.
        if (!Application.isPlaying && !m_parallaxCamera.MoveParallax) return;

        // On the step where MoveParallax turns on, the stored camera position is reset, so that
        // step's difference is zero and no jump is applied.
        if (m_parallaxCamera.MoveParallax && !m_previousMoveParallax)
        {
            m_previousCameraPosition = m_cameraTransform.position;
        }

        m_previousMoveParallax = m_parallaxCamera.MoveParallax;

        m_difference = m_cameraTransform.position - m_previousCameraPosition;
        
        // Scale multiplies each axis separately, and the z speed is always 0, so depth never
        // changes.
        transform.position += Vector3.Scale(m_difference, m_speed) * m_directionModifier;
        
        m_previousCameraPosition = m_cameraTransform.position;
    }
}
