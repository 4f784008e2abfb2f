/*
 * Eating this deals one point of teeth-only damage, so toothless characters, the monkey and the
 * monster can't use it.
 */
using LuckyTower.CharacterSystem;
using System;

namespace LuckyTower.Items
{
    public class HardFoodSpecialItem : SpecialItem
	{
        private Action OnEatAction;
        public override bool Use(Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey || character.CharacterName == LocaDatabase.Characters.Monster || character.Stats.TeethCount <= 0)
            {
                return false;
            }

            // A one-shot handler: it damages once when the eat event fires, then unsubscribes
            // itself.
            OnEatAction = () => { character.Actions.GetDamaged(1, 0.1f, DamageOnTouch.DamageTypes.TeethOnly, DamageOnTouch.DamageAnimationTypes.Normal, null, true); character.Actions.OnEat -= OnEatAction; };
            character.Actions.OnEat += OnEatAction;
            character.Actions.StartEatAnimation();
            return true;
        }
	}
}
