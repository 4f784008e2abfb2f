/*
 * Runs per-frame enemy AI decisions for the character in m_character: a charge toward the target,
 * a melee swing or a ranged shot, gated by two cooldowns that tick down on each HandleAIAttack
 * call. It also tests whether the player lies in the direction the character faces, and breaks out
 * of stuck movement after many consecutive fixed-step calls. It steers the character toward the
 * stair or layer switch that leads to an adjacent layer. FindNextLayerDirection and
 * NextLayerDirection both overwrite the shared _nextSwitch list. The lab hub branch reuses its
 * cached stair and direction only while it is called on consecutive frames.
 */
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Character which Antagonist will follow. Only used if it has a TargetBehaviour.PreferFollowing.
        /// </summary>
        public Character TalkToCharacter { get; set; }

        /// <summary>
        /// Method that handles attacking and attack ranges for normal AI.
        /// </summary>
        public virtual void HandleAIAttack()
        {
            // Characters named Alva take the companion path instead, and this early return also
            // skips the cooldown ticks below, so their m_attackCooldown and m_rangeCooldown are
            // not decremented here.
            if (m_character.CharacterName == LocaDatabase.Characters.Alva)
            {
                HandleCompanionAttack();
                return;
            }
            // Both cooldowns count down by frame time on every call, even when the method returns
            // early below, so a cooldown set to 1 reaches zero after about one second of calls.
            m_attackCooldown -= Time.deltaTime;
            m_rangeCooldown -= Time.deltaTime;

            // Just return if there is no enemy or we have to evade.
            if (!CombatManager.ContainsEnemy(m_character) || ((m_character.Stats.Waypoints.Count > 0) && (m_character.Stats.Waypoints.Peek().WaypointType == Waypoint.WaypointTypes.TrapAhead)))
                return;

            // Charge window: a dash starts only when the attack cooldown has run out and the
            // horizontal gap to the current player is strictly between AttackDistance and
            // StopDistance + 2. With AttackDistance 1.5 and StopDistance 3, a gap of 4 charges
            // while gaps of 1 or 5 do not. The gap is measured to the player even when a
            // TargetCharacter is set.
            if (m_character.Stats.UseEvadeBehaviour && m_attackCooldown <= 0 && Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) > m_character.Stats.AttackDistance &&
                (Mathf.Abs(Player.CurrentPlayer.transform.position.x - m_character.transform.position.x) < m_character.Stats.StopDistance + 2f))
            {
                // The charge also needs the vertical gap to be smaller than the character's
                // collider height, so a player well above or below is not charged.
                if (Mathf.Abs(Player.CurrentPlayer.transform.position.y - m_character.transform.position.y) < m_character.Components.Collider.bounds.size.y)
                {
                    // Only the first frame of a dash clears the backwards-walk animator flag and
                    // resets the current facing to the base FacingDirection; later frames only
                    // keep steering.
                    if (!m_attackDash)
                    {
                        m_attackDash = true;
                        m_character.Components.Animator.SetAnimatorParameter("WalkingBackwards", false);
                        m_character.Stats.CurrentFacingDirection = m_character.Stats.FacingDirection;
                    }
                    // The steering target is the assigned target character if there is one, else
                    // the player, but a queued waypoint takes precedence over both.
                    m_character.Stats.CurrentTarget = m_character.Stats.TargetCharacter?.transform ?? Player.CurrentPlayer.transform;
                    if (m_character.Stats.Waypoints.Count > 0)
                        m_character.Stats.CurrentTarget = m_character.Stats.Waypoints.Peek().transform;
                    DebugX.Log($"{Time.frameCount}: chaaaarge", DebugX.Team.Braretra);
                    // While charging, horizontal movement has magnitude 2, and an upward component
                    // of 1 is added only when the target is higher. The return skips the attack
                    // cast on charging frames.
                    if (m_character.Stats.CurrentTarget.position.x < m_character.transform.position.x)
                    {
                        m_character.Stats.Direction = Vector2.left * 2f;
                    }
                    else
                    {
                        m_character.Stats.Direction = Vector2.right * 2f;
                    }
                    m_character.Stats.Direction += Vector2.up * (m_character.Stats.CurrentTarget.position.y > m_character.transform.position.y ? 1 : 0);
                    return;
                }
            }

            // The cast origin is raised by half the collider height above the transform position.
            m_attackOffset = m_character.transform.position;
            m_attackOffset.y += m_character.Components.Collider.bounds.size.y / 2;

            // A ranged character swaps AttackDistance on every call. Beyond
            // OriginalAttackDistance, and only while holding a weapon, it uses
            // RangedAttackDistance and waits on m_rangeCooldown; otherwise it uses the melee
            // distance and waits on m_attackCooldown. The distance chosen here later decides
            // between melee and ranged.
            if (m_character.Stats.RangedWitch)
            {
                if (m_character.Stats.HasWeapon && Mathf.Abs((m_character.Stats.TargetCharacter?.transform.position.x ?? Player.CurrentPlayer.transform.position.x) - m_character.transform.position.x) > m_character.Stats.OriginalAttackDistance)
                {
                    m_character.Stats.AttackDistance = m_character.Stats.RangedAttackDistance;
                    if (m_rangeCooldown > 0)
                        return;
                }
                else
                {
                    m_character.Stats.AttackDistance = m_character.Stats.OriginalAttackDistance;
                    if (m_attackCooldown > 0)
                        return;
                }
            }
            else
            {
                if (m_attackCooldown > 0)
                    return;
            }

            DebugX.DrawBox(m_attackOffset, Vector2.one, 0, (m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left), m_character.Stats.AttackDistance, Color.cyan, DebugX.Team.Braretra);
            // Casts a 1x1 box horizontally for AttackDistance units against the player layer. Only
            // the sign of ViewDirection.x picks the side, and zero counts as left.
            m_hit = Physics2D.BoxCastAll(m_attackOffset, Vector2.one, 0, (m_character.Stats.ViewDirection.x > 0 ? Vector2.right : Vector2.left), m_character.Stats.AttackDistance, m_character.Components.PlayerLayer);
            // A hit counts only if it is the assigned TargetCharacter, or, when no target is
            // assigned, any character whose type is Player.
            if (m_hit.Length > 0 && m_hit.Any(h => h.collider.TryGetComponent(out Character character) && (m_character.Stats.TargetCharacter == character || (m_character.Stats.TargetCharacter == null && character.Stats.CharacterType == CharacterTypes.Player))))
            {
                // Melee is used unless a ranged character currently has its reach set to
                // RangedAttackDistance. The melee cooldown is the minimum cooldown plus the
                // current weapon's own cooldown.
                if (!m_character.Stats.RangedWitch || m_character.Stats.AttackDistance < m_character.Stats.RangedAttackDistance)
                {
                    m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                    m_character.Actions.Attack();
                }
                else
                {
                    // A ranged shot restarts only the range cooldown and assigns the current
                    // player as target when none is set. It then locks input and stops the
                    // rigidbody.
                    m_rangeCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.RangedAttackCooldown;
                    if (m_character.Stats.TargetCharacter == null)
                        m_character.Stats.TargetCharacter = Player.CurrentPlayer;
                    m_character.Actions.RangeAttack();
                    m_character.Stats.InputAllowed = false;
                    m_character.Components.Rigidbody.velocity = Vector2.zero;
                }

                // A hit ends any charge in progress.
                if (m_attackDash)
                {
                    m_attackDash = false;
                    return;
                }
            }
            else if (m_attackDash)
            {
                // A charge that finds nothing to hit stops the character and sets a fixed
                // one-second attack cooldown, which also blocks a new charge until it runs out.
                m_character.Stats.Direction = Vector2.zero;
                m_attackCooldown = 1f;
                m_attackDash = false;
            }
        }

        /// <summary>
        /// Enemies holding a weapon get the minimum cooldown plus the weapon cooldown. A character
        /// whose exact type is Gambler also waits out its attack animation; subclasses do not,
        /// because GetType is compared directly. Every other case gets a fixed 0.16 second
        /// cooldown.
        /// </summary>
        public void ResetAttackCooldown()
        {
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.CurrentWeapon != null)
            {
                m_attackCooldown = m_character.Stats.MinimumAttackCooldown + m_character.Stats.CurrentWeapon.CooldownTime;
                if (m_character.GetType() == typeof(Gambler))
                {
                    m_attackCooldown += (m_character.Components.Animator as GamblerAnimator).GetAttackAnimationDuration();
                }
            }
            else
                m_attackCooldown = 0.16f;
        }

        /// <summary>
        /// Whether the character is facing the player in his eyesight.
        /// </summary>
        /// <returns>True, if the player could be seen.</returns>
        public bool IsFacingPlayer(bool checkLayer = true)
        {
            // Returns false when the first entry of Player.VonWansts is null, before any direction
            // check.
            if (Player.VonWansts[0] == null)
                return false;

            // With checkLayer set, the player must also be on the same layer as the character;
            // with checkLayer false, the direction test alone decides.
            if (PlayerIsInCharacterFlipDirection())
            {
                if (checkLayer && LayerManager.CurrentPlayerLayer == m_character.Stats.CurrentLayer)
                    return true;
                else if (checkLayer)
                    return false;
                else
                    return true;
            }

            return false;
        }

        public void HandleEnemyJitterFallback()
        {
            // Counts consecutive calls made during the physics step, and any call made outside a
            // fixed step resets the count to zero.
            if (!Time.inFixedTimeStep)
                jitterCounter = 0;
            else
                jitterCounter++;
            // After 21 consecutive fixed-step calls the counter restarts. Waypoints are cleared,
            // the target is dropped and input is allowed again.
            if (jitterCounter > 20)
            {
                jitterCounter = 0;
                m_character.Stats.ClearWaypoints(true);
                m_character.Stats.TargetCharacter = null;
                m_character.Stats.InputAllowed = true;
            }
        }

        /// <summary>
        /// Determines if the player is in the character's flip view.
        /// </summary>
        /// <returns>True, if the player is in the Characters viewing direction.</returns>
        private bool PlayerIsInCharacterFlipDirection()
        {
            // The checks below compare local scales against exactly 1 or -1, so any other scale,
            // or a player at exactly the same x, gives false.
            if (Player.CurrentPlayer == null)
                return false;

            // Checks characters coliders and checks look direction
            if (m_character.transform.parent != null)
            {
                // With a parent, the base FacingDirection and the parent's x scale decide which
                // sign of the character's own x scale looks left. Facing left under parent scale
                // 1, or right under -1, means own scale 1 looks left and -1 looks right. The
                // opposite pairing swaps them.
                if (m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.parent.localScale.x == 1 || (m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.parent.localScale.x == -1))
                {
                    if ((Player.CurrentPlayer.transform.position.x < m_character.transform.position.x && m_character.transform.localScale.x == 1) || Player.CurrentPlayer.transform.position.x > m_character.transform.position.x && m_character.transform.localScale.x == -1)
                    {
                        return true;
                    }
                    else return false;
                }
                else if (m_character.Stats.FacingDirection == FacingDirections.left && m_character.transform.parent.localScale.x == -1 || (m_character.Stats.FacingDirection == FacingDirections.right && m_character.transform.parent.localScale.x == 1))
                {
                    if ((Player.CurrentPlayer.transform.position.x < m_character.transform.position.x && m_character.transform.localScale.x == -1) || (Player.CurrentPlayer.transform.position.x > m_character.transform.position.x && m_character.transform.localScale.x == 1))
                    {
                        return true;
                    }
                    else return false;
                }
                else
                    return false;
            }
            else
            {
                // Without a parent the runtime CurrentFacingDirection is used, with the same
                // mapping as a parent scale of 1.
                if (m_character.Stats.CurrentFacingDirection == FacingDirections.left)
                {
                    if ((Player.CurrentPlayer.transform.position.x < m_character.transform.position.x && m_character.transform.localScale.x == 1) || Player.CurrentPlayer.transform.position.x > m_character.transform.position.x && m_character.transform.localScale.x == -1)
                    {
                        return true;
                    }
                    else return false;
                }
                else if (m_character.Stats.CurrentFacingDirection == FacingDirections.right)
                {
                    if ((Player.CurrentPlayer.transform.position.x < m_character.transform.position.x && m_character.transform.localScale.x == -1) || (Player.CurrentPlayer.transform.position.x > m_character.transform.position.x && m_character.transform.localScale.x == 1))
                    {
                        return true;
                    }
                    else return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Find next movement direction for layer switch.
        /// </summary>
        protected void FindNextLayerDirection(bool up, Transform finalTarget = null)
        {
            // In the lab hub, movement follows stairs returned by the lab manager; in other rooms
            // it follows LayerManager's layer switches.
            if (GameManager.Instance.CurrentRoom.RoomType == RoomType.LabHUB)
            {
                // When the previous call was on the immediately preceding frame, the stair chosen
                // earlier and the cached direction are reused. Skipping even one frame forces a
                // fresh stair search.
                if (_lastLayerCheckFrame == Time.frameCount - 1)
                {
                    // Within 2.7 units horizontally of the current stair target, the target can
                    // move on past this stair. This needs the character to be on the stair's
                    // starting layer (LowerLayer going up, LowerLayer - 1 going down) and a
                    // finalTarget to be given.
                    if (Mathf.Abs(m_character.Stats.CurrentTarget.transform.position.x - m_character.transform.position.x) < 2.7f)
                    {
                        if ((up ? (m_nextStair.LowerLayer == m_character.Stats.CurrentLayer) : (m_nextStair.LowerLayer - 1 == m_character.Stats.CurrentLayer)) && finalTarget != null)
                        {
                            m_finalTargetLayer = LayerManager.GetOwnLayerWithPosition(finalTarget.gameObject);
                            // The final target becomes the target if it is on the layer this stair
                            // leads to (LowerLayer - 1 up, LowerLayer down) and at most one layer
                            // away. Otherwise the closest onward stair is searched from this
                            // stair's exit point on that layer.
                            if (m_finalTargetLayer == (up ? (m_nextStair.LowerLayer - 1) : m_nextStair.LowerLayer) && Mathf.Abs(m_character.Stats.CurrentLayer - m_finalTargetLayer) <= 1)
                            {
                                m_character.Stats.CurrentTarget = finalTarget;
                            }
                            else if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(up ? m_nextStair.UpperTarget.position : m_nextStair.LowerTarget.position, up ? (m_nextStair.LowerLayer-1) : m_nextStair.LowerLayer, up, out m_nextStair))
                            {
                                DebugX.LogError($"No stair to {finalTarget.name} found from layer {(up ? (m_nextStair.LowerLayer - 1) : m_nextStair.LowerLayer)}({m_nextStair.UpperTarget.GetComponentInParent<LevelElement>().name}) to {LayerManager.GetOwnLayerWithPosition(finalTarget.gameObject)}", DebugX.Team.All);
                            }
                            else
                            {
                                // Up stairs are entered at LowerTarget and left at UpperTarget,
                                // and down stairs the reverse.
                                m_character.Stats.CurrentTarget = up ? m_nextStair.LowerTarget : m_nextStair.UpperTarget;
                            }
                        }
                    }
                    // The direction stays the one cached on the search frame, even after the
                    // target has changed above.
                    direction = _nextLayerDirection;
                    _lastLayerCheckFrame = Time.frameCount;
                    m_character.Stats.Direction = direction;
                    return;
                }
                else
                {
                    if (!RoomGenerator.Instance.GetCurrentLabManager().GetClosestStair(m_character.transform.position, m_character.Stats.CurrentLayer, up, out m_nextStair))
                    {
                        DebugX.LogError("found no stair in the desired direction", DebugX.Team.Braretra);
                    }
                    m_character.Stats.CurrentTarget = up ? m_nextStair.LowerTarget : m_nextStair.UpperTarget;
                    // Mathf.Sign returns 1 for zero, so an entry point at exactly the character's
                    // x gives right.
                    direction = Mathf.Sign((up ? m_nextStair.LowerTarget.position : m_nextStair.UpperTarget.position).x - m_character.transform.position.x) > 0 ? Vector2.right : Vector2.left;
                    _nextLayerDirection = direction;
                    _lastLayerCheckFrame = Time.frameCount;
                }
            }
            else
            {
                if (up)
                {
                    // Going up looks for switches on the current layer and starts by moving right.
                    // Going down looks for switches on the next layer index and starts by moving
                    // left.
                    _nextSwitch = LayerManager.LayerSwitches.Where((layer) => layer.OnLayer == m_character.Stats.CurrentLayer).ToList();
                    if (_nextSwitch.Count > 0)
                    {
                        direction = Vector2.right;
                    }
                }
                else
                {
                    _nextSwitch = LayerManager.LayerSwitches.Where((layer) => layer.OnLayer == m_character.Stats.CurrentLayer + 1).ToList();
                    if (_nextSwitch.Count > 0)
                    {
                        direction = Vector2.left;
                    }
                }
                // With no matching switch the method returns without changing Stats.Direction or
                // the direction field.
                if (_nextSwitch.Count > 0)
                {
                    if (_nextSwitch.Count > 1)
                    {
                        // Only the first two matches are compared, and the higher one (larger y)
                        // is used. The direction flips when that switch lies on the other side, so
                        // the character heads toward it. For example, going up with a switch at x
                        // 2 and the character at x 5, right flips to left.
                        if (_nextSwitch[0].transform.position.y > _nextSwitch[1].transform.position.y)
                        {
                            if ((up && _nextSwitch[0].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[0].transform.position.x > m_character.transform.position.x))
                            {
                                direction.x *= -1;
                            }
                        }
                        else
                        {
                            if ((up && _nextSwitch[1].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[1].transform.position.x > m_character.transform.position.x))
                            {
                                direction.x *= -1;
                            }
                        }
                    }
                    else
                    {
                        if ((up && _nextSwitch[0].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[0].transform.position.x > m_character.transform.position.x))
                        {
                            direction.x *= -1;
                        }
                    }

                }
                else
                    return;
            }
            // Both the fresh lab hub search and the layer switch path end here by applying the
            // direction.
            m_character.Stats.Direction = direction;
        }

        /// <summary>
        /// Find next movement direction for layer switch.
        /// </summary>
        public int NextLayerDirection(bool up = true)
        {
            // Integer form of the layer-switch branch above, with 1 for right and -1 for left. It
            // returns 1 when no switch is found in either direction, and it overwrites the shared
            // _nextSwitch list.
            int direction = 1;
            if (up)
            {
                _nextSwitch = LayerManager.LayerSwitches.Where((layer) => layer.OnLayer == m_character.Stats.CurrentLayer).ToList();
                if (_nextSwitch.Count > 0)
                {
                    direction = 1;
                }
            }
            else
            {
                _nextSwitch = LayerManager.LayerSwitches.Where((layer) => layer.OnLayer == m_character.Stats.CurrentLayer + 1).ToList();
                if (_nextSwitch.Count > 0)
                {
                    direction = -1;
                }
            }
            // Same choice as above: the higher of the first two switches is used, and the sign
            // flips when it lies on the opposite side of the character.
            if (_nextSwitch.Count > 0)
            {
                if (_nextSwitch.Count > 1)
                {
                    if (_nextSwitch[0].transform.position.y > _nextSwitch[1].transform.position.y)
                    {
                        if ((up && _nextSwitch[0].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[0].transform.position.x > m_character.transform.position.x))
                        {
                            direction *= -1;
                        }
                    }
                    else
                    {
                        if ((up && _nextSwitch[1].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[1].transform.position.x > m_character.transform.position.x))
                        {
                            direction *= -1;
                        }
                    }
                }
                else
                {
                    if ((up && _nextSwitch[0].transform.position.x < m_character.transform.position.x) || (!up && _nextSwitch[0].transform.position.x > m_character.transform.position.x))
                    {
                        direction *= -1;
                    }
                }

            }
            return direction;
        }
    }
}
