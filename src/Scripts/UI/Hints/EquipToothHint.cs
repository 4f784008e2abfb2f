/*
 * Shows a hint when the player holds a tooth and completes it on the player's equip event. Each
 * pickup or hand switch reruns PickingUp, which rebinds the drop, hand-switch and equip handlers
 * to the held tooth and may freeze other input. A drop unhooks them, restores input and withdraws
 * the hint. Completion removes every handler and forgets the tooth, so a later pickup cannot show
 * the hint again.
 */
using LuckyTower.CharacterSystem;
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    public class EquipToothHint : HintObject
    {
        private PickupItem m_itemInHand;

        private Action equipAction;
        private Action pickupAction;
        private Action<bool> dropAction;


        private void Start()
        {
            equipAction = () =>
            {
                Equipping();
            };
            pickupAction = () =>
            {
                PickingUp();
            };
            dropAction = (x) =>
            {
                Dropping(x);
            };

            // Only the pickup event is hooked up front; the rest are attached once a tooth is
            // actually held.
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_itemInHand != null)
            {
                m_itemInHand.OnDropEvent -= dropAction;
            }
            m_itemInHand = null;

            if (Player.CurrentPlayer == null)
            {
                return;
            }
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;


        }

        private void PickingUp()
        {
            if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Tooth)
            {
                // Removes the drop handler from a previously tracked item before the new tooth
                // replaces it, so dropping the old item cannot reset the hint.
                if (m_itemInHand != null)
                {
                    m_itemInHand.OnDropEvent -= dropAction;
                }
                m_itemInHand = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PickupItem>();
                m_itemInHand.OnDropEvent += dropAction;
                // Removing before adding keeps a single subscription, because this branch can run
                // many times.
                Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
                Player.CurrentPlayer.Actions.OnSwitchHands += pickupAction;
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                Player.CurrentPlayer.Actions.OnEquip += equipAction;
                ConditionMet();
                // Input is frozen only when Triggered holds after ConditionMet and m_freezeGame is
                // set.
                if (Triggered && m_freezeGame)
                {
                    AllowInput(false);
                }
            }
            else if (Triggered)
            {
                // Switching to something other than a tooth keeps the drop and hand-switch
                // handlers, so switching back reruns the tooth branch.
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                AllowInput(true);
                ConditionNot();
            }
        }

        /// <summary>
        /// Ignores the force flag; any drop while the hint is triggered resets it.
        /// </summary>
        private void Dropping(bool force)
        {
            if (Triggered)
            {
                m_itemInHand.OnDropEvent -= dropAction;
                m_itemInHand = null;
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
                AllowInput(true);
                ConditionNot();
            }
        }

        private void Equipping()
        {
            if (Triggered)
            {
                // Every handler is removed here, so nothing can rerun the hint after it completes.
                m_itemInHand.OnDropEvent -= dropAction;
                m_itemInHand = null;
                Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
                AllowInput(true);
                ConditionDone();
            }
        }

        public override void AllowInput(bool allow)
        {
            // While CanEquip is false and another hint is current, the input flags are left to
            // that hint.
            if (!Player.CurrentPlayer.Stats.CommandPattern.CanEquip && HintManager.Instance.CurrentHint != this)
            {
                return;
            }
            if (!allow)
            {
                DebugX.LogWarning("Hint " + name + " disallowes Input!");
            }
            // CanEquip is not among the flags changed, so equipping the tooth stays possible while
            // the other listed actions and walking are blocked.
            Player.CurrentPlayer.Stats.CommandPattern.CanAttack = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEnterDoor = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanDrop = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJumpDown = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJump = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanPickUp = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanThrow = allow;
            Player.CurrentPlayer.Stats.AllowWalk = allow;
            Player.CurrentPlayer.Utilities.UpdateInput();
        }
    }
}
