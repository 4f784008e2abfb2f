/*
 * A potion that gives a character the Transform status for m_effectTime, setting its status in
 * Start after the base setup, and skips the effect in the Village.
 */
using LuckyTower.CharacterSystem;

namespace LuckyTower.Potions
{
	public class TransformationPotion : PuzzlePotion
	{
		protected override void Start()
		{
			base.Start();
			PotionStatusEffect = Status.Transform;
		}

		protected override void PotionEffect(Character character)
		{
			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				return;
			}
			character.StatusEffects.AddStatusEffect(Status.Transform, m_effectTime);
		}
	}
}
