/*
 * Shows a hint when the player holds a gold sack that still has gold, and finishes when that
 * weapon is used. It is withdrawn if the player switches away from a gold weapon, and m_stop turns
 * the per-frame check off for good once the hint is done.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using UnityEngine.Events;

namespace LuckyTower.UI
{
    /// <summary>
    /// Tells the player that a golden sack can be used
    /// </summary>
    public class LootCoinHint : HintObject
    {
        /// <summary>
        /// Set on completion; after that Update only runs the base behaviour.
        /// </summary>
        bool m_stop;

        protected override void Update()
        {
            base.Update();
            if (m_stop)
                return;

            if (Player.CurrentPlayer == null)
            { return; }

            // Expects the gold-type weapon to carry a GoldSack component, which is read without a
            // null check.
            if (!Triggered && Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Gold && Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<GoldSack>().CurrentGold > 0)
            {
                // Listens to the weapon held right now.
                Player.CurrentPlayer.Stats.CurrentWeapon.OnWeaponUse.AddListener(Attacking);
                ConditionMet();
            }
            else if (Triggered && Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.Gold)
            {
                Player.CurrentPlayer.Stats.CurrentWeapon.OnWeaponUse.RemoveListener(Attacking);
                ConditionNot();
            }
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (Player.CurrentPlayer == null)
                return;
            // Requires a current weapon while the player exists.
            Player.CurrentPlayer.Stats.CurrentWeapon.OnWeaponUse.RemoveListener(Attacking);
        }

        /// <summary>
        /// Invoked by the weapon's OnWeaponUse; completes only while the hint is showing.
        /// </summary>
        private void Attacking()
        {
            if (Triggered)
            {
                Player.CurrentPlayer.Stats.CurrentWeapon.OnWeaponUse.RemoveListener(Attacking);
                m_stop = true;
                ConditionDone();
            }
        }
    }
}
