/*
 * Arms when the player equips armor or a helmet other than the nude items while both hands are
 * empty and nothing is waiting to be picked up. It finishes on the next unequip. Start listens
 * only to OnEquip. Arming adds the unequip listener, sets m_wouldTrigger and calls ConditionMet.
 * After the hint triggers, a later equip that does not qualify clears m_wouldTrigger again.
 */
using System;

using LuckyTower.CharacterSystem;

namespace LuckyTower.UI
{
    public class UnequipHint : HintObject
    {
        private Action equipAction;
        private Action unequipAction;

        // Start is called before the first frame update
        void Start()
        {
            equipAction = () => Equipping();
            unequipAction = () => Unequipping();

            Player.CurrentPlayer.Actions.OnEquip += equipAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnUnequip -= unequipAction;
            Player.CurrentPlayer.Actions.OnEquip -= equipAction;
        }

        private void Equipping()
        {
            // At least one slot must differ from its nude default. For example, real armor with
            // the nude helmet qualifies.
            if (Player.CurrentPlayer.Stats.CurrentArmor != Player.CurrentPlayer.Stats.NudeArmorItem || Player.CurrentPlayer.Stats.CurrentHelmet != Player.CurrentPlayer.Stats.NudeHelmetItem)
            {
                // Requires both hands to be empty and no pickup to be pending; otherwise the hint
                // waits for another equip.
                if (Player.CurrentPlayer.Stats.ItemInSecondHand == null && Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.None && Player.CurrentPlayer.Stats.ItemToPickUp == null)
                {
                    Player.CurrentPlayer.Actions.OnUnequip += unequipAction;
                    m_wouldTrigger = true;

                    ConditionMet();
                    return;
                }
            }

            // A non-qualifying equip after triggering clears m_wouldTrigger but leaves the unequip
            // listener attached.
            if (Triggered)
                m_wouldTrigger = false;
        }

        private void Unequipping()
        {
            // Unequips before the hint triggers are ignored, and the listener stays attached.
            if (Triggered)
            {
                Player.CurrentPlayer.Actions.OnUnequip -= unequipAction;
                Player.CurrentPlayer.Actions.OnEquip -= equipAction;
                ConditionDone();
            }
        }

        public override void AllowInput(bool allow)
        {
            if (!allow)
                DebugX.LogWarning("Hint " + name + " disallowes Input!", DebugX.Team.All, null);

            // Sets every listed flag, including swapping, with no current-hint guard. CanPickUp is
            // never changed here.
            Player.CurrentPlayer.Stats.CommandPattern.CanAttack = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEnterDoor = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanDrop = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJumpDown = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJump = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEquip = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanThrow = allow;

            Player.CurrentPlayer.Stats.AllowWalk = allow;

            Player.CurrentPlayer.Utilities.UpdateInput();
        }
    }
}
