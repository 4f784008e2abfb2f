/*
 * Drives a gate that slides between its start position and a point m_openHeight above it whenever
 * a trigger arrives through ReceiveTrigger. Each trigger restarts GateRoutine, which animates from
 * wherever the gate currently is and plays a looping sound. At 40% of the motion the routine
 * switches the blocking colliders, damage collider, sorting layer and one-shot sound. m_open
 * changes only when a motion completes (or is forced by OnDisable), and the final state is written
 * back into the parent LevelElement's SpecialElement flags.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class PuzzlePortculis : MonoBehaviour, IElementReceiver
{
    [SerializeField] private Collider2D m_damageCollider;
    [SerializeField] private SpriteRenderer m_backRenderer;

    [SerializeField] private Collider2D m_characterCollider1;
    [SerializeField] private Collider2D m_characterCollider2;



    [SerializeField] private float m_openHeight = 3;

    [SerializeField] private AudioClip[] m_upSound;
    [SerializeField] private AudioClip[] m_downSound;
    [SerializeField] private AudioClip m_moveLoop;

    [SerializeField] private AnimationCurve m_openingCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField] private float m_openingDuration = 1;
    [SerializeField] private float m_closingDuration = 0.5f;

    [SerializeField] public UnityEvent m_fullyOpenedAction;
    [SerializeField] public UnityEvent m_fullyClosedAction;

    [SerializeField] private bool m_forceFinish = false;
    [SerializeField] private bool m_hasWall;
    [SerializeField] private bool m_dealDamage = true;

    private AudioSource m_audioSource;
    private bool m_open = false;
    private bool m_moving;

    /// <summary>
    /// Closed position in parent space; the open position is this plus m_openHeight upward, so
    /// start (0,2,0) with height 3 gives (0,5,0).
    /// </summary>
    private Vector3 m_startPosition;

    public bool Open { get { return m_open; } }

    void Awake()
    {

        m_audioSource = GetComponent<AudioSource>();
        m_startPosition = transform.localPosition;
    }

    void OnEnable()
    {
        // Coroutines stop on disable, so the position is snapped here to the end position that
        // matches m_open.
        transform.localPosition = m_startPosition + m_openHeight * (m_open ? Vector3.up : Vector3.zero);
    }

    void OnDisable()
    {
        // With m_forceFinish, an interrupted move counts as finished: the state flips and the
        // character colliders match it, and OnEnable snaps the position later. This assumes the
        // move was heading to the state opposite m_open.
        if (m_moving && m_forceFinish)
        {
            m_open = !m_open;
            m_characterCollider1.enabled = !m_open;
            m_characterCollider2.enabled = !m_open;
            m_moving = false;
        }
    }

    public void ReceiveTrigger(bool activate)
    {
        // Ignores triggers while inactive, because a coroutine cannot start then. With
        // m_forceFinish it also ignores them while a move that started from the closed state is
        // under way.
        if (!this.gameObject.activeInHierarchy || (m_moving && m_open != true && m_forceFinish)) return;

        StopAllCoroutines();
        StartCoroutine(GateRoutine(activate));
    }

    IEnumerator GateRoutine(bool open)
    {
        m_moving = true;

        bool hasClosedCharacters = false;

        if (m_dealDamage)
        {
            // When closing, damage is active from the very start; when opening, it is turned off
            // at once.
            m_damageCollider.enabled = !open;
        }

        m_audioSource.clip = m_moveLoop;
        m_audioSource.loop = true;
        m_audioSource.Play();

        float timer = 0;
        float duration = open ? m_openingDuration : m_closingDuration;

        Vector3 currentP = m_openHeight * (open ? Vector3.up : Vector3.zero) + m_startPosition;
        // Starting from the current position rather than from an end point lets an interrupted
        // move reverse smoothly.
        Vector3 previousP = transform.localPosition;

        // Vector3.Lerp clamps its factor, so the last frame, where t may pass 1, lands exactly on
        // the target. With an opening duration of 1 the switch below happens at 0.4 s; closing
        // with 0.5 switches at 0.2 s.
        while (timer <= duration)
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            transform.localPosition = Vector3.Lerp(previousP, currentP, m_openingCurve.Evaluate(t));

            if (t >= 0.4f && !hasClosedCharacters)
            {
                hasClosedCharacters = true;

                if (m_dealDamage)
                {
                    m_damageCollider.enabled = !open;
                }
                m_characterCollider1.enabled = !open;
                m_characterCollider2.enabled = !open;

                if (!m_hasWall)
                {
                    m_backRenderer.sortingLayerName = open ? GameManager.Instance.RenderLayerLibrary.Foreground : GameManager.Instance.RenderLayerLibrary.Traps;
                }

                m_audioSource.Stop();
                if (!open)
                {
                    m_audioSource.PlayOneShot(m_downSound[Random.Range(0, m_downSound.Length)]);
                }
                else
                {
                    m_audioSource.PlayOneShot(m_upSound[Random.Range(0, m_upSound.Length)]);
                }
            }

            yield return null;
        }

        m_open = open;

        m_moving = false;

        if (m_dealDamage)
        {
            m_damageCollider.enabled = false;
        }

        if (open)
        {
            m_fullyOpenedAction?.Invoke();
        }
        else
        {
            m_fullyClosedAction?.Invoke();
        }

        LevelElement element = GetComponentInParent<LevelElement>();

        if (element != null)
        {
            int newState = (int) element.SpecialElement;
            // The 64 offset is applied only when the IsObstacle flag disagrees with the new state,
            // so repeating the same open or close never applies it twice.
            if (open && element.SpecialElement.HasFlag(SpecialElement.IsObstacle))
            {
                newState -= 64;
            }
            else if (!open && !element.SpecialElement.HasFlag(SpecialElement.IsObstacle))
            {
                newState += 64;
            }

            element.SpecialElement = (SpecialElement)newState;
        }
    }

    GameObject IElementReceiver.gameObject => gameObject;
}
