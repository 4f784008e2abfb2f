/*
 * A potion that kills characters. Start marks it as a Kill potion and, in the Village scene, makes
 * the carried item deal only light, typeless damage; the character effect does nothing there.
 */
using LuckyTower;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Potions
{
	public class DeathPotion : PuzzlePotion
	{
		protected override void Start()
		{
			base.Start();
			PotionStatusEffect = Status.Kill;

			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				m_parentItem.Damage = Weapon.DamageSteps.Light;
				m_parentItem.ThrowDamage = Weapon.DamageSteps.Light;
				m_parentItem.Knockback = Weapon.KnockbackStrength.Light;

				m_parentItem.ItemWeapon.DamageType = DamageOnTouch.DamageTypes.None;
				m_parentItem.ItemWeapon.DamageCaused = Weapon.DamageSteps.Light;
				m_parentItem.ItemWeapon.ThrowDamage = Weapon.DamageSteps.Light;
			}
		}

		protected override void PotionEffect(Character character)
		{
			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				return;
			}

			if(TryGetComponent<LuckyTower.Combat.IDamageSource>(out IDamageSource source))
			{
				character.Stats.LastDamageSource = source;
			}

			// Blob enemies are destroyed outright instead of damaged. Every other character gets
			// an Instakill hit of 999, with this potion's object as the source.
			if(character.Stats.CharacterType == CharacterTypes.Enemy && character.Stats.EnemyType == LuckyTower.CharacterSystem.CharacterStats.EnemyTypes.Blob)
			{
				Destroy(character.gameObject);
				return;
			}

			character.Actions.GetDamaged(999, 0f, DamageOnTouch.DamageTypes.Instakill, DamageOnTouch.DamageAnimationTypes.Normal, gameObject, true);
		}
	}
}
