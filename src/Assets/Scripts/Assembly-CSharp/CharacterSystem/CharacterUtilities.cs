/*
 * Steers a companion or NPC character each frame by writing a direction into its Stats, and only
 * the animator and physics move it. Each Check method covers one walking mode: a queue of
 * waypoints, patrolling around a start point, a single movement target, or following the player.
 * When the target is on another layer, FindNextLayerDirection picks the way through the layers
 * before any horizontal steering. Following also handles spacing behind other companions, stepping
 * back, and slowing near the player. The code also covers leaving combat with low health and
 * finishing a door entry while running from a hammerguy, through OnTargetReached,
 * CombatManager.OnCombatEnd and coroutines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Sets DistanceModifier so that followers standing on the same side of the player line up
        /// in order. Only followers after the first one are changed. For example, with followers
        /// [A, B, C] where A and C stand right of the player, C keeps [A] after filtering and
        /// copies A's modifier. When no earlier follower is on its side, it uses minus
        /// StopFurtherDistance instead. Unity's Mathf.Sign returns 1 for zero, so a follower
        /// exactly at the player's x counts as standing on the right.
        /// </summary>
        private void UpdateStopDistance()
        {
            if (!m_character.Stats.Following || Player.CurrentPlayer.Stats.GetFollowingCompanions().Count <= 1 || Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(m_character) == 0)
            {
                return;
            }
            List<Character> list = (from c in Player.CurrentPlayer.Stats.GetFollowingCompanions()
                                    where Mathf.Sign(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x) == Mathf.Sign(c.transform.position.x - Player.CurrentPlayer.transform.position.x)
                                    select c).ToList();
            list.Remove(m_character);
            if (list.Count > 0)
            {
                // Drops the followers that come after this character in the follow order, so only
                // those ahead of it remain and Last() is the nearest of them in list order.
                list.RemoveAll((Character c) => Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(c) > Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(m_character));
                if (list.Count > 0)
                {
                    m_character.Stats.DistanceModifier = list.Last().Stats.DistanceModifier;
                }
            }
            else
            {
                m_character.Stats.DistanceModifier = 0f - m_character.Stats.StopFurtherDistance;
            }
        }

        /// <summary>
        /// Returns true while any waypoint is queued. It only sets Stats.Direction and facing, and
        /// callers rely on the true result to skip the other walking modes for this frame.
        /// </summary>
        public bool CheckWaypoints()
        {
            if (m_character.Stats.Waypoints.Count > 0)
            {
                // Only one null head entry is dropped per call. If the next head is also null, the
                // null check on nextWaypoint fails further down.
                if (m_character.Stats.Waypoints.Peek() == null)
                {
                    m_character.Stats.RemoveWaypoint();
                    if (m_character.Stats.Waypoints.Count == 0)
                    {
                        return false;
                    }
                }
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                // nextWaypoint and targetPosition are cached and only refreshed when the head of
                // the queue changes. This lets the offset for ActivateOnExit below change
                // targetPosition without being reset every frame.
                if (nextWaypoint != m_character.Stats.Waypoints.Peek())
                {
                    nextWaypoint = m_character.Stats.Waypoints.Peek();
                    targetPosition = nextWaypoint.transform.position;
                }
                if (m_character.Components.CurrentTrap != null && !m_character.Components.CurrentTrap.WalkNow && m_character.Stats.TrapEnterWaypoint.DoWaypointCommandOnWalkUnsafe && !m_character.Stats.TrapEnterWaypoint.DidCommand)
                {
                    m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                }
                if (!nextWaypoint.IgnoreLayer && nextWaypoint.Layer != m_character.Stats.CurrentLayer)
                {
                    if (nextWaypoint.Layer < m_character.Stats.CurrentLayer)
                    {
                        FindNextLayerDirection(up: true);
                    }
                    else
                    {
                        FindNextLayerDirection(up: false);
                    }
                }
                else
                {
                    // The x-equality test makes the 2-unit overshoot past the waypoint apply only
                    // once. After the shift, targetPosition.x no longer equals the waypoint's x.
                    if (nextWaypoint.ActivateOnExit && targetPosition.x == nextWaypoint.transform.position.x)
                    {
                        if (targetPosition.x < m_character.transform.position.x)
                        {
                            targetPosition.x -= 2f;
                        }
                        else
                        {
                            targetPosition.x += 2f;
                        }
                    }
                    direction = ((!(targetPosition.x < m_character.transform.position.x)) ? Vector2.right : Vector2.left);
                    // y is 1 only while the character is below the target, and 0 otherwise.
                    direction.y = ((!(m_character.transform.position.y >= targetPosition.y)) ? 1 : 0);
                    m_character.Stats.Direction = direction;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the walk behaviour is Patrol. The character then walks back and forth
        /// within PatrolRange centred on the spot where patrolling began. For example, starting at
        /// x = 10 with range 4, it turns at 12 and at 8, or earlier at a wall.
        /// </summary>
        private bool CheckPatrol()
        {
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Patrol)
            {
                // The first call stores the start position and initial heading. The character
                // heads right when its facing direction matches the sign of its x scale, and left
                // otherwise.
                if (!patrolSetup)
                {
                    startPosition = m_character.transform.position;
                    patrolRight = (m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.localScale.x > 0f) || (m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.localScale.x < 0f);
                    patrolSetup = true;
                }
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                if (patrolRight)
                {
                    if (m_character.transform.position.x < startPosition.x + m_character.Stats.PatrolRange / 2f && !WallAhead())
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }
                    else
                    {
                        patrolRight = false;
                        m_character.Stats.Direction = Vector2.left;
                    }
                }
                else if (m_character.transform.position.x > startPosition.x - m_character.Stats.PatrolRange / 2f && !WallAhead())
                {
                    m_character.Stats.Direction = Vector2.left;
                }
                else
                {
                    patrolRight = true;
                    m_character.Stats.Direction = Vector2.right;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for every frame in which a movement target exists, including the frame it
        /// is reached. waitWhenTargetReached decides whether the character goes to Wait or back to
        /// LastBehaviour on arrival.
        /// </summary>
        public bool CheckMovementTarget(bool waitWhenTargetReached = false)
        {
            // This check comes first so that a target on another layer sends the character through
            // the layers before it walks horizontally. y is set to 1 when the target layer index
            // is lower or equal, which matches the upward layer search.
            if (m_character.Stats.HasMovementTarget && !m_character.Stats.IgnoreMovementTargetLayer && LayerManager.LayersReady && m_character.Stats.TargetLayer != m_character.Stats.CurrentLayer)
            {
                if (m_character.Stats.TargetLayer < m_character.Stats.CurrentLayer)
                {
                    FindNextLayerDirection(up: true);
                }
                else
                {
                    FindNextLayerDirection(up: false);
                }
                direction = m_character.Stats.Direction;
                direction.y = ((m_character.Stats.TargetLayer <= m_character.Stats.CurrentLayer) ? 1 : 0);
                m_character.Stats.Direction = direction;
                return true;
            }
            if (m_character.Stats.HasMovementTarget)
            {
                // A companion that is fighting a target character, and whose combat style is not
                // Monster, backs off. It faces away from its movement and plays the
                // walking-backwards animation.
                if (m_character.Stats.TargetCharacter != null && CombatManager.ContainsCompanion(m_character) && m_character.Stats.CombatStyle != CombatStyles.Monster)
                {
                    m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", value: true);
                    m_character.Stats.CurrentFacingDirection = ((m_character.Stats.FacingDirection != FacingDirections.left) ? FacingDirections.left : FacingDirections.right);
                }
                if (m_character.Stats.TargetPosition < m_character.transform.position.x)
                {
                    m_character.Stats.Direction = Vector2.left;
                }
                else
                {
                    m_character.Stats.Direction = Vector2.right;
                }
                // The bit for AheadLayer, ORed into WallLayer, leaves the mask unchanged only when
                // that bit is already part of the wall mask. In that case the target is moved to
                // the current x, which ends the movement at once.
                int num = (int)(m_character.Components.WallLayer | (1 << AheadLayer));
                int num2 = (int)m_character.Components.WallLayer;
                if (num == num2)
                {
                    m_character.Stats.TargetPosition = m_character.transform.position.x;
                }
                // Arrival is taken as being within 0.2 units horizontally. Velocity is zeroed and
                // the animator is set to idle before any target animation is triggered.
                if (Mathf.Abs(m_character.Stats.TargetPosition - m_character.transform.position.x) <= 0.2f)
                {
                    m_character.Stats.HasMovementTarget = false;
                    m_character.Components.Rigidbody.velocity = Vector2.zero;
                    m_character.Components.Animator.SetAnimatorParameter("Walking", value: false);
                    m_character.Components.Animator.SetAnimatorParameter("Jumping", value: false);
                    m_character.Components.Animator.SetAnimatorParameter("Idle", value: true);
                    if (m_character.Stats.TargetAnimation != "")
                    {
                        m_character.Components.Animator.SetAnimatorParameter(m_character.Stats.TargetAnimation, value: true);
                        if (m_character.Stats.TargetAnimation == "EnterDoor")
                        {
                            m_character.Components.Animator.CallFadeToBlackCoroutine();
                            // Running from a hammerguy through a door starts WaitForEnterDoor. The
                            // handle is kept so OnPlayerEnterDoor can finish the entry and stop
                            // the coroutine.
                            if (m_character.Stats.RunFromHammerguy && (bool)m_character.Stats.DoorToEnter)
                            {
                                if (m_hammerguyEnterDoor != null)
                                {
                                    DebugX.LogError(m_character.Stats.CharacterName + " runs from a hammerguy, but enters a door a second Time! Please consult Braretra.");
                                }
                                m_hammerguyEnterDoor = m_character.StartCoroutine(WaitForEnterDoor());
                            }
                            // The sorting order is 200 plus the character's index in the player
                            // group. A character not in the group gets 199, because IndexOf
                            // returns -1.
                            m_character.Utilities.AssignSortingLayer(m_character.GetComponent<PickupItem>().SortingGroup, "Platforms", 200 + Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().IndexOf(m_character));
                        }
                        // TargetAnimation is cleared so the animation is triggered only once per
                        // target.
                        m_character.Stats.TargetAnimation = "";
                    }
                    if (!waitWhenTargetReached)
                    {
                        m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                    }
                    else
                    {
                        m_character.Stats.WalkBehaviour = WalkBehaviours.Wait;
                    }
                    m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;
                    if (m_character.Stats.InPlayerGroup)
                    {
                        m_character.Stats.MovementSpeedMultiplier = Player.CurrentPlayer.Stats.MovementSpeedMultiplierWithoutPotion;
                    }
                    // Subscribers such as the handler set up in CheckDisengage run here, after
                    // behaviour and speed have already been restored.
                    OnTargetReached?.Invoke();
                }
                return true;
            }
            m_debugCounter = 0;
            return false;
        }

        /// <summary>
        /// Steers a follower toward the player, whose position is read from the first entry of
        /// Player.VonWansts. It handles the start delay, stopping distance, stepping back, spacing
        /// behind the companion in front, slowing near the player, and behaviour after leaving
        /// combat. stopCloseToPlayer set to false lets the character pass the player instead of
        /// stopping.
        /// </summary>
        private void CheckPlayerDirection(bool stopCloseToPlayer = true)
        {
            // Decides whether the character should wait behind the one in front. It waits when the
            // character in front has another behaviour, or when this character is still in its
            // start delay while the player moves. Otherwise it waits only if the one in front is
            // standing still and is itself blocked. The recursion ends at the first follower,
            // whose NpcInFront is null.
            bool CheckForNpcsStandingInFront(Character c)
            {
                if (c.Utilities.NpcInFront == null)
                {
                    return false;
                }
                if (c.Utilities.NpcInFront.Stats.WalkBehaviour != WalkBehaviours.MoveToPlayer)
                {
                    return true;
                }
                if (c.Utilities.StartWalkingCounter < c.Stats.StartWalkDelay && Player.CurrentPlayer.Stats.Direction.x != 0f)
                {
                    return true;
                }
                return c.Utilities.NpcInFront.Stats.Direction == Vector2.zero && CheckForNpcsStandingInFront(c.Utilities.NpcInFront);
            }
            // A character that is following its own target character is steered elsewhere, so this
            // method leaves its direction alone.
            if (!Player.CurrentPlayer || (m_character.Stats.TargetCharacter != null && m_character.Stats.FollowTargetCharacter))
            {
                return;
            }
            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", value: false);
            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
            if (LayerManager.LayersReady && LayerManager.CurrentPlayerLayer != m_character.Stats.CurrentLayer)
            {
                if (LayerManager.CurrentPlayerLayer < m_character.Stats.CurrentLayer)
                {
                    FindNextLayerDirection(up: true);
                }
                else
                {
                    FindNextLayerDirection(up: false);
                }
                direction = m_character.Stats.Direction;
                // y is 1 only while the character is below the player.
                direction.y = ((!(m_character.transform.position.y >= Player.VonWansts[0].transform.position.y)) ? 1 : 0);
                m_character.Stats.Direction = direction;
                return;
            }
            if ((bool)Player.VonWansts[0])
            {
                // The heading toward the player is refreshed only when the counter is zero or has
                // reached StartWalkDelay. For counter values in between, the previous direction
                // stays in place, which makes the delay before the character starts walking again.
                if (m_startWalkingCounter >= m_character.Stats.StartWalkDelay || m_startWalkingCounter == 0f)
                {
                    if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }
                }
                if (Player.CurrentPlayer.Stats.PlayerGroupCount() > 1 && Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(m_character) > 0 && m_character.Stats.Following)
                {
                    m_npcInFront = Player.CurrentPlayer.Stats.GetFollowingCompanions().ElementAt(Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(m_character) - 1);
                    if (CheckForNpcsStandingInFront(m_character))
                    {
                        m_character.Stats.Direction = Vector2.zero;
                    }
                }
                else
                {
                    m_npcInFront = null;
                }
                // A Supporting companion that is in combat with a target stays put and checks
                // whether it should disengage.
                if (m_character.Stats.Following && CombatManager.ContainsCompanion(m_character) && m_character.Stats.CombatStyle == CombatStyles.Supporting && m_character.Stats.TargetCharacter != null)
                {
                    CheckDisengage();
                    m_character.Stats.Direction = Vector2.zero;
                    return;
                }
                if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) <= m_character.Stats.StopDistance && stopCloseToPlayer && IsGrounded())
                {
                    m_character.Stats.Direction = Vector2.zero;
                    m_startWalkingCounter = 0f;
                    m_reachedStop = true;
                    // Even when stopped, the character takes a tiny step toward the player if it
                    // is not facing them. The 0.05 margin keeps it from jittering when it stands
                    // almost exactly at the player's x.
                    if (!IsFacingPlayer(true) && !Player.CurrentPlayer.Components.Animator.GetAnimationBool("EnterDoor"))
                    {
                        if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x - 0.05f)
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else if (Player.VonWansts[0].transform.position.x > m_character.transform.position.x + 0.05f)
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                    }
                    // The character steps back once when it is closer than StopDistance -
                    // DistanceModifier - RetreatDistance. For example, with 2, -0.5 and 1, it
                    // steps back below 1.5 units. m_stepBack stays latched until the gap grows
                    // past StopDistance - DistanceModifier, which is 2.5 in this example.
                    if (Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance - m_character.Stats.DistanceModifier - m_character.Stats.RetreatDistance && !m_stepBack && !m_character.Components.Animator.GetAnimationBool("EnterDoor") && !m_character.Stats.JustEnteredDoor && m_character.Stats.CurrentLayer == LayerManager.CurrentPlayerLayer && !Player.CurrentPlayer.Stats.CloseToStairs)
                    {
                        m_character.Actions.WalkAside(Player.VonWansts[0].transform.position.x > m_character.transform.position.x, ignoreOtherCompanions: true, m_character.Stats.MoveBackDistance, true);
                        m_stepBack = true;
                    }
                }
                else if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) > m_character.Stats.StopDistance)
                {
                    // On stairs, after it has stopped once, the character holds still as long as
                    // the gap to the player stays within the gap recorded in m_stoppedAt. The gap
                    // is recorded only after the vertical speed has settled below 0.01.
                    if (m_reachedStop && (OnStairsDown || OnStairsUp) && (m_stoppedAt == 0f || Mathf.Abs(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x) <= m_stoppedAt))
                    {
                        if (Mathf.Abs(m_character.Components.Rigidbody.velocity.y) < 0.01f && m_stoppedAt == 0f)
                        {
                            m_stoppedAt = Mathf.Abs(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x);
                        }
                        m_character.Stats.Direction = Vector2.zero;
                    }
                    else
                    {
                        // The player has moved away, so the stop state is cleared and the
                        // start-delay counter begins counting up.
                        m_stoppedAt = 0f;
                        m_reachedStop = false;
                        m_startWalkingCounter += Time.deltaTime;
                    }
                }
                else if (!stopCloseToPlayer && !IsFacingPlayer(true))
                {
                    // OnPlayerPassingBy is a one-shot callback: it is cleared right after it is
                    // invoked.
                    m_character.Actions.OnPlayerPassingBy?.Invoke();
                    m_character.Actions.OnPlayerPassingBy = null;
                }
                if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) > m_character.Stats.StopDistance - m_character.Stats.DistanceModifier && m_stepBack)
                {
                    m_stepBack = false;
                }
                // When the character is closer to the companion in front than the wanted spacing
                // minus 0.1, and that companion is nearer to the player, the character walks aside
                // away from it by the wanted spacing. Door entry and a layer change skip this.
                if (m_npcInFront != null && Mathf.Abs(m_character.transform.position.x - m_npcInFront.transform.position.x) < DistanceToCharacterInFront() - 0.1f && Mathf.Abs(m_npcInFront.transform.position.x - Player.CurrentPlayer.transform.position.x) < Mathf.Abs(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x) && !m_character.Stats.JustEnteredDoor && m_character.Stats.CurrentLayer == LayerManager.CurrentPlayerLayer && !Player.CurrentPlayer.Components.Animator.GetAnimationBool("EnterDoor"))
                {
                    if (m_npcInFront.transform.position.x < m_character.transform.position.x)
                    {
                        m_character.Actions.WalkAside(left: false, ignoreOtherCompanions: true, DistanceToCharacterInFront(), true);
                    }
                    else
                    {
                        m_character.Actions.WalkAside(left: true, ignoreOtherCompanions: true, DistanceToCharacterInFront(), true);
                    }
                }
                else if (m_npcInFront != null && !m_character.Stats.HasMovementTarget)
                {
                    m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", value: false);
                    m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                }
                m_smooth = m_character.Stats.Direction;
                // Within WalkSlowDistance beyond StopDistance, the horizontal direction is scaled
                // by the leading character's MovementSmoothInValue, which eases the follower to a
                // stop.
                if (m_character.Stats.CurrentLayer == LayerManager.CurrentPlayerLayer && Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance + m_character.Stats.WalkSlowDistance)
                {
                    m_smooth.x *= Player.VonWansts[0].Stats.MovementSmoothInValue;
                }
                m_character.Stats.Direction = m_smooth;
            }
            if (!m_character.Stats.DisengagedCombat)
            {
                return;
            }
            // The disengaged flag only lasts as long as the combat. Once CombatManager is out of
            // combat, it is cleared.
            if (!CombatManager.InCombat)
            {
                m_character.Stats.DisengagedCombat = false;
            }
            else if (m_character.Stats.CombatStyle == CombatStyles.Monster)
            {
                // A disengaged Monster-style character fires range attacks on a cooldown. Each
                // shot checks a 7-unit ray from its collider's mid-height in its view direction.
                // The ray also hits the player's layer when the current player is the Monster
                // character. After a hit, the cooldown is MinimumAttackCooldown plus 4.
                m_rangeCooldown -= Time.deltaTime;
                if (!(m_rangeCooldown <= 0f))
                {
                    return;
                }
                m_character.Stats.AttackDistance = 7f;
                m_attackOffset = m_character.transform.position;
                m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2f;
                m_hit = Physics2D.RaycastAll(m_attackOffset, (!(m_character.Stats.ViewDirection.x > 0f)) ? Vector2.left : Vector2.right, m_character.Stats.AttackDistance, (Player.CurrentPlayer.CharacterName != LocaDatabase.Characters.Monster) ? m_character.Components.EnemyLayer.value : (m_character.Components.EnemyLayer.value + Player.CurrentPlayer.Components.PlayerLayer.value));
                Debug.DrawRay(m_attackOffset, ((!(m_character.Stats.ViewDirection.x > 0f)) ? Vector2.left : Vector2.right) * m_character.Stats.AttackDistance, Color.cyan);
                if (m_hit.Length != 0)
                {
                    m_rangeCooldown = m_character.Stats.MinimumAttackCooldown + 4f;
                    m_character.Actions.RangeAttack();
                }
            }
            else
            {
                // Other disengaged characters pick as their target the first enemy standing within
                // 4 units horizontally.
                if (m_character.Stats.TargetCharacter == null && CombatManager.GetEnemies().Any((Character e) => Mathf.Abs(e.transform.position.x - m_character.transform.position.x) < 4f))
                {
                    m_character.Stats.TargetCharacter = CombatManager.GetEnemies().First((Character e) => Mathf.Abs(e.transform.position.x - m_character.transform.position.x) < 4f);
                }
                if (m_character.Stats.TargetCharacter != null && !m_character.Stats.FollowTargetCharacter)
                {
                    m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                    m_character.Stats.FollowTargetCharacter = true;
                    m_character.Stats.MovementSpeed = 3.5f;
                    Coroutine waitForAttackRoutine = m_character.StartCoroutine(WaitForAttackEnd());
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe from OnCombatEnd. This makes it run only once. It also clears
                    // the target of every enemy that was chasing this character.
                    Action combatEndAction = null;
                    combatEndAction = delegate
                    {
                        m_character.StopCoroutine(waitForAttackRoutine);
                        m_character.Stats.TargetCharacter = null;
                        m_character.Stats.FollowTargetCharacter = false;
                        m_character.Stats.HasMovementTarget = false;
                        m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;
                        CombatManager.OnCombatEnd -= combatEndAction;
                        foreach (Character item in from c in CombatManager.GetEnemies()
                                                   where c.Stats.TargetCharacter == m_character
                                                   select c)
                        {
                            item.Stats.TargetCharacter = null;
                            item.Stats.FollowTargetCharacter = false;
                        }
                    };
                    CombatManager.OnCombatEnd += combatEndAction;
                }
            }
        }

        /// <summary>
        /// The wanted gap to the companion in front is StopFurtherDistance plus the difference in
        /// their original stop distances. For example, 1 + (2.5 - 2) gives 1.5. The gap is 0 when
        /// there is no companion in front.
        /// </summary>
        private float DistanceToCharacterInFront()
        {
            if (m_npcInFront == null)
            {
                return 0f;
            }
            return m_character.Stats.StopFurtherDistance + (m_character.Stats.OriginalStopDistance - m_npcInFront.Stats.OriginalStopDistance);
        }

        /// <summary>
        /// ViewDirection is only updated while the character moves, so it keeps its last value when
        /// standing. When walking backwards, x is mirrored so the view points opposite to the
        /// movement.
        /// </summary>
        private void CheckViewDirection()
        {
            if (m_character.Stats.Direction != Vector2.zero)
            {
                direction = m_character.Stats.Direction;
                if (m_character.Components.Animator.GetAnimationBool("WalkingBackwards"))
                {
                    direction.x *= -1f;
                }
                m_character.Stats.ViewDirection = direction;
            }
        }

        /// <summary>
        /// The character leaves combat when it is not already disengaged and any of these holds:
        /// health is exactly 1, health is below a third of its maximum, or its target's weapon
        /// damage is at least its current health.
        /// </summary>
        private void CheckDisengage()
        {
            if (m_character.Stats.DisengagedCombat || (m_character.Stats.Health != 1 && !(m_character.Stats.Health < m_character.Stats.MaximumHealth / 3) && (m_character.Stats.TargetCharacter == null || (int)m_character.Stats.TargetCharacter.Stats.CurrentWeapon.DamageCaused < m_character.Stats.Health)))
            {
                return;
            }
            // goLeft is true when fewer enemies stand to the left than to the right. The character
            // flees toward the side with fewer enemies, and goes right when both counts are equal.
            bool goLeft = CombatManager.GetEnemies().Where((Character e) => e.transform.position.x < m_character.transform.position.x).Count() < CombatManager.GetEnemies().Where((Character e) => e.transform.position.x > m_character.transform.position.x).Count();
            DebugX.Log($"removing {m_character.Stats.CharacterName} from combat as health is too low ({m_character.Stats.Health} / {m_character.Stats.MaximumHealth}) in direction left {goLeft}", Color.red, DebugX.Team.Braretra);
            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", value: false);
            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
            CombatManager.RemoveCompanion(m_character);
            m_character.Stats.DisengagedCombat = true;
            m_character.Actions.WalkToWall(goLeft);
            Action stopWhatYoureDoing = delegate
            {
                m_character.Actions.CancelMovementTarget();
            };
            CombatManager.OnCombatEnd += stopWhatYoureDoing;
            // On reaching the wall, the cancel handler is replaced with the action returned by
            // WaitForPlayerUntil. Assigning null to OnTargetReached removes every subscriber, this
            // one included, so the swap happens once.
            OnTargetReached += delegate
            {
                CombatManager.OnCombatEnd -= stopWhatYoureDoing;
                CombatManager.OnCombatEnd += m_character.Actions.WaitForPlayerUntil();
                OnTargetReached = null;
            };
        }

        /// <summary>
        /// Finishes a door entry that CheckMovementTarget started when the character ran from a
        /// hammerguy. It does nothing unless that coroutine handle exists.
        /// </summary>
        private void OnPlayerEnterDoor(Door d)
        {
            if (m_hammerguyEnterDoor != null)
            {
                // When the player used a different door from the character's, the character is
                // moved straight into the target room of its own door, at that door's target
                // position.
                if (m_character.Stats.DoorToEnter != d)
                {
                    m_character.Actions.Stay();
                    m_character.transform.SetParent(m_character.Stats.DoorToEnter.TargetRoom.transform);
                    m_character.transform.position = m_character.Stats.DoorToEnter.TargetPosition;
                }
                m_character.Components.Animator.gameObject.SetActive(value: true);
                m_character.Components.Animator.PlayAnimationState("hubert_enter_door_END", 2);
                m_character.Components.PickupCollider.enabled = true;
                m_character.Stats.DoorToEnter = null;
                m_character.Stats.InputAllowed = true;
                // The character unsubscribes from the player's OnEnterDoor and stops its own wait
                // coroutine, so this cleanup does not run again for this door.
                Player.CurrentPlayer.Actions.OnEnterDoor -= m_enterDoorAction;
                m_character.StopCoroutine(m_hammerguyEnterDoor);
            }
        }
    }
}
