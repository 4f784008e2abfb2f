/*
 * Gives a character physics probes around its collider, a throw-velocity solver, movement-mode
 * tracking and the logic that aims its eyes. Each frame EyeMovement picks a target and passes it
 * to SetTarget, which starts SetTargetRoutine to swap EyeTarget after m_delay; HandleLookAt then
 * offsets both eye sprites toward it. m_inEyeDelay, m_delay and m_isBlinking are shared by these
 * routines and Blink. m_currentPos is scratch space reused by CloseToLayer, CheckAhead and
 * CheckBelow, and CheckAhead writes the LastDirection and AheadLayer that CloseToLayer and
 * WaitUntilNotBlocked read.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using SysVec2 = System.Numerics.Vector2;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Casts m_groundCheckBoxSize over zero distance, so it only reports a collider on layer
        /// that already overlaps the box centred one collider height above the pivot: for a
        /// 1.6-tall collider at (2, 0) the box sits at (2, 1.6).
        /// </summary>
        public RaycastHit2D LayerAboveHit(LayerMask layer)
        {
            return Physics2D.BoxCast((Vector2)m_character.transform.position + Vector2.up * m_character.Components.Collider.bounds.size.y, m_groundCheckBoxSize, 0f, Vector2.down, 0f, layer);
        }

        /// <summary>
        /// Casts 0.25 sideways from the collider's front edge, 0.1 above the pivot, with
        /// LastDirection picking the side (zero or negative x counts as left). It stores the hit's
        /// tag in Stats.CloseToColliderTag, or "Nothing" when there is no tagged hit. With
        /// alsoUseBelow, a 0.5 ray straight down from the same point also runs, and its tag
        /// replaces the sideways one.
        /// </summary>
        public bool CloseToLayer(LayerMask layer, bool alsoUseBelow = true)
        {
            m_currentPos = (Vector2)m_character.transform.position;

            if (LastDirection.x > 0)
            {
                m_currentPos.x += m_character.Components.Collider.bounds.size.x / 2;
            }
            else
            {
                m_currentPos.x -= m_character.Components.Collider.bounds.size.x / 2;
            }
            m_currentPos.y += 0.1f;
            var hit = Physics2D.Raycast(m_currentPos, LastDirection.x > 0 ? Vector2.right : Vector2.left, 0.25f, layer);
            if (hit && !string.IsNullOrEmpty(hit.transform.tag))
            {
                m_character.Stats.CloseToColliderTag = hit.transform.tag;
            }
            else
            {
                m_character.Stats.CloseToColliderTag = "Nothing";
            }
            if (alsoUseBelow)
            {
                var hitBelow = Physics2D.Raycast(m_currentPos, Vector2.down, 0.5f, layer);
                if (hitBelow && !string.IsNullOrEmpty(hitBelow.transform.tag))
                {
                    m_character.Stats.CloseToColliderTag = hitBelow.transform.tag;
                }
                else if (m_character.Stats.CloseToColliderTag != "Nothing" && !hit)
                {
                    m_character.Stats.CloseToColliderTag = "Nothing";
                }
                // Any hit on layer counts, tagged or not, so true can come back while the tag
                // reads "Nothing".
                if (hit || hitBelow)
                {
                    return true;
                }
            }
            else if (hit)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs downward velocity and IsGrounded being false; zero vertical speed, as at the top
        /// of a jump, counts as not falling.
        /// </summary>
        public bool IsFalling()
        {
            if (m_character.Components.Rigidbody.velocity.y < 0 && !IsGrounded())
            {
                return true;
            }
            return false;
        }

        public void AssignSortingLayer(Renderer renderer, string sortingLayer, int sortingOrder)
        {
            UtilityFunctions.AssignSortingLayer(renderer, sortingLayer, sortingOrder);
        }

        public void AssignSortingLayer(SortingGroup sortingGroup, string sortingLayer, int sortingOrder)
        {
            UtilityFunctions.AssignSortingLayer(sortingGroup, sortingLayer, sortingOrder);
        }

        /// <summary>
        /// Solves for the launch velocity that carries a projectile from start to target, scaled by
        /// ThrowToPositionStrength. It returns Vector2.zero and logs an error when the x values are
        /// about equal, because the formula divides by the horizontal distance. When the target is
        /// level with start or below it, allowStraight is forced on and the angle stays at
        /// minAngle.
        /// </summary>
        public Vector2 CheckVelocityToPosition(Vector2 start, Vector2 target, float minAngle, bool allowStraight = false)
        {
            var xDif = Mathf.Abs(start.x - target.x);
            if (Mathf.Approximately(xDif, 0))
            {
                DebugX.LogError($"tried to jump from {start.x} to {target.x}", name: DebugX.Team.All);
                return Vector2.zero;
            }
            var yDif = start.y - target.y;
            if (yDif >= 0)
            {
                allowStraight = true;
            }
            // minAngle is in degrees. Zero becomes 0.1 so that tan(angle) is never zero, which for
            // a level target would give 0/0 below.
            float angle = minAngle == 0 ? 0.1f : minAngle;
            // For a higher target the angle aims at a point twice the rise above start over half
            // the distance, so xDif * tan(angle) is four times the rise and the bracket below
            // stays positive. Example: start (0, 0), target (4, 2) gives atan(4 / 2) = 63.43
            // degrees, which is used when minAngle is smaller.
            var newAngle = Mathf.Atan(Mathf.Abs(yDif * (allowStraight ? 1 : 2)) / (xDif / 2)) * Mathf.Rad2Deg;
            if (newAngle > minAngle && !allowStraight)
            {
                angle = newAngle;
            }
            angle *= Mathf.Deg2Rad;

            // With the next statement this reduces to xDif / cos(angle) * sqrt(g / (2 * (yDif +
            // xDif * tan(angle)))), with g = c_gravity: the usual projectile speed. In the example
            // yDif + xDif * tan is -2 + 8 = 6, and with g = 9.81 and strength 1 the magnitude is
            // about 8.09. For a positive c_gravity, a negative bracket yields NaN.
            var velocitySquared = c_gravity * yDif + c_gravity * xDif * Mathf.Tan(angle);

            var magnitude = xDif * (Mathf.Sqrt(velocitySquared) /
                                       ((-1 * Mathf.Sqrt(2) * yDif - Mathf.Sqrt(2) * xDif * Mathf.Tan(angle)) * Mathf.Cos(angle))) * -1 * ThrowToPositionStrength;

            Vector2 velocity = new Vector2(magnitude * Mathf.Cos(angle), magnitude * Mathf.Sin(angle));
            // The angle is always measured from the positive x axis, so only x is mirrored. The
            // example gives (3.62, 7.23), or (-3.62, 7.23) for a target at x = -4.
            velocity.x *= start.x < target.x ? 1 : -1;

            return velocity;
        }

        public int LastStateChange { get { return m_lastStateChange; } }

        public DebugMovementStates LastState { get { return m_lastState; } }

        public bool ForceStandardEyeTarget { get { return m_forceStandardEyeTarget; } set { m_forceStandardEyeTarget = value; } }

        /// <summary>
        /// Takes the first mode that matches, in this order: Evaluate walk behaviour, pending
        /// waypoints, a movement target (never for enemies), a followed target character, then
        /// Player. The frame is recorded only on a change, so LastStateChange is the frame on which
        /// the current mode began.
        /// </summary>
        public void SetMovementState()
        {
            DebugMovementStates state = DebugMovementStates.Player;
            if (m_character.Stats.WalkBehaviour == WalkBehaviours.Evaluate)
                state = DebugMovementStates.Evaluate;
            else if (m_character.Stats.Waypoints.Count > 0)
                state = DebugMovementStates.Waypoints;
            else if (m_character.Stats.CharacterType != CharacterTypes.Enemy && m_character.Stats.HasMovementTarget)
                state = DebugMovementStates.MovementTarget;
            else if (m_character.Stats.TargetCharacter != null && m_character.Stats.FollowTargetCharacter)
                state = DebugMovementStates.TargetCharacter;
            else
                state = DebugMovementStates.Player;

            if (state != m_lastState)
            {
                m_lastState = state;
                m_lastStateChange = Time.frameCount;
            }
        }

        /// <summary>
        /// The current player runs the first chain and companions the second. A character that is
        /// both runs both, and the companion's SetTarget call comes last.
        /// </summary>
        public void EyeMovement()
        {
            if (m_character == Player.CurrentPlayer as Character)
            {
                // Outside dialogue, the one-liner target is dropped and the partner's
                // InDialogueWithPlayer is cleared. The companion chain reads that flag to decide
                // whether to look at the player.
                if (!Player.CurrentPlayer.Components.DialogueManager.InDialogue) 
                {
                    OneLinerObject = null;
                    if (m_character.Components.DialogueManager.PartnerComponents != null
                     && m_character.Components.DialogueManager.PartnerComponents.GetComponent<Character>() != null)
                    {
                        m_character.Components.DialogueManager.PartnerComponents.GetComponent<Character>().Utilities.InDialogueWithPlayer = false;
                    }
                }


                // The Evelius flags live on the current player and are read by companions. They
                // are set again below only while this dialogue is Evelius and a partner is
                // present.
                if (m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.Evelius)
                {
                    Player.CurrentPlayer.Utilities.m_talkingToEvelius = false;
                    Player.CurrentPlayer.Utilities.m_eveliusTarget = null;
                }

                // Chain order: forced standard target, falling, combat, Evelius, talking dialogue,
                // one-liner, any dialogue partner, item to pick up, nearby object, then the
                // standard target.
                if (m_forceStandardEyeTarget)
                {
                    SetTarget(m_character.Components.StandartEyeTarget);
                }
                    
                else if (m_boolFallingEyes)
                {
                    // A zero delay lets the fall target take over without the usual wait;
                    // SetTargetRoutine restores m_standartDelay afterwards.
                    m_delay = 0;
                    SetTarget(m_character.Components.FallEyeTarget);
                }

                #region Combat
                else if (LuckyTower.Combat.CombatManager.InCombat)
                {
                    // In combat, the nearby object is only looked at when its name matches
                    // m_enemyCompare or m_companionCompare.
                    if (ObjectNearPlayer != null && ObjectNearPlayer.name == m_enemyCompare)
                    {
                        SetTarget(ObjectNearPlayer);
                    }
                    else if (ObjectNearPlayer != null && ObjectNearPlayer.name == m_companionCompare)
                    {
                        SetTarget(ObjectNearPlayer);
                    }
                    else
                    {
                        SetTarget(m_character.Components.StandartEyeTarget);
                    }
                }
                #endregion

                #region Evelius
                else if (m_character.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius
                     && m_character.Components.DialogueManager.PartnerComponents != null)
                {
                    Player.CurrentPlayer.Utilities.m_talkingToEvelius = true;
                    Player.CurrentPlayer.Utilities.m_eveliusTarget = m_character.Components.DialogueManager.PartnerComponents.EyeTarget;
                    SetTarget(m_character.Components.DialogueManager.PartnerComponents.EyeTarget);
                }
                #endregion

                #region Dialogue
                else if (m_character.Components.DialogueManager.CurrentDialogueTrigger != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.DialogueOptions.Talking)
                {
                    if (m_character.Components.DialogueManager.CurrentDialogueTrigger.GetComponent<CharacterAudioComponents>() != null)
                    {
                        SetTarget(m_character.Components.DialogueManager.CurrentDialogueTrigger.GetComponent<CharacterAudioComponents>().EyeTarget);
                    }
                    if(m_character.Components.DialogueManager.PartnerComponents != null)
                    {
                        if (UtilityFunctions.TryGetComponentInChildren(m_character.Components.DialogueManager.PartnerComponents.gameObject, out AudioTrigger trigger))
                        {
                            // Returning here also skips the companion chain and HandleLookAt, so
                            // the eyes hold still while the partner has StopMoveEyes set.
                            if (trigger.StopMoveEyes)
                            {
                                return;
                            }
                        }
                        
                        if (m_character.Components.DialogueManager.PartnerComponents.EyeTarget != null)
                        {
                            SetTarget(m_character.Components.DialogueManager.PartnerComponents.EyeTarget);
                            if(m_character.Components.DialogueManager.PartnerComponents.GetComponent<Character>() != null)
                            {
                                // Lets a companion partner's own chain look back at the player.
                                m_character.Components.DialogueManager.PartnerComponents.GetComponent<Character>().Utilities.InDialogueWithPlayer = true;
                            }
                        }
                        else
                        {
                            SetTarget(m_character.Components.DialogueManager.PartnerComponents.gameObject);
                        }
                    }
                    
                }
                #endregion

                #region OneLiner
                else if (OneLinerObject != null && Player.CurrentPlayer.Components.DialogueManager.DialoguePartner == null)
                {
                    SetTarget(OneLinerObject);
                }
                #endregion

                else if (m_character.Components.DialogueManager.PartnerComponents != null)
                {
                    if (UtilityFunctions.TryGetComponentInChildren(m_character.Components.DialogueManager.PartnerComponents.gameObject, out AudioTrigger trigger))
                    {
                        if (trigger.StopMoveEyes)
                        {
                            return;
                        }
                    }
                    if (m_character.Components.DialogueManager.PartnerComponents.EyeTarget != null)
                    {
                        SetTarget(m_character.Components.DialogueManager.PartnerComponents.EyeTarget);
                    }
                    else
                    {
                        SetTarget(m_character.Components.StandartEyeTarget);
                    }
                }
                else if (m_character.Stats.ItemToPickUp != null)
                {
                    // An item carrying CharacterAudioComponents is not looked at. Otherwise the
                    // eyes prefer the item's AudioTrigger child and fall back to the item itself.
                    if (m_character.Stats.ItemToPickUp.GetComponent<CharacterAudioComponents>() != null)
                    {
                        SetTarget(m_character.Components.StandartEyeTarget);
                    }
                    else if (m_character.Stats.ItemToPickUp.GetComponentInChildren<AudioTrigger>() != null)
                    {
                        SetTarget(m_character.Stats.ItemToPickUp.GetComponentInChildren<AudioTrigger>().gameObject);
                    }
                    else
                    {
                        SetTarget(m_character.Stats.ItemToPickUp.gameObject);
                    }
                }

                
                else if (ObjectNearPlayer != null)
                {
                    SetTarget(ObjectNearPlayer);
                }

                else
                {
                    SetTarget(m_character.Components.StandartEyeTarget);
                }
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Companion)
            {
                #region Combat
                if (LuckyTower.Combat.CombatManager.InCombat && LuckyTower.Combat.CombatManager.ContainsCompanion(m_character))
                {
                    if(ObjectNearCharacter != null && ObjectNearCharacter.name == m_enemyCompare)
                    {
                        SetTarget(ObjectNearPlayer);
                    }
                    else
                    {
                        SetTarget(m_character.Components.StandartEyeTarget);
                    }
                }
                #endregion

                #region Evelius
                else if (Player.CurrentPlayer != null && Player.CurrentPlayer.Utilities.m_talkingToEvelius)
                {
                    if (Player.CurrentPlayer.Utilities.m_eveliusTarget != null)
                    {
                        SetTarget(Player.CurrentPlayer.Utilities.m_eveliusTarget);
                    }
                }
                #endregion

                #region Dialogue
                else if (m_character.Utilities.InDialogueWithPlayer)
                {
                    // The player's dialogue branch sets this flag, and it is cleared when the
                    // player leaves dialogue.
                    SetTarget(Player.CurrentPlayer.GetComponent<CharacterAudioComponents>().EyeTarget);
                }
                #endregion

                else if (PickupCompanion != null)
                {
                    var pickupTrigger = PickupCompanion.gameObject.GetComponentInChildren<AudioTrigger>();
                    SetTarget(pickupTrigger != null ? pickupTrigger.gameObject : PickupCompanion.gameObject);
                }
                else if (ObjectNearCharacter != null)
                {
                    SetTarget(ObjectNearCharacter);
                }
                else
                {
                    SetTarget(m_character.Components.StandartEyeTarget);
                }
            }

            // While SetTargetRoutine is waiting, the eyes keep their last positions.
            if (m_inEyeDelay)
                return;

            //if eye target got destroyed in the mean time
            if (EyeTarget == null)
            {
                SetTarget(m_character.Components.StandartEyeTarget);
            }

            HandleLookAt(EyeTarget != null ? EyeTarget.transform : m_character.Components.StandartEyeTarget.transform);
        }

        /// <summary>
        /// One direction, from the left eye toward lookAt, serves both eyes, so they stay parallel.
        /// Each eye sits at its rest position plus that unit vector times its radius, with y capped
        /// at MaxEyePosY. Example: a target straight to the right with RadiusLeft 0.05 puts the
        /// left eye at m_eyeLeft + (0.05, 0).
        /// </summary>
        public void HandleLookAt(Transform lookAt)
        {
            Vector2 tempLocation = ((Vector2)lookAt.position - (Vector2)m_character.Components.EyeLeft.transform.position).normalized;

            // A negative world x scale mirrors local space, so the x component is negated to keep
            // the world direction; the example offset becomes (-0.05, 0).
            if (m_character.Components.EyeLeft.transform.lossyScale.x < 0)
            {
                tempLocation = Vector2.Reflect(tempLocation, Vector2.right);
            }

            Vector2 left = m_eyeLeft + tempLocation * m_character.Components.RadiusLeft;
            Vector2 right = m_eyeRight + tempLocation * m_character.Components.RadiusRight;

            left.y = Mathf.Min(left.y, m_character.Components.MaxEyePosY);
            right.y = Mathf.Min(right.y, m_character.Components.MaxEyePosY);

            m_character.Components.EyeLeft.transform.localPosition = new Vector3(left.x, left.y, 0);
            m_character.Components.EyeRight.transform.localPosition = new Vector3(right.x, right.y, 0);
        }

        public void SetTarget(GameObject target)
        {
            // Publishes the target now in effect, which is the previous one while a change is
            // pending, not the argument.
            m_character.Components.EyeTarget = EyeTarget;

            // Repeating the current target starts no new routine, so per-frame calls with an
            // unchanged target are free.
            if (EyeTarget == target)
                return;

            setEyeTargetCorotine = m_character.StartCoroutine(SetTargetRoutine(target));
        }

        /// <summary>
        /// Waits m_delay seconds, swaps EyeTarget, then restores the standard delay. A return to
        /// the standard target starts a blink unless one is running. m_isBlinking stays true until
        /// Blink's cooldown ends, so blinks never overlap.
        /// </summary>
        IEnumerator SetTargetRoutine(GameObject _target)
        {
            m_inEyeDelay = true;
            yield return new WaitForSeconds(m_delay);
            EyeTarget = _target;
            if (!m_isBlinking)
            {
                if (_target == m_character.Components.StandartEyeTarget)
                {
                    m_isBlinking = true;
                    m_character.StartCoroutine(Blink());
                }
            }
            m_delay = m_standartDelay;
            m_inEyeDelay = false;
        }

        /// <summary>
        /// Makes the player's eye chain return early while this character is its dialogue partner.
        /// It needs an AudioTrigger among the children; otherwise GetComponentInChildren returns
        /// null and the access throws.
        /// </summary>
        public void StopLookAtNearPlayer()
        {
            m_character.GetComponentInChildren<AudioTrigger>().StopMoveEyes = true;
        }

        /// <summary>
        /// Cancels the pending swap, clears every look source and sets the standard target at once,
        /// with no delay. Blink is started only on an active object, because Unity cannot run
        /// coroutines on inactive ones.
        /// </summary>
        public void StopEyeRoutine()
        {
            if (setEyeTargetCorotine != null)
            {
                m_character.StopCoroutine(setEyeTargetCorotine);
            }
            m_inEyeDelay = false;
            m_hasTarget = false;
            OneLinerObject = null;
            ObjectNearPlayer = null;
            m_character.Stats.ItemToPickUp = null;
            PickupCompanion = null;
            EyeTarget = m_character.Components.StandartEyeTarget;
            if (!m_isBlinking)
            {
                m_isBlinking = true;
                if (m_character.gameObject.activeInHierarchy)
                {
                    m_character.StartCoroutine(Blink());
                }
            }
        }

        /// <summary>
        /// The callback sets ObjectNearPlayer to null unconditionally, even if another object was
        /// assigned in the meantime.
        /// </summary>
        public void LookAtThrownItem(PickupItem item)
        {
            ObjectNearPlayer = item.gameObject;
            m_character.StartCoroutine(UtilityFunctions.Wait(1, () => ObjectNearPlayer = null));
        }

        /// <summary>
        /// Raises the animator's blink flag, waits until the animator reports it false again, then
        /// waits m_coolDownBlink seconds before another blink may start.
        /// </summary>
        IEnumerator Blink()
        {
            m_character.Components.Animator.SetAnimatorParameter("blink", true);
            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("blink"));
            yield return new WaitForSeconds(m_coolDownBlink);
            m_isBlinking = false;
        }

        /// <summary>
        /// Recurses through hits in order and returns the index of the first hit that is not a
        /// trigger and whose PlatformEffector2D, if any, either ignores its mask or includes this
        /// character's layer. It returns (0, false) when none qualifies, so callers must check the
        /// flag.
        /// </summary>
        Tuple<int, bool> FindValidHit(RaycastHit2D[] hits, int depth = 0)
        {
            if (depth > hits.Length - 1)
                return Tuple.Create(0, false);
            if (hits[depth].collider.isTrigger)
                return FindValidHit(hits, depth + 1);
            var effector = hits[depth].collider.GetComponent<PlatformEffector2D>();
            if (effector != null)
            {
                // OR-ing the layer bit changes the mask only when the bit was missing. For layer
                // 8, a mask of 0x100 stays equal and the hit passes; 0x200 becomes 0x300 and the
                // hit is skipped.
                if (effector.useColliderMask && effector.colliderMask != (effector.colliderMask | 1 << m_character.gameObject.layer))
                    return FindValidHit(hits, depth + 1);
                else
                    return Tuple.Create(depth, true);
            }

            return Tuple.Create(depth, true);
        }

        /// <summary>
        /// Skips triggers and colliders whose bounds centre lies inside this character's collider.
        /// When hitLayer includes Lobster, it also skips nearly flat one-way platforms (offset
        /// under 5 degrees) above the pivot. It returns (0, false) when nothing remains.
        /// </summary>
        Tuple<int, bool> FindNonCollidingHit(RaycastHit2D[] hits, LayerMask hitLayer, int depth = 0)
        {
            if (depth > hits.Length - 1)
                return Tuple.Create(0, false);
            if (hits[depth].collider.isTrigger)
                return FindNonCollidingHit(hits, hitLayer, depth + 1);
            if (m_character.Components.Collider.OverlapPoint(hits[depth].collider.bounds.center))
                return FindNonCollidingHit(hits, hitLayer, depth + 1);
            if (UtilityFunctions.LayerInMask(hitLayer, LayerMask.NameToLayer("Lobster")) && hits[depth].collider.TryGetComponent<PlatformEffector2D>(out var effector0)
                && Mathf.Abs(effector0.rotationalOffset) < 5 && hits[depth].collider.transform.position.y > 
                m_character.transform.position.y)
                return FindNonCollidingHit(hits, hitLayer, depth + 1);

            return Tuple.Create(depth, true);
        }

        /// <summary>
        /// Casts two 0.35 rays on GroundLayer in the facing direction, starting 0.1 inside the
        /// front edge: one 0.05 above the pivot and one near the collider top. AheadLayer is the
        /// nearer hit's layer; on an equal-distance tie it is the shared layer, or -1 if the layers
        /// differ, and -1 with no hit. A 1-wide collider facing right starts both rays 0.4 right of
        /// the pivot.
        /// </summary>
        private void CheckAhead()
        {
            LastDirection = m_character.Stats.Direction;
            m_currentPos = (Vector2)m_character.transform.position;
            m_currentPos.x += m_character.Stats.Direction.x * m_character.Components.Collider.bounds.size.x / 2 - m_character.Stats.Direction.x * 0.1f;
            m_currentPos.y += 0.05f;
            var hitLower = Physics2D.Raycast(m_currentPos, LastDirection.x > 0 ? Vector2.right : Vector2.left, 0.35f, m_character.Components.GroundLayer);
            DebugX.DrawRay(m_currentPos, LastDirection.x > 0 ? Vector2.right : Vector2.left, 0.35f, Color.green, name : DebugX.Team.All);
            // Puts the upper ray at h - 0.05 above the pivot, for collider height h.
            m_currentPos.y += m_character.Components.Collider.bounds.size.y - 0.1f;
            var hitUpper = Physics2D.Raycast(m_currentPos, LastDirection.x > 0 ? Vector2.right : Vector2.left, 0.35f, m_character.Components.GroundLayer);
            DebugX.DrawRay(m_currentPos, LastDirection.x > 0 ? Vector2.right : Vector2.left, 0.35f, Color.green, name : DebugX.Team.All);

            if (hitUpper && hitLower)
            {
                if (hitLower.distance < hitUpper.distance)
                    AheadLayer = hitLower.collider.gameObject.layer;
                else if (hitLower.distance == hitUpper.distance && hitLower.collider.gameObject.layer == hitUpper.collider.gameObject.layer)
                    AheadLayer = hitLower.collider.gameObject.layer;
                else if (hitUpper.distance < hitLower.distance)
                    AheadLayer = hitUpper.collider.gameObject.layer;
                else
                    AheadLayer = -1;
            }
            else if (hitLower)
                AheadLayer = hitLower.collider.gameObject.layer;
            else if (hitUpper)
                AheadLayer = hitUpper.collider.gameObject.layer;
            else
                AheadLayer = -1;
        }

        /// <summary>
        /// Casts two unlimited downward rays from 0.1 above the collider bottom, half a width
        /// either side of the pivot. BelowLayer and BelowCollider come from the nearer hit, or from
        /// the right hit on a tie with matching layers. They are -1 and null on a tie with
        /// different layers or when neither ray hits.
        /// </summary>
        private void CheckBelow()
        {
            m_currentPos = (Vector2)m_character.transform.position;
            m_currentPos.x += m_character.Components.Collider.bounds.size.x / 2;
            m_currentPos.y = m_character.Components.Collider.bounds.min.y + 0.1F;
            RaycastHit2D hitRight = Physics2D.Raycast(m_currentPos, Vector2.down, Mathf.Infinity, m_character.Components.GroundLayer);

            m_currentPos.x -= m_character.Components.Collider.bounds.size.x;
            RaycastHit2D hitLeft = Physics2D.Raycast(m_currentPos, Vector2.down, Mathf.Infinity, m_character.Components.GroundLayer);

            if (hitRight && hitLeft)
            {
                if (hitRight.distance < hitLeft.distance)
                {
                    BelowLayer = hitRight.collider.gameObject.layer;
                    BelowCollider = hitRight.collider;
                }
                else if (hitRight.distance == hitLeft.distance && hitRight.collider.gameObject.layer == hitLeft.collider.gameObject.layer)
                {
                    BelowLayer = hitRight.collider.gameObject.layer;
                    BelowCollider = hitRight.collider;
                }
                else if (hitLeft.distance < hitRight.distance)
                {
                    BelowLayer = hitLeft.collider.gameObject.layer;
                    BelowCollider = hitLeft.collider;
                }
                else
                {
                    BelowLayer = -1;
                    BelowCollider = null;
                }
            }
            else if (hitRight)
            {
                BelowLayer = hitRight.collider.gameObject.layer;
                BelowCollider = hitRight.collider;
            }
            else if (hitLeft)
            {
                BelowLayer = hitLeft.collider.gameObject.layer;
                BelowCollider = hitLeft.collider;
            }
            else
            {
                BelowLayer = -1;
                BelowCollider = null;
            }
        }

        /// <summary>
        /// Re-enables input on the first frame IsGrounded is true.
        /// </summary>
        IEnumerator WaitUntilGrounded()
        {
            yield return new WaitUntil(() => IsGrounded());
            m_character.Stats.InputAllowed = true;
        }

        /// <summary>
        /// Only CheckAhead refreshes AheadLayer, so this loop ends once it finds nothing ahead. The
        /// stored jump is then retried, and m_unblockCoroutine is cleared to mark that no retry is
        /// pending.
        /// </summary>
        IEnumerator WaitUntilNotBlocked()
        {
            while (AheadLayer != -1)
                yield return null;
            DebugX.Log($"{Time.frameCount}: call jump to {m_character.Stats.JumpToTarget} after being unblocked", name : DebugX.Team.Josua);
            m_character.Actions.JumpToPoint(m_character.Stats.JumpToTarget, m_character.Stats.JumpToAngle, true);
            m_unblockCoroutine = null;
        }


        public Character NpcInFront => m_npcInFront;
        public float StartWalkingCounter => m_startWalkingCounter;
        public bool GivingAntiPotion { get => m_givingAntipotion; set => m_givingAntipotion = value; }
    }
}
