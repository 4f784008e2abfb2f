/*
 * Moves a trap body up and down along y, enabling its damage collider only on the way down.
 * Regular stompers start by themselves in OnEnable: after a random delay, the Stomp coroutine
 * alternates up and down passes, each starting the next after a pause, with timings and height
 * rolled once in Awake. Aiming, wave and triple stompers wait for StartSpecialStomper. That drops
 * the body to m_stompPosition and raises it back through m_forcedRePos to m_forcedStartPos, then
 * stops or hands over to the triple trap. Both paths trigger dust, a stomp animation and a camera
 * shake on landing.
 */
using LuckyTower;
using System.Collections;
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

public class Stomper : Trap
{
    #region Variables
    [Tooltip("Between going up and down, pause for X seconds.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_pauseDuration;

    [Tooltip("Ensures that multiple stompers in one room start at a different time.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_delayTime;

    [SerializeField] private float m_moveSpeed = 15;
    [SerializeField] private float m_reMoveSpeed = 4;

    [Tooltip("Before going down, how long should the anticipation play?")]
    [SerializeField] private float m_anticipationDuration;

    [Space]
    [Tooltip("Travel distance moving upwards.")]
    [SerializeField, MinMaxSlider(2, 6)] private Vector2 m_travelHeightRange;

    [Tooltip("Speed when moving up.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_timeUntilUp;

    [Tooltip("Speed when moving down.")]
    [SerializeField, MinMaxSlider(0, 5)] private Vector2 m_timeUntilDown;
    [SerializeField] private AnimationCurve m_movementCurve;

    [Space]
    [Tooltip("if Stomper is used in a prefab, add a start position to ensure it will stick to the given position.")]
    [SerializeField] private Transform m_forcedStartPos;

    [Header("only for special stomper")]
    [SerializeField] private bool m_isAimingStomper;
    [SerializeField] private bool m_isWaveStomper;
    [SerializeField] private bool m_isTripleStomper;
    [SerializeField] private bool m_tripleStomperStomped;
    [SerializeField] private AimingTrapBehaviour m_aimingTrap;
    [SerializeField] private MovingTripleTrapsBehaviour m_tripleTrap;
    [Tooltip("stomp position to stomp if aiming stomper.")]
    [SerializeField] private Transform m_stompPosition;
    [SerializeField] private Transform m_forcedRePos;
    [SerializeField] private int m_index;

    private LuckyTower.CharacterSystem.Character m_character;
    private float m_startingYPosition;
    private float m_endYPosition;
    private Collider2D m_damageOnTouch;
    private Animator m_dustAnimator;
    [SerializeField] private GameObject m_dustParent;
    [SerializeField] private GameObject m_dust;
    [SerializeField] private Transform m_dustPos;
    private Animator m_stomperAnimator;
    private Vector3 m_startPos;
    private bool m_isStartPosSet;
    private float m_finalPauseDuration;
    private float m_finalTimeUntilUp;
    private float m_finalTimeUntilDown;
    public float FinalDelayTime { get => m_finalDelayTime; set => m_finalDelayTime = value; }
    private float m_finalDelayTime;
    private float m_currentTime;
    private float m_duration;
    private float m_currentYPosition;
    private float m_multiplier;
    private float m_travelHeight;

    public bool TripleStomperStomped { get => m_tripleStomperStomped; set => m_tripleStomperStomped = value; }
    public Transform ForcedStartPos { get => m_forcedStartPos; set => m_forcedStartPos = value; }

    private const string m_anticipationBool = "isAnticipation";
    private const string m_dustTrigger = "Dust";
    private const string m_specialDustTrigger = "SpecialDust";
    private const string m_stompedTrigger = "Stomped";

    #endregion Variables

    #region Functions
    private void Awake()
    {
        // Expects a DamageOnTouch child with a collider. The stomper only switches that collider
        // on and off.
        m_damageOnTouch = GetComponentInChildren<DamageOnTouch>().GetComponent<Collider2D>();
        Animator[] tempAnimator = GetComponentsInChildren<Animator>();

        for (int i = 0; i < tempAnimator.Length; i++)
        {
            // The animator on this object drives the stomper. Any other child animator is taken as
            // the dust animator, with the last one found winning if there are several.
            if (tempAnimator[i].transform == transform)
            {
                m_stomperAnimator = tempAnimator[i];
            }
            else
            {
                m_dustAnimator = tempAnimator[i];
            }
        }

        // Each range is rolled once per instance, so timings stay fixed for its lifetime but
        // differ between stompers. For example, a height range of (2,6) may give 3.7.
        m_finalPauseDuration = Random.Range(m_pauseDuration.x, m_pauseDuration.y);
        m_finalTimeUntilUp = Random.Range(m_timeUntilUp.x, m_timeUntilUp.y);
        m_finalTimeUntilDown = Random.Range(m_timeUntilDown.x, m_timeUntilDown.y);
        m_finalDelayTime = Random.Range(m_delayTime.x, m_delayTime.y);
        m_travelHeight = Random.Range(m_travelHeightRange.x, m_travelHeightRange.y);
    }

    private void OnEnable()
    {
        if (!m_isAimingStomper && !m_isTripleStomper && !m_isWaveStomper)
        {
            WalkNow = false;

            // The start position is captured only on the first enable, so every later enable snaps
            // back to it. m_forcedStartPos takes priority when set.
            if (!m_isStartPosSet)
            {
                m_isStartPosSet = true;
                m_startPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            }
            transform.position = m_forcedStartPos ? m_forcedStartPos.position : m_startPos;
            StartCoroutine(InitiateStomp());
        }
    }

    private IEnumerator InitiateStomp()
    {
        yield return new WaitForSeconds(m_finalDelayTime);
        // The first pass goes up.
        StartCoroutine(Stomp(false));
    }

    private IEnumerator Stomp(bool isGoingDown)
    {
        if (isGoingDown)
        {
            WalkNow = false;
        }
        else
        {
            WalkNow = true;
        }

        m_currentTime = 0;
        m_duration = isGoingDown ? m_finalTimeUntilDown : m_finalTimeUntilUp;
        m_currentYPosition = this.transform.position.y;
        m_multiplier = isGoingDown ? -1 : 1;

        if (isGoingDown)
        {
            m_stomperAnimator.SetBool(m_anticipationBool, true);
            yield return new WaitForSeconds(m_anticipationDuration);
            m_stomperAnimator.SetBool(m_anticipationBool, false);
        }


        // The collider is switched on after the anticipation of a down pass. It stays on through
        // the pause at the bottom until the next up pass switches it off.
        m_damageOnTouch.enabled = isGoingDown ? true : false;

        while (m_currentTime < m_duration)
        {
            m_currentTime += Time.deltaTime;
            // Offsets are taken from the y at the start of the pass. With height 4 going down and
            // a curve value of 0.5, the body sits 2 below that point. A duration of 0 skips the
            // loop, so the pass moves nothing.
            this.transform.position = new Vector3(this.transform.position.x, m_currentYPosition + (m_travelHeight * m_multiplier * m_movementCurve.Evaluate(m_currentTime / m_duration)), this.transform.position.z);
            yield return null;
        }

        if (isGoingDown)
        {
            m_dustAnimator.SetTrigger(m_dustTrigger);
            m_stomperAnimator.SetTrigger(m_stompedTrigger);
            CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeLightDamage, 0, 0, 0, gameObject);
        }

        yield return new WaitForSeconds(m_finalPauseDuration);
        // Each pass starts the next one in the opposite direction, so the cycle keeps going until
        // this component's coroutines are stopped.
        StartCoroutine(Stomp(!isGoingDown));
    }


    public void StartSpecialStomper()
    {
        // Unlike the regular cycle, this path is started from outside and not from OnEnable.
        WalkNow = false;

        if (m_aimingTrap != null)
        {
            m_aimingTrap.TrapTriggered = true;
        }
        StartCoroutine(InitiateStompDown());
    }

    private IEnumerator InitiateStompDown()
    {
        // The return pass starts m_finalDelayTime after the descent began, not after it ended, so
        // both coroutines can be running at once.
        StartCoroutine(StompDown(true));
        yield return new WaitForSeconds(m_finalDelayTime);
        StartCoroutine(StompDown(false));
    }

    private IEnumerator StompDown(bool isGoingDown)
    {
        if (isGoingDown)
        {
            WalkNow = false;
        }
        else
        {
            WalkNow = true;
        }

        m_currentYPosition = this.transform.position.y;
        Transform targetTransform = isGoingDown ? m_stompPosition : m_forcedRePos;
        Vector3 targetPosition = new Vector3(transform.position.x, targetTransform.position.y, transform.position.z);

        if (isGoingDown)
        {
            if (m_stomperAnimator != null)
            {
                m_stomperAnimator.SetBool(m_anticipationBool, true);
            }

            yield return new WaitForSeconds(m_anticipationDuration);

            if (m_stomperAnimator != null)
            {
                m_stomperAnimator.SetBool(m_anticipationBool, false);
            }
        }
        m_damageOnTouch.enabled = isGoingDown ? true : false;

        // Moves at a constant m_moveSpeed units per second; at 15, a 3 unit drop takes about 0.2
        // seconds. The loop ends within 0.001 of the target.
        while (Mathf.Abs(transform.position.y - targetTransform.position.y) > 0.001f)
        {
            float newY = Mathf.MoveTowards(transform.position.y, targetPosition.y, m_moveSpeed * Time.deltaTime);
            transform.position = new Vector3(transform.position.x, newY, transform.position.z);
            yield return null;
        }

        // After the loop the distance is at most 0.001, so this branch always runs on the return
        // pass. The body then climbs on to m_forcedStartPos at the slower m_reMoveSpeed and waits
        // m_finalDelayTime.
        if (Mathf.Abs(transform.position.y - targetTransform.position.y) <= 0.1f && !isGoingDown)
        {
            targetTransform = m_forcedStartPos;
            targetPosition = new Vector3(transform.position.x, targetTransform.position.y, transform.position.z);

            while (Mathf.Abs(transform.position.y - targetTransform.position.y) > 0.001f)
            {
                float newY = Mathf.MoveTowards(transform.position.y, targetPosition.y, m_reMoveSpeed * Time.deltaTime);
                transform.position = new Vector3(transform.position.x, newY, transform.position.z);
                yield return null;
            }
            yield return new WaitForSeconds(m_finalDelayTime);
        }

        if (isGoingDown)
        {
            // Each landing creates a new dust effect under m_dustParent instead of using
            // m_dustAnimator.
            GameObject dustFX = Instantiate(m_dust, m_dustPos.transform.position, Quaternion.identity, m_dustParent.transform);
            Animator anim = dustFX.GetComponent<Animator>();
            anim.SetTrigger(m_dustTrigger);
            CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeLightDamage, 0, 0, 0, gameObject);

            if (m_stomperAnimator != null)
            {
                m_stomperAnimator.SetTrigger(m_stompedTrigger);
            }
        }

        if (!isGoingDown && m_isAimingStomper)
        {
            // Ends every coroutine on this component, then sets the aiming trap's flags and state
            // back to their idle values.
            StopAllCoroutines();
            m_aimingTrap.TrapTriggered = false;
            m_aimingTrap.TrapReachedPlayerProp = false;
            m_aimingTrap.CurrentState = AimingTrapBehaviour.AimingTrapStates.idle;
        }

        if(!isGoingDown && m_isTripleStomper)
        {
            StopAllCoroutines();
            // Picks left or right with equal chance and passes this stomper's transform and
            // m_index to the triple trap, which takes over from here.
            bool randomLeftRight = Random.Range(0, 2) == 0;
            m_tripleTrap.StartCoroutines(randomLeftRight, transform, m_index);
        }

        if (!isGoingDown && m_isWaveStomper)
        {
            StopAllCoroutines();
        }
    }
    #endregion Functions
}
