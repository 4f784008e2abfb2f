/*
 * A Unity component for a trap door that opens once triggered. On opening it sets the animator's
 * open flag and, depending on its kind, either turns itself into a hideout or swaps its knob
 * objects. PlayAnimation sets the open flag, and OnEnable reads it later to show the final opened
 * look directly instead of replaying the opening.
 */
using UnityEngine;
using static UtilityFunctions;

namespace LuckyTower.RoomGeneration
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Animator))]
    public class TrapFakeDoor : MonoBehaviour
    {
        [SerializeField] private FakeDoorType doorType;
        [SerializeField] private GameObject m_tint;
        [Space]
        [SerializeField] private GameObject[] m_baseKnobs;
        [SerializeField] private GameObject m_openedKnob;

        /// <summary>
        /// Set only by PlayAnimation and never cleared here, so a re-enabled door stays open.
        /// </summary>
        protected bool m_open;
        protected string m_animatorParameter = "Open";
        protected string m_doorOpenIdle = "broomDoor_openIdle";
        protected string m_cardboardFallen = "CardBoardDoor_fallen";
        protected Animator m_animator;

        public FakeDoorType DoorType => doorType;

        protected virtual void OnEnable()
        {
            // PlayAnimation uses the animator cached here, so OnEnable must have run first.
            if (!m_animator)
            {
                m_animator = GetComponent<Animator>();
            }

            if (m_open)
            {
                if (doorType == FakeDoorType.Broom)
                {
                    m_animator.Play(m_doorOpenIdle);
                }
                else if (doorType == FakeDoorType.Cardboard)
                {
                    m_animator.Play(m_cardboardFallen);
                }
                else if (doorType == FakeDoorType.IronMaiden || doorType == FakeDoorType.Toilet)
                {
                    foreach (GameObject knob in m_baseKnobs)
                    {
                        knob.SetActive(false);
                    }

                    m_openedKnob.SetActive(true);

                    // The length check keeps index 0 from throwing when no base knobs are
                    // assigned.
                    if (m_baseKnobs.Length > 0 && TryGetComponentInParent(m_baseKnobs[0], out EnableRandomObject eo))
                    {
                        Destroy(eo);
                    }
                }
            }
        }
        public virtual void AnimationEvent()
        {

        }

        public virtual void ResetDoor()
        {

        }

        public virtual void PlayAnimation()
        {
            m_open = true;
            m_animator.SetBool(m_animatorParameter, m_open);

            if (doorType == FakeDoorType.Broom)
            {
                // Needs a BoxCollider2D on the object, since the required Collider2D alone does
                // not ensure that type.
                int layer = LayerMask.NameToLayer("NoCollision");
                gameObject.layer = layer;
                GetComponent<BoxCollider2D>().isTrigger = false;
                gameObject.tag = "HideOut";

                m_tint.SetActive(true);
            }
            else if (doorType == FakeDoorType.IronMaiden || doorType == FakeDoorType.Toilet)
            {
                // This is the same knob swap that OnEnable repeats when the door is enabled again
                // while open.
                foreach (GameObject knob in m_baseKnobs)
                {
                    knob.SetActive(false);
                }

                m_openedKnob.SetActive(true);
            }
        }
    }
}
