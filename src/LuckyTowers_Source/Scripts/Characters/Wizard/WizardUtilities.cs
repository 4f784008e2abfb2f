/*
 * Runs the wizard's AI attack with separate melee and ranged cooldowns. It prefers a melee attack
 * when a player is within AttackDistance. Otherwise it casts a weighted random spell at a player
 * within PlayerDetectionRangeLength.
 */
using Rewired;
using UnityEngine;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;

namespace LuckyTower.CharacterSystem
{
    public class WizardUtilities : CharacterUtilities
    {
        public WizardUtilities(Character character) : base(character)
        {
        }

        public override void HandleAIAttack()
        {
            // Both cooldowns tick on every call, even when the method returns early below.
            m_attackCooldown -= Time.deltaTime;
            m_rangeCooldown -= Time.deltaTime;

            // No attack happens unless CombatManager lists this character, or while the next
            // waypoint is a TrapAhead.
            if (!CombatManager.ContainsEnemy(m_character))
                return;

            if (m_character.Stats.Waypoints.Count > 0)
            {
                if (m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)
                    return;
            }

            if (m_rangeCooldown <= 0 || m_attackCooldown <= 0)
            {
                // The 1x1 box cast starts half the collider's height above the character and
                // points the way it faces.
                m_attackOffset = m_character.transform.position;
                m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2;

                m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);
                // Melee runs when its cooldown is over and a player is within AttackDistance. The
                // next cooldown is MinimumAttackCooldown + CooldownTime of the weapon, for example
                // 0.5 + 1.5 = 2 seconds.
                if (m_attackCooldown <= 0 && m_hit.Length != 0)
                {
                    ExtDebug.DrawBoxCast2D(m_attackOffset, Vector2.one, 0, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, Color.cyan, m_character.Stats.MinimumAttackCooldown);
                    if (m_attackCooldown <= 0)
                    {
                        m_character.Actions.Look();
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                        m_character.Actions.Attack();
                    }
                    return;
                }
                else if (m_rangeCooldown <= 0)
                {
                    // This branch is reached when melee is skipped, including when a player is in
                    // melee range but the attack cooldown is still running. It stops movement,
                    // sets a fixed 3-second ranged cooldown and aims 0.9 units above the first
                    // hit.
                    m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.PlayerDetectionRangeLength, m_character.Components.PlayerLayer);
                    if (m_hit.Length != 0)
                    {
                        m_character.Actions.Look();
                        m_character.Stats.SpellItem = WeightedElement<PickupItem>.GetRandomElement(m_character.Stats.SpellItemList);
                        m_character.Stats.Direction = Vector2.zero;
                        m_rangeCooldown = 3;
                        m_character.Stats.RangeTargetPosition = m_hit[0].collider.transform.position + Vector3.up * .9f;
                        m_character.Components.Animator.SetAnimatorParameter("RangedAttack", true);
                    }
                }
            }
        }
    }
}
