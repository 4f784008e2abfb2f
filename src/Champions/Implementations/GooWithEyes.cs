/*
 * Counts down while enabled, then replaces this object with a blob character that plays a
 * reassemble animation. Disabling pauses the countdown, and enabling again resumes it with the
 * time left, which m_remainingTime carries between StartTimer and StopTimer.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class GooWithEyes : MonoBehaviour
    {
        [SerializeField] float m_gooTime = 10;
        [Header("If ever not the smallest type of blob should come out")]
        [SerializeField] int m_blobIteration = 2;

        private float m_remainingTime;

        Coroutine m_timer;

        private void OnEnable()
        {
            if (m_timer == null) StartTimer(m_remainingTime);
        }

        private void OnDisable()
        {
            if (m_timer != null) StopTimer();
        }

        private void StartTimer(float remaining)
        {
            // Holds the absolute end time while running, and StopTimer turns it back into seconds
            // left. E.g. started at 5s with 10s gives 15; disabled at 12s leaves 3, so re-enabling
            // waits 3. A value of 0 means a full m_gooTime.
            m_remainingTime = Time.time + (remaining == 0 ? m_gooTime : remaining);
            m_timer = StartCoroutine(UtilityFunctions.Wait(remaining == 0 ? m_gooTime : remaining, () =>
            {
                Character t_newGoo = Instantiate(
                GameManager.Instance.ItemLibrary.GetCharacter($"Blob{m_blobIteration}"), transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);

                t_newGoo.Stats.Iteration = m_blobIteration;
                t_newGoo.Components.Animator.PlayAnimationState("reassemble_fromGoo");
                (t_newGoo.Utilities as BlobUtilities).SetStartIdleTime();

                Destroy(gameObject);
            }));
        }

        private void StopTimer()
        {
            StopCoroutine(m_timer);
            m_timer = null;
            m_remainingTime -= Time.time;
        }
    }
}
