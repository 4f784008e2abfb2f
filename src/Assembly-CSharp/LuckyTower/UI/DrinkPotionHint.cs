/*
 * Runs a tutorial hint for drinking a potion. It shows when the player picks up or switches to a
 * PuzzlePotion whose status effect isn't None, and it completes when the player drinks. Dropping
 * the potion or switching to something else hides the hint again without completing it. While the
 * hint is shown with m_freezeGame set, it locks most player input so drinking is what is left to
 * do. Every exit path restores input.
 */
using System;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Rendering;

namespace LuckyTower.UI
{
    public class DrinkPotionHint : HintObject
    {
        private PickupItem m_itemInHand;
        private Action drinkAction, pickupAction;
        private Action<bool> dropAction;
        
        // Start is called before the first frame update
        void Start()
        {
            drinkAction = (() => Equipping());
            pickupAction = (() => PickingUp());
            dropAction = (_ => Dropping(_));
            // Only OnPickup is hooked at start; the drop, switch and drink handlers are added once
            // a qualifying potion is held.
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        
        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (Player.CurrentPlayer != null)
            {
                Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
                Player.CurrentPlayer.Actions.OnDrink -= drinkAction;
                Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
            }
            
            if (m_itemInHand != null)
            {
                m_itemInHand.OnDropEvent -= dropAction;
            }

            m_itemInHand = null;
        }


        private void PickingUp()
        {
            // The hint shows only for a potion with a real status effect; a potion whose effect is
            // None does not count.
            if (!Triggered && Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Potion &&
                Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<Potions.PuzzlePotion>().PotionStatusEffect !=
                Status.None)
            {
                m_itemInHand = Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<PickupItem>();
                m_itemInHand.OnDropEvent += dropAction;
                // Switching hands reruns PickingUp. That call takes the else branch and hides the
                // hint when the new item is not a qualifying potion.
                Player.CurrentPlayer.Actions.OnSwitchHands += pickupAction;
                Player.CurrentPlayer.Actions.OnDrink += drinkAction;
                ConditionMet();
                // Input is locked only if ConditionMet actually left the hint active.
                if (Triggered)
                {
                    if (m_freezeGame)
                        AllowInput(false);
                }
            }
            else if(Triggered)
            {
                if (Player.CurrentPlayer.Stats.CurrentWeaponType != WeaponType.Potion ||
                    Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<Potions.PuzzlePotion>().PotionStatusEffect ==
                    Status.None)
                {
                    // The hint hides but OnPickup and OnSwitchHands stay hooked, so holding a
                    // qualifying potion again can show it again.
                    m_itemInHand.OnDropEvent -= dropAction;
                    m_itemInHand = null; 
                    Player.CurrentPlayer.Actions.OnDrink -= drinkAction;
                    AllowInput(true);
                    ConditionNot();
                }
            }
        }
        
        private void Dropping(Boolean force)
        {
            if (!Triggered) return;
            
            m_itemInHand.OnDropEvent -= dropAction;
            m_itemInHand = null; 
            Player.CurrentPlayer.Actions.OnDrink -= drinkAction;
            // Dropping also removes the OnSwitchHands hook, while OnPickup stays so a later pickup
            // can show the hint again.
            Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
            AllowInput(true);
            ConditionNot();

        }
        
        private void Equipping()
        {
            if (!Triggered) return;
            
            // Drinking completes the hint, so the player action hooks are removed and input is
            // restored.
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnDrink -= drinkAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= pickupAction;
            AllowInput(true);
            ConditionDone();
        }
        /// <summary>
        /// Toggles attacking, doors, dropping, jumping, picking up, swapping, throwing and walking,
        /// then calls UpdateInput to apply the flags. Drinking is not among the flags, so it stays
        /// available while input is locked.
        /// </summary>
        public override void AllowInput(bool allow)
        {
            if (!allow)
            {
                DebugX.LogWarning("Hint " + name + " disallowes Input!", DebugX.Team.All, null);
            }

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
