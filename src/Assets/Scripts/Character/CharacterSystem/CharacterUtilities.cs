/*
 * Runs a character's per-frame AI. The poison check scans the player's group and either drinks an
 * antipotion itself or walks to a poisoned member to hand one over. A shared m_givingAntipotion
 * flag blocks further handovers until a three-second cooldown coroutine clears it. HandleAI
 * captures a patrol origin once, lets HandleAIDirection pick a Direction from the highest-priority
 * source, then ramps and mirrors that Direction into ViewDirection. Coroutines follow animator
 * states to finish an attack or a door entry and then restore the movement and input fields they
 * changed. TurnAround and ResetPatrol keep the sprite scale, patrolRight and startPosition
 * consistent for the patrol branch.
 */
using System;
using System.Linq;
using UnityEngine;
using LuckyTower.Combat;
using System.Collections;
using LuckyTower.Items;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Acts at most once per second of accumulated Time.deltaTime. Every early exit before the
        /// timer resets it, so the full second always counts from the moment a poisoning is first
        /// seen while this character is free.
        /// </summary>
        private void CheckForPoisonedCompanions()
        {
            // Stops while a handover or its cooldown is running, during combat, with no current
            // player, or when this character is not in the player's group.
            if (m_givingAntipotion || CombatManager.InCombat || Player.CurrentPlayer == null
                || !Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Contains(m_character))
            {
                m_timeSinceLastCheck = 0f;
                return;
            }

            // Nobody is poisoned, neither the player nor any group member, so the wait restarts.
            if (!(Player.CurrentPlayer.StatusEffects.CurrentStatus.Contains(Status.Poisoned)
                || Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Any(c => c.StatusEffects.CurrentStatus.Contains(Status.Poisoned))))
            {
                m_timeSinceLastCheck = 0f;
                return;
            }

            // Local helper used both for a poisoned group member and for the player. It sets
            // m_givingAntipotion first, so later calls leave at the top check until
            // AntiPotionCooldown clears the flag.
            void GoToCharacter(Character c)
            {
                m_givingAntipotion = true;

                var x = c.transform.position.x;

                // On another layer, FindNextLayerDirection gets whether the target's layer is
                // lower plus the target's transform. The stop point is then shifted 1.5 units
                // along the sign of the Direction.x left by that call.
                if (c.Stats.CurrentLayer != m_character.Stats.CurrentLayer)
                {
                    FindNextLayerDirection(c.Stats.CurrentLayer < m_character.Stats.CurrentLayer, c.transform);

                    x = m_character.Stats.Direction.x > 0 ? x + 1.5f : x - 1.5f;
                }
                else if (Mathf.Abs(x - m_character.transform.position.x) > 1.5f)
                {
                    x = x < m_character.transform.position.x ? x + 1.5f : x - 1.5f;
                }
                else
                {
                    x = m_character.transform.position.x;
                }

                m_character.Actions.MoveTo(x, c.Stats.CurrentLayer);

                // A poisoned companion is made to wait through WaitForPlayerUntil. waitAction
                // starts as null and is built with += so the lambda can refer to itself. It fires
                // on every removed status but detaches itself only when Poisoned is removed.
                if (c.Stats.CharacterType == CharacterTypes.Companion)
                {
                    System.Action<Status> waitAction = null;

                    waitAction += status =>
                    {
                        if (status == Status.Poisoned)
                        {
                            c.StatusEffects.OnRemoveStatus -= waitAction;
                        }
                        DebugX.Log("wait action on " + c.Stats.CharacterName + " fired", DebugX.Team.Braretra, null);
                    };

                    // waitAction is passed by ref, so WaitForPlayerUntil can change the delegate
                    // before the next line subscribes it.
                    c.Actions.WaitForPlayerUntil(ref waitAction, () => Status.Poisoned);

                    c.StatusEffects.OnRemoveStatus += waitAction;
                }

                m_character.Stats.TargetCharacter = c;

                // Runs on arrival. It spawns an antipotion, equips the item's weapon with its
                // object hidden, sets ItemCharacter and triggers MeleeAttack. The cooldown starts
                // here, so the three seconds count from arrival. Setting OnTargetReached to null
                // makes this a one-shot and also drops any other handlers on that event.
                OnTargetReached += () =>
                {
                    PickupItem item = GameObject.Instantiate(GameManager.Instance.ItemLibrary.GetItem("antipotion"));
                    item.FirstTimeGrounded = true;

                    m_character.Actions.EquipWeapon(item.ItemWeapon);
                    m_character.Stats.CurrentWeapon.gameObject.SetActive(false);

                    item.ItemCharacter = m_character;
                    m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", true);

                    m_character.StartCoroutine(AntiPotionCooldown());

                    OnTargetReached = null;
                };
            }

            // The timer only advances while someone is poisoned and no handover is running.
            m_timeSinceLastCheck += Time.deltaTime;

            if (m_timeSinceLastCheck < 1f)
            {
                return;
            }

            // The first poisoned member in group order is handled and the method returns, so only
            // one member is served per check.
            foreach (Character c in Player.CurrentPlayer.Stats.GetCurrentPlayerGroup())
            {
                if (c.StatusEffects.CurrentStatus.Contains(Status.Poisoned))
                {
                    // The character is poisoned itself and drinks at once. It spawns an
                    // antipotion, equips it and calls Use. If Use returns false, the weapon is
                    // unequipped again. The cooldown starts in both cases.
                    if (c == m_character)
                    {
                        DebugX.Log("alva is poisoned", DebugX.Team.Braretra, null);

                        m_givingAntipotion = true;

                        PickupItem item = GameObject.Instantiate(GameManager.Instance.ItemLibrary.GetItem("antipotion"));

                        m_character.Actions.EquipWeapon(item.ItemWeapon);

                        if (!item.GetComponentInChildren<SpecialItem>().Use(m_character))
                        {
                            DebugX.LogError("something went wrong, while Alva tried to drink a potion", DebugX.Team.All, null);

                            m_character.Actions.EquipWeapon(null, false);
                        }

                        m_character.StartCoroutine(AntiPotionCooldown());
                    }
                    else
                    {
                        DebugX.Log("someone else (" + c.Stats.CharacterName + ") is being poisoned", DebugX.Team.Braretra, null);
                        GoToCharacter(c);
                    }

                    return;
                }
            }

            // Helping the player below needs Loyality above 5. For example, 5 returns here and 6
            // continues.
            if (m_character.Stats.Loyality <= 5)
            {
                return;
            }

            // Because && binds tighter than ||, this skips in three cases. First, when the player
            // is not poisoned. Second, when the character is not Following and is either more than
            // 1.5 units away or on a different layer from the player. Third, when the player is in
            // an Evelius dialogue.
            if (!Player.CurrentPlayer.StatusEffects.CurrentStatus.Contains(Status.Poisoned)
                || !m_character.Stats.Following
                && (Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) > 1.5f
                || LevelLayers.LayerManager.CurrentPlayerLayer != m_character.Stats.CurrentLayer)
                || Player.CurrentPlayer.Components.DialogueManager.InDialogue
                && Player.CurrentPlayer.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius)
            {
                return;
            }

            GoToCharacter(Player.CurrentPlayer);
        }

        /// <summary>
        /// Keeps m_givingAntipotion set for three seconds so the poison check cannot start another
        /// handover straight away.
        /// </summary>
        private IEnumerator AntiPotionCooldown()
        {
            yield return UtilityFunctions.Wait(3f);

            m_givingAntipotion = false;
        }

        /// <summary>
        /// Waits for AttackPhase to turn on and holds WalkBehaviour at Wait while it lasts. When
        /// AttackPhase turns off, it clears its own targeting and restores OriginalMovementSpeed.
        /// It also releases every enemy whose TargetCharacter is this character.
        /// </summary>
        private IEnumerator WaitForAttackEnd()
        {
            yield return new WaitUntil(() => m_character.Components.Animator.GetAnimationBool("AttackPhase"));

            m_character.Stats.WalkBehaviour = WalkBehaviours.Wait;

            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("AttackPhase"));

            m_character.Stats.TargetCharacter = null;
            m_character.Stats.FollowTargetCharacter = false;
            m_character.Stats.HasMovementTarget = false;

            m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;

            foreach (Character e in CombatManager.GetEnemies().Where(c => c.Stats.TargetCharacter == m_character))
            {
                e.Stats.TargetCharacter = null;
                e.Stats.FollowTargetCharacter = false;
            }

            // The argument is true only when fewer enemies stand to the left than to the right.
            // Example: 1 left and 3 right gives true; equal counts give false.
            m_character.Actions.WalkToWall(CombatManager.GetEnemies().Where(e => e.transform.position.x < m_character.transform.position.x).Count()
                < CombatManager.GetEnemies().Where(e => e.transform.position.x > m_character.transform.position.x).Count());
        }

        /// <summary>
        /// Locks input, opens the door and disables the pickup collider while the enter animation
        /// plays. The lambda is kept in m_enterDoorAction so the same delegate instance can be
        /// removed from the player's OnEnterDoor at the end.
        /// </summary>
        private IEnumerator WaitForEnterDoor()
        {
            m_character.Stats.InputAllowed = false;

            m_character.Stats.DoorToEnter.Animator.SetBool("Open", true);

            m_character.Components.PickupCollider.enabled = false;

            m_enterDoorAction = x =>
            {
                OnPlayerEnterDoor(x);
            };

            Player.CurrentPlayer.Actions.OnEnterDoor += m_enterDoorAction;

            // Waits until animator layer 2 is in the enter-door state and that state is at least
            // 90% through its normalized time.
            yield return new WaitUntil(() => m_character.Components.Animator.IsAnimationState("hubert_enter door", 2));

            yield return new WaitUntil(() => m_character.Components.Animator.AnimatorComponent.GetCurrentAnimatorStateInfo(2).normalizedTime >= 0.9f);

            // While RunFromHammerguy is set, the animator object is hidden and the coroutine
            // suspends until the flag clears.
            if (m_character.Stats.RunFromHammerguy)
            {
                m_character.Components.Animator.gameObject.SetActive(false);

                yield return new WaitUntil(() => !m_character.Stats.RunFromHammerguy);
            }

            // If the current room is still the door's own room, the door is just closed.
            // Otherwise, unless the current room is the target room, the character stops and is
            // reparented and placed at TargetPosition in the target room. Nothing moves when
            // DoorToEnter is null or the current room is already the target room.
            if (m_character.Stats.DoorToEnter != null && GameManager.Instance.CurrentRoom == m_character.Stats.DoorToEnter.Room)
            {
                m_character.Stats.DoorToEnter.Animator.SetBool("Open", false);
            }
            else if (m_character.Stats.DoorToEnter == null || GameManager.Instance.CurrentRoom != m_character.Stats.DoorToEnter.TargetRoom)
            {
                if (m_character.Stats.DoorToEnter != null)
                {
                    m_character.Actions.Stay();

                    m_character.transform.SetParent(m_character.Stats.DoorToEnter.TargetRoom.transform);

                    m_character.transform.position = m_character.Stats.DoorToEnter.TargetPosition;
                }
            }

            // Always runs at the end. It shows the animator again, plays the end state on layer 2
            // and restores the collider and input. It also clears DoorToEnter and detaches the
            // forwarded door handler so it cannot fire after the entry.
            m_character.Components.Animator.gameObject.SetActive(true);

            m_character.Components.Animator.PlayAnimationState("hubert_enter_door_END", 2);

            m_character.Components.PickupCollider.enabled = true;

            m_character.Stats.DoorToEnter = null;
            m_character.Stats.InputAllowed = true;

            Player.CurrentPlayer.Actions.OnEnterDoor -= m_enterDoorAction;

            m_hammerguyEnterDoor = null;
        }

        /// <summary>
        /// Without turn, it only clears patrolSetup, so the next HandleAI call captures the origin
        /// and direction again. With turn, the origin becomes the current position. patrolRight is
        /// then true when FacingDirection and the sign of localScale.x disagree, which is the
        /// reverse pairing of the test HandleAI uses at setup.
        /// </summary>
        public void ResetPatrol(bool turn = false)
        {
            if (!turn)
            {
                patrolSetup = false;

                return;
            }

            startPosition = m_character.transform.position;
            patrolRight = m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.localScale.x < 0
                || m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.localScale.x > 0;
        }

        /// <summary>
        /// The sprite is mirrored by negating localScale.x only when CurrentFacingDirection differs
        /// from FacingDirection, so calling this twice in one state does not flip it back. The two
        /// directions are synced afterwards.
        /// </summary>
        public void TurnAround()
        {
            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);

            if (m_character.Stats.CurrentFacingDirection != m_character.Stats.FacingDirection)
            {
                var localScale = m_character.transform.localScale;

                localScale.x *= -1;

                m_character.transform.localScale = localScale;
            }

            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

            // While patrolling, the leg direction is reversed and the origin moves here, so the
            // next leg measures PatrolRange / 2 from the turning point.
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Patrol)
            {
                patrolRight = !patrolRight;
                startPosition = m_character.transform.position;
            }
            else if (m_character.Stats.WalkBehaviour == WalkBehaviours.MoveToPlayer)
            {
                // Chasing stops counting as a combat enemy. If the previous behaviour was also
                // MoveToPlayer, patrol is rebuilt from the new orientation and WalkBehaviour
                // switches to Patrol.
                CombatManager.RemoveEnemy(m_character);

                if (m_character.Stats.LastBehaviour == WalkBehaviours.MoveToPlayer)
                {
                    ResetPatrol(true);

                    m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                }
            }
        }

        /// <summary>
        /// The patrol origin is captured lazily on the first call, or after ResetPatrol().
        /// patrolRight is true when FacingDirection agrees with the sign of localScale.x.
        /// </summary>
        public virtual void HandleAI()
        {
            if (!patrolSetup)
            {
                startPosition = m_character.transform.position;
                patrolRight = m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.localScale.x > 0 || m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.localScale.x < 0;
                patrolSetup = true;
            }

            // Direction is chosen first. The attack logic is skipped while layer 0 is already
            // playing "attack".
            HandleAIDirection();

            if (!m_character.Components.Animator.IsAnimationState("attack", 0))
            {
                HandleAIAttack();
            }

            // inputStart ramps up from 0 during continuous movement and is set back to 1 once it
            // passes 1, so it can exceed 1 by one frame's deltaTime. It drops back to 0 as soon as
            // Direction is zero.
            if (m_character.Stats.Direction != Vector2.zero)
            {
                if (inputStart <= 1f)
                {
                    inputStart += Time.deltaTime;
                }
                else
                {
                    inputStart = 1f;
                }

                direction = m_character.Stats.Direction;

                // When the curve has keys, direction.x is scaled by the curve at inputStart and
                // written back to Stats.Direction. Example: after 0.5 s of input, x is multiplied
                // by the curve's value at 0.5.
                if (m_character.Stats.MovementSmoothIn.length > 0)
                {
                    direction.x *= m_character.Stats.MovementSmoothIn.Evaluate(inputStart);

                    m_character.Stats.Direction = direction;
                }

                // When walking backwards, only the view is mirrored, so the character keeps
                // looking toward what it backs away from while Direction keeps the movement sign.
                if (m_character.Components.Animator.GetAnimationBool("WalkingBackwards"))
                {
                    direction.x *= -1;
                }

                m_character.Stats.ViewDirection = direction;
            }
            else
            {
                inputStart = 0f;
            }
        }

        /// <summary>
        /// Fires only when the damage taken equals DamageToActivate exactly. Example: MaximumHealth
        /// 10 and DamageToActivate 3 activate at Health 7. A zero DamageToActivate never activates
        /// here.
        /// </summary>
        public void HandleInactiveAI()
        {
            if (m_character.Stats.DamageToActivate > 0 && m_character.Stats.MaximumHealth == m_character.Stats.Health + m_character.Stats.DamageToActivate)
            {
                m_character.Stats.ActivateEvent.Invoke();

                m_character.Stats.InputAllowed = true;
            }
        }

        /// <summary>
        /// Branch priority runs in this order: using something, evaluating a trap, queued
        /// waypoints, following a non-player target, patrol, and finally approaching VonWansts[0].
        /// </summary>
        public virtual void HandleAIDirection()
        {
            // Only the first enemy in CombatManager's list that has a combat style and is not
            // evading uses the smaller of StopDistance and AttackDistance. Everyone else keeps
            // StopDistance. Example: StopDistance 3 and AttackDistance 2 give that enemy 2 and the
            // others 3.
            float StopOrAttackDistance()
            {
                if (CombatManager.ContainsEnemy(m_character) && CombatManager.GetEnemies().IndexOf(m_character) != 0
                    || !CombatManager.ContainsEnemy(m_character)
                    || m_character.Stats.CombatStyle == CombatStyles.None
                    || m_character.Stats.UseEvadeBehaviour)
                {
                    return m_character.Stats.StopDistance;
                }

                return m_character.Stats.StopDistance > m_character.Stats.AttackDistance ? m_character.Stats.AttackDistance : m_character.Stats.StopDistance;
            }

            SetMovementState();

            // Keeps using the object while there is no trap or the trap is active, and reports
            // Exhausted once the trap is inactive.
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.UsingSomething)
            {
                if (m_character.Stats.UsingSomething.Trap == null)
                {
                    m_character.Stats.UsingSomething.Using();
                }
                else if (m_character.Stats.UsingSomething.Trap.Active)
                {
                    m_character.Stats.UsingSomething.Using();
                }
                else
                {
                    m_character.Stats.UsingSomething.Exhausted();
                }
            }
            else if (m_character.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
            {
                // Stands still at a trap until it reports WalkNow. It then restores LastBehaviour
                // and runs the entry waypoint's command.
                if (m_character.Components.CurrentTrap != null && m_character.Components.CurrentTrap.WalkNow)
                {
                    m_character.Stats.WalkBehaviour = m_character.Stats.LastBehaviour;

                    m_character.Stats.TrapEnterWaypoint.DoWaypointCommand(m_character);
                }
                else if (m_character.Components.CurrentTrap != null)
                {
                    m_character.Stats.Direction = Vector2.zero;
                }
                else if (m_character.Stats.TrapEnterWaypoint != null && m_character.Stats.TrapEnterWaypoint.WaitForPlayerLeaveTarget)
                {
                    if (m_character.Stats.TrapEnterWaypoint.ActivateAfter.Length > 0 && !m_character.Stats.TrapEnterWaypoint.ActivateAfter[0].PlayerInArea)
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
                    // With neither a trap nor a waiting waypoint, Evaluate has nothing to resolve,
                    // so it logs and falls back to Patrol.
                    Debug.LogError("The trap you are trying to access is not set in the editor");

                    m_character.Stats.WalkBehaviour = WalkBehaviours.Patrol;
                }
            }
            else if (m_character.Stats.Waypoints.Count > 0)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

                // The target is cached only when the queue head changes, so the ActivateOnExit
                // offset below is applied once per waypoint.
                if (nextWaypoint != m_character.Stats.Waypoints.Peek())
                {
                    nextWaypoint = m_character.Stats.Waypoints.Peek();
                    targetPosition = nextWaypoint.transform.position;
                }

                // The layer is reached before x. FindNextLayerDirection gets true when the
                // waypoint's layer is lower.
                if (!nextWaypoint.IgnoreLayer && nextWaypoint.Layer != m_character.Stats.CurrentLayer)
                {
                    if (nextWaypoint.Layer < m_character.Stats.CurrentLayer)
                    {
                        FindNextLayerDirection(true);
                    }
                    else
                    {
                        FindNextLayerDirection(false);
                    }
                }
                else
                {
                    // For ActivateOnExit, the target is pushed 2 units beyond the waypoint in the
                    // direction of travel. Example: waypoint at 5 and character at 8 give 3. The
                    // equality check stops the offset from stacking.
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

                    direction = targetPosition.x < m_character.transform.position.x ? Vector2.left : Vector2.right;

                    // y is 1 only when the target is higher than the character, and 0 when it is
                    // level or lower.
                    direction.y = m_character.transform.position.y >= targetPosition.y ? 0 : 1;

                    m_character.Stats.Direction = direction;
                }
            }
            else if (m_character.Stats.TargetCharacter != null
                && m_character.Stats.FollowTargetCharacter
                && m_character.Stats.TargetCharacter != Player.CurrentPlayer)
            {
                // Following another character: it crosses layers first, then climbs only while the
                // target is above.
                if (LevelLayers.LayerManager.LayersReady && m_character.Stats.TargetCharacter.Stats.CurrentLayer != m_character.Stats.CurrentLayer)
                {
                    if (m_character.Stats.TargetCharacter.Stats.CurrentLayer < m_character.Stats.CurrentLayer)
                    {
                        FindNextLayerDirection(true);
                    }
                    else
                    {
                        FindNextLayerDirection(false);
                    }

                    direction = m_character.Stats.Direction;

                    direction.y = m_character.transform.position.y >= m_character.Stats.TargetCharacter.transform.position.y ? 0 : 1;

                    m_character.Stats.Direction = direction;
                }
                else
                {
                    if (m_character.Stats.TargetCharacter.transform.position.x < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }

                    // On the same layer it closes in. Example with StopDistance 2: at 2.5 it walks
                    // toward the target, at 1.7 it stands, and below 1.5 it backs away with
                    // WalkingBackwards on and facing flipped. All of these checks need the
                    // character to be grounded.
                    if (Mathf.Abs(m_character.Stats.TargetCharacter.transform.position.x - m_character.transform.position.x) <= m_character.Stats.StopDistance
                        && IsGrounded())
                    {
                        m_character.Stats.Direction = Vector2.zero;
                    }

                    if (Mathf.Abs(m_character.Stats.TargetCharacter.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance - .5f
                        && IsGrounded())
                    {
                        m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", true);

                        m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection == FacingDirections.right ? FacingDirections.left : FacingDirections.right;

                        if (m_character.Stats.TargetCharacter.transform.position.x < m_character.transform.position.x)
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                    }
                    else
                    {
                        m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                        m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                    }
                }
            }
            else if (m_character.Stats.WalkBehaviour == WalkBehaviours.Patrol)
            {
                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                m_character.Components.Animator.SetAnimatorParameter("Patrol", true);
                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

                // The right leg walks until x reaches startPosition.x + PatrolRange / 2 or a wall.
                // Example: origin 10 and range 6 give 13 going right and 7 going left.
                if (patrolRight)
                {
                    if (m_turnAroundRoutine == null
                        && m_character.transform.position.x < startPosition.x + (m_character.Stats.PatrolRange / 2)
                        && !WallAhead())
                    {
                        m_character.Stats.Direction = Vector2.right;
                    }
                    else
                    {
                        // While paused at the end of a leg, Direction becomes the reverse when
                        // m_turn is set and m_lastDirection still points the old way. Otherwise it
                        // stays zero.
                        if (m_turn && Mathf.Sign(m_lastDirection.x) > 0)
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.zero;
                        }

                        // m_turnAroundRoutine both stops walking and ensures only one
                        // TurnAroundCountdown runs at a time.
                        if (m_turnAroundRoutine != null)
                        {
                            return;
                        }

                        m_turnAroundRoutine = m_character.StartCoroutine(TurnAroundCountdown(false));
                    }
                }
                else
                {
                    // Mirror of the right leg: walks left until startPosition.x - PatrolRange / 2
                    // or a wall.
                    if (m_turnAroundRoutine == null
                        && m_character.transform.position.x > startPosition.x - (m_character.Stats.PatrolRange / 2)
                        && !WallAhead())
                    {
                        m_character.Stats.Direction = Vector2.left;
                    }
                    else
                    {
                        if (m_turn && Mathf.Sign(m_lastDirection.x) < 0)
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.zero;
                        }

                        if (m_turnAroundRoutine != null)
                        {
                            return;
                        }

                        m_turnAroundRoutine = m_character.StartCoroutine(TurnAroundCountdown(true));
                    }
                }
            }
            else
            {
                // Default approach toward VonWansts[0]. Evil characters keep their Patrol animator
                // flag here.
                if (!m_character.Stats.Evil)
                {
                    m_character.Components.Animator.SetAnimatorParameter("Patrol", false);
                }

                // While the player's layer differs, it heads for the next layer, climbing only
                // while VonWansts[0] is above.
                if (LevelLayers.LayerManager.LayersReady && LevelLayers.LayerManager.CurrentPlayerLayer != m_character.Stats.CurrentLayer)
                {
                    m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                    m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;

                    if (LevelLayers.LayerManager.CurrentPlayerLayer < m_character.Stats.CurrentLayer)
                    {
                        FindNextLayerDirection(true);
                    }
                    else
                    {
                        FindNextLayerDirection(false);
                    }

                    direction = m_character.Stats.Direction;

                    direction.y = m_character.transform.position.y >= Player.VonWansts[0].transform.position.y ? 0 : 1;

                    m_character.Stats.Direction = direction;
                }
                else
                {
                    if (Player.VonWansts[0] != null)
                    {
                        // A wall while walking forward makes a Captive stay and anyone else stop
                        // counting as a combat enemy; the direction logic below still runs. A wall
                        // while backing off too close leaves the character idle, since it cannot
                        // retreat further.
                        if (WallAhead())
                        {
                            if (!m_character.Components.Animator.GetAnimationBool("WalkingBackwards"))
                            {
                                if (m_character.Stats.Captive)
                                {
                                    m_character.Actions.Stay();
                                }
                                else
                                {
                                    CombatManager.RemoveEnemy(m_character);
                                }
                            }
                            else if (CombatManager.ContainsEnemy(m_character) &&
                                Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) < StopOrAttackDistance() - m_character.Stats.RetreatDistance)
                            {
                                m_character.Components.Animator.SetAnimatorParameter("Walking", false);
                                m_character.Components.Animator.SetAnimatorParameter("Idle", true);

                                return;
                            }
                        }

                        if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                        {
                            m_character.Stats.Direction = Vector2.left;
                        }
                        else
                        {
                            m_character.Stats.Direction = Vector2.right;
                        }

                        // Within StopOrAttackDistance and grounded, it stops. If it is still at
                        // least StopDistance - RetreatDistance away and IsFacingPlayer(true) is
                        // false, it steps toward the player instead.
                        if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) <= StopOrAttackDistance() && IsGrounded())
                        {
                            m_character.Stats.Direction = Vector2.zero;

                            if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) >= m_character.Stats.StopDistance - m_character.Stats.RetreatDistance && !IsFacingPlayer(true))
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
                        }

                        // Closer than StopOrAttackDistance - RetreatDistance, it moves away from
                        // the player. Unless m_attackDash is set, it also walks backwards with
                        // facing flipped. Example: StopOrAttackDistance 2 and RetreatDistance 0.5
                        // retreat below 1.5.
                        if (Mathf.Abs(Player.VonWansts[0].transform.position.x - m_character.transform.position.x) < StopOrAttackDistance() - m_character.Stats.RetreatDistance && IsGrounded())
                        {
                            if (!m_attackDash)
                            {
                                m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", true);
                                m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection == FacingDirections.right ? FacingDirections.left : FacingDirections.right;
                            }

                            if (Player.VonWansts[0].transform.position.x < m_character.transform.position.x)
                            {
                                m_character.Stats.Direction = Vector2.right;
                            }
                            else
                            {
                                m_character.Stats.Direction = Vector2.left;
                            }
                        }
                        else if (m_character.Stats.Direction != Vector2.zero)
                        {
                            m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                            m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                        }
                    }
                }
            }
        }
    }
}
