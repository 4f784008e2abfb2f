/*
 * Per-frame movement and combat decisions for a character that follows the player (HandleFollow)
 * or holds its position (HandleStay). Both first update movement state, air time and attacks, then
 * pick a walk direction from waypoints, traps, patrols, movement targets, a target character or
 * the player, in that order of priority. HandleCompanionAttack keeps its melee, ranged and
 * box-check cooldowns in fields, so they count down across frames. Two stand-behind handlers share
 * one overlap result list and time how long idle characters overlap the player or each other, then
 * make one step aside. Also provides a gold-demand calculation, a coroutine that waits on
 * PlayerDistance, and view-direction and wall helpers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using LuckyTower.LevelLayers;
using LuckyTower.Combat;
using LuckyTower.Evelius;
using LuckyTower.Items;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Startet die Routine, die überprüft, wie weit Player von CharacterUtilities entfernt ist.
        /// Ist die gewünschte Distanz erreicht, wird DistanceReached aufgerufen.
        /// </summary>
        public void StartDistanceRoutine()
        {
            // Stopping first keeps at most one distance coroutine running; otherwise a second
            // start would overwrite distanceRoutine and leave the earlier coroutine running with
            // no handle to stop it.
            StopDistanceRoutine();
            // The coroutine runs on m_character, and its handle is stored so StopDistanceRoutine
            // can end exactly this instance later.
            distanceRoutine = m_character.StartCoroutine(PlayerDistanceRoutine());
        }

        /// <summary>
        /// Stopt die Routine, die die Distanz zwischen Player und CharacterUtilities überprüft.
        /// </summary>
        public void StopDistanceRoutine()
        {
            // The null check makes stopping repeatable, and clearing the handle afterwards lets a
            // later start or stop behave normally.
            if (distanceRoutine is not null)
            {
                m_character.StopCoroutine(distanceRoutine);
                distanceRoutine = null;
            }
        }

        /// <summary>
        /// PlayerDistanceRoutine resets this to 0 when it starts, so any value set before
        /// StartDistanceRoutine is discarded.
        /// </summary>
        public float PlayerDistance { get; set; }

        /// <summary>
        /// Order matters: movement state, air time and attacks update first, then the stand-behind
        /// nudges, then trap and waypoint resolution (Evaluate) or a chain of checks, each of which
        /// can end the frame early.
        /// </summary>
        public void HandleFollow()
        {
            SetMovementState();

            HandleAirTime();
            HandleCompanionAttack();

            // Stand-behind nudging is skipped while entering a door. Otherwise JustEnteredDoor is
            // cleared only once the player is not hidden and is more than StopDistance away
            // horizontally, e.g. StopDistance 1.5 and a gap of 2 clears it.
            if (!m_character.Stats.JustEnteredDoor && !m_character.Components.Animator.GetAnimationBool("EnterDoor"))
            {
                HandleCompanionBehindPlayer();
                HandleCompanionBehindCompanion();
            }
            else if (m_character.Stats.JustEnteredDoor && !Player.CurrentPlayer.Stats.Hidden && Mathf.Abs(m_character.transform.position.x - Player.CurrentPlayer.transform.position.x) > m_character.Stats.StopDistance)
            { m_character.Stats.JustEnteredDoor = false; }

            // Runs every frame before the movement decision, so the distance checks below use the
            // current stop distance.
            UpdateStopDistance();

            // In Evaluate the character is waiting at or inside a trap; the branches decide
            // whether it keeps standing, resumes its route or gives up and follows the player.
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
            {
                // Case: no trap is occupied, but the character is waiting for the player to leave
                // the area of the waypoint where the trap was entered.
                if (m_character.Components.CurrentTrap == null && m_character.Stats.TrapEnterWaypoint != null && m_character.Stats.TrapEnterWaypoint.WaypointType == Waypoint.WaypointTypes.WaitForLeaveArea)
                {
                    // Nothing changes until the player has left the waypoint area. The direction
                    // is zeroed below in every case, so the character stands still this frame.
                    if (!m_character.Stats.TrapEnterWaypoint.PlayerInArea)
                    {
                        // True when the character is not hiding and the player went back toward
                        // the entry side: right of the waypoint after entering from the right, or
                        // left of it after entering from the left. The trap route is then dropped
                        // and the character follows the player directly.
                        if (!m_character.Stats.HiddenInHideout && ((m_character.Stats.TrapEnterWaypoint.transform.position.x < Player.CurrentPlayer.transform.position.x && m_character.Stats.TrapEnterWaypoint.EnteredFromRight) || (m_character.Stats.TrapEnterWaypoint.transform.position.x > Player.CurrentPlayer.transform.position.x && !m_character.Stats.TrapEnterWaypoint.EnteredFromRight)))
                        {
                            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                            m_character.Stats.ClearWaypoints();
                            m_character.Stats.TrapEnterWaypoint = null;
                        }
                        else
                        {
                            // The player moved on, or the character was hiding: restore the
                            // previous behaviour and run the waypoint command. The waypoint is
                            // nulled afterwards, so the command runs only once.
                            m_character.Stats.HiddenInHideout = false;
                            m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                            m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                            m_character.Stats.TrapEnterWaypoint = null;
                        }
                    }
                    // Also zeroed when the branch above just switched to MoveToPlayer; the new
                    // behaviour takes effect on a later frame.
                    m_character.Stats.Direction = Vector2.zero;
                }
                else if (m_character.Components.CurrentTrap != null && m_character.Stats.Waypoints.Count >= 1 && !m_character.Stats.Waypoints.Peek().NeverCancel && ((m_character.Utilities.IsFacingPlayer() && !IsGameObjectInViewDirection(m_character.Stats.Waypoints.Peek().gameObject)) || !m_character.Utilities.IsFacingPlayer()))
                {
                    // Reached inside a trap when the next waypoint may be cancelled and the
                    // character either faces away from the player or faces the player without that
                    // waypoint lying ahead in its view direction.
                    DebugX.Log("stop going through the trap, the player is not there anymore");
                    // This divides by the trap modifier of the next waypoint, so it must run
                    // before ClearWaypoints empties the queue. Example: speed 1 with modifier 0.5
                    // becomes 2.
                    m_character.Stats.MovementSpeed /= m_character.Stats.Waypoints.Peek().TrapMovementModifier;
                    m_character.Stats.ClearWaypoints();
                    // Following characters go back to the player; all others return to their
                    // previous behaviour.
                    if (m_character.Stats.Following) { m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer; }
                    else
                    {
                        m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                    }
                }
                else if (m_character.Components.CurrentTrap != null && m_character.Components.CurrentTrap.WalkNow && m_character.Stats.TrapEnterWaypoint != null)
                {
                    // With WaitForPlayerLeaveTarget, the player must be out of both this
                    // waypoint's area and the area of its first ActivateAfter waypoint.
                    if (m_character.Stats.TrapEnterWaypoint.WaitForPlayerLeaveTarget)
                    {
                        // If ActivateAfter is empty this never passes, and the character keeps
                        // standing. Only index 0 of ActivateAfter is checked.
                        if (m_character.Stats.TrapEnterWaypoint.ActivateAfter.Length != 0 && !m_character.Stats.TrapEnterWaypoint.PlayerInArea && !m_character.Stats.TrapEnterWaypoint.ActivateAfter[0].PlayerInArea)
                        {
                            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                            // When DoWaypointCommandOnWalkUnsafe is set, the command is not run on
                            // this path.
                            if (!m_character.Stats.TrapEnterWaypoint.DoWaypointCommandOnWalkUnsafe)
                            {
                                m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                            }
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.zero;
                        }
                    }
                    else
                    {
                        // Only Patrol and MoveToPlayer are restored. Any other previous behaviour,
                        // such as Wait or Evaluate, is replaced by MoveToPlayer.
                        if (m_character.Stats.LastBehaviour != WalkBehaviours.Patrol && m_character.Stats.LastBehaviour != WalkBehaviours.MoveToPlayer)
                        {
                            m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                        }
                        else
                        {
                            m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                        }

                        if (!m_character.Stats.TrapEnterWaypoint.DoWaypointCommandOnWalkUnsafe)
                        {
                            m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                        }
                    }
                }
                else if (m_character.Components.CurrentTrap != null)
                {
                    // Inside a trap that is not yet walkable: hold still.
                    m_character.Stats.Direction = Vector2.zero;
                }
                else if (m_character.Stats.TrapEnterWaypoint != null && m_character.Stats.TrapEnterWaypoint.WaitForPlayerLeaveTarget)
                {
                    // Same leave-area test as in the trap branch, but here the command runs
                    // without checking DoWaypointCommandOnWalkUnsafe.
                    if (m_character.Stats.TrapEnterWaypoint.ActivateAfter.Length != 0 && !m_character.Stats.TrapEnterWaypoint.PlayerInArea && !m_character.Stats.TrapEnterWaypoint.ActivateAfter[0].PlayerInArea)
                    {
                        m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                        m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.zero;
                    }
                }
                else
                {
                    // Nothing is left to wait for, so Evaluate ends and the previous behaviour
                    // resumes.
                    m_character.Stats.ClearWaypoints();
                    m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;
                }
            }
            else
            {
                // Each check returns true when it took over movement this frame. The order sets
                // the priority: waypoints, then patrol, then movement target, then target
                // character, then the player.
                if (CheckWaypoints())
                { return; }

                if (CheckPatrol())
                { return; }

                // May switch the character to Stay, but does not end the frame.
                CheckForWall();

                if (CheckMovementTarget())
                { return; }

                // Only Alva looks for poisoned companions.
                if (m_character.CharacterName == LocaDatabase.Characters.Alva)
                {
                    CheckForPoisonedCompanions();
                }

                // Checke ob TargetCharacter vorhanden (;
                if (m_character.Stats.TargetCharacter != null && m_character.Stats.FollowTargetCharacter && m_character.Stats.TargetCharacter != Player.CurrentPlayer)
                {
                    // Chasing a non-player target: backward walking is cleared and facing is reset
                    // to the base facing direction.
                    m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                    m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

                    // On another layer, FindNextLayerDirection gets true when the target's layer
                    // number is lower. The vertical component is then 1 only when the target is
                    // higher, e.g. own y 2 and target y 5 gives y = 1.
                    if (LayerManager.LayersReady && m_character.Stats.TargetCharacter.Stats.CurrentLayer != m_character.Stats.CurrentLayer) 
                    {
                        if (m_character.Stats.TargetCharacter.Stats.CurrentLayer < m_character.Stats.CurrentLayer)
                        {
                            FindNextLayerDirection(true);
                        }
                        else
                        {
                            FindNextLayerDirection(false);
                        }

                        // Only y is replaced; the x that FindNextLayerDirection produced is kept.
                        direction = m_character.Stats.Direction;
                        direction.y = m_character.transform.position.y >= m_character.Stats.TargetCharacter.transform.position.y ? 0 : 1;

                        m_character.Stats.Direction = direction;
                    }
                    else
                    {
                        // Same layer: walk straight toward the target's x.
                        if (m_character.Stats.TargetCharacter.transform.position.x < m_character.transform.position.x)
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        

                        // Within StopOrAttackDistance the character stops, faces forward and
                        // checks whether to disengage.
                        if (Mathf.Abs(m_character.Stats.TargetCharacter.transform.position.x - m_character.transform.position.x) < StopOrAttackDistance())
                        {
                            CheckDisengage();
                            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                            m_character.Stats.Direction = Vector2.zero;
                        }
                    }

                    // Returning here skips the player-direction and view-direction checks while a
                    // target is being chased.
                    return;
                }

                // Fallback when no check above took over: orient toward the player.
                CheckPlayerDirection();
                CheckViewDirection();
            }

            // Used only inside the target branch, so TargetCharacter is non-null here.
            float StopOrAttackDistance()
            {
                // StopDistance applies to non-combat characters and to combat companions whose
                // target is busy with someone else. If the target is targeting this character or
                // nothing, the smaller of StopDistance and AttackDistance applies, e.g. 2 and 1.1
                // give 1.1.
                if (CombatManager.ContainsCompanion(m_character) && m_character.Stats.TargetCharacter.Stats.TargetCharacter != m_character && m_character.Stats.TargetCharacter.Stats.TargetCharacter != null
                || !CombatManager.ContainsCompanion(m_character))
                {
                    return m_character.Stats.StopDistance;
                }
                else
                {
                    if(m_character.Stats.StopDistance > m_character.Stats.AttackDistance)
                        return m_character.Stats.AttackDistance;
                    else
                        return m_character.Stats.StopDistance;
                }
            }
        }

        /// <summary>
        /// Unlike HandleFollow, this has no door or stand-behind handling and no waypoint or
        /// Evaluate step, and it passes true to CheckMovementTarget.
        /// </summary>
        public void HandleStay()
        {
            SetMovementState();

            HandleAirTime();
            HandleCompanionAttack();

            if (CheckPatrol())
            { return; }

            CheckForWall();

            if (CheckMovementTarget(true))
            { return; }

            if (m_character.CharacterName == LocaDatabase.Characters.Alva)
            {
                CheckForPoisonedCompanions();
            }

            // combat
            if (m_character.Stats.CombatStyle == CombatStyles.Defensive && CombatManager.ContainsCompanion(m_character))
            {
                // A defensive combat companion that is not on a trigger plate repositions when its
                // target is on another layer or farther than RangedAttackDistance away.
                if (!m_character.Stats.OnTriggerPlate && m_character.Stats.TargetCharacter != null
                && (m_character.Stats.TargetCharacter.Stats.CurrentLayer != m_character.Stats.CurrentLayer || Mathf.Abs(m_character.Stats.TargetCharacter.transform.position.x - m_character.transform.position.x) > m_character.Stats.RangedAttackDistance))
                {
                    // The destination starts at the target's x and is shifted so the character
                    // ends about RangedAttackDistance minus 1 away from it.
                    float inputX = m_character.Stats.TargetCharacter.transform.position.x;

                    if (m_character.Stats.TargetCharacter.Stats.CurrentLayer != m_character.Stats.CurrentLayer)
                    {
                        // Across layers the shift follows the chosen walk direction. Example:
                        // target x 10 and range 5 give 14 when Direction.x is positive, otherwise
                        // 6.
                        FindNextLayerDirection(m_character.Stats.TargetCharacter.Stats.CurrentLayer < m_character.Stats.CurrentLayer, m_character.Stats.TargetCharacter.transform);
                        inputX = m_character.Stats.Direction.x > 0 ? inputX + m_character.Stats.RangedAttackDistance - 1 : inputX - m_character.Stats.RangedAttackDistance + 1;
                    }
                    else if (Mathf.Abs(inputX - m_character.transform.position.x) > 1)
                    {
                        // On the same layer the shift is toward the character's side, and only
                        // when more than 1 unit apart. Example: target 10, character 20, range 5
                        // gives 14.
                        inputX = inputX < m_character.transform.position.x ? inputX + m_character.Stats.RangedAttackDistance - 1 : inputX - m_character.Stats.RangedAttackDistance + 1;
                    }

                    // The move targets the target's layer and switches the walk behaviour to
                    // MoveToPlayer.
                    m_character.Actions.MoveTo(inputX, m_character.Stats.TargetCharacter.Stats.CurrentLayer, WalkBehaviours.MoveToPlayer);
                }
                else if (m_character.Stats.TargetCharacter != null)
                {
                    // Already in range on the same layer: only face the target.
                    if (m_character.Stats.TargetCharacter.transform.position.x < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }
                }
                else
                {
                    // A defensive combat companion without a target asks the combat manager for a
                    // new assignment.
                    DebugX.Log("reassigning companions, as " + m_character.Stats.CharacterName + " does not have a target");
                    CombatManager.ReassignCompanions();
                }

                // Runs after every branch above: any enemy targeting this character triggers a
                // disengage check.
                if (CombatManager.GetEnemies().Any(e => e.Stats.TargetCharacter == m_character))
                {
                    CheckDisengage();
                }
            }
            else
            {
                // Characters registered as combat enemies use the default player-direction check;
                // all others pass false.
                if (CombatManager.ContainsEnemy(m_character))
                {
                    CheckPlayerDirection();
                }
                else
                {
                    CheckPlayerDirection(false);
                }

                CheckViewDirection();
            }
        }

        /// <summary>
        /// Counts consecutive calls made inside the fixed time step; any call outside it resets the
        /// count.
        /// </summary>
        public void HandleCompanionJitterFallback()
        {
            if (Time.inFixedTimeStep)
            {
                jitterCounter++;
            }
            else
            {
                jitterCounter = 0;
            }

            // Fires on the 21st consecutive fixed-step call. The counter then restarts, so it can
            // fire again after another 21.
            if (jitterCounter > 20)
            {
                jitterCounter = 0;
                m_character.Stats.ClearWaypoints();

                // Movement target, target character and waypoints are dropped and input is
                // re-enabled, so the character starts over from a neutral state.
                m_character.Stats.HasMovementTarget = false;
                m_character.Stats.TargetCharacter = null;
                m_character.Stats.InputAllowed = true;
                // The base speed is restored; party members also take the player's multiplier
                // without the potion effect.
                m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;
                if (m_character.Stats.InPlayerGroup) m_character.Stats.MovementSpeedMultiplier = Player.CurrentPlayer.Stats.MovementSpeedMultiplierWithoutPotion;
                m_character.Stats.HasMovementTarget = false;
                m_character.Stats.WalkBehaviour = WalkBehaviours.Wait;
                // The standing physics material and the idle animation flags match the halted
                // state.
                m_character.Components.Collider.sharedMaterial = m_character.Components.StandingMaterial;
                m_character.Components.Animator.SetAnimatorParameter("Idle", true);
                m_character.Components.Animator.SetAnimatorParameter("Walking", false);
                m_character.Components.Animator.SetAnimatorParameter("Jumping", false);

                if (m_character.Stats.InPlayerGroup) m_character.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
            }
        }

        /// <summary>
        /// Two stages: a box check with its own cooldown that returns on a hit, then the combat
        /// stage driven by m_attackCooldown and m_rangeCooldown.
        /// </summary>
        public void HandleCompanionAttack()
        {
            // meele attack behind player
            m_hitDamagableCooldown -= Time.deltaTime;
            {
                // The box check runs only for non-defensive characters that are not combat
                // companions, or while EveliusHunter.OnTheHunt is set. Its cooldown is decremented
                // on every call before this test.
                if (m_hitDamagableCooldown < 0 && m_character.Stats.CombatStyle != CombatStyles.Defensive && (!CombatManager.ContainsCompanion(m_character) || EveliusHunter.OnTheHunt))
                {
                    CheckViewDirection();

                    // The box centre lies half the attack distance ahead in the view direction and
                    // is raised by a fixed fraction of the collider height.
                    m_attackOffset = m_character.transform.position;
                    m_attackOffset.x += Mathf.Sign(m_character.Stats.ViewDirection.x) * m_character.Stats.AttackDistance / 2f;
                    m_attackOffset.y += m_character.Components.Collider.bounds.size.y * .45833334f;

                    m_targetMask = m_character.Components.EnemyLayer;
                    // With a cast distance of 0 this is an overlap test of a box AttackDistance
                    // wide and 0.75 collider heights tall, limited to the enemy layer.
                    m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.right * m_character.Stats.AttackDistance + Vector2.up * m_character.Components.Collider.bounds.size.y * .75f, 0, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, 0, m_targetMask);

                    DebugX.DrawBox(m_attackOffset, Vector2.right * m_character.Stats.AttackDistance + Vector2.up * m_character.Components.Collider.bounds.size.y * .75f, 0, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, 0, DebugX.Team.Braretra);

                    // Counts only hits with a Damagable in their children that still has health;
                    // dead objects do not trigger an attack.
                    if (m_hit.Length > 0 && m_hit.Any(h => UtilityFunctions.TryGetComponentInChildren<Damagable>(h.collider.gameObject, out Damagable d) && d.Health > 0))
                    {
                        // Cooldown = minimum plus weapon cooldown, e.g. 0.5 + 1 = 1.5 seconds.
                        // Returning skips the combat stage this frame.
                        m_hitDamagableCooldown = m_character.Stats.MinimumAttackCooldown + (m_character.Stats.HasWeapon ? m_character.Stats.CurrentWeapon.CooldownTime : 0);

                        // start shaking
                        m_character.Stats.CurrentWeapon.WeaponInputStart();
                        m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", true);
                        return;
                    }
                }
            }

            // Out of combat and not disengaged, or with a TrapAhead waypoint next, both cooldowns
            // are zeroed, so the first attack after engaging can happen at once.
            if (!CombatManager.ContainsCompanion(m_character) && !CombatManager.ContainsEnemy(m_character) && !m_character.Stats.DisengagedCombat
            || m_character.Stats.Waypoints.Count > 0 && m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)
            {
                m_attackCooldown = 0f;
                m_rangeCooldown = 0f;
            }
            else
            {
                // A dead target is cleared and companions are reassigned; returning skips
                // attacking this frame.
                if (m_character.Stats.TargetCharacter != null && m_character.Stats.TargetCharacter.Stats.Health <= 0)
                {
                    m_character.Stats.TargetCharacter = null;
                    DebugX.Log("reassigning companion as the current target is dead");
                    CombatManager.ReassignCompanions();
                    return;
                }
                else if (!CombatManager.ContainsEnemy(m_character) && m_character.Stats.TargetCharacter == null && CombatManager.EnemiesCount() > 0)
                {
                    // A companion with no target while enemies remain gets a new assignment.
                    CombatManager.ReassignCompanions();
                }

                m_attackCooldown -= Time.deltaTime;
                m_rangeCooldown -= Time.deltaTime;

                // A supporting follower that is not chasing its target calls Attack directly,
                // without the raycast or the m_attackCooldown gate used below.
                if (m_character.Stats.TargetCharacter != null && m_character.Stats.CombatStyle == CombatStyles.Supporting && m_character.Stats.Following && !m_character.Stats.FollowTargetCharacter)
                {
                    m_character.Actions.Attack();
                }
                else
                {
                    // reset attack distance if a backline character moved in to help if an enemy is too close
                    if (m_character.Stats.CombatStyle == CombatStyles.Defensive && m_attackCooldown <= 0)
                    {
                        // Runs each time the melee cooldown has expired, undoing the ranged attack
                        // distance set in the ranged branch.
                        m_character.Stats.AttackDistance = 1.1f;
                    }

                    m_attackOffset = m_character.transform.position;
                    m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2f;

                    // Target layers: with the Monster as player, both enemy and player layers are
                    // used; evil characters hit the player layer; everyone else hits the enemy
                    // layer.
                    if (Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster)
                    {
                        m_targetMask = m_character.Components.EnemyLayer + m_character.Components.PlayerLayer;
                    }
                    else
                    {
                        if (m_character.Stats.Evil)
                        {
                            m_targetMask = m_character.Components.PlayerLayer;
                        }
                        else
                        {
                            m_targetMask = m_character.Components.EnemyLayer;
                        }
                    }

                    // The melee ray is cast only when the cooldown has expired. Otherwise m_hit
                    // keeps older results, but the check below also requires an expired cooldown.
                    if (m_attackCooldown <= 0)
                    {
                        m_hit = Physics2D.RaycastAll(m_attackOffset, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_targetMask);
                        Debug.DrawRay(m_attackOffset, (m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left) * m_character.Stats.AttackDistance, Color.cyan);
                    }

                    // A hit counts only if it is the current target, or, with no target, a
                    // Player-type character.
                    if (m_attackCooldown <= 0 && m_hit.Length > 0 && m_hit.Any(h => (h.collider.TryGetComponent(out Character c) && (m_character.Stats.TargetCharacter == c || (m_character.Stats.TargetCharacter == null && c.Stats.CharacterType == CharacterTypes.Player)))))
                    {
                        m_attackCooldown = m_character.Stats.MinimumAttackCooldown + (m_character.Stats.HasWeapon ? m_character.Stats.CurrentWeapon.CooldownTime : 0);
                        // Keeps the ranged cooldown from running out before the melee cooldown:
                        // 0.2 against 1.5 becomes 1.7.
                        if (m_rangeCooldown < m_attackCooldown)
                        {
                            m_rangeCooldown += m_attackCooldown;
                        }

                        m_character.Actions.Attack();
                    }
                    else if (m_character.Stats.CombatStyle == CombatStyles.Defensive && m_rangeCooldown <= 0)
                    {
                        m_character.Stats.AttackDistance = m_character.Stats.RangedAttackDistance;

                        m_hit = Physics2D.RaycastAll(m_attackOffset, m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left, m_character.Stats.AttackDistance, m_targetMask);
                        Debug.DrawRay(m_attackOffset, (m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left) * m_character.Stats.AttackDistance, Color.cyan);

                        if (m_hit.Length > 0 && m_hit.Any(h => h.collider.TryGetComponent(out Character c) && (m_character.Stats.TargetCharacter == c || (m_character.Stats.TargetCharacter == null && c.Stats.CharacterType == CharacterTypes.Player))))
                        {
                            // Ranged cooldown = minimum plus RangedAttackCooldown, independent of
                            // the weapon.
                            m_rangeCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.RangedAttackCooldown;

                            m_character.Actions.RangeAttack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The player is idle, this character is not a combat companion and has no movement target
        /// or waypoints, and its pickup collider overlaps the player's collider; the list is
        /// cleared before it is reused.
        /// </summary>
        public void HandleCompanionBehindPlayer()
        {
            standBehindResults.Clear();
            if (Player.CurrentPlayer.Stats.Direction == Vector2.zero && !CombatManager.ContainsCompanion(m_character)
            && !m_character.Stats.HasMovementTarget && m_character.Stats.Waypoints.Count <= 0
            && m_character.Components.PickupCollider.OverlapCollider(standBehindFilter, standBehindResults) > 0
            && standBehindResults.Contains(Player.CurrentPlayer.Components.Collider))
            {
                // Any frame that fails the condition resets the timer, so the 0.5 seconds must be
                // uninterrupted.
                timeBehindPlayer += Time.deltaTime;
                if (timeBehindPlayer >= .5f)
                {
                    timeBehindPlayer = 0f;

                    // The first WalkAside argument is true when the character is left of the
                    // player, and false otherwise.
                    if (m_character.transform.position.x < Player.CurrentPlayer.transform.position.x)
                    {
                        m_character.Actions.WalkAside(true, false, 0, false);
                    }
                    else
                    {
                        m_character.Actions.WalkAside(false, false, 0, false);
                    }
                }
            }
            else
            {
                timeBehindPlayer = 0f;
            }
        }

        public void HandleCompanionBehindCompanion()
        {
            // After a walk-aside has been issued, further ones are blocked until the player gives
            // new input, so one player input allows at most one nudge.
            if (m_lastCompanionWalkAsideFrame > Player.CurrentPlayer.Stats.LastInputFrame)
            { return; }

            // Reuses standBehindResults, which OverlapCollider refills here for this character's
            // own idle state.
            if (m_character.Stats.Direction == Vector2.zero && !CombatManager.ContainsCompanion(m_character)
            && !m_character.Stats.HasMovementTarget && m_character.Stats.Waypoints.Count <= 0
            && m_character.Components.PickupCollider.OverlapCollider(standBehindFilter, standBehindResults) > 0)
            {
                // The player's collider and pickup range are removed, so only overlaps with other
                // objects remain.
                if (standBehindResults.Contains(Player.CurrentPlayer.Components.Collider))
                {
                    standBehindResults.Remove(Player.CurrentPlayer.Components.Collider);
                }
                if (standBehindResults.Contains(Player.CurrentPlayer.Components.PickupRange))
                {
                    standBehindResults.Remove(Player.CurrentPlayer.Components.PickupRange);
                }

                if (standBehindResults.Count == 0)
                {
                    timeBehindCompanion = 0f;
                    return;
                }

                timeBehindCompanion += Time.deltaTime;
                // The overlap must last 0.4 seconds without interruption.
                if (timeBehindCompanion >= .4f)
                {
                    // Only the first remaining collider is considered; if it has no Character, the
                    // timer resets and nothing moves.
                    Character c = standBehindResults[0].GetComponent<Character>();

                    timeBehindCompanion = 0f;

                    if (c == null) { return; }

                    // The character earlier in the player's following list stays, and the other
                    // one steps aside. IndexOf returns -1 for a character that is not in the list,
                    // which makes it count as earliest.
                    if (c != null && c.Stats.Following && Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(m_character) < Player.CurrentPlayer.Stats.GetFollowingCompanions().IndexOf(c))
                    {
                        if (c.transform.position.x < Player.CurrentPlayer.transform.position.x)
                        {
                            // The step length is twice the width of the character that stays, plus
                            // 0.2, e.g. a width of 0.8 gives 1.8.
                            c.Actions.WalkAside(true, true, m_character.Components.Collider.bounds.size.x * 2 + .2f, false);
                        }
                        else
                        {
                            c.Actions.WalkAside(false, true, m_character.Components.Collider.bounds.size.x * 2 + .2f, false);
                        }
                        // Recording the frame blocks further walk-asides until the player's next
                        // input.
                        m_lastCompanionWalkAsideFrame = Time.frameCount;
                    }
                    else
                    {
                        if (m_character.transform.position.x < Player.CurrentPlayer.transform.position.x)
                        {
                            m_character.Actions.WalkAside(true, true, c != null ? c.Components.Collider.bounds.size.x * 2 + .2f : 0, false);
                        }
                        else
                        {
                            m_character.Actions.WalkAside(false, true, c != null ? c.Components.Collider.bounds.size.x * 2 + .2f : 0, false);
                        }
                        m_lastCompanionWalkAsideFrame = Time.frameCount;
                    }
                }
            }
            else
            {
                timeBehindCompanion = 0f;
            }
        }

        public int CheckGoldDemand()
        {
            // These two characters always return 0, before any gold is counted.
            if (m_character.CharacterName == LocaDatabase.Characters.Alva || m_character.CharacterName == LocaDatabase.Characters.Sobu)
            {
                return 0; // no gold for them because they are just good fellas
            }

            // Sums the player's gold from the carried sack, gold sacks held in either hand, and 1
            // for each held coin.
            int currentGold = 0;
            Character player = Player.CurrentPlayer;
            if (player.Stats.CurrentGoldSack)
            {
                currentGold += player.Stats.CurrentGoldSack.CurrentGold;
            }

            if (player.Stats.HasWeapon && player.Stats.CurrentWeapon.GetComponent<GoldSack>() != null)
            {
                currentGold += player.Stats.CurrentWeapon.GetComponent<GoldSack>().CurrentGold;
            }

            if (player.Stats.HasWeapon && player.Stats.CurrentWeapon.CompareTag("Coin"))
            {
                currentGold++;
            }

            if (player.Stats.HasSecondItem && player.Stats.ItemInSecondHand.GetComponent<GoldSack>() != null)
            {
                currentGold += player.Stats.ItemInSecondHand.GetComponent<GoldSack>().CurrentGold;
            }

            if (player.Stats.HasSecondItem && player.Stats.ItemInSecondHand.CompareTag("Coin"))
            {
                currentGold++;
            }

            // A demand needs loyalty below MaxLoyalityFromGold, a loyalty level other than
            // Perfect, Great or Bummed, and more than 1 gold above StartGold. Example: sack 10
            // plus a held coin gives 11; StartGold 5 returns 6. A surplus of exactly 1 returns 0.
            if (m_character.Stats.Loyality < m_character.Stats.MaxLoyalityFromGold && currentGold - m_character.Stats.StartGold > 1
             // don't demand gold if we are already satisfied
             && m_character.Stats.GetLoyalityLevel() != CharacterStats.LoyalityLevel.Perfect && m_character.Stats.GetLoyalityLevel() != CharacterStats.LoyalityLevel.Great && m_character.Stats.GetLoyalityLevel() != CharacterStats.LoyalityLevel.Bummed
             )
            {
                return currentGold - m_character.Stats.StartGold;
            }
            else
            {
                return 0;
            }
        }

        public IEnumerator DoBalconyJump()
        {
            yield break;
        }

        // ------------------------------------- helper

        public bool IsVisible()
        {
            // True only when the character has a PickupItem whose renderer Unity currently reports
            // as visible to some camera.
            return m_character.GetComponent<PickupItem>() != null && m_character.GetComponent<PickupItem>().Renderer.isVisible;
        }

        /// <summary>
        /// Checks once per frame whether PlayerDistance, which has a public setter, has reached
        /// maxTalkDist, then raises DistanceReached if it has subscribers.
        /// </summary>
        private IEnumerator PlayerDistanceRoutine()
        {
            PlayerDistance = 0f;

            while (PlayerDistance < maxTalkDist)
            {
                yield return null;
            }

            DistanceReached?.Invoke();
        }

        /// <summary>
        /// Uses LastDirection.x; values of 0 or below count as facing left.
        /// </summary>
        private bool IsGameObjectInViewDirection(GameObject inSight)
        {
            // If the GameObject is on the same layer or has no layer
            if (LayerManager.GetOwnLayer(inSight) == m_character.Stats.CurrentLayer || LayerManager.GetOwnLayer(inSight) == -1)
            {
                // checks if the GameObject is infornt of the character
                if (LastDirection.x > 0 && m_character.transform.position.x < inSight.transform.position.x)
                {
                    // Same layer, or an object with no layer (-1): the object counts as in view
                    // only when it lies ahead on the x axis; one behind falls through to false.
                    return true;
                }
                else if (LastDirection.x <= 0 && m_character.transform.position.x > inSight.transform.position.x)
                {
                    return true;
                }
            }
            // If previous direction (also known as direction for where the GameObject is) is equal to its Layer ahead
            else if (LayerManager.GetOwnLayer(inSight) < m_character.Stats.CurrentLayer && NextLayerDirection(true) == LastDirection.x
             || LayerManager.GetOwnLayer(inSight) > m_character.Stats.CurrentLayer && NextLayerDirection(false) == LastDirection.x)
            {
                return true;
            }
            return false;
        }

        private void CheckForWall()
        {
            // OR-ing the AheadLayer bit into WallLayer leaves the mask unchanged only if the bit
            // is already set. Example: WallLayer 0b0100 and AheadLayer 2 pass. Also requires
            // allowed movement, MoveToPlayer and ground contact.
            if (m_character.Stats.AllowMovement && (m_character.Components.WallLayer | 1 << AheadLayer) == m_character.Components.WallLayer && m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer && m_character.Utilities.IsGrounded())
            {
                // A found collider not tagged Wall makes a non-combat character stay. A null
                // collider gives null, which is not false, so the character keeps walking.
                if (LayerAheadCollider(m_character.Components.WallLayer, true)?.CompareTag("Wall") == false && !CombatManager.ContainsCompanion(m_character))
                {
                    m_character.Actions.Stay();
                }
            }
        }
    }
}
