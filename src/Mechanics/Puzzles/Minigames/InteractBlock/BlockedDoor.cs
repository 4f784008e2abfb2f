/*
 * Keeps a Door disabled until OpenDoor, which fires the UnblockDoor trigger, enables the Door and
 * raises OnDoorOpened; PlayHitAnimation only fires the HitDoor trigger.
 */
using System;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [RequireComponent(typeof(Animator))]
    public class BlockedDoor : MonoBehaviour
    {
        [SerializeField] private Door m_door;
        private Animator m_animator;
        private int m_hitDoorParam = Animator.StringToHash("HitDoor");
        private int m_unblockDoorParam = Animator.StringToHash("UnblockDoor");


        public Door Door { get => m_door; }

        public Action OnDoorOpened;

        private void Start()
        {
            // Both methods need Start to have run: before it the Animator is unset, and Start
            // would disable a Door that OpenDoor had already enabled.
            m_door.enabled = false;
            if (!m_animator) m_animator = GetComponent<Animator>();
        }

        public void PlayHitAnimation()
        {
            m_animator.SetTrigger(m_hitDoorParam);
        }

        public void OpenDoor()
        {
            m_animator.SetTrigger(m_unblockDoorParam);
            m_door.enabled = true;

            OnDoorOpened?.Invoke();
        }
    }
}
