/*
 * Turns each frame's player input into movement, a pickup target and command callbacks, and
 * provides the combat, health, weight and companion helpers the character calls. HandleInput runs
 * in a fixed order: it smooths the horizontal axis into Stats.Direction, then scans the pickup
 * range to choose ItemToPickUp and CoinToPickup and drive their highlight, then walks the command
 * list and fires key-down, held and key-up callbacks. CheckForPickupItem uses the same overlap
 * buffers and the same `item` field as that scan, so each call overwrites what the other left
 * there. CheckForNextDamageObject returns the shared m_filteredHits list, which the next call
 * clears and refills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LuckyTower;
using LuckyTower.Combat;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        public void HandleInput()
        {
            // Keeps last frame's vertical rigidbody velocity alongside this frame's before
            // anything else changes them.
            m_prevVelocity = m_curVelocity;
            m_curVelocity = m_character.Components.Rigidbody.velocity.y;

            if (m_character.Stats.AllowMovement && m_character.Stats.AllowWalk)
            {
                // ViewDirection only changes while there is horizontal direction, so a standing
                // character keeps its last facing.
                if(m_character.Stats.Direction.x != 0)
                    m_character.Stats.ViewDirection = m_character.Stats.Direction;

                if (m_character.Stats.CommandPattern.GetHorizontalAxis() != 0)
                {
                    m_character.Stats.LastInputFrame = Time.frameCount;

                    // inputStart ramps by deltaTime while the axis is held and is clamped to 1
                    // once past it; it can overshoot 1 by one frame's deltaTime before the clamp.
                    // At 60 fps a full ramp takes about one second.
                    if (inputStart <= 1)
                    {
                        // The idle routine is restarted on every frame of the ramp phase, unless
                        // the dialogue manager's DialogueRework flag is set.
                        if(!m_character.Components.DialogueManager.DialogueRework)
                            m_character.Components.DialogueManager.RestartIdleRoutine(true);

                        inputStart += Time.deltaTime;
                    }
                    else
                    {
                        inputStart = 1;
                    }
                }
                else
                {
                    //movememnt smoothOut
                    inputStart -= Time.deltaTime * 2;
                    // Release decays at twice the ramp rate, so a full stop takes about half a
                    // second, and the value is floored at 0.
                    if (inputStart < 0)
                        inputStart = 0;
                }

                // The curve maps inputStart (0 to 1) to the speed multiplier applied to the
                // horizontal axis below.
                m_character.Stats.MovementSmoothInValue = m_character.Stats.MovementSmoothIn.Evaluate(inputStart);

                // LastDirection is compared before Stats.Direction is overwritten further down. If
                // the character is not facing the talk target while the interaction window is
                // shown, one look timer is started; facing it again stops and clears the timer.
                if (LastDirection != m_character.Stats.Direction && TalkToCharacter != null)
                {
                    if (!LooksAtCompanion(TalkToCharacter) && m_character.Components.InteractionWindow.isActiveAndEnabled)
                    {
                        if(lookAtCharacterTimer == null)
                            lookAtCharacterTimer = m_character.StartCoroutine(CheckCharacterLookTime());
                    }
                    else if(lookAtCharacterTimer != null)
                    {
                        m_character.StopCoroutine(lookAtCharacterTimer);
                        lookAtCharacterTimer = null;
                    }
                }

                m_xDirection = m_character.Stats.Direction;
                // Horizontal input is scaled by the smoothing value, while vertical input is
                // passed through raw.
                m_xDirection.x = m_character.Stats.CommandPattern.GetHorizontalAxis() * m_character.Stats.MovementSmoothInValue;
                m_xDirection.y = m_character.Stats.CommandPattern.GetVerticalAxis();
            }
            else
                m_xDirection = Vector2.zero;

            // Mirrors only the x component; y keeps its sign.
            if (m_character.Stats.SwitchInputDirection)
                m_xDirection *= new Vector2(-1, 1);


            m_character.Stats.Direction = m_xDirection;

            // Both buffers are shared fields and must be emptied before OverlapCollider refills
            // `results`.
            results.Clear();
            filteredResults.Clear();


            m_character.Components.PickupRange.OverlapCollider(filter, results);

            if (results.Count > 0)
            {
                // When no overlap has a rigidbody, the targets are cleared here. The loop below
                // then adds nothing, so control falls to the reset branch further down.
                if(!results.Any(r => r.attachedRigidbody != null))
                {
                    m_character.Stats.ItemToPickUp = null;
                    m_character.Stats.CoinToPickup = null;
                    m_character.Stats.LastDroppedItem = null;
                }

                //add all potential resultd to a new list
                foreach (Collider2D result in results)
                {
                    // Only enabled PickupItem components found on the collider's attached
                    // rigidbody become candidates.
                    if (result.attachedRigidbody == null) continue;

                    if (result.attachedRigidbody.GetComponent<PickupItem>() == null)
                        continue;
                    else
                    {
                        if (result.attachedRigidbody.GetComponent<PickupItem>().EnablePickup)
                            filteredResults.Add(result.attachedRigidbody.GetComponent<PickupItem>());
                    }

                }

                if (filteredResults.Count > 0)
                {
                    if (m_character.Stats.ItemToPickUp != null)
                    {
                        // If the current target is still in range, other candidates sharing its
                        // sorting order are dropped. After sorting it is then the only entry at
                        // that order, so a tie cannot flip the selection from frame to frame.
                        if (filteredResults.Contains(m_character.Stats.ItemToPickUp))
                            filteredResults.RemoveAll(i => i != m_character.Stats.ItemToPickUp && (i.SortingGroup != null ? i.SortingGroup.sortingOrder : i.Renderer.sortingOrder) == (m_character.Stats.ItemToPickUp.SortingGroup != null ? m_character.Stats.ItemToPickUp.SortingGroup.sortingOrder : m_character.Stats.ItemToPickUp.Renderer.sortingOrder));
                    }

                    // Sorts ascending by sorting order, taking the SortingGroup's value when one
                    // exists and the renderer's otherwise, so Last() is the item drawn on top.
                    filteredResults = filteredResults.OrderBy(j => j.SortingGroup != null ? j.SortingGroup.sortingOrder : j.Renderer.sortingOrder).ToList();

                    item = filteredResults.Last();
                    // Counted before coins are filtered out below, so it includes coins.
                    m_character.Stats.PotentialItemsToPickUp = filteredResults.Count;
                    
                    // A coin on top becomes the coin target, and coins are removed only if a
                    // non-coin exists. For example, the sorted list [sword, coinA, coinB] yields
                    // CoinToPickup = coinB and item = sword, while a coins-only list keeps the top
                    // coin as item too.
                    if (filteredResults.Last().tag == "Coin")
                    {
                        m_character.Stats.CoinToPickup = filteredResults.Last();
                        if (filteredResults.Any(a => a.tag != "Coin"))
                            filteredResults.RemoveAll(b => b.tag == "Coin");

                        item = filteredResults.Last();
                    }
                    else if (filteredResults.Any(a => a.tag == "Coin"))
                    {
                         // The top item is not a coin, so the coin target is the highest-sorted
                         // coin among the candidates.
                         m_character.Stats.CoinToPickup = filteredResults.Last(b => b.tag == "Coin");
                    }
                    else
                    {
                        m_character.Stats.CoinToPickup = null;
                    }

                    // The chosen item is on an NPC or enemy layer. A living character there is
                    // replaced by the highest-sorted candidate that is either not a character or
                    // is dead, if one exists, so living characters lose priority to other pickups.
                    if (UtilityFunctions.LayerInMask(m_character.Components.NPCLayer + m_character.Components.EnemyLayer, item.gameObject.layer))
                    {
                        Character charTest;
                        if(item.TryGetComponent(out charTest))
                        {
                            if(!charTest.Stats.Dead)
                            {
                                if(filteredResults.Any(a => !(a.TryGetComponent(out charTest)) || charTest.Stats.Dead))
                                {
                                    item = filteredResults.Last(b => !(b.TryGetComponent(out charTest)) || charTest.Stats.Dead);
                                }
                            }
                        }
                    }

                    // The item the character just dropped is skipped in favour of the next-lower
                    // candidate, then the coin target. Only when neither exists is it picked
                    // again.
                    if(item == m_character.Stats.LastDroppedItem)
                    {
                        if (filteredResults.Count > 1)
                            m_character.Stats.ItemToPickUp = filteredResults[filteredResults.Count - 2];
                        else if(m_character.Stats.CoinToPickup != null)
                            m_character.Stats.ItemToPickUp = m_character.Stats.CoinToPickup;
                        else
                            m_character.Stats.ItemToPickUp = item;
                    }
                    else
                        m_character.Stats.ItemToPickUp = item;

                    //dis/enable the outline if the player character is walking towards another pickup item
                    if (lastItem != null && m_character.Stats.ItemToPickUp != lastItem)
                    {
                        // The target changed, so the previous item's pending indicator coroutine
                        // is stopped. Its sorting layer is put back unless it is selected or opts
                        // out.
                        if (waitForPickupIndicator != null)
                        {
                            //not yet picked up while walking towards other item?
                            m_character.StopCoroutine(waitForPickupIndicator);
                            waitForPickupIndicator = null;

                            if(!lastItem.Selected && lastItem.AllowRenderLayerChangeOnPickupIndicator)
                                UtilityFunctions.AssignSortingLayer(lastItem, "Interactables", int.MinValue);
                        }

                        // Turns any non-kinematic body, including a static one, back to Dynamic,
                        // unless the item starts kinematic.
                        if (!lastItem.StartsKinematic && lastItem.Rigidbody.bodyType != RigidbodyType2D.Kinematic)
                        {
                            lastItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        }

                        if (lastItem.OutlineObject != null)
                        {
                            lastItem.OutlineObject.SetActive(false);
                        }

                        if (lastItem.OutlineAnimation != string.Empty)
                        {
                            lastItem.Animator.SetBool(lastItem.OutlineAnimation, false);
                        }
                    }

                    // Falls back to the coin target when no item was chosen.
                    lastItem = m_character.Stats.ItemToPickUp;

                    if (lastItem == null)
                    {
                        if (m_character.Stats.CoinToPickup != null)
                            lastItem = m_character.Stats.CoinToPickup;
                    }

                    // The indicator coroutine starts only when none is pending, so it runs once
                    // per target. The reset above clears the handle when the target changes.
                    if (waitForPickupIndicator == null)
                    {
                        // A static body is made dynamic before the indicator starts, unless the
                        // item starts kinematic.
                        if (lastItem.Rigidbody.bodyType == RigidbodyType2D.Static && !lastItem.StartsKinematic)
                        {
                            lastItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        }

                        waitForPickupIndicator = m_character.StartCoroutine(WaitForPickupIndicator());
                    }
                }
                else //reset item when going somewhere else
                {
                    // Colliders overlap but none is an enabled pickup, so the previous target's
                    // highlight, body type and all pickup state are reset.
                    if (lastItem != null)
                    {
                        if (waitForPickupIndicator != null)
                        {
                            m_character.StopCoroutine(waitForPickupIndicator);
                            waitForPickupIndicator = null;

                            if (!lastItem.Selected && lastItem.AllowRenderLayerChangeOnPickupIndicator)
                                UtilityFunctions.AssignSortingLayer(lastItem, "Interactables", int.MinValue);
                        }

                        if (!lastItem.StartsKinematic && lastItem.Rigidbody.bodyType != RigidbodyType2D.Kinematic)
                        {
                            // The carried weapon's own pickup keeps its body type. Any other item
                            // is returned to Dynamic.
                            if((m_character.Stats.CurrentWeaponType != WeaponType.None && lastItem != m_character.Stats.CurrentWeapon.GetComponent<PickupItem>()) || m_character.Stats.CurrentWeaponType == WeaponType.None)
                                lastItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        }

                        if (lastItem.OutlineObject != null)
                        {
                            lastItem.OutlineObject.SetActive(false);
                        }

                        if (lastItem.OutlineAnimation != string.Empty)
                        {
                            lastItem.Animator.SetBool(lastItem.OutlineAnimation, false);
                        }

                        m_character.Stats.ItemToPickUp = null;
                        m_character.Stats.CoinToPickup = null;
                        m_character.Stats.LastDroppedItem = null;
                        lastItem = null;
                        m_character.Stats.PotentialItemsToPickUp = 0;
                    }
                }
            }
            else
            {
                // Nothing overlaps the pickup range at all; the same reset is applied to the
                // current target.
                if (m_character.Stats.ItemToPickUp != null)
                {
                    if (waitForPickupIndicator != null)
                    {
                        m_character.StopCoroutine(waitForPickupIndicator);
                        waitForPickupIndicator = null;

                        if (!m_character.Stats.ItemToPickUp.Selected && m_character.Stats.ItemToPickUp.AllowRenderLayerChangeOnPickupIndicator)
                            UtilityFunctions.AssignSortingLayer(lastItem, "Interactables", int.MinValue);

                    }

                    if (!m_character.Stats.ItemToPickUp.StartsKinematic && m_character.Stats.ItemToPickUp.Rigidbody.bodyType != RigidbodyType2D.Kinematic)
                    {
                        // Same rule as above, but compared against CurrentWeapon.Item.
                        if ((m_character.Stats.CurrentWeaponType != WeaponType.None && m_character.Stats.ItemToPickUp != m_character.Stats.CurrentWeapon.Item) || m_character.Stats.CurrentWeaponType == WeaponType.None)
                            m_character.Stats.ItemToPickUp.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                    }
                        

                    if (m_character.Stats.ItemToPickUp.OutlineObject != null)
                    {
                        m_character.Stats.ItemToPickUp.OutlineObject.SetActive(false);
                    }

                    if (m_character.Stats.ItemToPickUp.OutlineAnimation != string.Empty)
                    {
                        m_character.Stats.ItemToPickUp.Animator.SetBool(m_character.Stats.ItemToPickUp.OutlineAnimation, false);
                    }

                    m_character.Stats.ItemToPickUp = null;
                    m_character.Stats.CoinToPickup = null;
                    m_character.Stats.LastDroppedItem = null;
                    lastItem = null;
                    m_character.Stats.PotentialItemsToPickUp = 0;
                }
                else if(waitForPickupIndicator != null)
                {
                    // With no target, only a stray indicator coroutine needs stopping.
                    m_character.StopCoroutine(waitForPickupIndicator);
                    waitForPickupIndicator = null;
                }
            }

            // The loop uses `as Player`, so it assumes m_character is a Player; for any other
            // character the cast gives null and the button checks throw.
            foreach (Command command in m_commands)
            {
                // While any cancel key is held, the command is skipped. If its own key is also
                // down, it is marked CancledByCommand, and that mark is cleared only once all its
                // keys are released.
                if (command.CancelIds.Count > 0)
                {
                    m_keysDown = 0;
                    foreach (int key in command.CancelIds)
                    {
                        if ((m_character as Player).PlayerInput.GetButton(key))
                            m_keysDown++;
                    }
                    if (m_keysDown > 0)
                    {
                        if (!(m_character as Player).PlayerInput.GetButton(command.KeyId))
                            continue;
                        else
                        {
                            command.CancledByCommand = true;
                            continue;
                        }
                    }
                }

                // After all actions finish, the cooldown ticks only while time runs, and the
                // command is skipped until the cooldown reaches zero.
                if (command.AllActionsDone && Time.timeScale > 0)
                {
                    command.CurrentCooldown -= Time.deltaTime;
                    if (command.CurrentCooldown > 0)
                        continue;
                    else
                        command.AllActionsDone = false;
                }

                // Counts the main key plus the optional modifier. With ModifierId set, both must
                // be down; holding only one gives 1 of 2 and is treated as released.
                m_keysDown = 0;

                if ((m_character as Player).PlayerInput.GetButton(command.KeyId))
                    m_keysDown++;
                if (command.ModifierId != -1 && (m_character as Player).PlayerInput.GetButton(command.ModifierId))
                    m_keysDown++;

                // Any press other than the door command ends hiding in the current hideout.
                if(command.GetType() != typeof(EnterDoorCommand) && m_keysDown > 0 && m_character.Stats.HiddenInHideout)
                    m_character.Stats.CurrentHideOut.UnHide();

                int requiredButtons = (command.ModifierId != -1 ? 2 : 1);


                // Fresh press: the hold time accumulates until it exceeds TimeHoldToActivate. With
                // TimeHoldToActivate = 0, the first frame adds deltaTime (0 <= 0) and the command
                // fires on the next frame.
                if (m_keysDown == requiredButtons && !command.KeysWereDownLastFrame && !command.CancledByCommand)
                {
                    if (command.CommandDownHoldTime <= command.TimeHoldToActivate && Time.timeScale > 0)
                    {
                        command.CommandDownHoldTime += Time.deltaTime;

                        // While one command is charging, break stops all later commands in the
                        // list for this frame, so earlier commands take priority.
                        break;
                    }

                    command.CommandDownHoldTime = 0;

                    command.KeysWereDownLastFrame = true;
                    // KeysWereDownLastFrame is set before GetKeyDown, so next frame the held
                    // branch runs instead of another key-down.
                    command.GetKeyDown();

                    // Either way the loop ends, so at most one command gets a key-down per frame.
                    if (command.AllActionsDone && command.CurrentCooldown <= 0)
                    {
                        command.CurrentCooldown = command.CommandCooldownTime;
                        break;
                    }
                    else
                        break;
                }
                else if (m_keysDown == requiredButtons && command.KeysWereDownLastFrame && !command.CancledByCommand)
                {
                    // The held branch does not break, so later commands are still processed in the
                    // same frame.
                    command.GetKey();

                    if (command.AllActionsDone && command.CurrentCooldown <= 0)
                    {
                        command.CurrentCooldown = command.CommandCooldownTime;
                    }
                }
                else
                {
                    if (command.KeysWereDownLastFrame)
                    {
                        command.KeysWereDownLastFrame = false;
                        // Key-up also ends the loop for this frame once it has fired.
                        command.GetKeyUp();

                        if (command.AllActionsDone && command.CurrentCooldown <= 0)
                        {
                            command.CurrentCooldown = command.CommandCooldownTime;
                            break;
                        }
                        else
                            break;
                    }
                    else if (m_keysDown == 0 && command.CancledByCommand)
                        command.CancledByCommand = false;
                }
            }
        }

        /// <summary>
        /// Chooses a pickup candidate without touching Stats. Candidates whose ItemID matches any
        /// ignored item are removed; an empty ignored array removes nothing.
        /// </summary>
        public PickupItem CheckForPickupItem(params PickupItem[] ignored)
        {
            results.Clear();
            filteredResults.Clear();

            // Reuses the same overlap buffers as HandleInput.
            m_character.Components.PickupRange.OverlapCollider(filter, results);

            if (results.Count > 0)
            {
                //add all potential resultd to a new list
                foreach (Collider2D result in results)
                {
                    if(result.attachedRigidbody != null)
                    {
                        if (result.attachedRigidbody.GetComponent<PickupItem>() == null)
                            Debug.LogWarning(result.name + " is not a pickup item but detected");
                            else
                            filteredResults.Add(result.attachedRigidbody.GetComponent<PickupItem>());
                    }
                }

                if (filteredResults.Count > 0)
                {
                    filteredResults.RemoveAll(i => ignored.Any(j => j.ItemID == i.ItemID));
                    if (filteredResults.Count == 0)
                        return null;

                    // Sorts by sorting layer first and then by order within the layer, so Last()
                    // is the topmost across layers. HandleInput compares sorting order alone.
                    var sort = filteredResults.OrderBy(i => i.SortingGroup != null ? i.SortingGroup.sortingLayerID : i.Renderer.sortingLayerID).ThenBy(j => j.SortingGroup != null ? j.SortingGroup.sortingOrder : j.Renderer.sortingOrder);
                    filteredResults = sort.ToList();

                    item = filteredResults.Last();


                    // Coins give way to non-coins unless the character both carries a gold sack
                    // and has the Gold weapon type; in that case a top coin stays the result.
                    if (filteredResults.Last().tag == "Coin" && (m_character.Stats.CurrentGoldSack == null || m_character.Stats.CurrentWeaponType != WeaponType.Gold))
                    {
                        if (filteredResults.Where(a => a.tag != "Coin").Count() > 0)
                        {
                            filteredResults.RemoveAll(b => b.tag == "Coin");
                        }

                        item = filteredResults.Last();
                    }

                    // A just-dropped item on top yields the next-lower candidate. When it is the
                    // only candidate, it is returned anyway.
                    if (item == m_character.Stats.LastDroppedItem && filteredResults.Count > 1)
                        return filteredResults[filteredResults.Count - 2];
                    else
                        return item;
                }
            }

            return null;
        }

        public List<Collider2D> CheckForNextDamageObject()
        {
            // The box is WeaponLength wide, plus any start offset, and WeaponRangeHight plus the
            // range start's local y tall.
            m_weaponRange.x = m_character.Stats.CurrentWeapon.WeaponLength;
            m_weaponRange.y = m_character.Stats.CurrentWeapon.WeaponRangeHight + m_character.Components.WeaponRangeStart.localPosition.y;

            // The hit direction combines the sign of the scale with the facing. For example, a
            // scale x of -1 while facing right gives left.
            m_hitDirection = Mathf.Sign(m_character.transform.localScale.x) * (m_character.Stats.FacingDirection == FacingDirections.right ? 1 : -1) > 0 ? Vector2.right : Vector2.left;
            m_weaponStartPointOffset.x = m_character.Components.WeaponRangeStart.position.x;
            // Runs only when WeaponStartOffset points against the hit direction. For example,
            // offset -0.5 facing right at x = 5: 5 > 4.5, so the box grows by 0.5 and its start
            // moves to 4.5.
            if ((m_hitDirection.x > 0 && m_weaponStartPointOffset.x > m_character.Components.WeaponRangeStart.position.x + m_character.Stats.WeaponStartOffset) || (m_hitDirection.x < 0 && m_weaponStartPointOffset.x < m_character.Components.WeaponRangeStart.position.x - m_character.Stats.WeaponStartOffset))
            {
                m_weaponStartOffset = Mathf.Abs(m_weaponStartPointOffset.x - (m_character.Components.WeaponRangeStart.position.x + m_character.Stats.WeaponStartOffset * m_hitDirection.x));
                m_weaponRange.x += m_weaponStartOffset;
                m_weaponStartPointOffset.x -= m_weaponStartOffset * m_hitDirection.x;
            }

            // Box casts take a centre, so the start is shifted by half the width along the hit
            // direction.
            m_weaponStartPointOffset.x += (m_weaponRange.x / 2) * m_hitDirection.x;
            // Puts the box's bottom edge at the range start's y minus its local y, with the box
            // rising from there.
            m_weaponStartPointOffset.y = m_character.Components.WeaponRangeStart.position.y - m_character.Components.WeaponRangeStart.localPosition.y + m_weaponRange.y / 2;

            // A zero distance makes the cast an overlap test of the box in place.
            RaycastHit2D[] rays = Physics2D.BoxCastAll(m_weaponStartPointOffset, m_weaponRange, 0, m_hitDirection, 0, m_character.Stats.CurrentWeapon.TargetLayerMask);

            m_filteredHits = rays.Select(a => a.collider).ToList();

            // Duplicates must be collapsed before filtering so that each GameObject is reported
            // once.
            RemoveDoubleColliderObjects();

            m_filteredHits.RemoveAll(a => m_character.Stats.CurrentWeapon.GetIgnoreColliders().Contains(a));

            m_filteredHits.RemoveAll(a => a.GetComponent<Damagable>() != null && !a.GetComponent<Damagable>().enabled);

            // Removes the first other collider sharing a GameObject, then restarts from scratch
            // until none share one; the latest entry survives. For example, [A1, A2, A3] becomes
            // [A2, A3] and then [A3].
            void RemoveDoubleColliderObjects()
            {
                for (int i = 1; i < m_filteredHits.Count; i++)
                {
                    if (m_filteredHits.Any(a => a.gameObject == m_filteredHits[i].gameObject && a != m_filteredHits[i]))
                    {
                        m_filteredHits.Remove(m_filteredHits.First(a => a.gameObject == m_filteredHits[i].gameObject && a != m_filteredHits[i]));
                        RemoveDoubleColliderObjects();
                        break;
                    }
                }
            }

            return m_filteredHits;
        }

        public void UpdateWeight()
        {
            // Rebuilt from initialWeight on every call, so repeated calls do not accumulate.
            m_character.Stats.Weight = initialWeight;

            if (m_character.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_character.Stats.Weight += m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().Weight;
            }

            // The nude armor and helmet placeholders add no weight.
            if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
            {
                m_character.Stats.Weight += m_character.Stats.CurrentArmor.ArmorObject.GetComponent<PickupItem>().Weight;
            }

            if (m_character.Stats.CurrentHelmet != m_character.Stats.NudeHelmetItem)
            {
                m_character.Stats.Weight += m_character.Stats.CurrentHelmet.HelmetObject.GetComponent<PickupItem>().Weight;
            }
        }

        public void HandleUnequipHealth()
        {
            // A dead character is not refilled on unequip.
            if (m_character.Stats.Dead)
                return;

            m_character.Stats.Health = m_character.Stats.MaximumHealth;
        }

        /// <summary>
        /// Unlike the unequip path, this sets health to maximum even when the character is dead.
        /// </summary>
        public void HandleEquipHealth(int refillHealth)
        {
            m_character.Stats.Health = m_character.Stats.MaximumHealth;
        }

        public void HandleHealth()
        {
            // Applies to every character except a Player named Wanst. That character gets only a
            // log line when the refill condition holds.
            if (m_character.Stats.CharacterType != CharacterTypes.Player || m_character.CharacterName != LocaDatabase.Characters.Wanst)
            {
                // Refills while CurrentDamage is below MaximumHealth and the character is alive.
                // Any running refill is stopped first, so only one coroutine is ever active.
                if (m_character.Stats.MaximumHealth > m_character.Stats.CurrentDamage && m_character.Stats.Health > 0)
                {
                    if (lastRefill != null)
                        m_character.StopCoroutine(lastRefill);
                    lastRefill = m_character.StartCoroutine(RefillHealth());
                }
                else
                {
                    if (lastRefill != null)
                        m_character.StopCoroutine(lastRefill);
                    return;
                }
            }
            else if(m_character.Stats.MaximumHealth > m_character.Stats.CurrentDamage && m_character.Stats.Health > 0)
            {
                Debug.Log("losing teeth");
            }
        }

        public void RefillHealthImmediately()
        {
            // Setting CurrentDamage to MaximumHealth is the same state in which HandleHealth
            // starts no refill.
            m_character.Stats.CurrentDamage = m_character.Stats.MaximumHealth;
            m_character.Stats.Health = m_character.Stats.MaximumHealth;

            if (m_character.CharacterName != LocaDatabase.Characters.Wanst && m_character.CharacterName != LocaDatabase.Characters.Monkey)
            {
                // Damage visuals are reapplied with sprites for Gambler and Witch enemies and with
                // a texture for everyone else, except the two named characters.
                if (m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Gambler || m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch)
                    m_character.Actions.ApplyDamageSprite();
                else
                    m_character.Actions.ApplyDamageTexture();
            }
        }


        public void MoveCompanionsToDoor(bool playAnimation = true)
        {
            // Every companion is removed from combat before any of them is moved.
            CombatManager.RemoveAllCompanions();

            if (m_character.Stats.GetFollowingCompanions().Count > 0)
            {
                foreach (Character companion in m_character.Stats.GetFollowingCompanions())
                {
                    // Moves only following companions that accept input, are not the carried
                    // weapon and are not in Evaluate walk behaviour; each one moved is also made
                    // invulnerable.
                    if (companion != null && companion.Stats.InputAllowed && m_character.Stats.CurrentWeapon != companion.GetComponent<Weapon>() && companion.Stats.WalkBehaviour != WalkBehaviours.Evaluate)
                    {
                        float xPos = m_character.transform.position.x;
                        // Without the door animation, companions stop 2 units short on their own
                        // side. For example, a player at x = 10 with a companion at x = 13 gives a
                        // target of 12.
                        if (!playAnimation)
                            xPos += m_character.transform.position.x < companion.transform.position.x ? -2 : 2;

                        companion.Actions.MoveTo(xPos, LuckyTower.LevelLayers.LayerManager.CurrentPlayerLayer, WalkBehaviours.MoveToPlayer, false, playAnimation ? "EnterDoor" : "", false);
                        companion.Stats.IsInvulnerable = true;
                    }
                    else if(playAnimation && Mathf.Abs(m_character.transform.position.x - companion.transform.position.x) < 0.5f)
                    {
                        companion.Components.Animator.SetAnimatorParameter("EnterDoor", true);
                        companion.Components.Animator.CallFadeToBlackCoroutine();
                    }
                }
            }
        }

        /// <summary>
        /// Requires the companion to be visible. The collider's full width is used as tolerance, so
        /// with width 1, player x = 5 and facing left, a companion at x &lt; 6 counts.
        /// </summary>
        public bool LooksAtCompanion(Character npc)
        {
            if(npc.Utilities.IsVisible())
            {
                if ((npc.transform.position.x - m_character.Components.Collider.bounds.size.x < m_character.transform.position.x && LastDirection.x < 0) || (npc.transform.position.x + m_character.Components.Collider.bounds.size.x > m_character.transform.position.x && m_character.Utilities.LastDirection.x > 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same side test as LooksAtCompanion, with half the collider width as tolerance and no
        /// visibility check. A LastDirection.x of 0 always gives false.
        /// </summary>
        public bool LooksAtTransform(Transform t)
        {
            if ((t.transform.position.x - m_character.Components.Collider.bounds.size.x / 2f < m_character.transform.position.x && LastDirection.x < 0) || (t.transform.position.x + m_character.Components.Collider.bounds.size.x / 2f > m_character.transform.position.x && m_character.Utilities.LastDirection.x > 0))
            {
                return true;
            }

            return false;
        }

        public void FreezeCompanions(bool allCompanions = false)
        {
            // The two branches differ only in the source list: the whole current player group, or
            // just the following companions.
            if (allCompanions)
            {
                foreach (Character companion in m_character.Stats.GetCurrentPlayerGroup())
                {
                    if (companion.Stats.InputAllowed && m_character.Stats.CurrentWeapon != companion.GetComponent<Weapon>())
                    {
                        // Stops all pathing and restores the original speed, so a companion frozen
                        // mid-move stays where it is.
                        companion.Stats.ClearWaypoints(false);
                        companion.Stats.HasMovementTarget = false;
                        companion.Stats.TargetCharacter = null;
                        companion.Stats.MovementSpeed = companion.Stats.OriginalMovementSpeed;

                        LuckyTower.Combat.CombatManager.RemoveCompanion(companion);

                        // Switches the animator from the door-entry parameter to the door-end
                        // parameter and plays the end state directly.
                        companion.Components.Animator.SetAnimatorParameter("EnterDoor", false);
                        companion.Components.Animator.SetAnimatorParameter("EnterDoorEnd", true);
                        companion.Components.Animator.PlayAnimationState("hubert_enter door_END", 2);
                        companion.Components.ColorReplacer.SetMaterialForItems();
                    }
                }
            }
            else
            {
                foreach (Character companion in m_character.Stats.GetFollowingCompanions())
                {
                    if (companion.Stats.InputAllowed && m_character.Stats.CurrentWeapon != companion.GetComponent<Weapon>())
                    {
                        companion.Stats.ClearWaypoints(false);
                        companion.Stats.HasMovementTarget = false;
                        companion.Stats.TargetCharacter = null;
                        companion.Stats.MovementSpeed = companion.Stats.OriginalMovementSpeed;

                        LuckyTower.Combat.CombatManager.RemoveCompanion(companion);

                        companion.Components.Animator.SetAnimatorParameter("EnterDoor", false);
                        companion.Components.Animator.SetAnimatorParameter("EnterDoorEnd", true);
                        companion.Components.Animator.PlayAnimationState("hubert_enter door_END", 2);
                        companion.Components.ColorReplacer.SetMaterialForItems();
                    }
                }
            }
        }
    }
}
