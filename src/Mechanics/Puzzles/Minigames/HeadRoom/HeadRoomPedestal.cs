/*
 * Pedestal area that shows and hides a tongue through Animator triggers. Awake resolves the tongue
 * Animator and applies the speed. ActivateTongue fires Appear and clears TongueRetracted, while
 * DeactivateTongue fires Disappear and sets RetractingTongue. Nothing here sets TongueRetracted
 * back or clears RetractingTongue; only the public setters can.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public class HeadRoomPedestal : ItemsInArea
    {
        [SerializeField] private GameObject m_locationPivotPoint;
        [SerializeField] private GameObject m_tongue;
        [SerializeField] private Animator m_tongueAnimator;
        [SerializeField] private float m_tongueAnimationSpeed;

        /// <summary>
        /// Hashed once per instance so the trigger calls skip string lookups.
        /// </summary>
        readonly int c_appearAnimationParameter = Animator.StringToHash("Appear");
        readonly int c_disappearAnimationParameter = Animator.StringToHash("Disappear");

        bool m_tongueRetracted = true;
        bool m_retractingTongue = false;

        public bool TongueRetracted { get => m_tongueRetracted; set => m_tongueRetracted = value; }
        public bool RetractingTongue { get => m_retractingTongue; set => m_retractingTongue = value; }
        public GameObject LocationPivotPoint { get => m_locationPivotPoint; set => m_locationPivotPoint = value; }

        protected void Awake()
        {
            if (!m_tongueAnimator) m_tongueAnimator = m_tongue.GetComponent<Animator>();
            // A speed of 0, the value when the field is unset, freezes the tongue animation.
            m_tongueAnimator.speed = m_tongueAnimationSpeed;
        }

        public void ActivateTongue()
        {
            m_tongueAnimator.SetTrigger(c_appearAnimationParameter);
            m_tongueRetracted = false;
        }

        public void DeactivateTongue()
        {
            m_retractingTongue = true;
            m_tongueAnimator.SetTrigger(c_disappearAnimationParameter);
        }
    }
}
