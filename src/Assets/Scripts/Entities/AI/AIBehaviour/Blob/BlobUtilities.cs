/*
 * Drives a blob's AI each frame: attacks, movement, leaving combat, and finding a blob of the same
 * iteration to merge with through BlobAction.Reassemble. Smallest blobs only wander at random and
 * merge on contact. Larger ones follow the base movement and merge on contact while in combat;
 * after combat they idle in patrol, then walk toward the nearest patrolling blob of their
 * iteration. Both blobs of a pair are marked Assembling before the merge, and a static frame stamp
 * shared by all blobs allows at most one contact merge per frame.
 */
using LuckyTower.Combat;
using System;
using System.Linq;
using UnityEngine;
using static LuckyTower.CharacterSystem.CharacterStats;

namespace LuckyTower.CharacterSystem {
    public class BlobUtilities : CharacterUtilities {
        /// <summary>
        /// Reused buffer for OverlapCollider results.
        /// </summary>
        private System.Collections.Generic.List<Collider2D> m_overlappingBlobs = new System.Collections.Generic.List<Collider2D>();
        private RaycastHit2D[] m_otherBlobsHit;
        /// <summary>
        /// Blob chosen as merge partner. It is null while the after-combat idle is still running.
        /// </summary>
        private Character m_closestBlob;
        private float m_closestHit;
        /// <summary>
        /// Seconds spent idle. It is the wander timer for smallest blobs and the after-combat idle
        /// for the others.
        /// </summary>
        private float m_currentIdleTime;

        /// <summary>
        /// Direction last chosen by the wander logic. It is kept unscaled so the walk curve doesn't
        /// compound from frame to frame.
        /// </summary>
        private Vector2 m_lastDirection;
        /// <summary>
        /// Shared by all blobs, and holds the frame of the last contact merge.
        /// </summary>
        private static int m_lastAssembleFrame;

        public BlobUtilities(Character character) : base(character) {
            // Overlap checks only look at the enemy layer.
            filter.SetLayerMask(m_character.Components.EnemyLayer);
        }

        public override void HandleAIAttack() {
            // The smallest iteration never attacks.
            if (m_character.Stats.Iteration == m_character.Stats.NumberOfScales) return;

            // Cooldowns tick before the early returns, so they keep running out of combat.
            m_attackCooldown -= Time.deltaTime;
            m_rangeCooldown -= Time.deltaTime;

            if (!CombatManager.ContainsEnemy(m_character) || (m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)) return;
            if (m_attackCooldown > 0) return;

            m_attackOffset = m_character.transform.position;
            m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2;

            Debug.DrawRay(m_attackOffset, ((m_character.Stats.ViewDirection.x > 0) ? Vector2.right : Vector2.left)
                * m_character.Stats.AttackDistance, Color.cyan);

            // A 1 by 1 box from the collider's mid-height is swept AttackDistance in the view
            // direction against the player layer.
            m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0,
                m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);

            // A hit counts only if it is the target, or any player when no target is set.
            if (m_hit.Length > 0 && m_hit.Any(h => h.collider.TryGetComponent(out Character character) && (m_character.Stats.TargetCharacter == character || (m_character.Stats.TargetCharacter == null && character.Stats.CharacterType == CharacterTypes.Player)))) {
                // Melee is used unless RangedWitch is set and AttackDistance reaches
                // RangedAttackDistance. The ranged path stops the blob and blocks its input.
                if (!m_character.Stats.RangedWitch || m_character.Stats.AttackDistance < m_character.Stats.RangedAttackDistance) {
                    m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                    m_character.Actions.Attack();
                } else {
                    m_rangeCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.RangedAttackCooldown;
                    if (m_character.Stats.TargetCharacter == null) m_character.Stats.TargetCharacter = Player.CurrentPlayer;
                    m_character.Actions.RangeAttack();
                    m_character.Stats.InputAllowed = false;
                    m_character.Components.Rigidbody.velocity = Vector2.zero;
                }
            }
        }

        public void SetStartIdleTime() {
            // Random.value is in 0..1, so the start is 1 to 2 seconds, and the first wander turn
            // comes 0 to 1 second after spawning.
            m_currentIdleTime = UnityEngine.Random.value + 1f;
        }

        public override void HandleAIDirection() {
            // Smallest blobs pick a random left or right every 2 seconds and turn at walls. This
            // branch always returns, so it skips base movement.
            if (m_character.Stats.Iteration == m_character.Stats.NumberOfScales) {
                m_currentIdleTime += Time.deltaTime;
                if (m_currentIdleTime >= 2) {
                    m_currentIdleTime = 0;
                    m_character.Stats.Direction = UnityEngine.Random.value > 0.5f ? Vector2.right : Vector2.left;
                    m_lastDirection = m_character.Stats.Direction;
                }

                if (WallAhead()) {
                    m_character.Stats.Direction = m_character.Stats.Direction.x > 0 ? Vector2.left : Vector2.right;
                    m_lastDirection = m_character.Stats.Direction;
                }

                // While walking, the speed follows MovementCurve over the walk animation's
                // progress. It is applied to m_lastDirection rather than the already scaled
                // direction.
                if(m_character.Components.Animator.IsAnimationState("walk")) {
                    direction = m_lastDirection;
                    direction.x *= m_character.Stats.MovementCurve.Evaluate(m_character.Components.Animator.GetAnimationStateProgress("walk"));
                    m_character.Stats.Direction = direction;
                }

                m_character.Stats.TimeSinceLastHit += Time.deltaTime;

                // Another blob already merged this frame, so this check waits for a later frame.
                if (m_lastAssembleFrame == Time.frameCount) return;

                // Merges with the first overlapping blob of the same iteration that isn't
                // assembling and hasn't been hit for AssembleLastHitTime. Both blobs are flagged
                // first, so the partner can't start a second merge.
                if (m_character.Stats.TimeSinceLastHit > m_character.Stats.AssembleLastHitTime && !m_character.Stats.Assembling &&
                m_character.Components.Collider.OverlapCollider(filter, m_overlappingBlobs) > 0 && m_overlappingBlobs.Any(b => b.TryGetComponent(out Character character) &&
                character != m_character && character.Stats.EnemyType == EnemyTypes.Blob && character.Stats.Iteration == m_character.Stats.Iteration && !character.Stats.Assembling && character.Stats.TimeSinceLastHit > character.Stats.AssembleLastHitTime)) {
                    m_closestBlob = m_overlappingBlobs.First(b => b.TryGetComponent(out Character character) && character != m_character && character.Stats.EnemyType == EnemyTypes.Blob
                    && character.Stats.Iteration == m_character.Stats.Iteration && !character.Stats.Assembling && character.Stats.TimeSinceLastHit > character.Stats.AssembleLastHitTime).GetComponent<Character>();
                    m_lastAssembleFrame = Time.frameCount;
                    m_character.Stats.Assembling = true;
                    m_closestBlob.Stats.Assembling = true;
                    (m_character.Actions as BlobAction).Reassemble(m_closestBlob);
                }
                return;
            }

            // A blob farther in x than AssembleDistane from its target, or from the current player
            // when there is none, leaves combat. The idle timer then restarts for the after-combat
            // idle.
            if (CombatManager.ContainsEnemy(m_character) && Mathf.Abs((m_character.Stats.TargetCharacter != null ? m_character.Stats.TargetCharacter.transform.position.x: Player.CurrentPlayer.transform.position.x) - m_character.transform.position.x) > m_character.Stats.AssembleDistane) {
                CombatManager.RemoveEnemy(m_character);
                m_currentIdleTime = 0;
            }

            base.HandleAIDirection();

            // Same walk-curve scaling, applied to the direction that base movement just set.
            if(m_character.Components.Animator.IsAnimationState("walk")) {
                direction = m_character.Stats.Direction;
                direction.x *= m_character.Stats.MovementCurve.Evaluate(m_character.Components.Animator.GetAnimationStateProgress("walk"));
                m_character.Stats.Direction = direction;
            }

            // Iteration 0 has nothing to merge into.
            if (m_character.Stats.Iteration == 0) return;

            if (CombatManager.ContainsEnemy(m_character)) {
                m_character.Stats.TimeSinceLastHit += Time.deltaTime;

                if (m_lastAssembleFrame == Time.frameCount) return;

                // Same contact merge as above, but using >= on the hit timers.
                if (!m_character.Stats.Assembling && m_character.Stats.TimeSinceLastHit >= m_character.Stats.AssembleLastHitTime  &&
                m_character.Components.Collider.OverlapCollider(filter, m_overlappingBlobs) > 0 && m_overlappingBlobs.Any(b => b.TryGetComponent(out Character character) &&
                character != m_character && character.Stats.EnemyType == EnemyTypes.Blob && character.Stats.Iteration == m_character.Stats.Iteration && !character.Stats.Assembling && character.Stats.TimeSinceLastHit >= character.Stats.AssembleLastHitTime)) {
                    m_closestBlob = m_overlappingBlobs.First(b => b.TryGetComponent(out Character character) && character != m_character && character.Stats.EnemyType == EnemyTypes.Blob
                    && character.Stats.Iteration == m_character.Stats.Iteration && !character.Stats.Assembling && character.Stats.TimeSinceLastHit >= character.Stats.AssembleLastHitTime).GetComponent<Character>();
                    m_lastAssembleFrame = Time.frameCount;
                    m_character.Stats.Assembling = true;
                    m_closestBlob.Stats.Assembling = true;
                    (m_character.Actions as BlobAction).Reassemble(m_closestBlob);
                }
                return;
            }

            // For AfterCombatIdle seconds the blob patrols. ResetPatrol runs once, when switching
            // to Patrol.
            if (m_closestBlob == null && m_currentIdleTime < m_character.Stats.AfterCombatIdle) {
                m_currentIdleTime += Time.deltaTime;
                if (m_character.Stats.WalkBehaviour != WalkBehaviours.Patrol) {
                    ResetPatrol(true);
                    m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                }
                return;
            } else {
                // The search restarts each frame: rays go left, then right, from half the blob's
                // height. m_closestHit carries across both passes, so the right pass only wins if
                // its blob is nearer.
                m_closestHit = float.MaxValue;
                m_closestBlob = null;
                m_otherBlobsHit = Physics2D.RaycastAll(m_character.transform.position + (Vector3.up * m_character.Stats.ScaleValue * .5f), Vector2.left, m_character.Stats.AssembleDistane,
                    m_character.Components.EnemyLayer);

                void SetClosestBlob() {
                    {
                        foreach (RaycastHit2D hit in m_otherBlobsHit) {
                            // Candidates must be other patrolling blobs of the same iteration and
                            // are compared by x distance. A ray hit on this blob itself is
                            // skipped.
                            if (hit.collider.TryGetComponent(out Character character) && character != m_character && character.Stats.EnemyType == EnemyTypes.Blob &&
                                Mathf.Abs(character.transform.position.x - m_character.transform.position.x) < m_closestHit && character.Stats.Iteration == m_character.Stats.Iteration &&
                                character.Stats.WalkBehaviour == WalkBehaviours.Patrol) {
                                m_closestHit = Mathf.Abs(character.transform.position.x - m_character.transform.position.x);
                                m_closestBlob = character;
                                DebugX.Log($"closest other blob is {m_closestBlob} in {m_closestHit}", DebugX.Team.Braretra);
                            }
                        }
                    }
                }

                SetClosestBlob();

                m_otherBlobsHit = Physics2D.RaycastAll(m_character.transform.position + (Vector3.up * m_character.Stats.ScaleValue * .5f), Vector2.right, m_character.Stats.AssembleDistane,
                    m_character.Components.EnemyLayer);

                SetClosestBlob();

                Debug.DrawRay(m_character.transform.position + Vector3.up * m_character.Stats.ScaleValue * .5f, Vector3.right * m_character.Stats.AssembleDistane, Color.white, .1f);
                Debug.DrawRay(m_character.transform.position + Vector3.up * m_character.Stats.ScaleValue * .5f, Vector3.left * m_character.Stats.AssembleDistane, Color.gray, .1f);
            }

            // With no partner in range, the direction stays as base movement set it.
            if (m_closestBlob == null) return;

            if (m_closestBlob.transform.position.x < m_character.transform.position.x)
                m_character.Stats.Direction = Vector2.left;
            else
                m_character.Stats.Direction = Vector2.right;

            DebugX.Log($"blob going towards other blob ({m_character.Stats.Direction}/{Mathf.Abs(m_closestBlob.transform.position.x - m_character.transform.position.x)})", DebugX.Team.Braretra, m_closestBlob);

            // Within StopDistance of a partner that isn't already assembling, the two blobs merge.
            if (Mathf.Abs(m_closestBlob.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance && !m_closestBlob.Stats.Assembling) {
                m_character.Stats.Assembling = true;
                m_closestBlob.Stats.Assembling = true;
                (m_character.Actions as BlobAction).Reassemble(m_closestBlob);
            }
        }
    }
}
