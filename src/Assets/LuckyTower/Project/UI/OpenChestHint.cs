/*
 * Shows a hint when the player's item to pick up is a treasure chest they can open, meaning it has
 * no lock or the current weapon has a TreasureKey. The hint is placed at the horizontal distance
 * to the chest, is withdrawn when nothing is left to pick up, and completes on the chest's open
 * event, after which m_done stops all further checks.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.UI
{
    /// <summary>
    /// Tells player a treasure chest can be picked up
    /// </summary>
    public class OpenChestHint : HintObject
    {
        /// <summary>
        /// Set on completion; Update then returns before doing anything, base behaviour included.
        /// </summary>
        bool m_done;
        TreasureChest m_chestToOpen;

        protected override void Update()
        {
            if (m_done)
                return;

            if (Player.CurrentPlayer == null)
            { return; }

            // Runs after the player check, so skip and flip handling pause while no player exists.
            base.Update();

            // TryGetComponent stores the chest even when the lock check below fails.
            if (!Triggered && Player.CurrentPlayer.Stats.ItemToPickUp != null &&
                Player.CurrentPlayer.Stats.ItemToPickUp.TryGetComponent(out m_chestToOpen))
            {
                // A locked chest counts only when the held weapon carries a TreasureKey.
                if (!m_chestToOpen.HasLock || Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<TreasureKey>() != null)
                {
                    // The absolute distance lets ConditionMet mirror it by facing, e.g. a chest at
                    // x 5 and a player at x 2 give 3.
                    m_spriteOffset.x = Mathf.Abs(m_chestToOpen.transform.position.x - Player.CurrentPlayer.transform.position.x);
                    ConditionMet();
                    m_chestToOpen.OpenEvent.AddListener(OpenChest);
                }
            }
            // Stepping away from every pickable item withdraws the hint.
            if (Triggered && Player.CurrentPlayer.Stats.ItemToPickUp == null)
            {
                ConditionNot();
            }
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_chestToOpen != null)
            {
                m_chestToOpen.OpenEvent.RemoveListener(OpenChest);
            }
        }

        /// <summary>
        /// Invoked by the chest's OpenEvent; completes only while the hint is showing.
        /// </summary>
        private void OpenChest()
        {
            if (Triggered)
            {
                m_done = true;
                m_chestToOpen.OpenEvent.RemoveListener(OpenChest);
                ConditionDone();
            }
        }
    }
}
