/*
 * Shows the movement hint as soon as it starts and completes it on the first non-zero horizontal
 * input.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.UI
{
    /// <summary>
    /// The hint that triggers at the beginning of the game and explains how to move
    /// </summary>
    public class MoveHint : HintObject
    {
        private void Start()
        {
            ConditionMet();
        }

        /// <summary>
        /// Replaces the base Update entirely, so this hint has no skip button and never flips.
        /// </summary>
        protected override void Update()
        {
            if (Player.CurrentPlayer.Stats.CommandPattern.GetHorizontalAxis() != 0)
                ConditionDone();
        }
    }
}
