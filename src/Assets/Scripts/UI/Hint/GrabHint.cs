/*
 * Drives the basic pickup hint. Each frame it calls ConditionMet while the player can pick up any
 * item other than a TreasureChest. Once the hint is triggered and nothing is in reach, it
 * schedules ConditionNot one frame later through a coroutine. A pickup while the hint is triggered
 * unsubscribes from OnPickup, stops the stored ConditionNot routine if one is pending, and calls
 * ConditionDone.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using System;

namespace LuckyTower.UI
{
    public class GrabHint : HintObject
    {
        private Action pickupAction;
        private Coroutine m_conditionNotRoutine;

        // Used to initialize
        private void Start()
        {
            pickupAction = () => PickingUp();
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
        }

        // Update Per Frame
        protected override void Update()
        {
            base.Update();

            if(Player.CurrentPlayer == null) return;
            
            if (Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.GetComponent<TreasureChest>() == null)
            {
                // The absolute value makes the offset the same on either side, e.g. item x=5 and
                // player x=3, or the reverse, both give 2.
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
                return;
            }

            if (Triggered && Player.CurrentPlayer.Stats.ItemToPickUp == null) {
                // The one-frame delay gives PickingUp a chance to stop this routine before
                // ConditionNot runs.
                m_conditionNotRoutine = StartCoroutine(UtilityFunctions.WaitFrames(1, () =>
                {
                    ConditionNot();
                    m_conditionNotRoutine = null;
                }));
            }
        }
        
        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if(Player.CurrentPlayer == null) return;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
        }

        
        private void PickingUp()
        {
            if(Triggered)
            {
                Player.CurrentPlayer.Actions.OnPickup -= pickupAction;

                if (m_conditionNotRoutine != null) StopCoroutine(m_conditionNotRoutine);
                ConditionDone();
            }
        }
    }
}
