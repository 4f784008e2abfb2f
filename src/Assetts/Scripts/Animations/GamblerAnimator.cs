/*
 * Drives the gambler's melee attack and push-back on top of CharacterAnimator. StartAttack waits
 * until the animator leaves the "attack" state, then clears the melee flag and returns the weapon
 * to idle. StartPushBack triggers camera shake and effects, enables the knockback collider, and
 * starts a coroutine that disables it again once the "shield" state ends. StopPushBack disables
 * the collider directly, and ActivateRagdoll turns the animator off.
 */
using LuckyTower.CharacterSystem;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LuckyTower
{
    public class GamblerAnimator : CharacterAnimator
    {
        [Header("Gambler Related")]
        [SerializeField] string m_attackAnimationName;

        /// <summary>
        /// Finds the controller clip whose name equals m_attackAnimationName and returns its length
        /// in seconds; First throws when no clip has that name.
        /// </summary>
        public float GetAttackAnimationDuration()
        {
            return AnimatorComponent.runtimeAnimatorController.animationClips.First(a => a.name == m_attackAnimationName).length;
        }

        public void StartAttack() =>StartCoroutine( WaitForEndOfAttack());

        public void StartPushBack()
        {
            if (Character.Components.PushKnockbackArea != null)
            {
                CameraManager.Instance.AddCameraShake(Character.Stats.PushCamShake);
                // The effect point is computed once and shared by the hit and impact effects, so
                // both appear at the same spot.
                var pushBackMiddle = PushBackMiddle();
                FXManager.Instance.ItemHitFX.PlayHitFXAt(pushBackMiddle,Character);
                FXManager.Instance.ItemImpactFX.PlayImpactFXAt(pushBackMiddle,Character);

                Character.Components.PushKnockbackArea.enabled = true;

                StartCoroutine(WaitForPushbackEnd());
            }

            // The melee flag and the weapon state are reset even when there is no knockback area.
            SetAnimatorParameter("MeleeAttack", false);
            Character.Stats.CurrentWeapon.WeaponState = Weapon.WeaponStates.WeaponIdle;


            // Moves from the collider's position by half its box width toward the facing side,
            // scaled by localScale.x; for example, a size.x of 2 while facing left at scale 1
            // gives an x offset of -1.
            Vector2 PushBackMiddle() =>
             (Vector2)(Character.Components.PushKnockbackArea.transform.position + Vector3.right * ((Character.Components.PushKnockbackArea as BoxCollider2D).size.x / 2) * (Character.Stats.FacingDirection == FacingDirections.right ? 1 : -1) * Character.transform.localScale.x);
        }

        public void StopPushBack()
        {
            if (Character.Components.PushKnockbackArea != null)
            {
                Character.Components.PushKnockbackArea.enabled = false;
            }
        }

        IEnumerator WaitForEndOfAttack()
        {
            yield return new WaitUntil(() => !IsAnimationState("attack", 0));

            SetAnimatorParameter("MeleeAttack", false);

            // Only the start and use states are reset to idle, so any other weapon state set
            // meanwhile is kept.
            if (Character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStart || Character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponUse)
                Character.Stats.CurrentWeapon.WeaponState = Weapon.WeaponStates.WeaponIdle;
        }

        IEnumerator WaitForPushbackEnd()
        {
            // The first frame is skipped, so the shield check begins only after the animator has
            // had a frame to update.
            yield return null;

            yield return new WaitUntil(() => !IsAnimationState("shield", 0));

            Character.Components.PushKnockbackArea.enabled = false;
        }

        public void ActivateRagdoll()
        {
            AnimatorComponent.enabled = false;
        }
    }


}
