/*
 * Makes a puzzle potion carrying the Anti status whose effect, anywhere but the village scene,
 * clears the affected character's status effects and refills companions' health.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

namespace LuckyTower.Potions
{
	public class AntiPotion : PuzzlePotion
	{
		protected override void Start()
		{
			base.Start();
			PotionStatusEffect = Status.Anti;
		}
		protected override void PotionEffect(Character character)
		{
			if(GameManager.Instance.SceneName == GameData.SceneName.Village)
					return;
			character.StatusEffects.ClearStatusEffects(true);
			if (character.Stats.CharacterType == CharacterTypes.Companion)
			{
				character.Utilities.RefillHealthImmediately();
			}
		}
	}
}
