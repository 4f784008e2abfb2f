/*
 * Turns a carried plant into a timed bomb. Four events all start the ExplosionCounter coroutine:
 * landing after the player drops it, being hit by another item, a character stepping on it, or a
 * moving body striking it. The coroutine marks the plant triggered, then kicks and spins the
 * parent item's rigidbody and waits m_timeBeforeExplosion seconds. If the plant is still held, it
 * forces the player to let go, plays the explosion animation and destroys the item once that
 * animation ends, leaving m_plantRemains behind. Picking the plant up clears m_triggered and turns
 * the damage collider off.
 */
using System.Collections;
using UnityEngine;

namespace LuckyTower.Items
{
    [RequireComponent(typeof(AudioSource))]
    public class TrapItemExplosivePlant : SpecialItem
    {

        /// <summary>
        /// Parameter names are hashed once per instance, and m_animationParameters is searched with
        /// the same int, so it must hold hashed names as well.
        /// </summary>
        private int m_triggerParam = Animator.StringToHash("trigger");
        private int m_explosionParam = Animator.StringToHash("explosion");

        [SerializeField]
        private Collider2D m_damageCollider;
        [SerializeField]
        private DamageOnTouch m_damageOnTouch;
        [SerializeField]
        private Vector2 m_impulseStrength = Vector2.one;
        [SerializeField]
        private float m_torqueStrength = 3f;
        [SerializeField, Header("Explosive Plant Exclusives")]
        private float m_timeBeforeExplosion;
        [SerializeField]
        private GameObject m_plantRemains;
        protected override void Start()
        {
            base.Start();
            // The animator is searched from this object upward, so it may sit on the parent item;
            // ExplosionCounter relies on it being found here.
            m_animator = GetComponentInParent<Animator>();
        }

        protected override void HitGround()
        {
            base.HitGround();

            // Only a drop by the player arms the plant on landing, and a plant that is already
            // counting down is not restarted.
            if (!m_triggered && m_parentItem.DroppedByPlayer)
            {
                StartCoroutine(ExplosionCounter());
            }
        }

        protected override void Drop(bool addRandomVector)
        {
            base.Drop(addRandomVector);
            m_collider.enabled = true;
        }
        protected override void Pickup()
        {
            base.Pickup();
            // Clearing m_triggered lets a plant that was set off be triggered again; a countdown
            // already running is not stopped by this.
            m_triggered = false;
            m_parentItem.ShowOutline = true;
            m_damageCollider.enabled = false;
        }
        protected override void GetHit(PickupItem hitFrom)
        {
            // Another item hitting the plant only arms it when the animator defines the trigger
            // parameter; this impulse comes on top of the one ExplosionCounter applies.
            if (!m_triggered && m_animationParameters.Contains(m_triggerParam))
            {
                m_parentItem.Rigidbody.AddForce(m_impulseStrength, ForceMode2D.Impulse);
                StartCoroutine(ExplosionCounter());
            }
        }
        protected override void Trigger(CharacterSystem.Character character)
        {

            // A player sets it off only once it rests on the ground and is no longer flagged as
            // just dropped; any other character type starts the countdown at once.
            if (m_triggered) return;
            if (character.Stats.CharacterType == CharacterSystem.CharacterTypes.Player)
            {
                if (m_justDropped || !m_onGround)
                    return;
            }
            StartCoroutine(ExplosionCounter());
        }

        protected override void Trigger(GameObject collisionObject)
        {
            // Children are searched for the rigidbody first, then parents.
            var rb = collisionObject.GetComponentInChildren<Rigidbody2D>() ?? collisionObject.GetComponentInParent<Rigidbody2D>();
            if (rb == null)
                return;
            // A body at rest does not set the plant off; only one that is moving when it touches
            // does.
            if (m_triggered || (collisionObject != null && rb != null && rb.velocity == Vector2.zero))
            {
                return;
            }

            // The colliding body's velocity is replaced by the fixed m_impulseStrength push, so
            // whatever struck the plant is knocked away.
            rb.velocity = Vector2.zero;
            rb.AddForce(m_impulseStrength, ForceMode2D.Impulse);

            StartCoroutine(ExplosionCounter());
        }

        IEnumerator ExplosionCounter()
        {
            if (m_animationParameters.Contains(m_triggerParam))
            {
                m_animator.SetTrigger(m_triggerParam);
            }
            // The outline is hidden and m_triggered is set before the wait, so the m_triggered
            // checks in every trigger path reject repeats for the whole countdown.
            m_parentItem.ShowOutline = false;
            m_triggered = true;
            m_parentItem.Rigidbody.velocity = Vector2.zero;
            // Half of m_impulseStrength: with the default (1,1), the plant gets a (0.5,0.5)
            // impulse plus m_torqueStrength of spin.
            m_parentItem.Rigidbody.AddForce(new Vector2(m_impulseStrength.x * 0.5f, m_impulseStrength.y * 0.5f), ForceMode2D.Impulse);
            m_parentItem.Rigidbody.AddTorque(m_torqueStrength);
            yield return new WaitForSeconds(m_timeBeforeExplosion);
            // If the fuse ends while the plant is held, the player drops it from whichever hand
            // holds it before it explodes.
            if (m_inHand)
            {
                if (GameManager.Instance.Player.Stats.WeaponItem == m_parentItem)
                {
                    GameManager.Instance.Player.Actions.DropItem();
                }
                else if (GameManager.Instance.Player.Stats.ItemInSecondHand == m_parentItem)
                {
                    GameManager.Instance.Player.Actions.DropItemInBackHand(true);
                }
            }
            m_animator.SetBool(m_explosionParam, true);
            // Waits one frame so the animator has entered the explosion state before its length is
            // read on layer 0.
            yield return null;
            yield return new WaitForSeconds(m_animator.GetCurrentAnimatorStateInfo(0).length);
            DestroyPlant();

        }
        public void DestroyPlant()
        {
            // The remains are activated and unparented before the item is destroyed, because
            // destroying the PickupItem's GameObject would take its children with it.
            m_plantRemains.SetActive(true);
            m_plantRemains.transform.SetParent(null);
            Destroy(GetComponentInParent<PickupItem>().gameObject);
        }

    }
}
