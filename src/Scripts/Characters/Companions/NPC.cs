/*
 * Drives a companion character each frame, with one set of behaviour for allies and another when
 * Stats.Evil is set. Start calls Initialize once. Initialize resets stats, moves the NPC under the
 * current room and hooks the pickup, door and death events. Update then picks the AI mode (stay,
 * follow, or HandleAI when evil), and FixedUpdate applies movement, collision and recovery after
 * being dropped. Most state lives in the shared Stats, Components, Actions and Utilities objects.
 * A few local fields track gold being collected, the spot an evil NPC returns to after being left,
 * and the running post-drop coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class NPC : Character, ITransformReaction
    {
        private bool m_started;
        /// <summary>
        /// Coins already claimed but still waiting to fall. This keeps one coin from being counted
        /// twice while its pickup callback is pending.
        /// </summary>
        private List<PickupItem> m_goldTaken = new List<PickupItem>();
        /// <summary>
        /// Local position an evil NPC snaps back to when re-enabled after ResetTime. OnEnable
        /// treats Vector2.zero as unset.
        /// </summary>
        private Vector2 originalParentPosition;
        /// <summary>
        /// Time.time when an evil NPC was last disabled, compared against Stats.ResetTime in
        /// OnEnable.
        /// </summary>
        private float playerLeaveTime;
        /// <summary>
        /// Handle of the running WaitAfterDrop coroutine, or null. FixedUpdate checks it so only
        /// one runs at a time, and WaitAfterDrop clears it when it finishes.
        /// </summary>
        private Coroutine m_waitAfterDropRoutine;

        public void SetCaptive(bool value)
        {
            Stats.Captive = value;
        }

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Runs once per instance because m_started guards it, so both Start and outside callers
        /// can invoke it without hooking the events twice.
        /// </summary>
        public void Initialize()
        {
            if (m_started)
                return;

            if (Components.DebugTextParent != null)
                Destroy(Components.DebugTextParent);

            Stats.CommandPattern.CanJump = true;
            Stats.CommandPattern.CanAttack = true;
            Stats.CommandPattern.CanEnterDoor = true;

            if (Stats.CurrentWeapon != null && transform.parent != null && transform.parent.localScale.x < 0)
                Stats.CurrentWeapon.transform.localScale = Vector3.one;

            // Captured before the reparenting below, while the original parent is still set.
            if (transform.parent != null)
                originalParentPosition = transform.parent.localPosition;

            if (Stats.CurrentWeapon != null)
                Stats.CurrentWeapon.PreventAllMovementWhileInUse = true;

            if (CharacterName == LocaDatabase.Characters.Excito || CharacterName == LocaDatabase.Characters.Grosso || CharacterName == LocaDatabase.Characters.Traumato)
                InitializeRandoGraphics();

            Components.Animator.SetAnimatorParameter("Alive", true);
            gameObject.tag = "Companion";
            Stats.Waypoints = new Stack<Waypoint>();

            // Captives start as not having met the player; other NPCs keep their MetPlayer value.
            if (Stats.Captive)
                Stats.MetPlayer = false;
            Stats.HasMovementTarget = false;
            Stats.Following = false;
            Components.Animator.ChangeGoldSackSprite(Stats.StartGold);
            Stats.TakeGold = true;
            
            GetComponent<PickupItem>().OnPickupEvent += (x) => OnPickUp();

            if (Stats.Evil)
                Actions.TurnEvil(true);
            
            // Puts the NPC under the current room's object, so Unity deactivates it along with
            // that room. m_started is set only after this step.
            transform.parent = GameManager.Instance.CurrentRoom.transform;
            m_started = true;

            // Eye tracking is set up only for NPCs with a standard eye target. Both eye positions
            // are stored as start and current values, and the eye routine stops when the NPC
            // enters a door.
            if (Components.StandartEyeTarget != null)
            {
                Utilities.EyeTarget = Components.StandartEyeTarget;
                Utilities.StartPositionLeft = Components.EyeLeft.transform.localPosition;
                Utilities.StartPositionRight = Components.EyeRight.transform.localPosition;
                Utilities.EyeLeft = Components.EyeLeft.transform.localPosition;
                Utilities.EyeRight = Components.EyeRight.transform.localPosition;
                Actions.OnEnterDoor += (x) => Utilities.StopEyeRoutine();
            }
            Actions.OnDeath += () => Utilities.StopLookAtNearPlayer();
        }

        private void Update()
        {
            // Dead NPCs skip all AI.
            if (Stats.WalkBehaviour == WalkBehaviours.Dead)
                return;

            if (Stats.Evil)
            {
                // Evil NPCs run combat AI only while input is allowed, health is above zero and
                // they are not being carried. Otherwise direction is cleared and the inactive
                // handler runs.
                if (Stats.InputAllowed && Stats.Health > 0 && Stats.WalkBehaviour != WalkBehaviours.PickedUp)
                    Utilities.HandleAI();
                else
                {
                    Stats.Direction = Vector2.zero;
                    Utilities.HandleInactiveAI();
                }

                if (GameManager.Instance.EnableDebugKeys)
                    Components.SetDebugTextValues(CharacterComponents.DebugTextCategroies.StayFollow);
            }
            else
            {
                if (GameManager.Instance.EnableDebugKeys)
                    if (Input.GetKeyDown(KeyCode.H))
                        Debug.Log($"{Stats.CharacterName} in player group: {Stats.InPlayerGroup}, Walk Behaviour: {Stats.WalkBehaviour}, Input allowed {Stats.InputAllowed}, Waypoint count {Stats.Waypoints.Count}, Layer {Stats.CurrentLayer}, Direction {Stats.Direction}, Movement Type {Utilities.LastState}, Last Movement Change {Utilities.LastStateChange}");

                if (GameManager.Instance.EnableDebugKeys)
                    Components.SetDebugTextValues(CharacterComponents.DebugTextCategroies.StayFollow);

                // Stay is chosen when the NPC is outside the player group while a non-Monster
                // player exists, or when it is told to Stay or WaitForPlayer. A Monster player
                // makes companions follow even outside the group. Being carried (PickedUp) blocks
                // both branches.
                if (((!Stats.InPlayerGroup && Player.CurrentPlayer != null && Player.CurrentPlayer.CharacterName != LocaDatabase.Characters.Monster) || Stats.WalkBehaviour == WalkBehaviours.Stay || Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer) && Stats.WalkBehaviour != WalkBehaviours.PickedUp)
                    Utilities.HandleStay();
                else if (Stats.WalkBehaviour != WalkBehaviours.PickedUp && (Stats.InPlayerGroup || Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster) && Stats.InputAllowed)
                    Utilities.HandleFollow();
                else if (!Stats.InputAllowed)
                {
                    Stats.Direction = Vector2.zero;
                    Utilities.HandleAirTime();
                }

                // ViewDirection keeps the last non-zero direction, so a standing NPC keeps its
                // last heading.
                if (Stats.Direction != Vector2.zero)
                    Stats.ViewDirection = Stats.Direction;

                // Applied after the AI, so nothing computed this frame moves an NPC with no
                // health.
                if (Stats.Health <= 0)
                    Stats.Direction = Vector2.zero;
            }
        }

        private void FixedUpdate()
        {
            if (Stats.WalkBehaviour == WalkBehaviours.Dead)
                return;
            
            if (Stats.Evil)
            {
                if (Stats.WalkBehaviour == WalkBehaviours.PickedUp)
                {
                    // Once landed and released, there are two cases. If LastBehaviour is also
                    // PickedUp there is nothing to restore, so the NPC switches to MoveToPlayer
                    // and any pending wait is cancelled. Otherwise WaitAfterDrop restores the old
                    // behaviour later.
                    if (Utilities.IsGrounded() && !Stats.IsPickedUp)
                    {
                        if (Stats.LastBehaviour == WalkBehaviours.PickedUp)
                        {
                            // Execution falls through to the normal movement below in this same
                            // tick.
                            Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                            if (m_waitAfterDropRoutine != null)
                            {
                                StopCoroutine(m_waitAfterDropRoutine);
                                m_waitAfterDropRoutine = null;
                            }
                        }
                        else
                        {
                            // The routine is started only once, and the return stops movement
                            // until the coroutine resets WalkBehaviour.
                            if (m_waitAfterDropRoutine == null)
                            {
                                DebugX.Log($"{Stats.CharacterName} resetting walk behaviour to {Stats.LastBehaviour}", Color.red, DebugX.Team.Braretra);
                                m_waitAfterDropRoutine = StartCoroutine(WaitAfterDrop());
                            }
                            return;
                        }
                    }
                    else
                    {
                        // While airborne or held, the animator is forced to idle and no movement
                        // runs.
                        Components.Animator.SetAnimatorParameter("Walking", false);
                        Components.Animator.SetAnimatorParameter("Jumping", false);
                        Components.Animator.SetAnimatorParameter("Idle", true);
                        return;
                    }
                }

                Utilities.HandleAirTime();
                Utilities.HandleCollision();

                // A waiting evil NPC resumes when the player is on its layer and its direction
                // differs from its view direction. It returns to LastBehaviour, or to MoveToPlayer
                // if that was also WaitForPlayer.
                if (Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer && LevelLayers.LayerManager.CurrentPlayerLayer == Stats.CurrentLayer && Stats.Direction != Stats.ViewDirection)
                {
                    if (Stats.LastBehaviour != WalkBehaviours.WaitForPlayer)
                    {
                        Stats.WalkBehaviour = Stats.LastBehaviour;
                    }
                    else
                    {
                        Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;
                    }
                }
                else if (Stats.WalkBehaviour == WalkBehaviours.Stay || Stats.WalkBehaviour == WalkBehaviours.WaitForPlayer || !Stats.InputAllowed)
                {
                    Actions.Look(transform);
                    Utilities.CheckStairs();
                }
                else
                    Actions.Move(transform);
            }
            else
            {
                if (Stats.WalkBehaviour == WalkBehaviours.PickedUp)
                {
                    // Allies skip movement while airborne or held. Once landed they use the same
                    // restore logic as the evil branch, but with Actions.Follow in place of
                    // MoveToPlayer.
                    if (!Utilities.IsGrounded() || Stats.IsPickedUp) return;
                    else if (Stats.LastBehaviour == WalkBehaviours.PickedUp)
                    {
                        Actions.Follow();

                        if (m_waitAfterDropRoutine != null)
                        {
                            StopCoroutine(m_waitAfterDropRoutine);
                            m_waitAfterDropRoutine = null;
                        }
                    }
                    else
                    {
                        if (m_waitAfterDropRoutine == null)
                            m_waitAfterDropRoutine = StartCoroutine(WaitAfterDrop());
                        return;
                    }
                }

                Utilities.HandleCollision();

                if (Stats.WalkBehaviour == WalkBehaviours.Stay || !Stats.InputAllowed)
                {
                    Actions.Look(transform);
                    Utilities.CheckStairs();
                }
                else
                    Actions.Move(transform);
            }

            // Reached by allies and evil NPCs alike unless an earlier branch returned.
            if (Components.StandartEyeTarget != null)
                Utilities.EyeMovement();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Ignores anything more than one unit away horizontally. For example, a coin at x=3.5
            // is skipped for an NPC at x=2.
            if (Mathf.Abs(collision.gameObject.transform.position.x - transform.position.x) > 1f) return;

            // A poisoned NPC the player is looking at eats a nutritious item the player dropped.
            // Pickup is disabled at once so nothing else takes the item, and the effect waits
            // until the item starts falling (y velocity below zero).
            if (StatusEffects.CurrentStatus.Contains(Status.Poisoned) && GameManager.Instance.Player.Utilities.LooksAtCompanion(this) && collision.TryGetComponent(out PickupItem pickupItem) && pickupItem.EnablePickup && pickupItem.DroppedByPlayer && pickupItem.SpecialItem != null && pickupItem.SpecialItem is NutritiousSpecialItem && (pickupItem.SpecialItem as NutritiousSpecialItem).StatusOnItem == NutritiousSpecialItem.NutritiousItemStatus.Nutritious)
            {
                pickupItem.EnablePickup = false;
                UtilityFunctions.WaitUntil(() => pickupItem.Rigidbody.velocity.y < 0f, () => 
                {
                    StatusEffects.HealPoison((pickupItem.SpecialItem as NutritiousSpecialItem).DetoxValue);
                    FXManager.Instance.ItemImpactFX.PlayEatFX(this, pickupItem.gameObject);
                    Instantiate(Components.ReceiveGoldParticles, (Vector2)transform.position + Components.HelmetParticlesOffset, Quaternion.identity, transform);
                    Destroy(collision.gameObject);
                });
            }

            // Allies accept player-dropped coins only while below MaxGold, alive and allowed to
            // take gold. The coin stays in m_goldTaken until it starts falling; then AddGold runs
            // and the coin is destroyed.
            if (collision.CompareTag("Coin") && !Stats.Evil && GameManager.Instance.Player.Utilities.LooksAtCompanion(this) && Stats.StartGold < Stats.MaxGold && Stats.TakeGold && collision.TryGetComponent(out pickupItem) && pickupItem.EnablePickup && pickupItem.DroppedByPlayer && !m_goldTaken.Contains(pickupItem) && Stats.Health > 0)
            {
                m_goldTaken.Add(pickupItem);
                pickupItem.EnablePickup = false;
                UtilityFunctions.WaitUntil(() => pickupItem.Rigidbody.velocity.y < 0f, () =>
                {
                    Actions.AddGold();
                    m_goldTaken.Remove(pickupItem);
                    Destroy(collision.gameObject);
                });
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (Stats.Evil)
            {
                // Evil NPCs record when and where they were left so OnEnable can reset them after
                // ResetTime, and they are removed from combat.
                playerLeaveTime = Time.time;
                CombatManager.RemoveEnemy(this);

                if (transform.parent != null)
                    originalParentPosition = transform.localPosition;
                else
                   originalParentPosition = Vector2.zero;
            }
            else
            {
                // Allies end any door-entry animation when disabled.
                Components.Animator.SetAnimatorParameter("EnterDoor", false);
                Components.Animator.PlayAnimationState("hubert_enter door_END", 2);
            }
        }

        private void OnEnable()
        {
            // Skipped on the first enable, before Initialize has run.
            if (m_started && Stats.HasArmor)
                Components.Animator.ResetBodySkinSprite(Stats.CurrentArmor);

            // Example: left at Time.time 10 with ResetTime 5, the NPC is moved back if re-enabled
            // at 16, but stays where it was if re-enabled at 14.
            if (Stats.Evil && playerLeaveTime + Stats.ResetTime < Time.time && Stats.Health > 0)
            {
                // Zero counts as unset, so the current position becomes the reset position.
                if (originalParentPosition == Vector2.zero)
                    originalParentPosition = transform.localPosition;

                transform.localPosition = originalParentPosition;
            }
        }

        private void OnDestroy()
        {
            // Keeps the player group from holding a destroyed NPC.
            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Contains(this))
                Actions.RemoveFromPlayerGroup();

            if (Components.DebugTextParent != null)
                Destroy(Components.DebugTextParent);
        }

        private void OnPickUp()
        {
        }

        private void InitializeRandoGraphics()
        {
            // Marks the named rando companions and redraws their armor and helmet animations for
            // the equipment already in Stats.
            Stats.IsRandoCompanion = true;
            Components.Animator.SwitchArmorAnimation(Stats.CurrentArmor);
            Components.Animator.SwitchHelmetAnimation(Stats.CurrentHelmet);
        }

        public override void InitializeEquipment(float difficulty = 0)
        {
            // Runs once; InitializedEquipment is set at the end.
            if (Stats.InitializedEquipment)
                return;

            if (Components.Underpants != null)
                Components.Underpants.SetActive(true);

            Stats.CurrentWeaponType = WeaponType.None;

            if (Stats.NudeArmorItem != null)
            {
                // Starts from the nude armor, so an NPC with no armor pool or a failed lookup
                // still has one set.
                Stats.CurrentArmor = Stats.NudeArmorItem;

                if (Stats.PotentialArmors.Count > 0)
                {
                    GameObject armorPrefab = Stats.GetRandomArmor()?.ArmorObject;

                    if (armorPrefab != null && armorPrefab.TryGetComponent(out Armor armor))
                    {
                        // Equips a fresh instance of the prefab, initialized before equipping,
                        // rather than the prefab itself.
                        Armor newArmor = Instantiate(armor.gameObject).GetComponent<Armor>();
                        newArmor.Initialize();
                        DebugX.Log($"initialized {newArmor}", DebugX.Team.Braretra, newArmor);
                        Actions.EquipArmor(newArmor, false, false);
                    }
                }
            }

            if (Stats.NudeHelmetItem != null)
            {
                Stats.CurrentHelmet = Stats.NudeHelmetItem;
                GameObject helmetPrefab = Stats.GetRandomHelmet()?.HelmetObject;

                if (helmetPrefab != null && helmetPrefab.TryGetComponent(out Helmet helmet))
                {
                    Actions.EquipHelmet(Instantiate(helmet.gameObject).GetComponent<Helmet>(), false, false);
                    // The helmet is initialized after equipping, through the instance Stats now
                    // holds.
                    Stats.CurrentHelmetInstance.Initialize();
                }
            }

            // The standard weapon is equipped first. A start weapon, picked at random when a
            // weapon pool exists, is equipped after it.
            if (Stats.StandardWeapon != null)
                Actions.EquipWeapon(Stats.StandardWeapon, true, true);

            if (Stats.PotentialWeapons.Count > 0)
                Stats.StartWeapon = Stats.GetRandomWeapon();

            if (Stats.StartWeapon != null)
                Actions.EquipWeapon(Stats.StartWeapon, true, true);

            Stats.InitializedEquipment = true;
        }

        public void TransformReaction(TransformTo character)
        {
            // Turning into VonWanst wins back an evil NPC that was following: it becomes an ally
            // and rejoins the player group.
            if (character == TransformTo.VonWanst && Stats.WasFollowing)
            {
                Stats.Evil = false;
                Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(this, true);
            }
        }

        /// <summary>
        /// Waits 0.2 s if the NPC is still rising, then waits until it is grounded. It then
        /// restores LastBehaviour and clears the handle so FixedUpdate may start another run.
        /// </summary>
        private IEnumerator WaitAfterDrop()
        {
            if (Components.Rigidbody.velocity.y > 0.001f)
                yield return new WaitForSeconds(0.2f);

            yield return new WaitUntil(() => Utilities.IsGrounded());
            Stats.WalkBehaviour = Stats.LastBehaviour;
            m_waitAfterDropRoutine = null;
        }
    }
}
