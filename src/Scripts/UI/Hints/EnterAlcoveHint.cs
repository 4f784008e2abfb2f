/*
 * Shows a hint while the player stands in a trigger area and completes it when the player hides
 * there. Entering the trigger hooks a handler onto the player's OnHide event and reports the
 * condition met. Leaving unhooks it and reports the condition no longer met. Once the handler has
 * run, a static flag shared by every instance makes all later enter and exit events do nothing.
 */
using LuckyTower.CharacterSystem;
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    public class EnterAlcoveHint : HintObject
    {
        /// <summary>
        /// Static, so one successful hide switches off this hint for every instance, not only this
        /// one.
        /// </summary>
        private static bool m_triggered;

        private Action conditionHandler;

        private void Start()
        {

            conditionHandler = () =>
            {
                ConditionDone();
                m_triggered = true;
            };

        }


        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            if (Player.CurrentPlayer == null)
            {
                return;
            }
            Player.CurrentPlayer.Actions.OnHide -= conditionHandler;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (m_triggered)
            {
                return;
            }
            if (collision.CompareTag("Player") && HintManager.Instance.IsUnusedHint(HintName))
            {
                Player.CurrentPlayer.Actions.OnHide += conditionHandler;
                ConditionMet();
                GetComponent<DontFlipWithParent>().Object = GetComponentInParent<RoomGeneration.LevelElement>().transform;
                GetComponent<DontFlipWithParent>().UpdateManually();
            }
        }


        private void OnTriggerExit2D(Collider2D collision)
        {
            if (m_triggered)
            {
                return;
            }
            if (collision.CompareTag("Player"))
            {
                Player.CurrentPlayer.Actions.OnHide -= conditionHandler;
                ConditionNot();
            }
        }
    }
}
