/*
 * Moves one character across a row of moving platforms over a gap. Start shifts each platform's
 * height by a random walk and gives each platform animator its own Timing, drawn without
 * replacement. Waypoint callbacks SetFirstPlatform and SetNextPlatform find the platform nearest
 * the jump point and its next and previous neighbours. They then start a coroutine that waits
 * until the target platform is JumpSave or the current one stops being Safe. SetWalkNow then
 * points the waypoint's first target at the chosen landing spot and raises WalkNow for one frame.
 * If the character is airborne, it first waits for the character to land.
 */
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Traps
{
    public class ParkourGapInFloorTrap : Trap
    {
        [SerializeField] private ShakeObject[] m_platformObjects = null;
        [SerializeField] private GameObject[] m_platforms = null;
        /// <summary>
        /// Start indexes m_platformObjects and m_platforms in step, and needs at least one Timing
        /// per platform object.
        /// </summary>
        [SerializeField] private Timing[] m_timings = null;

        /// <summary>
        /// Animator speeds for one platform, written to its "Idle" and "Retreat" floats.
        /// </summary>
        [System.Serializable]
        public struct Timing
        {
            public float idle;
            public float retreat;
        }



        /// <summary>
        /// Indices into m_platformObjects; -1 means no such platform.
        /// </summary>
        private int m_currentObject = -1;
        private int m_next = -1;
        private int m_prev = -1;

        private Waypoint m_currentWaypoint = null;
        private Coroutine m_nextJumpRoutine = null;
        private CharacterSystem.Character m_characterJumping = null;

        private bool goRight = true;
        private bool m_toNext = false;
        private bool m_toPrev = false;
        private bool wentBackwards = false;
        private bool changeDirection = false;
        private bool m_goingToSafety = false;
        /// <summary>
        /// Set by WaitForGrounded so the retried SetWalkNow goes ahead instead of waiting again.
        /// </summary>
        private bool m_waitedForGrounded = false;

        private void Start()
        {
            // Holds the character until a platform is ready and SetWalkNow releases it.
            WalkNow = false;
            var timings = new List<Timing>(m_timings);
            int numberObjects = m_platformObjects.Length;
            if (numberObjects > m_timings.Length) { Debug.LogError("Not enough timings in ParkourGapInFloor parkour!!!!!!!!!"); }

            float min = -.5f;
            float max = .5f;

            float minDiff = .3f;
            float maxDiff = .8f;
            // Random walk of height offsets. Each platform takes the current pos, then rolls 1 to
            // 5: 1 or 2 raise pos by 0.3 to 0.8, 3 or 4 lower it, and 5 leaves it. Leaving the
            // range -1 to 1 wraps back by 1.3, so 0.4 + 0.7 = 1.1 becomes -0.2.
            float pos = Random.Range(min, max);
            for (int i = 0; i < numberObjects; i++)
            {
                m_platforms[i].transform.position = m_platforms[i].transform.position + new Vector3(0, pos, 0);
                float random = Random.Range(1, 6);
                if (random <= 2)
                {
                    pos += Random.Range(minDiff, maxDiff);
                }
                else if (random <= 4)
                {
                    pos -= Random.Range(minDiff, maxDiff);
                }
                if (pos < -1) pos += 1.3f;
                else if (pos > 1) pos -= 1.3f;
            }

            for (int i = 0; i < numberObjects; i++)
            {
                // The range shrinks with the list, so each platform takes a different Timing;
                // extra timings go unused.
                int randomNumber = Random.Range(0, numberObjects - i);
                Timing t = timings[randomNumber];
                timings.RemoveAt(randomNumber);

                Animator animator = m_platformObjects[i].GetComponent<Animator>();
                animator.SetFloat("Idle", t.idle);
                animator.SetFloat("Retreat", t.retreat);
                // Keeps each platform's animation cycle position when it is disabled and
                // re-enabled.
                animator.keepAnimatorStateOnDisable = true;
                animator.SetBool("startMovement", true);
            }
        }
        public void SetFirstPlatform(Transform atPosition, CharacterSystem.Character ai, Waypoint wp)
        {
            m_currentWaypoint = wp;
            m_characterJumping = ai;
            // The first jump is always treated as moving right.
            SetCurrentPlatformWithPosition(atPosition.position.x, true);
            if (m_nextJumpRoutine != null) { StopCoroutine(m_nextJumpRoutine); }
            m_nextJumpRoutine = StartCoroutine(WaitForFirstJump(m_currentObject));
        }

        public void SetNextPlatform(Transform atPosition, CharacterSystem.Character ai, Waypoint wp)
        {
            // The character moves right when it stands left of the jump point.
            bool right = ai.transform.position.x < atPosition.position.x;
            m_characterJumping = ai;
            m_currentWaypoint = wp;
            SetCurrentPlatformWithPosition(atPosition.position.x, right);
            if (m_nextJumpRoutine != null) { StopCoroutine(m_nextJumpRoutine); }
            m_nextJumpRoutine = StartCoroutine(WaitForNextJump(m_currentObject));
        }

        public void SetWalkNow(Transform jumpTo, int platformIndex)
        {
            // An airborne character is waited on once; WaitForGrounded retries this call after
            // landing.
            if (!m_characterJumping.Utilities.IsGrounded() && !m_waitedForGrounded)
            {
                if (m_nextJumpRoutine != null) { StopCoroutine(m_nextJumpRoutine); }
                StartCoroutine(WaitForGrounded(m_characterJumping, jumpTo, platformIndex));
               return;
            }
            // A null jumpTo keeps the waypoint's current target. The ResetWalkNow coroutine makes
            // WalkNow a one-frame pulse.
            if (jumpTo != null) { m_currentWaypoint.TargetPoints[0] = jumpTo; }
            WalkNow = true;
            if (m_nextJumpRoutine != null) { StopCoroutine(m_nextJumpRoutine); }
            StartCoroutine(ResetWalkNow());
        }

        /// <summary>
        /// Picks the platform nearest to pos on x; on ties the lower index wins. Only the two array
        /// neighbours can be next or previous. Next is the neighbour lying further in the travel
        /// direction, checking +1 before -1, and previous is the one behind. With platforms at x 0,
        /// 2 and 4, current index 1 and moving right, next is 2 and previous is 0.
        /// </summary>
        private void SetCurrentPlatformWithPosition(float pos, bool right)
        {
            float distance = float.PositiveInfinity;
            for (int i = 0; i < m_platformObjects.Length; ++i)
            {
                if (Mathf.Abs(m_platformObjects[i].transform.position.x - pos) < distance)
                {
                    distance = Mathf.Abs(m_platformObjects[i].transform.position.x - pos);
                    m_currentObject = i;
                }
            }

            // A pending direction change from a backwards jump inverts the direction once, and the
            // flag is cleared at the end of this method.
            if (changeDirection)
            {
                if (right)
                {
                    right = false;
                }
                else
                {
                    right = true;
                }
            }

            if (right)
            {
                if (m_currentObject + 1 < m_platformObjects.Length && m_platformObjects[m_currentObject].transform.position.x < m_platformObjects[m_currentObject + 1].transform.position.x)
                {
                    m_next = m_currentObject + 1;
                }
                else if (m_currentObject - 1 >= 0 && m_platformObjects[m_currentObject].transform.position.x < m_platformObjects[m_currentObject - 1].transform.position.x)
                {
                    m_next = m_currentObject - 1;
                }
                else
                {
                    m_next = -1;
                }

                if (m_currentObject + 1 < m_platformObjects.Length && m_platformObjects[m_currentObject].transform.position.x > m_platformObjects[m_currentObject + 1].transform.position.x)
                {
                    m_prev = m_currentObject + 1;
                }
                else if (m_currentObject - 1 >= 0 && m_platformObjects[m_currentObject].transform.position.x > m_platformObjects[m_currentObject - 1].transform.position.x)
                {
                    m_prev = m_currentObject - 1;
                }
                else
                {
                    m_prev = -1;
                }
            }
            else
            {
                if (m_currentObject + 1 < m_platformObjects.Length && m_platformObjects[m_currentObject].transform.position.x > m_platformObjects[m_currentObject + 1].transform.position.x)
                {
                    m_next = m_currentObject + 1;
                }
                else if (m_currentObject - 1 >= 0 && m_platformObjects[m_currentObject].transform.position.x > m_platformObjects[m_currentObject - 1].transform.position.x)
                {
                    m_next = m_currentObject - 1;
                }
                else
                {
                    m_next = -1;
                }

                if (m_currentObject + 1 < m_platformObjects.Length && m_platformObjects[m_currentObject].transform.position.x < m_platformObjects[m_currentObject + 1].transform.position.x)
                {
                    m_prev = m_currentObject + 1;
                }
                else if (m_currentObject - 1 >= 0 && m_platformObjects[m_currentObject].transform.position.x < m_platformObjects[m_currentObject - 1].transform.position.x)
                {
                    m_prev = m_currentObject - 1;
                }
                else
                {
                    m_prev = -1;
                }
            }

            changeDirection = false;
        }

        private IEnumerator WaitForGrounded(CharacterSystem.Character c, Transform to, int waitFrom)
        {
            m_waitedForGrounded = true;
            yield return new WaitUntil(() => c.Utilities.IsGrounded());
            SetWalkNow(to, waitFrom);
        }

        private IEnumerator WaitForFirstJump(int waitFrom)
        {
            // Releases the character onto the first platform as soon as it is JumpSave, then
            // clears the indices.
            yield return new WaitUntil(() => m_platformObjects[m_currentObject].JumpSave);
            SetWalkNow(null, waitFrom);
            m_currentObject = -1;
            m_next = -1;
            m_prev = -1;
        }

        private IEnumerator WaitForNextJump(int waitFrom)
        {
            // Waits while the next platform is not JumpSave (a missing next counts as ready) or
            // the character is airborne, but only while the current platform stays Safe.
            while ((!(m_next != -1 ? m_platformObjects[m_next].JumpSave : true) || !m_characterJumping.Utilities.IsGrounded()) && m_platformObjects[m_currentObject].Safe)
            {
                yield return null;
            }
            if (!m_platformObjects[m_currentObject].Safe)
            {
                m_toPrev = true;
            }
            else
            {
                m_toNext = true;
            }

            if (m_toNext)
            {
                // Jumps to the next platform's JumpTarget, or to the current platform's SafeTarget
                // when this is the last one.
                SetWalkNow((m_next != -1 ? m_platformObjects[m_next].JumpTarget : m_platformObjects[m_currentObject].SafeTarget), waitFrom);
                m_toNext = false;
            }
            else if (m_toPrev)
            {
                if (m_prev != -1)
                {
                    wentBackwards = true;
                    if (m_platformObjects[m_prev].JumpSave)
                    {
                        // After a jump back, the next direction calculation is inverted.
                        changeDirection = true;
                        SetWalkNow(m_platformObjects[m_prev].JumpTarget, waitFrom);
                    }
                    else
                    {
                        SetWalkNow(m_platformObjects[m_prev].SafeTarget, waitFrom);
                    }
                }
                else
                {
                    // With no platform behind, the character retreats to the current platform's
                    // SafeTarget.
                    SetWalkNow(m_platformObjects[m_currentObject].SafeTarget, waitFrom);
                }
                m_toPrev = false;
            }

        }

        private IEnumerator ResetWalkNow()
        {
            // Waits one frame, so WalkNow is true for exactly one frame before being cleared.
            yield return null;
            WalkNow = false;
        }

    }
}
