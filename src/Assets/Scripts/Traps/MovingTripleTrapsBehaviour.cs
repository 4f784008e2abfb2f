/*
 * Keeps a set of traps sliding back and forth between a left and a right idle point, each with its
 * own move sound, and after a random delay interrupts them one by one to fire each trap's special
 * stomper or hook attack. m_idleCoroutines, m_audioSource, m_damageOnTouch and m_stomperPos are
 * read at the same index as m_trapGameObjects, so they must be at least as long. OnEnable resets
 * positions and starts every idle loop plus one stomp-all cycle, and StartCoroutines later
 * restarts a single trap's loop. Hook traps whose hook has already killed a character are skipped
 * throughout.
 */
using LuckyTower.Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MovingTripleTrapsBehaviour : MonoBehaviour
{
    public enum MovingTripleTrapType { stomper, hook }

    [SerializeField] private List<GameObject> m_trapGameObjects = new List<GameObject>();
    [SerializeField] private Transform m_leftIdlePos;
    [SerializeField] private Transform m_rightIdlePos;
    [SerializeField] private List<Transform> m_stomperPos = null;
    [SerializeField] private List<Collider2D> m_damageOnTouch = null;

    [SerializeField] private Vector2 m_stomperSpeedRange = new Vector2(1f, 4f);
    [SerializeField] private Vector2 m_stompAllTime = new Vector2(3f, 8f);
    [SerializeField] private Vector2 m_stompAllBetweenTime = new Vector2(0.2f, 0.8f);
    /// <summary>
    /// Holds the handle of each trap's current idle leg, and IdleCoroutine replaces it on every
    /// turn, so StopCoroutine on a slot always reaches the leg that is running.
    /// </summary>
    [SerializeField] private Coroutine[] m_idleCoroutines;

    [Space, Header("Moving Triple Trap Type"), SerializeField] private MovingTripleTrapType m_trapType = MovingTripleTrapType.stomper;

    [Header("SFX"), SerializeField] AudioSource[] m_audioSource;
    [SerializeField] private AdjustableAudioClip m_moveClip;

    public int RandIndex
    {
        get
        {
            return randIndex;
        }
        set
        {
            randIndex = value;
        }
    }
    private int randIndex = -1;

    private void Start()
    {

    }

    public void StartCoroutines(bool moveToRight, Transform st, int index)
    {
        // After the first cycle, a new round of special attacks is scheduled only when this is
        // called with index 2.
        m_idleCoroutines[index] = StartCoroutine(IdleCoroutine(moveToRight, st.transform, index));

        if (index == 2)
            StartCoroutine(StompAllStompers());
    }

    // Coroutine for idling between left and right position
    private IEnumerator IdleCoroutine(bool moveToRight, Transform st, int index)
    {
        //Start SFX
        if (m_audioSource[index] && !m_audioSource[index].isPlaying && m_moveClip.Clip)
        {
            // The sound is started only when the source exists, is not already playing and a clip
            // is set, so a new leg doesn't restart audio that is still playing.
            m_audioSource[index].clip = m_moveClip.Clip;
            m_audioSource[index].volume = m_moveClip.Volume;
            m_audioSource[index].Play();
        }

        // Assign each trap a random speed value //
        float stomperSpeed = Random.Range(m_stomperSpeedRange.x, m_stomperSpeedRange.y);

        // Assign target pos between left and right values
        Vector3 targetPosition = moveToRight ? m_rightIdlePos.position : m_leftIdlePos.position;

        // Continues until object reaches the target pos
        while (Vector3.Distance(st.position, targetPosition) >= 0.001f)
        {
            // MoveTowards never overshoots, so the loop ends once the trap is within 0.001 of the
            // target. A fresh speed is drawn for every leg, so with the default range of 1 to 4
            // each crossing gets its own pace.
            Vector3 smoothedPosition = Vector3.MoveTowards(st.position, targetPosition, stomperSpeed * Time.deltaTime);
            st.position = smoothedPosition;
            yield return null;
        }
        // Starts the opposite leg and stores its handle in the same slot, which keeps the slot
        // pointing at the live coroutine for StompAllStompers and OnEnable to stop.
        m_idleCoroutines[index] = StartCoroutine(IdleCoroutine(!moveToRight, st, index));
    }


    private IEnumerator StompAllStompers()
    {
        //Assigns a random amount of cooldown between special stompers
        float waitTime = Random.Range(m_stompAllTime.x, m_stompAllTime.y);
        // A single delay before the first trap fires, between 3 and 8 seconds with the default
        // range.
        yield return new WaitForSeconds(waitTime);

        // index advances for every trap, skipped ones included, so it stays aligned with the
        // foreach position in m_trapGameObjects.
        int index = 0;

        foreach (GameObject trap in m_trapGameObjects)
        {
            //Checks if hook trap already killed the player
            if (m_trapType == MovingTripleTrapType.hook &&
                (trap.GetComponentInChildren<Hook>().KilledCharacter))
            {
                index++;
                continue;
            }

            //assign a random value for each stomper
            waitTime = Random.Range(m_stompAllBetweenTime.x, m_stompAllBetweenTime.y);

            //Stop SFX
            if (m_audioSource[index])
            {
                // This trap's sound and idle leg are stopped before its special attack, so no idle
                // leg keeps moving the same transform while the attack runs.
                m_audioSource[index].Stop();
            }

            // Stop current coroutine of specified stomper
            if (m_idleCoroutines[index] != null)
            {
                StopCoroutine(m_idleCoroutines[index]);
                m_idleCoroutines[index] = null;
            }

            yield return null;
            // After one frame the special attack starts. The gap before the next trap is drawn
            // fresh for each trap, 0.2 to 0.8 seconds by default.
            if (m_trapType == MovingTripleTrapType.stomper)
                trap.GetComponent<Stomper>().StartSpecialStomper();
            else if (m_trapType == MovingTripleTrapType.hook)
                trap.GetComponent<Hook>().StartSpecialHook();
            
            index++;
            yield return new WaitForSeconds(waitTime);
        }
    }


    private void OnEnable()
    {
        // Sized to the current trap count on each enable. StopAllCoroutines then ends every idle
        // leg and stomp cycle still running on this component.
        m_idleCoroutines = new Coroutine[m_trapGameObjects.Count];
        StopAllCoroutines();

        for (int i = 0; i < m_trapGameObjects.Count; i++)
        {
            //Checks if hook trap already killed the player
            if (m_trapType == MovingTripleTrapType.hook &&
                (m_trapGameObjects[i].GetComponentInChildren<Hook>().KilledCharacter))
            {
                continue;
            }

            // Damage colliders start disabled, and each trap snaps to its start point in
            // m_stomperPos before it moves.
            if (m_damageOnTouch[i] != null)
                m_damageOnTouch[i].enabled = false;

            m_trapGameObjects[i].transform.position = m_stomperPos[i].transform.position;

            //Checks if coroutine is being used for a specific stomper, if it is then stop coroutine
            if (m_idleCoroutines[i] != null)
            {
                StopCoroutine(m_idleCoroutines[i]);
                m_idleCoroutines[i] = null;
            }
        }

        // Start coroutine for all traps
        for (int i = 0; i < m_trapGameObjects.Count; i++)
        {
            //Checks if hook trap already killed the player
            if (m_trapType == MovingTripleTrapType.hook && 
                (m_trapGameObjects[i].GetComponentInChildren<Hook>().KilledCharacter))
            {
                continue;
            }

            // Every trap starts its first leg toward the left idle point.
            m_idleCoroutines[i] = StartCoroutine(IdleCoroutine(false, m_trapGameObjects[i].transform, i));
        }

        // Only one stomp-all cycle is started per enable.
        StartCoroutine(StompAllStompers());
    }
}
