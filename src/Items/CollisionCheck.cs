/*
 * Passes 2D contacts from layers in m_collisionMask on to a pickup item, an animator trigger and
 * UnityEvents. Start caches whether the attached collider is a trigger. The trigger callbacks act
 * only on trigger colliders, and the collision callbacks only on solid ones. When both a pickup
 * item and an animator are assigned, only the item is called. A solid contact from above by an
 * object whose parent holds a Stomper honks the trap once. Leaving the contact re-arms it.
 */
using LuckyTower;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
    public class CollisionCheck : MonoBehaviour
    {
        [SerializeField]
        private LayerMask m_collisionMask;
        [Header("Item check collision")]
        [SerializeField]
        private PickupItem m_itemToCall;
        [Header("Gameobject ground check")]
        [SerializeField]
        private Animator m_animatorToCall;
        [SerializeField]
        private string m_triggerToTrigger;
        [SerializeField]
        private string m_boolToSet;
        [SerializeField]
        private bool m_resetVelocityOnCollision;
        [SerializeField]
        private TrapItemHonk m_trapItemHonk;
        [SerializeField]
        private LayerMask m_wallMask;
        public OnCollisionEvent OnItemCollisionEvent = new OnCollisionEvent();
        [Space]
        public UnityEvent OnTrigger_Enter;
        public UnityEvent OnTrigger_Exit;
        public UnityEvent OnCollision_Enter;

        private bool m_trigger;
        private bool m_honked;

        private void Start()
        {
            // Read once, so changing isTrigger later at runtime does not switch which callbacks
            // respond.
            m_trigger = GetComponent<Collider2D>().isTrigger;
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (m_trigger && UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer))
            {
                if (m_itemToCall != null)
                    m_itemToCall.CheckCollision(collider);
                else if (m_animatorToCall != null)
                {
                    m_animatorToCall.SetTrigger(m_triggerToTrigger);
                }

                OnTrigger_Enter?.Invoke();
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (m_trigger && UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer))
            {
                OnTrigger_Exit?.Invoke();
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (!m_trigger && UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer))
            {
                Stomper stomper;
                // The other object's position must be higher than this one's, and its parent must
                // carry a Stomper. m_honked keeps a resting stomper from honking again on every
                // new contact.
                if (!m_honked && m_trapItemHonk != null && collision.gameObject.transform.position.y > gameObject.transform.position.y
                    && collision.gameObject.transform.parent && collision.gameObject.transform.parent.TryGetComponent(out stomper))
                {
                    m_honked = true;
                    m_trapItemHonk.HonkForItems();
                    
                }

                if (m_itemToCall != null)
                    m_itemToCall.CheckCollision(collision.collider);
                else if (m_animatorToCall != null)
                {
                    m_animatorToCall.SetTrigger(m_triggerToTrigger);
                }

                if (m_resetVelocityOnCollision)
                {
                    // collision.rigidbody is the other body, so this stops the incoming object
                    // rather than this one.
                    collision.rigidbody.velocity = Vector2.zero;
                }

                // Unlike the trigger path, solid contacts also raise OnItemCollisionEvent with the
                // other collider.
                OnItemCollisionEvent?.Invoke(collision.collider);
                OnCollision_Enter?.Invoke();
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            Stomper stomper;
            // Re-arming ignores the layer mask, so any object whose parent holds a Stomper resets
            // the honk when it leaves.
            if (m_honked && collision.gameObject.transform.parent && collision.gameObject.transform.parent.TryGetComponent(out stomper))
            {
                m_honked = false;
            }

        }

        public void SetBool(bool value)
        {
            // If no animator is assigned, this does nothing.
            m_animatorToCall?.SetBool(m_boolToSet, value);
        }
    }
}
