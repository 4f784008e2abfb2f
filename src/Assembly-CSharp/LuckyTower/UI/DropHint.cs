/*
 * Runs a tutorial hint for dropping an item. Update shows it whenever the player holds something
 * in either hand and has no item nearby to pick up, and hides it when that stops being true. Each
 * pickup points the drop listener at the newly held weapon's PickupItem. The first drop while the
 * hint is shown completes it and sets m_done, which stops Update from reopening it. Eating or
 * equipping clears the tracked item and hides the hint.
 */
using System;
using LuckyTower.CharacterSystem;
using LuckyTower.Potions;
using UnityEngine;

namespace LuckyTower.UI
{
    public class DropHint : HintObject
    {
        private PickupItem m_itemToDrop;
        private Action pickupAction;
        public Action equipAction;
        private Action<bool> dropAction;
        /// <summary>
        /// Set once the drop has happened; from then on Update no longer evaluates the show and
        /// hide conditions.
        /// </summary>
        private bool m_done;

        // Start is called before the first frame update
        void Start()
        {
            pickupAction = (() => PickingUp());
            equipAction = (() => Equipping());
            dropAction = (_ => Dropping(_));
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
            Player.CurrentPlayer.Actions.OnEat += equipAction;
            Player.CurrentPlayer.Actions.OnEquip += equipAction;
        }

        protected override void Update()
        {
            base.Update();
            if (m_done)
                return;
            if (Player.CurrentPlayer == null)
                return;
            // Example: a player holding a sword with no item nearby gets the hint, but not while
            // standing next to something to pick up.
            if(!Triggered && Player.CurrentPlayer.Stats.ItemToPickUp == null)
            {
                if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None ||
                     Player.CurrentPlayer.Stats.ItemInSecondHand != null)
                {
                    ConditionMet();
                    return;
                }
            }
            if (Triggered)
            {
                // && binds tighter than ||, so the hint hides when an item is nearby, or when both
                // hands are empty.
                if (Player.CurrentPlayer.Stats.ItemToPickUp != null || Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.None &&
                    Player.CurrentPlayer.Stats.ItemInSecondHand == null)
                {
                    ConditionNot();
                }
            }
            
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_itemToDrop != null)
            {
                m_itemToDrop.OnDropEvent -= dropAction;
            }

            m_itemToDrop = null;

            if(Player.CurrentPlayer == null){return;}

            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnEat -= equipAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
        }

        private void PickingUp()
        {
            // The previous item is unhooked first so that dropping it later does not complete the
            // hint.
            if (m_itemToDrop != null)
            {
                m_itemToDrop.OnDropEvent -= dropAction;
            }
            // CurrentWeapon is read after the pickup event, so the hook follows the item now in
            // the main hand.
            m_itemToDrop = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PickupItem>();
            m_itemToDrop.OnDropEvent += dropAction;
        }

        private void Dropping(bool placeHolder)
        {
            // A drop while the hint is hidden does nothing, and the tracked item stays hooked.
            if (!Triggered) return;
            
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnEat -= equipAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;

            m_itemToDrop.OnDropEvent -= dropAction;
            m_itemToDrop = null;
            m_done = true;
            ConditionDone();
        }
        private void Equipping()
        {
            if (m_itemToDrop != null)
            {

                m_itemToDrop.OnDropEvent -= dropAction;
            }
            m_itemToDrop = null;
            // The item was eaten or equipped rather than dropped, so the hint hides and waits for
            // the next pickup to retarget.
            ConditionNot();
        }
    }
}
