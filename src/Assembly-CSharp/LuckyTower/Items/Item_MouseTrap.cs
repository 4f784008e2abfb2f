/*
 * Runs a spring trap that snaps when a character steps on it, a moving body touches it, or another
 * item hits it. Each path plays the trigger animation, hides the outline, enables the damage
 * collider, kicks and spins the parent rigidbody, then runs DeactivateTrap. DeactivateTrap sets
 * m_triggered and clears it again after 0.5 seconds only when m_reactivateAfterDamage is set.
 * Otherwise the trap stays sprung until Pickup resets it. Every path is ignored while
 * VonWanstHeadManager reports InHead, and only the public DisableDamage turns the damage collider
 * off.
 */
using UnityEngine;
using System.Collections;
using LuckyTower.RoomGeneration;

namespace LuckyTower.Items
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(AudioSource))]
    public class TrapItemMouseTrap : SpecialItem
    {

        private int m_triggerParam = Animator.StringToHash("trigger");

        [SerializeField]
        private Collider2D m_damageCollider;
        [SerializeField]
        private DamageOnTouch m_damageOnTouch;
        [SerializeField]
        private Vector2 m_impulseStrength = Vector2.one;
        [SerializeField]
        private float m_torqueStrength = 3f;
        [SerializeField]
        private bool m_reactivateAfterDamage;

        protected override void Start()
        {
            base.Start();
        }
        protected override void Pickup()
        {
            base.Pickup();
            m_triggered = false;
            m_parentItem.ShowOutline = true;

        }
        protected override void GetHit(PickupItem hitFrom)
        {
            // While InHead is true, hits do nothing to the trap.
            if (VonWanstHeadManager.Instance.InHead)
                return;
            if (!m_triggered && m_animationParameters.Contains(m_triggerParam))
            {
                m_animator.SetTrigger(m_triggerParam);
                m_parentItem.ShowOutline = false;


                // The owner of the weapon item that hit the trap; when hitFrom is null, the
                // current player is taken instead.
                CharacterSystem.Character temp = hitFrom?.ItemWeapon.Owner;
                temp = hitFrom == null ? CharacterSystem.Player.CurrentPlayer : temp;

                // An unarmed player who hits the trap gets snapped instead: the weapon is
                // interrupted, 1 NudeOnly damage is dealt with the trap as source, and the trap is
                // put in the player's hand. This path returns before the damage collider or
                // DeactivateTrap, so m_triggered stays false.
                if (temp != null && temp.Stats.CharacterType == CharacterSystem.CharacterTypes.Player && temp.Stats.CurrentWeaponType == CharacterSystem.WeaponType.None)
                {
                    temp.Stats.CurrentWeapon.WeaponState = Weapon.WeaponStates.WeaponInterrupted;
                    temp.Actions.GetDamaged(1, 0f, DamageOnTouch.DamageTypes.NudeOnly, DamageOnTouch.DamageAnimationTypes.Normal, m_parentItem?.gameObject, true);
                    temp.Actions.PickUp(m_parentItem, false, true);
                    // The interrupted state is set again after PickUp so it applies to whatever
                    // CurrentWeapon is once the pickup is done.
                    temp.Stats.CurrentWeapon.WeaponState = Weapon.WeaponStates.WeaponInterrupted;
                    return;
                }
                m_damageCollider.enabled = true;
                m_parentItem.Rigidbody.AddForce(m_impulseStrength, ForceMode2D.Impulse);
                m_parentItem.Rigidbody.AddTorque(m_torqueStrength);

                StartCoroutine(DeactivateTrap());
            }
        }
        protected override void Trigger(CharacterSystem.Character character)
        {
            if (VonWanstHeadManager.Instance.InHead)
                return;

            if (m_triggered) return;
            if (character.Stats.CharacterType == CharacterSystem.CharacterTypes.Player)
            {
                // A player springs the trap only once it rests on the ground and is not flagged as
                // just dropped; other characters spring it at once.
                if (m_justDropped || !m_onGround)
                    return;
            }
            if (m_animationParameters.Contains(m_triggerParam))
            {
                m_animator.SetTrigger(m_triggerParam);
            }
            m_parentItem.ShowOutline = false;
            m_damageCollider.enabled = true;
            m_parentItem.Rigidbody.AddForce(m_impulseStrength, ForceMode2D.Impulse);
            m_parentItem.Rigidbody.AddTorque(m_torqueStrength);

            StartCoroutine(DeactivateTrap());
        }

        protected override void Trigger(GameObject collisionObject)
        {
            if (VonWanstHeadManager.Instance.InHead)
                return;
            var rb = collisionObject.GetComponentInChildren<Rigidbody2D>() ?? collisionObject.GetComponentInParent<Rigidbody2D>();
            if (rb == null)
                return;
            // Only a body that is moving when it touches sets the trap off.
            if (m_triggered || (collisionObject != null && rb != null && rb.velocity == Vector2.zero))
            {
                return;
            }
            if (m_animationParameters.Contains(m_triggerParam))
            {
                m_animator.SetTrigger(m_triggerParam);
            }
            m_parentItem.ShowOutline = false;
            m_damageCollider.enabled = true;
            m_parentItem.Rigidbody.AddForce(m_impulseStrength, ForceMode2D.Impulse);
            // The colliding body is stopped and given the same m_impulseStrength push that the
            // trap receives.
            rb.velocity = Vector2.zero;
            rb.AddForce(m_impulseStrength, ForceMode2D.Impulse);
            m_parentItem.Rigidbody.AddTorque(m_torqueStrength);

            StartCoroutine(DeactivateTrap());
        }

        public void DisableDamage()
        {
            m_damageCollider.enabled = false;
        }

        IEnumerator DeactivateTrap()
        {
            // The coroutine runs synchronously up to its first yield, so m_triggered is already
            // set when StartCoroutine returns and further snaps are blocked at once.
            m_triggered = true;

            if (m_reactivateAfterDamage)
            {
                // With reactivation on, the trap can snap again half a second later; the damage
                // collider keeps its current state.
                yield return new WaitForSeconds(.5f);

                m_triggered = false;
            }

        }
    }
}
