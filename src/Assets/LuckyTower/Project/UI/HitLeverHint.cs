/*
 * Shows a hint while a lever tagged "Lever" with a Damagable is among the player's next damage
 * targets. The hint sits level with the lever, at the horizontal distance to it. It finishes when
 * the lever is damaged or destroyed and is withdrawn once no lever is ahead.
 */
using System.Linq;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.UI
{
    /// <summary>
    /// Is called when a lever gets in the way of the player
    /// </summary>
    public class HitLeverHint : HintObject
    {
        /// <summary>
        /// The Damagable found by the TryGetComponent inside the Any predicate; it keeps the last
        /// lever found.
        /// </summary>
        Damagable m_damagableToHit;

        protected override void Update()
        {
            base.Update();

            // Any stops at the first tagged object that has a Damagable, so that lever is the one
            // stored.
            if (LuckyTower.CharacterSystem.Player.CurrentPlayer != null &&
                LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.CheckForNextDamageObject().Any(a => a.CompareTag("Lever") && a.TryGetComponent(out m_damagableToHit)))
            {
                // The absolute distance is used so ConditionMet can mirror it by the player's
                // facing; a lever at x 7 and a player at x 4 give 3.
                m_spriteOffset.x = Mathf.Abs(m_damagableToHit.transform.position.x - Player.CurrentPlayer.transform.position.x);
                // This runs every frame while a lever is ahead; ConditionMet returns early once
                // Triggered, but the height and listeners below are set again each time.
                ConditionMet();
                Vector2 lo = this.gameObject.transform.position;
                lo.y = m_damagableToHit.transform.position.y + m_spriteOffset.y;
                this.gameObject.transform.position = lo;
                m_damagableToHit.DamageEvent.AddListener(HitDamagable);
                m_damagableToHit.DeadEvent.AddListener(HitDamagable);
            }
            else if (Triggered)
            {
                // No lever is ahead any more, so the hint is withdrawn but can come back.
                m_damagableToHit.DamageEvent.RemoveListener(HitDamagable);
                m_damagableToHit.DeadEvent.RemoveListener(HitDamagable);
                ConditionNot();
            }
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_damagableToHit != null)
            {
                m_damagableToHit.DamageEvent.RemoveListener(HitDamagable);
                m_damagableToHit.DeadEvent.RemoveListener(HitDamagable);
            }
        }

        /// <summary>
        /// Invoked by both the damage and death events of the lever; it completes the hint only
        /// while it is showing.
        /// </summary>
        private void HitDamagable()
        {
            if (Triggered)
            {
                m_damagableToHit.DamageEvent.RemoveListener(HitDamagable);
                m_damagableToHit.DeadEvent.RemoveListener(HitDamagable);
                ConditionDone();
            }
        }
    }
}
