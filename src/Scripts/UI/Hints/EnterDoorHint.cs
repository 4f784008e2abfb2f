/*
 * Shows a hint when the player walks into its trigger and completes it when the player enters any
 * door. The door handler is subscribed in Start, so Player.CurrentPlayer must already exist by
 * then.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    public class EnterDoorHint : HintObject
    {
        private Action<Door> m_conditionHandler;

        private void Start()
        {
            m_conditionHandler = (x) =>
            {
                ConditionDone();
            };
            Player.CurrentPlayer.Actions.OnEnterDoor += m_conditionHandler;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            
            if (Player.CurrentPlayer == null)
            {
                return;
            }
            Player.CurrentPlayer.Actions.OnEnterDoor -= m_conditionHandler;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player") && HintManager.Instance.IsUnusedHint(HintName))
            {
                ConditionMet();
            }
        }

        /// <summary>
        /// Unsubscribes before the base call so that a later door entry cannot complete the hint a
        /// second time.
        /// </summary>
        protected override void ConditionDone()
        {
            Player.CurrentPlayer.Actions.OnEnterDoor -= m_conditionHandler;
            base.ConditionDone();
        }
    }
}
