/*
 * Gambler enemy. It installs its own action and utilities objects before the base set-up runs.
 * After a set number of hits taken on the player's layer, it becomes invulnerable, waits for the
 * damage animation to end, plays a push and jumps up to 3 units backwards. If something blocks the
 * jump, it stops short and uses the blocked pushback force. The push ends once input is allowed
 * again. Its AI box-casts ahead for its target and attacks when the cooldown has run out.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using LuckyTower.Combat;

namespace LuckyTower.CharacterSystem
{
	public class Gambler : Enemy
	{

		public override void
			Init(bool thisNeedsToBeAVariableHere)
		{
			actions = new GamblerAction(this);
			utilities = new GamblerUtilities(this);
			base.Init(false);

			// The push area ignores the gambler's own pickup collider, so its contact damage does
			// not register on that collider.
			Components.PushKnockbackArea.GetComponent<DamageOnTouch>().IgnoreCollider(Components.PickupCollider);
		}
	}

	public class GamblerAction : CharacterAction
	{
		public
			GamblerAction(Character character): base(character)
		{
			
		}


		public override void
			GetHitReaction()
		{
			CharacterStats stats = m_character.Stats;
			// The counter goes down on every hit, even on other layers, but a push happens only on
			// the player's layer. With OriginalNumberOfHitsBeforePush set to 3, the third hit
			// pushes and the counter is refilled to 3. If the counter has already reached zero on
			// another layer, the next hit on the player's layer pushes.
			if (--stats.CurrentNumberOfHitsBeforePush <= 0 && m_character.Stats.CurrentLayer == LuckyTower.LevelLayers.LayerManager.CurrentPlayerLayer)
			{
				PushBack();
				m_character.Stats.CurrentNumberOfHitsBeforePush = m_character.Stats.OriginalNumberOfHitsBeforePush;
			}
		}
		public void
			JumpAttack()
		{
		}
		public void
			PushBack()
		{
			// A gambler with exactly zero health does not push.
			if (m_character.Stats.Health == 0) return;
			// Stops any running invincibility coroutine before this method sets invulnerability
			// itself.
			if (m_invicibilityRoutine != null)
			{
				m_character.StopCoroutine(m_invicibilityRoutine);
				m_invicibilityRoutine = null;
			}
			m_character.Stats.IsInvulnerable = true;
			m_character.StartCoroutine(WaitForDamageAnimation());
			// Clears the attack cooldown, so the gambler can attack as soon as the push ends.
			m_character.Utilities.CurrentAttackCooldown = 0f;
		}
		public void
			StopPushBack()
		{
			m_character.Components.Animator.SetAnimatorParameter("Push", false);
			m_character.Stats.IsInvulnerable = false;
			// The speed lines are removed one second later rather than at once.
			if (m_character.Components.SpeedLinesInstance != null) Object.Destroy(m_character.Components.SpeedLinesInstance, 1f);
		}
		public bool
			IsGamblerInPushBack()
		{
			// The push counts as active while animator layer 0 is in any of the three push states.
			return m_character.Components.Animator.IsAnimationState("land", 0) || m_character.Components.Animator.IsAnimationState("shield", 0) || m_character.Components.Animator.IsAnimationState("shield_air", 0);
		}

		// Wait for damage animation to finish before performing push back
		private System.Collections.IEnumerator
			WaitForDamageAnimation()
		{
			// Health is checked again after the wait, since the gambler can die while the damage
			// animation plays.
			yield return new WaitUntil(() => { return m_character.Components.Animator.GetAnimationBool("Damaged") == false; });
			if (m_character.Stats.Health > 0)
			{
				m_character.Components.Animator.SetAnimatorTrigger("PushCycle");
				m_character.Components.Animator.SetAnimatorParameter("Push", true);
				m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", false);
				
				// Speed lines are spawned once and parented to the gambler. Later pushes only move
				// the existing instance.
				if (m_character.Components.TeleportSpeedLines != null && m_character.Components.SpeedLinesInstance == null)
				{
					m_character.Components.SpeedLinesInstance = Object.Instantiate(m_character.Components.TeleportSpeedLines, m_character.transform.position + Vector3.up, Quaternion.identity, m_character.transform).gameObject;
					m_character.Components.SpeedLinesInstance.transform.localScale = m_character.transform.localScale;
				}
				else if (m_character.Components.SpeedLinesInstance != null)
				{
					m_character.Components.SpeedLinesInstance.transform.position = m_character.transform.position + Vector3.up;
				}

				var point = (Vector2)m_character.transform.position;
				// With a positive x scale, the direction points away from where the gambler faces.
				// A ground hit within 3 units caps the jump at the hit point and uses the blocked
				// pushback force. Otherwise it jumps the full 3 units with the standard force.
				var hit = Physics2D.Raycast(point + Vector2.up * .2f, Vector2.right * m_character.transform.localScale.x * (m_character.Stats.FacingDirection == FacingDirections.right ? -1 : 1), 3f, m_character.Components.GroundLayer);
				DebugX.DrawRay(point + Vector2.up * .2f, Vector2.right * m_character.transform.localScale.x * (m_character.Stats.FacingDirection == FacingDirections.right ? -1 : 1), 3f, Color.green, 1f);
				if (hit)
				{
					DebugX.Log(string.Format("gambler hits something when jumping to target ({0})", hit.point), DebugX.Team.Braretra, hit.collider);
					point = hit.point;
					m_character.Components.PushKnockbackArea.GetComponent<DamageOnTouch>().DamageCausedKnockbackForce = m_character.Stats.BlockedPushback;
				}
				else
				{
					point = m_character.transform.position + Vector3.right * m_character.transform.localScale.x * (m_character.Stats.FacingDirection == FacingDirections.right ? -1 : 1) * 3f;
					m_character.Components.PushKnockbackArea.GetComponent<DamageOnTouch>().DamageCausedKnockbackForce = m_character.Stats.StandardPushback;
				}

				// The gambler faces the other way for the jump. Once input is allowed again, the
				// callback ends the push and sets the facing back to FacingDirection.
				m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection == FacingDirections.right ? FacingDirections.left : FacingDirections.right;
				m_character.Actions.JumpToPoint(point, m_character.Stats.JumpBackAngle, false);
				UtilityFunctions.WaitUntil(() => { return m_character.Stats.InputAllowed; }, () => {
					StopPushBack();
					m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
				});
			}
		}
	}

	public class GamblerUtilities : CharacterUtilities
	{
		private float
			m_specialAttackCooldown;

		public
			GamblerUtilities(Character character): base(character)
		{

		}


		public override void
			HandleAIAttack()
		{
			// The cooldown keeps counting down even on frames that return early.
			m_attackCooldown -= Time.deltaTime;
			// No attack is tried outside combat or when the next waypoint marks a trap ahead.
			if (CombatManager.ContainsEnemy(m_character) == false || (m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)) return;

			// A 1×1 box is cast from the collider's mid-height in the view direction, over
			// AttackDistance, against the player layer.
			m_attackOffset = m_character.transform.position;
			m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2f;
			m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0f ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);
			bool playerTargeted = false;
			if (m_hit != null && m_hit.Length > 0)
			{
				for (int i = m_hit.Length - 1; i > -1; i--)
				{
					// A hit counts when it is the assigned target or, if there is no target, any
					// player character.
					if (m_hit[i].collider.TryGetComponent(out Character target)
						&& (m_character.Stats.TargetCharacter == target || (m_character.Stats.TargetCharacter == null && target.Stats.CharacterType == CharacterTypes.Player)))
					{
						playerTargeted = true;
						break;
					}
				}
			}
			if (playerTargeted)
			{
				ExtDebug.DrawBoxCast2D(m_attackOffset, Vector2.one, 0f, m_character.Stats.ViewDirection.x > 0f ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, Color.cyan, m_character.Stats.MinimumAttackCooldown);
				if (m_attackCooldown <= 0f)
				{
					// The next attack waits for the minimum cooldown plus the weapon's own
					// cooldown. For example, 0.5 + 1.2 gives 1.7 s. CurrentWeapon must be set.
					m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
					m_character.Actions.Attack();
				}
			}
		}
	}
}
