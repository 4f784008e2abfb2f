/*
 * Drives an hourglass animation from a timer that runs on the player instead of on the item. Start
 * reads the length of the depleting clip. OnEnable resumes the sand animation at the fraction of
 * that clip already elapsed. TimeOver stops the timer and plays the destroy animation, and
 * DestroyItem empties the player's hand holding the item before destroying it.
 */
using System.Collections;
using UnityEngine;

namespace LuckyTower.Items
{
    public class HourglassSpecialitem : SpecialItem
    {
        int m_sandAnimation = Animator.StringToHash("Sand");
        int m_destroyAnimation = Animator.StringToHash("Destroy");
        string m_depleteClipName = "Hourglass depletes";

        bool m_timeOver = false;

        float m_elapsed = 0f;
        float m_clipDuration;
        Coroutine m_timerRoutine;

        void Start()
        {
            base.Start();
            AnimationClip[] clips = m_animator.runtimeAnimatorController.animationClips;
            foreach (AnimationClip animationClip in clips)
            {
                if (animationClip.name.Equals(m_depleteClipName))
                {
                    m_clipDuration = animationClip.length;
                }
            }
        }

        void OnEnable()
        {
            // Normalized start time: with a 4 second clip and 1 second elapsed this is 0.25, a
            // quarter of the way into the sand animation.
            float normalizedTime = (1.0f / m_clipDuration) * m_elapsed;
            if (m_animator)
            {
                m_animator.Play(m_sandAnimation, 0, normalizedTime);
            }
        }

        IEnumerator TimerRoutine(float duration)
        {
            m_elapsed = 0f;

            while (m_elapsed <= duration)
            {
                m_elapsed += Time.deltaTime;
                yield return null;
            }
        }

        void StartTimer(float duration)
        {
            
            if (m_timeOver == true)
            {
                return;
            }

            // Started on the player so that the count keeps advancing while this item's object is
            // disabled.
            m_timerRoutine = GameManager.Instance.Player.StartCoroutine(TimerRoutine(duration)); 

        }

        void TimeOver()
        {
            GameManager.Instance.Player.StopCoroutine(m_timerRoutine);
            m_timeOver = true;
            m_animator.speed = 1f;
            m_animator.Play(m_destroyAnimation);
        }

        void DestroyItem()
        {
            // The hand holding this item is emptied first, so the player does not keep a reference
            // to a destroyed object.
            if (GameManager.Instance.Player.Stats.WeaponItem == ParentItem)
            {
                GameManager.Instance.Player.Actions.EquipWeapon(null, false, true);
            }
            else if (GameManager.Instance.Player.Stats.ItemInSecondHand == ParentItem)
            {
                GameManager.Instance.Player.Actions.DropItemInBackHand(true);
            }

            Destroy(ParentItem.gameObject);
        }
    }
}
