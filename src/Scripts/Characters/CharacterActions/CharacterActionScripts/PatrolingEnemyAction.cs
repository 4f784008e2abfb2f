/*
 * Reacts to hits on a patrolling enemy by its patrol type. A guard counts hits down and is knocked
 * back once the count runs out while it is on the player's layer; a patrol instead starts chasing
 * the player faster. The knock-back waits for the damage animation as a coroutine on the
 * character.
 */
namespace LuckyTower.CharacterSystem
{
    using UnityEngine;
    using System.Collections;
    using LuckyTower.LevelLayers;

    public class PatrolingEnemyAction : CharacterAction
    {
        #region Constructors

        public PatrolingEnemyAction(Character character) : base(character)
        {
        }

        #endregion

        #region Virtual methods

        public override void GetHitReaction()
        {
            // Assumes the character is a PatrolingEnemy, since the cast gives null otherwise.
            switch ((m_character as PatrolingEnemy).PatrolEnemyType)
            {
                // enemy that is pushed back once it has taken the configured number of hits while on the player's layer.
                case PatrolEnemyTypes.Guard : if ((--m_character.Stats.CurrentNumberOfHitsBeforePush <= 0) && (m_character.Stats.CurrentLayer == LayerManager.CurrentPlayerLayer))
                    {
                        PushBack();
                        // With an original count of 3, the push comes on the third hit, and the
                        // count then starts again at 3.
                        m_character.Stats.CurrentNumberOfHitsBeforePush = m_character.Stats.OriginalNumberOfHitsBeforePush;
                    }
                break;

                // if patrol type hit change to move 2 player behaviour
                case PatrolEnemyTypes.Patrol : m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                                               m_character.Stats.MovementSpeed = 2.6f;
                break;
            }
        }
        #endregion

        public void PushBack()
        {
            if (m_character.Stats.Health == 0)
            {
                return;
            }
            m_character.Stats.IsInvulnerable = true;
            m_character.StartCoroutine(WaitForDamageAnimation());
        }

        private IEnumerator WaitForDamageAnimation()
        {
            // Holding off until "Damaged" clears makes the push start only after the damage
            // animation.
            yield return new WaitUntil(() => m_character.Components.Animator.GetAnimationBool("Damaged") == false);
            if (m_character.Stats.Health > 0)
            {
                m_character.Components.Animator.SetAnimatorParameter("Push", true);
                m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", false);
                Vector2 forceToApply = m_character.Stats.JumpBackForce;
                // Take ViewDirection.x = 1: facing right turns the force's x sign negative, and
                // any other facing keeps it positive.
                forceToApply.x *= m_character.Stats.ViewDirection.x * ((m_character.Stats.FacingDirection == FacingDirections.right) ? -1 : 1);
                m_character.Actions.AddForce(forceToApply, false, true);
            }
        }
    }
}
