/*
 * Each frame, shows a hint beside a tooth the player can pick up. The hint completes when the
 * player's OnToothEquip event fires while it is shown. The handler is hooked in Start, so
 * Player.CurrentPlayer must exist then, and it is unhooked on completion or teardown.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using System;

namespace LuckyTower.UI
{
    public class EquipToothFloorHint : HintObject
    {
        private Action equipAction;


        private void Start()
        {

            equipAction = () =>
            {
                Equipping();
            };
            Player.CurrentPlayer.Actions.OnToothEquip += equipAction;
        }

        protected override void Update()
        {
            base.Update();
            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.GetComponent<Tooth>() != null)
            {
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
            }
            else if (Triggered)
            {
                // This check also covers the player being gone, because the outer else runs
                // whenever the first check fails.
                if (Player.CurrentPlayer == null || Player.CurrentPlayer.Stats.ItemToPickUp == null || Player.CurrentPlayer.Stats.ItemToPickUp.GetComponent<Tooth>() == null)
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
            Player.CurrentPlayer.Actions.OnToothEquip -= equipAction;
        }
        private void Equipping()
        {
            // A tooth equip while no hint is shown is ignored, and the subscription stays in
            // place.
            if (Triggered)
            {
                Player.CurrentPlayer.Actions.OnToothEquip -= equipAction;
                ConditionDone();
            }
        }
    }
}
