/*
 * Lets a character hide behind this item and come out again on repeated uses; Monkey is refused.
 * Hiding freezes the animation frame and stops movement. A coroutine restores movement after half
 * a second, but the hidden flag stays set until the next use calls UnHide.
 */
using LuckyTower.CharacterSystem;
using System.Collections;
using UnityEngine;

namespace LuckyTower.Items
{
    public class HideoutSpecialItem : SpecialItem
    {
        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            // Use toggles on the HiddenBehindItem flag, so uses alternate between Hide and UnHide.
            if (!character.Stats.HiddenBehindItem)
            {
                Hide(character);
            }
            else
            {
                UnHide(character);
            }
            return true;
        }

        public void Hide(LuckyTower.CharacterSystem.Character character)
        {
            character.Components.Animator.SetAnimatorParameter("HoldFrame", true);
            character.Stats.AllowMovement = false;
            character.Stats.Direction = Vector2.zero;
            StartCoroutine(AllowMovementAgain(character));
            character.Stats.HiddenBehindItem = true;
        }

        public void UnHide(LuckyTower.CharacterSystem.Character character)
        {
            character.Components.Animator.SetAnimatorParameter("HoldFrame", false);
            character.Stats.AllowMovement = true;
            character.Stats.HiddenBehindItem = false;
        }

        /// <summary>
        /// Runs on this item, so movement stays blocked if the item is disabled or destroyed within
        /// those 0.5 seconds.
        /// </summary>
        IEnumerator AllowMovementAgain(LuckyTower.CharacterSystem.Character c)
        {
            yield return new WaitForSeconds(0.5f);
            c.Stats.AllowMovement = true;
        }
    }
}
