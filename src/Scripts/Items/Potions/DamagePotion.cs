/*
 * A potion that deals fixed damage instead of a timed status. Characters take m_potionDamage,
 * traps receive the damage status, and pushable weapons in the splash are knocked away with a
 * force scaled by their mass. Start marks the potion as a Damage potion and, in the Village scene,
 * turns the carried item down to light, typeless hits; every effect also returns early there. Use
 * relies on the base drink logic and, for the current player, hooks the explosion FX to their
 * death.
 */
using LuckyTower;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.CharacterSystem;
using UnityEngine;
using static Weapon;

namespace LuckyTower.Potions
{
	public class DamagePotion : PuzzlePotion
	{
		/// <summary>
		/// Health removed per hit, passed as the amount to GetDamaged. Traps get it in the slot
		/// where the base class passes the effect time.
		/// </summary>
		[SerializeField] int m_potionDamage = 4;
		/// <summary>
		/// Knockback factor applied per unit of the weapon's rigidbody mass.
		/// </summary>
		[SerializeField] float m_itemKnockbackMultiplier = 40f;

		protected override void Start()
		{
			base.Start();
			PotionStatusEffect = Status.Damage;

			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				m_parentItem.Damage = DamageSteps.Light;
				m_parentItem.ThrowDamage = DamageSteps.Light;
				m_parentItem.Knockback = Weapon.KnockbackStrength.Light;

				m_parentItem.ItemWeapon.DamageType = DamageOnTouch.DamageTypes.None;
				m_parentItem.ItemWeapon.DamageCaused = DamageSteps.Light;
				m_parentItem.ItemWeapon.ThrowDamage = DamageSteps.Light;
			}
		}

		public override bool Use(Character character)
		{
			if(base.Use(character))
			{
				// Only the current player gets the hook, and only when the FX object exists; the
				// delegate shows the FX once that character dies.
				if(character == Player.CurrentPlayer && character.Components.ExplotionPotionFX != null)
				{
					character.Actions.OnDeath += delegate 
					{
						character.Components.ExplotionPotionFX.SetActive(true);
					};
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		protected override void PotionEffect(Character character)
		{
			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				return;
			}

			if (TryGetComponent<LuckyTower.Combat.IDamageSource>(out IDamageSource source))
			{
				character.Stats.LastDamageSource = source;
			}

			// Invulnerability is cleared before the hit, so the potion damage is applied even to a
			// character that was flagged invulnerable.
			character.Stats.IsInvulnerable = false;
			character.Actions.GetDamaged(m_potionDamage, 0, DamageOnTouch.DamageTypes.Regular, DamageOnTouch.DamageAnimationTypes.Normal, gameObject, true);
		}

		protected override void PotionEffect(Trap trap)
		{
			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				return;
			}

			trap.AddPotionEffect(m_statusEffect, m_potionDamage);
		}
		
		protected override void PotionEffect(Weapon weapon)
		{
			Vector2 PotionAddForce()
			{
				// Example: with mass 2 and multiplier 40, both axes of the heavy knockback are
				// scaled by 80. x is negated when the weapon lies left of the potion, so the push
				// points away from the splash.
				Vector2 knockbackForce = GameManager.Instance.CombatSettings.HeavyKnockbackStrength;
				Vector2 toWeapon = weapon.transform.position - gameObject.transform.position;

				knockbackForce.x *= weapon.Item.Collider.attachedRigidbody.mass * m_itemKnockbackMultiplier;
				knockbackForce.x *= Mathf.Sign(toWeapon.x);
				knockbackForce.y *= weapon.Item.Collider.attachedRigidbody.mass * m_itemKnockbackMultiplier;

				return knockbackForce;
			}

			if (GameManager.Instance.SceneName == GameData.SceneName.Village)
			{
				return;
			}
			
			// Weapons whose item cannot be pushed are left untouched.
			if (weapon.Item.EnableItemPush != true)
			{
				return;
			}

			PotionAddForce();
			// The item is marked as loot and told it was hit by this potion. It is made Dynamic so
			// the force added below actually moves it.
			weapon.Item.DroppedAsLoot = true;
			weapon.Item.OnGetHitEvent?.Invoke(GetComponent<PickupItem>());
			weapon.Item.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
			Vector2 knockback = PotionAddForce();
			DebugX.Log($"{Time.frameCount}: {weapon.Item.ItemName} is getting knockback of {knockback}", DebugX.Team.Braretra);

			weapon.Item.Collider.attachedRigidbody.AddForce(knockback);
		}
	}
}
