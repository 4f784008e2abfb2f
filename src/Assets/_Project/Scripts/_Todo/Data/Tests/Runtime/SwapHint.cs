/*
 * Watches the current player until they hold a weapon and also have an item in the second hand,
 * then waits for a hand switch to finish the hint. Start subscribes only to OnPickup. PickingUp
 * adds the drop, switch-hands, equip and eat listeners once that state holds, and may lock input.
 * Dropping and Swapping remove those listeners again. Swapping also removes the pickup listener
 * and calls ConditionDone, so no later pickup can re-arm the hint. Dropping keeps it and calls
 * ConditionNot, so a new pickup can arm it again.
 */
using System;

using LuckyTower.CharacterSystem;

namespace LuckyTower.UI
{
    public class SwapHint : HintObject
    {
        /// <summary>
        /// Pickup component of the main-hand weapon while the hint is armed, and null otherwise.
        /// dropAction is subscribed to its OnDropEvent, so this reference is needed to unsubscribe
        /// later.
        /// </summary>
        private PickupItem m_itemInHand;
        /// <summary>
        /// The handlers are stored as fields so that the same delegate instance is passed to both
        /// += and -=. A fresh lambda would not match the one already subscribed, and removing it
        /// would do nothing.
        /// </summary>
        private Action pickupAction;
        private Action swapAction;
        private Action equipAction;
        private Action<bool> dropAction;

        // Start is called before the first frame update
        void Start()
        {
            // In attract mode the hint does not freeze play, so the input lock in PickingUp is
            // skipped.
            if (GameManager.Instance.AttractMode)
                m_freezeGame = false;
            swapAction = () => Swapping();
            pickupAction = () => PickingUp();
            // Equipping and eating both run the pickup check again, because either one can change
            // what the player holds.
            equipAction = () => PickingUp();
            dropAction = (x) => Dropping(x);

            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            // The drop listener is on the item rather than the player, so it is removed before the
            // player null check.
            if (m_itemInHand != null)
                m_itemInHand.OnDropEvent -= dropAction;
            m_itemInHand = null;

            // With no current player there are no player events to unsubscribe from.
            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
            Player.CurrentPlayer.Actions.OnEat -= equipAction;
        }

        private void PickingUp()
        {
            // Arms only when both hands are in use: something in the second hand and a main-hand
            // weapon of any type other than None.
            if(Player.CurrentPlayer.Stats.ItemInSecondHand != null && Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_itemInHand = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PickupItem>();
                m_itemInHand.OnDropEvent += dropAction;
                Player.CurrentPlayer.Actions.OnSwitchHands += swapAction;
                Player.CurrentPlayer.Actions.OnEquip += equipAction;
                Player.CurrentPlayer.Actions.OnEat += equipAction;
                ConditionMet();

                // Input is locked only when the hint is Triggered and m_freezeGame is set;
                // otherwise the player keeps full control.
                if (Triggered && m_freezeGame)
                {
                    AllowInput(false);
                }
            }
            else if(Triggered)
            {
                // Reached when the two-handed state is lost after the hint triggered. This undoes
                // the arming, unlocks input and reports ConditionNot, but keeps OnPickup so the
                // hint can arm again.
                if(m_itemInHand != null)
                    m_itemInHand.OnDropEvent -= dropAction;
                m_itemInHand = null;
                Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                Player.CurrentPlayer.Actions.OnEat -= equipAction;

                AllowInput(true);

                ConditionNot();
            }
        }

        /// <summary>
        /// Runs when the tracked item is dropped. The bool argument is ignored. The item and player
        /// listeners are removed but OnPickup stays, so a later pickup can re-arm the hint.
        /// </summary>
        private void Dropping(bool placeholder)
        {
            if (m_itemInHand != null)
                m_itemInHand.OnDropEvent -= dropAction;
            m_itemInHand = null;
            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
            Player.CurrentPlayer.Actions.OnEat -= equipAction;
            AllowInput(true);

            ConditionNot();
        }

        /// <summary>
        /// A hand switch completes the hint. Every listener, including OnPickup, is removed before
        /// ConditionDone.
        /// </summary>
        private void Swapping()
        {
            if (m_itemInHand != null)
                m_itemInHand.OnDropEvent -= dropAction;
            m_itemInHand = null;
            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
            Player.CurrentPlayer.Actions.OnEat -= equipAction;
            AllowInput(true);

            ConditionDone();
        }

        public override void AllowInput(bool allow)
        {
            // When item swapping is disabled and a different hint is current, the call does
            // nothing and every flag keeps its value.
            if(!Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems && HintManager.Instance.CurrentHint != this)
                return;

            if (!allow)
                DebugX.LogWarning("Hint " + name + " disallowes Input!", DebugX.Team.All, null);

            // CanSwapItems is never changed here, so the player can still switch hands, and
            // switching hands is the action that completes this hint.
            Player.CurrentPlayer.Stats.CommandPattern.CanAttack = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEnterDoor = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanDrop = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJumpDown = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJump = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanPickUp = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEquip = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanThrow = allow;

            Player.CurrentPlayer.Stats.AllowWalk = allow;

            // Runs after all flags are set, so the player's input is updated once with the
            // complete set.
            Player.CurrentPlayer.Utilities.UpdateInput();
        }
    }
}
