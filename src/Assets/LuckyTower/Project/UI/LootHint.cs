/*
 * Explains looting whenever the player picks up a living NPC or an unlooted enemy as a weapon. A
 * pickup shows the hint and starts listening for a loot action; a freezing hint also locks most
 * input. Looting restores input, unsubscribes both actions and completes the hint.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.UI
{
    /// <summary>
    /// Explains player that enemies, NPCs and containers should be looted
    /// </summary>
    public class LootHint : HintObject
    {
        /// <summary>
        /// Stored so the same instances can be unsubscribed.
        /// </summary>
        private System.Action pickupAction;
        private System.Action lootAction;


        private void Start()
        {
            pickupAction = new(() => { PickingUp(); });
            lootAction = new(() => { Looting(); });

            // Start needs Player.CurrentPlayer; only pickups are watched until a qualifying one
            // occurs.
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnLoot -= lootAction;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
        }

        /// <summary>
        /// Other weapon types, such as gold sacks, are ignored.
        /// </summary>
        private void PickingUp()
        {
            //If the weapon is npc or goblin, add looting event. Else remove looting event
            if ((Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.NPC && Player.CurrentPlayer.Stats.CurrentWeapon.IsAlive) ||
                (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Enemy && !Player.CurrentPlayer.Stats.CurrentWeapon.GetComponentInChildren<DropItem>().Looted)) //Golden sacks should be handled by another hint type 
            {
                // Subscribed even when ConditionMet rejects the hint, so a later loot still runs
                // Looting, which only acts while Triggered.
                Player.CurrentPlayer.Actions.OnLoot += lootAction;
                ConditionMet();
                // Input is locked only when ConditionMet accepted the hint and it freezes the
                // game.
                if (Triggered && m_freezeGame)
                {
                    AllowInput(false);
                }
            }
        }

        /// <summary>
        /// Invoked by OnLoot; completes the hint only while it is showing.
        /// </summary>
        private void Looting()
        {
            if (Triggered)
            {
                Player.CurrentPlayer.Actions.OnLoot -= lootAction;
                Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
                // Gives input back before finishing, because the hint locked it on pickup.
                AllowInput(true);
                ConditionDone();
            }
        }

        public override void AllowInput(bool allow)
        {
            // Skipped when looting is disabled and this is not the hint HintManager is showing.
            if (!Player.CurrentPlayer.Stats.CommandPattern.CanLoot && HintManager.Instance.CurrentHint != this)
                return;

            if (!allow)
                DebugX.LogWarning("Hint " + this.name + " disallowes Input!", DebugX.Team.All);

            // Every command except looting is toggled, so while locked the player can only loot.
            Player.CurrentPlayer.Stats.CommandPattern.CanAttack = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanEnterDoor = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanDrop = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJumpDown = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanJump = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanPickUp = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanSwapItems = allow;
            Player.CurrentPlayer.Stats.CommandPattern.CanThrow = allow;
            Player.CurrentPlayer.Stats.AllowWalk = allow;
            // Pushes the changed flags to the player's input.
            Player.CurrentPlayer.Utilities.UpdateInput();
        }
    }
}
