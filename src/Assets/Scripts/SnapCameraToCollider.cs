/*
 * Switches to this object's Cinemachine virtual camera through CameraManager while the player is
 * inside its 2D trigger, and returns to the standard camera on exit. Initialize reads the virtual
 * camera, optionally overrides its orthographic size and makes it follow the player's focus point.
 * EnableCamera calls Initialize itself, so it works even before Start. m_camEnabled links the two
 * sides: exit events are ignored unless this object enabled its camera.
 */
using Cinemachine;
using LuckyTower;
using UnityEngine;
using UnityEngine.Events;

public class SnapCameraToCollider : MonoBehaviour
{
    [SerializeField] private int m_ortographicSize;
    [SerializeField] private bool m_snapOnEnter = true;
    [SerializeField] private bool m_releaseOnExit = true;
    public UnityEvent OnFirstEnter;
    public UnityEvent OnEnter;
    public UnityEvent OnExit;

    private bool m_initialized;
    private bool m_entered;

    private CinemachineVirtualCamera m_virtualCamera;
    const string m_playerLayer = "Player";

    private void Start()
    {
        if (!m_initialized) Initialize();
    }

    private bool m_camEnabled;
    private void Initialize()
    {
        m_virtualCamera = GetComponent<CinemachineVirtualCamera>();
        // A size of zero or less keeps the lens size set on the camera.
        if (m_ortographicSize > 0)
        {
            m_virtualCamera.m_Lens.OrthographicSize = m_ortographicSize;
        }
        m_virtualCamera.Follow = GameManager.Instance.Player.Components.CameraFocusPoint;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer))
        {
            // OnFirstEnter fires only once per component instance, before OnEnter, even when
            // snapping is off.
            if (!m_entered)
            {
                OnFirstEnter?.Invoke();
                m_entered = true;
            }
            OnEnter?.Invoke();
            if (m_snapOnEnter) EnableCamera();
        }
    }

    public void EnableCamera()
    {
        if (!m_initialized) Initialize();
        m_camEnabled = true;
        CameraManager.Instance.EnableNewCamera(m_virtualCamera);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Exit events are ignored unless this component currently owns the active camera.
        if (!m_camEnabled) return;
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer))
        {
            OnExit?.Invoke();
            if (m_releaseOnExit) ReleaseCamera(false);
        }
    }

    /// <summary>
    /// The trigger exit passes false; callers that use the default also remove this component after
    /// releasing the camera.
    /// </summary>
    public void ReleaseCamera(bool destroy = true)
    {
        CameraManager.Instance.EnableStandardCamera(m_virtualCamera);
        m_camEnabled = false;
        if (destroy) Destroy(this);
    }

    private System.Collections.IEnumerator TempCam(float wait)
    {
        CameraManager.Instance.EnableNewCamera(m_virtualCamera);
        yield return new WaitForSecondsRealtime(wait);
        CameraManager.Instance.EnableStandardCamera(m_virtualCamera);
    }

}
