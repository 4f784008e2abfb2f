/*
 * Each frame, shows a hint beside a gold sack the player can pick up. The hint completes when the
 * player's OnAddGold event fires while it is shown. The event is hooked once in Start, so
 * Player.CurrentPlayer must exist then, and it is unhooked on completion or teardown.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    public class EquipGoldSackFloorHint : HintObject
    {
        private Action equipAction;


        private void Start()
        {

            equipAction = () =>
            {
                Equipping();
            };
            Player.CurrentPlayer.Actions.OnAddGold += equipAction;
        }

        protected override void Update()
        {
            base.Update();


            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.GetComponent<GoldSack>() != null)
            {
                // The horizontal distance to the sack is stored unsigned for placing the hint.
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
            }
            else if (Triggered)
            {
                if (Player.CurrentPlayer.Stats.ItemToPickUp == null || Player.CurrentPlayer.Stats.ItemToPickUp.GetComponent<GoldSack>() == null)
                {
                    ConditionNot();
                }
            }
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (Player.CurrentPlayer == null)
            {
                return;
            }
            Player.CurrentPlayer.Actions.OnAddGold -= equipAction;
        }
        private void Equipping()
        {
            // Gold added while no hint is shown is ignored, and the subscription stays in place.
            if (Triggered)
            {
                Player.CurrentPlayer.Actions.OnAddGold -= equipAction;
                ConditionDone();
            }
        }
    }
}
