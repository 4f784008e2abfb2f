/*
 * Drives an overhead trap that patrols left and right between two idle points and, on command,
 * slides along x toward the character before handing off to a stomper or hook attack.
 * AimingTrapPlayerDetection writes CurrentState and then invokes OnIdle, OnMoveToPlayer or
 * OnStomp. The handlers wired in Start check that state and start the matching coroutine. Only one
 * movement coroutine runs at a time, because each entry point calls StopAllCoroutines before
 * starting its own. The curve fields (CurveProp, StartEndCurve, ReachedPlayerDistance) are shared
 * with detection, which resets them when the trap reaches or loses the character. The movement
 * sound starts with either coroutine and stops on stomp, on disable or when the trap arrives.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Sound;
using System;
using System.Collections;
using UnityEngine;

public class AimingTrapBehaviour : MonoBehaviour
{
    //List of all states of the aiming trap
    public enum AimingTrapStates
    {
        idle,
        moveToPlayer,
        followPlayer,
        stompPlayer
    }

    //types of aiming traps
    public enum AimingTrapType
    {
        stomper,
        hook
    }

    [SerializeField]
    private Transform m_parentLevelElement;

    [SerializeField]
    private AimingTrapPlayerDetection m_playerDetection;

    /// <summary>
    /// Detection writes this just before invoking an event, and IdleStomper and MoveToPlayer act
    /// only when it holds the state they expect.
    /// </summary>
    private AimingTrapBehaviour.AimingTrapStates m_currentState;
    public AimingTrapBehaviour.AimingTrapStates CurrentState { get => m_currentState; set => m_currentState = value; }

    [SerializeField]
    private Transform m_trapTransform;
    public Transform TrapTransform { get => m_trapTransform; set => m_trapTransform = value; }

    private Character m_character;

    [SerializeField]
    private Stomper m_stomper;

    [SerializeField]
    private Hook m_hook;

    [SerializeField]
    private Collider2D m_damageOnTouch;

    [SerializeField]
    private float m_moveSpeed = 2f;

    [SerializeField]
    private float m_moveToPlayerSpeed = 3f;

    [Space]
    [Header("Idle Positions")]
    [SerializeField]
    private Transform m_leftIdlePos;

    [SerializeField]
    private Transform m_rightIdlePos;

    private Coroutine m_idleCoroutine;
    public Coroutine IdleCoroutineProp { get => m_idleCoroutine; set => m_idleCoroutine = value; }

    private Coroutine m_moveToPlayer;

    [SerializeField]
    private Vector2 m_moveToPlayerSpeedRange;

    /// <summary>
    /// Detection sets this when the trap is within 0.1 on x of the character. While it is true,
    /// detection stops issuing move-to-player commands.
    /// </summary>
    private bool m_trapReachedPlayer = false;
    public bool TrapReachedPlayerProp { get => m_trapReachedPlayer; set => m_trapReachedPlayer = value; }

    private bool m_trapTriggered;
    public bool TrapTriggered { get => m_trapTriggered; set => m_trapTriggered = value; }

    private float m_distance;

    private bool m_reachedPlayerDistance = false;
    public bool ReachedPlayerDistance { get => m_reachedPlayerDistance; set => m_reachedPlayerDistance = value; }

    /// <summary>
    /// Time parameter fed to whichever curve is active. It advances by deltaTime times that curve's
    /// speed, so at speed 1 it reaches 0.5 after half a second.
    /// </summary>
    float curveProp;//parameter for curves 
    public float CurveProp { get => curveProp; set => curveProp = value; }

    bool startEndCurve = false;
    public bool StartEndCurve { get => startEndCurve; set => startEndCurve = value; }

    /// <summary>
    /// Animation Curves controlling the speed of the enemy depending on the distance or time
    /// </summary>
    [SerializeField]
    private AnimationCurve m_startCurve;

    [Space]
    [Header("Curve Properties")]
    [SerializeField]
    private float m_startCurveSpeed = 1f;

    [SerializeField]
    private AnimationCurve m_endCurve;

    [SerializeField]
    private float m_endCurveSpeed = 2f;

    /// <summary>
    /// Distance on x at which the end curve takes over from the start curve. Leaving the end curve
    /// needs an extra 0.5 beyond this.
    /// </summary>
    [SerializeField]
    private float m_endCurveDistanceToPlayer = 2f;

    [Space]
    [Header("Aiming Trap Type")]
    [SerializeField]
    private AimingTrapType m_trapType;
    public AimingTrapType TrapType { get => m_trapType; set => m_trapType = value; }

    public Action OnIdle;
    public Action OnMoveToPlayer;
    public Action OnStomp;

    //---------------------SFX---------------------------------------
    [Header("SFX")]
    [SerializeField]
    private AudioSource m_audioSource;

    [SerializeField]
    private AdjustableAudioClip m_moveClip;
    //---------------------SFX---------------------------------------

    private void Start()
    {
        // The touch-damage collider starts disabled, and nothing in this component enables it.
        if (m_damageOnTouch != null)
        {
            m_damageOnTouch.enabled = false;
        }

        // Each handler does nothing once a hook trap has killed the character, so no further moves
        // or attacks are stacked on the kill.
        OnIdle += () =>
        {
            if (m_trapType == AimingTrapType.hook)
            {
                if (m_hook.KilledCharacter)
                {
                    return;
                }
            }

            IdleStomper();
        };

        OnMoveToPlayer += () =>
        {
            if (m_trapType == AimingTrapType.hook)
            {
                if (m_hook.KilledCharacter)
                {
                    return;
                }
            }

            MoveToPlayer();
        };

        OnStomp += () =>
        {
            // Stopping idle and move coroutines keeps the trap still above the character while the
            // attack runs.
            StopAllCoroutines();
            //---------------------SFX---------------------------------------
            if (m_audioSource)
            {
                m_audioSource.Stop();
            }
            //---------------------SFX---------------------------------------

            //If we already killed a player, we return to avoid combining two attacks
            if (m_trapType == AimingTrapType.hook)
            {
                if (m_hook.KilledCharacter)
                {
                    return;
                }
            }

            //Otherwise  we start the stomp/hook coroutine
            if (m_trapType == AimingTrapType.stomper)
            {
                m_stomper.StartSpecialStomper();
            }
            else
            {
                m_hook.StartSpecialHook();
            }
        };
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        // Cleared on every enable so detection reacts to the character again after the trap is
        // reactivated.
        m_trapTriggered = false;

        //If the player was already killed we just return
        if (m_trapType == AimingTrapType.hook)
        {
            if (m_hook.KilledCharacter)
            {
                return;
            }
        }

        //Set the start state of the trap to the idle state
        m_currentState = AimingTrapStates.idle;

        //Set the trap position to the left side of the screen out of players views
        m_trapTransform.transform.position = new Vector3(m_leftIdlePos.position.x, m_trapTransform.position.y, m_trapTransform.position.z);

        //start the idle movement loop
        m_idleCoroutine = StartCoroutine(IdleCoroutine(true));
    }

    private void OnDisable()
    {
        //Stop all coroutines
        StopAllCoroutines();

        //---------------------SFX---------------------------------------
        if (m_audioSource)
        {
            m_audioSource.Stop();
        }
        //---------------------SFX---------------------------------------
    }

    /// <summary>
    /// Interface function for Stomper Detection script. Starts the idle movement loop when player is no longer in a stopping zone
    /// </summary>
    public void IdleStomper()
    {
        //Only restart the idle movement while in idle state
        if (m_currentState != AimingTrapStates.idle)
        {
            return;
        }

        //Stop all coroutines
        StopAllCoroutines();

        //Start idle coroutine
        m_idleCoroutine = StartCoroutine(IdleCoroutine(true));
    }

    /// <summary>
    /// Interface function for Stomper Detection script. Starts the move to player coroutine when the player is moving
    /// </summary>
    public void MoveToPlayer()
    {
        //We only need to set to Move If the current state is not yet to move to player
        if (m_currentState != AimingTrapStates.moveToPlayer)
        {
            return;
        }

        //Stop all Coroutines
        StopAllCoroutines();
        //Set Character
        m_character = m_playerDetection.Character;

        //Start move to player coroutine
        m_moveToPlayer = StartCoroutine(MoveToPlayerCoroutine());

    }

    /// <summary>
    /// Default idle coroutine, which keeps the stomper moving between left and right idle position
    /// </summary>
    /// <param name="movingToRightPos"></param>
    private IEnumerator IdleCoroutine(bool movingToRightPos)
    {
        //We stop the move to player coroutine
        if (m_moveToPlayer != null)
        {
            StopCoroutine(m_moveToPlayer);
            m_moveToPlayer = null;
        }

        //Set target right or left idle pos
        Vector3 targetPosition = movingToRightPos ? m_rightIdlePos.transform.position : m_leftIdlePos.transform.position;

        //Play Idle Sound
        //---------------------SFX---------------------------------------
        if (m_audioSource)
        {
            // The clip starts only if nothing is playing, so starting a new leg does not restart
            // the sound.
            if (!m_audioSource.isPlaying && m_moveClip.Clip)
            {
                m_audioSource.clip = m_moveClip.Clip;
                m_audioSource.volume = m_moveClip.Volume;
                m_audioSource.Play();
            }
        }
        //---------------------SFX---------------------------------------

        //Move towards target position
        while (Vector3.Distance(m_trapTransform.transform.position, targetPosition) >= 0.001f)
        {
            Vector3 newPosition = Vector3.MoveTowards(
                     m_trapTransform.transform.position,
                     targetPosition,
                     m_moveSpeed * Time.deltaTime);
            m_trapTransform.transform.position = newPosition;
            yield return null;
        }
        //recursively call and switch the target idle position
        m_idleCoroutine = StartCoroutine(IdleCoroutine(!movingToRightPos));
    }

    /// <summary>
    /// Moving towards player coroutine. Moves the stomper to the position of the player
    /// </summary>
    private IEnumerator MoveToPlayerCoroutine()
    {
        //We stop the idle coroutine
        if (m_idleCoroutine != null)
        {
            StopCoroutine(m_idleCoroutine);
            m_idleCoroutine = null;
        }

        //Set the target player position
        Vector3 targetPosition = new Vector3(m_character.transform.position.x, m_trapTransform.transform.position.y, m_trapTransform.transform.position.z);
        // Starts at 0 and is always set by the start curve or the end curve before it is first
        // used.
        float mult = 0;//multiplier used for speed depending on animation curve

        //---------------------SFX---------------------------------------
        if (m_audioSource)
        {
            if (!m_audioSource.isPlaying && m_moveClip.Clip)
            {
                m_audioSource.clip = m_moveClip.Clip;
                m_audioSource.volume = m_moveClip.Volume;
                m_audioSource.Play();
            }
        }
        //---------------------SFX---------------------------------------

        //Move towards the player
        while (Vector3.Distance(m_trapTransform.transform.position, targetPosition) >= 0.001f)
        {
            //Distance between stomper and player
            m_distance = Mathf.Abs(m_trapTransform.transform.position.x - targetPosition.x);

            //Start Curve
            if (!startEndCurve)
            {
                curveProp += Time.deltaTime * m_startCurveSpeed;
                mult = m_startCurve.Evaluate(curveProp);
            }

            //End Curve
            if (m_distance <= m_endCurveDistanceToPlayer || m_reachedPlayerDistance == true)
            {
                m_reachedPlayerDistance = true; //only just gets reset if we are too far away again, prevents end curve step-back

                if (!startEndCurve)
                {
                    // Curve time is reset only on the switch from the start curve, so the end
                    // curve is evaluated from its beginning.
                    curveProp = 0; //reset the start curve if we stop the end curve from telling a step-back from the character
                }
                startEndCurve = true;

                curveProp += Time.deltaTime * m_endCurveSpeed;
                mult = m_endCurve.Evaluate(curveProp);
            }

            //Switch back on character step-back, could be seen as flag again to start from the beginning
            if (m_distance > m_endCurveDistanceToPlayer + 0.5f && m_reachedPlayerDistance == true)
            {
                m_reachedPlayerDistance = false;
                curveProp = 0;
                startEndCurve = false;
            }

            //Moving considering the speed and multiplier
            float speed = mult * m_moveToPlayerSpeed * Time.deltaTime;
            Vector3 newPosition = Vector3.MoveTowards(
                     m_trapTransform.transform.position,
                     targetPosition,
                     speed);
            m_trapTransform.transform.position = newPosition;
            yield return null;
        }

        //Curve Propertie back to 0
        curveProp = 0;

        //Stop Sound
        //---------------------SFX---------------------------------------
        if (m_audioSource)
        {
            m_audioSource.Stop();
        }
        //---------------------SFX---------------------------------------
    }
}
