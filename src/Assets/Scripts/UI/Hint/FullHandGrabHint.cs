/*
 * Shows a hint while the player is next to a pickup item, already holds an item in the second hand
 * and has a weapon type other than None. It completes the hint the first time a pickup happens
 * while the hint is triggered. Start subscribes to the player's OnPickup event. Update checks the
 * conditions every frame until m_done is set, calling ConditionMet or ConditionNot. PickingUp and
 * RemoveEvents both unsubscribe the same cached delegate.
 */
using System;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.UI
{
    public class FullHandGrabHint : HintObject
    {
        private Action pickupAction;
        private bool m_done;

        // Used to initialize
        private void Start() {
            // Kept in a field so the exact same delegate instance can later be removed from
            // OnPickup.
            pickupAction = () => PickingUp();
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        // Update Per Frame
        protected override void Update() {
            // Once the hint is done, neither the base Update nor the checks below run again.
            if (m_done) return;
            base.Update();

            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null 
                                             && Player.CurrentPlayer.Stats.ItemInSecondHand != null 
                                             && Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
                return;
            }

            if (Triggered && Player.CurrentPlayer.Stats.ItemToPickUp == null) {
                ConditionNot();
                return;
            }
        }

        protected override void RemoveEvents() {
            base.RemoveEvents();
            if(Player.CurrentPlayer == null) return;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
        }
        
        private void PickingUp()
        {
            if(Triggered)
            {
                m_done = true;
                Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
                ConditionDone();
            }
        }
    }
}
