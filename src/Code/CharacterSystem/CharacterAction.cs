/*
 * Handles a character letting go of items. DropItem reparents the item, probes for a wall in
 * front, restores weight and sorting, re-enables physics, and then throws it, drops it with an
 * impulse or lets it fall, before resetting hand animations and re-equipping a standard weapon.
 * DropItemInChest and DropItemInGoldSack hand Stats.LastDroppedItem to a chest or sack overlapping
 * the character and clear it on success. DropItemInBackHand undoes second-hand state and then
 * routes the item through DropItem. SwapItemsAnimation decides whether a hand swap may start and
 * which SwapType the animator gets. All of them share state through m_character.Stats and the
 * class fields m_sackToFill, m_itemToUse and m_initialWeight.
 */
using System;
using System.Collections.Generic;
using LuckyTower.Items;
using LuckyTower.Combat;
using LuckyTower.LevelLayers;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        /// <summary>
        /// The item is used without null checks from the hideout check on, so it must be non-null;
        /// only the log message tolerates null. allowOneliner affects nothing but the player's
        /// spoken drop line.
        /// </summary>
        public void DropItem(PickupItem item, bool allowOneliner = true)
        {
            // Set when the wall probe below places the item against a wall. A true value skips
            // every throw and drop force later, so the item stays where it was put.
            bool itemInWall = false;
            DebugX.Log(
                $"{Time.frameCount}: Dropping {item?.ItemName??"No item"} with random drop force {AddRandomDropVector} in drop area {m_character.Stats.ItemDropArea != null}",
                DebugX.Team.Braretra);
            // A character hiding behind this item is revealed first, so dropping the hideout never
            // leaves the character hidden behind nothing.
            if (m_character.Stats.HiddenBehindItem && item.GetComponentInChildren<HideoutSpecialItem>() != null)
            {
                item.GetComponentInChildren<HideoutSpecialItem>().UnHide(m_character);
            }

            // Only when dropping into the player's room is the wall probe run; the other branches
            // just pick a parent.
            if (m_dropInPlayerRoom && GameManager.Instance.CurrentRoom != null)
            {
                item.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                
                // The ray starts at the character, raised by the local y of WeaponRangeStart, and
                // points the way the character faces (sign of localScale.x). Its length is 0.38
                // plus the weapon length, clamped to 0.68..1.38: a weapon length of 0.2 gives
                // 0.58, which becomes 0.68; a length of 1.5 gives 1.88, which becomes 1.38. Only
                // WallLayer colliders are hit.
                RaycastHit2D hit = Physics2D.Raycast(m_character.transform.position + Vector3.up * m_character.Components.WeaponRangeStart.localPosition.y, m_character.transform.localScale.x > 0.0f ? Vector2.right : Vector2.left, Mathf.Clamp(0.38f + item.ItemWeapon.WeaponLength, 0.68f, 1.38f), (int)m_character.Components.WallLayer);
                
                // A hit counts as a wall unless the collider has an ItemSizeCollider whose
                // CheckItemIgnore accepts this item.
                if(hit && (!hit.collider.TryGetComponent(out ItemSizeCollider wall) || !wall.CheckItemIgnore(item)))
                {
                    itemInWall = true;
                    // Pulls the item one unit back from the hit point toward the character. Facing
                    // right (scale +1) moves it by −1 on x; facing left moves it by +1.
                    item.transform.position = hit.point + Vector2.left *  Mathf.Sign(m_character.transform.localScale.x);
                }
            }
            else if(m_character.transform.parent != null)
            {
                // Keeps the item in the same hierarchy the character lives in; without a parent it
                // goes to the scene root.
                item.transform.SetParent(m_character.transform.parent);
            }
            else
            {
                item.transform.SetParent(null);
            }

            // Dropping the sack that was being filled ends the coin pickup phase, so the animator
            // does not stay in it.
            if (m_sackToFill != null && item == SackToEquip)
            {
                m_sackToFill = null;
                m_character.Components.Animator.DeactivateCoinPickupPhase();
            }

            // Records where the item came from: player drops are flagged DroppedByPlayer, and
            // every other character type marks it DroppedAsLoot.
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                item.DroppedByPlayer = true;
            }
            else
            {
                item.DroppedAsLoot = true;
            }
            
            // A carried living character is stood upright. Rotation is unfrozen only around the
            // write and frozen again, so the character keeps its fixed rotation once on the
            // ground.
            if (item.TryGetComponent(out Character characterItem) && characterItem.Stats.Health>0)
            {
                item.Rigidbody.freezeRotation = false;
                item.transform.rotation = Quaternion.Euler(0,0,0);
                item.Rigidbody.freezeRotation = true;
                characterItem.Stats.IsPickedUp = false;
                if (characterItem != null)
                {
                    if (characterItem.Stats.CharacterType == CharacterTypes.Companion ||
                        characterItem.Stats.Evil)
                    {
                        // Companions and evil characters that are following are detached to the
                        // scene root, which overrides the parent chosen above.
                        if (characterItem.Stats.Following)
                        {
                            item.transform.SetParent(null);
                        }
                    }
                }
            }

            

            // Weight is lowered by the item's weight but never below m_initialWeight. With an
            // initial weight of 10 and a current weight of 14, dropping 3 gives 11, while dropping
            // 6 would give 8 and is clamped to 10.
            if ((m_character.Stats.Weight - item.Weight) >= m_initialWeight)
            {
                m_character.Stats.Weight -= item.Weight;
            }
            else
            {
                m_character.Stats.Weight = m_initialWeight;
            }
            
            //reset sorting layer
            if (item.SortingGroup != null)
            {
                m_character.Utilities.AssignSortingLayer(item.SortingGroup, item.RenderLayer,
                    item.RenderOrder);
            }
            else
            {
                m_character.Utilities.AssignSortingLayer(item.Renderer, item.RenderLayer, item.RenderOrder);
            }

            // The event gets true only when a random drop vector is requested and the dropper is
            // not an Enemy.
            item.OnDropEvent?.Invoke(AddRandomDropVector && m_character.Stats.CharacterType != CharacterTypes.Enemy);

            // The spoken drop line plays for the player only, and not while EquipOther is set or
            // the caller disabled it.
            if (EquipOther == false && m_character.Stats.CharacterType == CharacterTypes.Player && allowOneliner)
            {
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(
                    LocaDatabase.ActionType.Drop, item.gameObject);
            }

            item.Rigidbody.simulated = true;

            // The item that is currently being used keeps its collider disabled; any other dropped
            // item collides again.
            if (m_itemToUse == null || m_itemToUse != item)
            {
                item.Collider.enabled = true;
            }

            item.Rigidbody.bodyType = RigidbodyType2D.Dynamic;

            // Only non-living items may spin freely; living characters keep the rotation freeze
            // restored above.
            if (!item.ItemWeapon.IsAlive)
            {
                item.Rigidbody.freezeRotation = false;
            }

            // Items placed against a wall receive no throw or drop forces at all.
            if (itemInWall == false)
            {
                // Throwing requires ThrowItem, a living dropper, and no ItemDropArea that claims
                // the item through UseDropToPositionWithItem. Otherwise the plain drop branch
                // runs.
                if (ThrowItem && !m_character.Stats.Dead &&
                    (m_character.Stats.ItemDropArea == null ||
                     m_character.Stats.ItemDropArea.UseDropToPositionWithItem(item) == false))
                {
                    DebugX.Log("---------------- Throw ----------------",Color.red, DebugX.Team.Braretra);

                    Vector2 offset = m_character.Stats.StartThrowItemOffset;

                    // The start offset is set for a right-facing character, so x is mirrored when
                    // facing left.
                    offset.x *= Mathf.Sign(m_character.transform.localScale.x);
            
                    item.transform.position = m_character.transform.position + (Vector3)offset;
                    item.transform.rotation = Quaternion.identity;
                    
                    // A zero RangeTargetPosition means there is no aimed target, so a
                    // fixed-strength throw is used.
                    if (m_character.Stats.RangeTargetPosition == Vector3.zero)
                    {
                        // The strength is multiplied by mass, so the impulse gives the same change
                        // in velocity for any mass (impulse divided by mass equals ThrowStrength).
                        // A non-zero per-item override replaces the global strength.
                        Vector2 throwForce = (GameManager.Instance.CombatSettings.ThrowStrength * item.Rigidbody.mass);

                        if (item.ThrowStrengthOverride != Vector2.zero)
                        {
                            throwForce = item.ThrowStrengthOverride * item.Rigidbody.mass;
                        }
                        
                        throwForce.x *= Mathf.Sign(m_character.transform.localScale.x);
                        // The item carries half of the thrower's velocity before the impulse is
                        // added.
                        item.Rigidbody.velocity = m_character.Components.Rigidbody.velocity / 2.0f;
                        item.Rigidbody.AddForce(throwForce, ForceMode2D.Impulse);
                        // The spin is a random 0.5 to 1 share of the maximum, scaled by mass and
                        // the item's multiplier. The negated facing sign gives negative
                        // (clockwise) torque when facing right.
                        item.Rigidbody.AddTorque(UnityEngine.Random.Range(0.5f, 1f) *
                                                 m_character.Components.MaxItemDropRotationForce *
                                                 item.RotationMultiplier *
                                                 item.Rigidbody.mass *
                                                 Mathf.Sign(m_character.transform.localScale.x) * -1.0f);
                        
                        // Items with a straight-flight time switch off gravity, which keeps the
                        // throw level at first.
                        if(item.ThrowStraightTime > 0)
                        {
                            item.StartNoGravity();
                        }
                    }
                    else
                    {
                        // For an aimed throw the velocity is set directly from the trajectory
                        // toward the target instead of using an impulse. The spin sign is the
                        // scale sign times the facing sign, which is +1 when the two agree.
                        item.Rigidbody.velocity = m_character.Utilities.CheckVelocityToPosition(item.transform.position, m_character.Stats.RangeTargetPosition, m_character.Stats.MinThrowAngel, false);
                        item.Rigidbody.AddTorque(UnityEngine.Random.Range(0.5f, 1f) *
                                                 m_character.Components.MaxItemDropRotationForce *
                                                 item.RotationMultiplier *
                                                 item.Rigidbody.mass *
                                                 Mathf.Sign(m_character.transform.localScale.x) * (m_character.Stats.FacingDirection == FacingDirections.Right?1:-1));
                    }

                    // Fires only on the throw path, after the velocity and spin are set.
                    item.OnThrowEvent?.Invoke();
                }
                else
                {
                    if (AddRandomDropVector)
                    {
                        if (m_character.Stats.ItemDropArea == null ||
                            m_character.Stats.ItemDropArea.UseDropToPositionWithItem(item) == false)
                        {
                            // The x part follows the character's scale, so it points the way the
                            // character faces, and y is forced positive so the item always pops
                            // upward. With a drop force of 1.5, mass 2 and scale.x −1, the impulse
                            // is (−3, 6).
                            Vector2 dropVector = new Vector2(m_character.transform.localScale.x, 2f) *
                                                 m_character.Components.ItemDropForce;
                            dropVector *= item.Rigidbody.mass;
                            dropVector.y = Mathf.Abs(dropVector.y);
                            // Unlike a throw, the item takes over the full velocity of the
                            // character.
                            item.Rigidbody.velocity = m_character.Components.Rigidbody.velocity;
                            item.Rigidbody.AddForce(dropVector, ForceMode2D.Impulse);
                            // Items with a fixed drop rotation get exactly RotationOnDrop, scaled
                            // by mass and facing, instead of a random spin.
                            if (item.UseFixedRotationOnDrop == false)
                            {
                                item.Rigidbody.AddTorque(UnityEngine.Random.Range(0.5f, 1f) *
                                                         m_character.Components.MaxItemDropRotationForce *
                                                         item.Rigidbody.mass *
                                                         item.RotationMultiplier *
                                                         Mathf.Sign(m_character.transform.localScale.x) * -1.0f);
                            }
                            else
                            {
                                item.Rigidbody.AddTorque(item.Rigidbody.mass * item.RotationOnDrop *
                                                         Mathf.Sign(m_character.transform.localScale.x) * -1.0f);
                            }
                        }
                    }
                    else if (item.UseFixedRotationOnDrop)
                    {
                        item.Rigidbody.AddTorque(item.Rigidbody.mass * item.RotationOnDrop *
                                                 Mathf.Sign(m_character.transform.localScale.x) * -1.0f);
                    }
                }
            }

            // Restores the item's own layer and makes it collectable again, now that its position
            // and forces are set.
            item.Rigidbody.gameObject.layer = item.Layer;
            item.EnablePickup = true;
            
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // The player's hand visuals are cleared when no weapon is held or when the dropped
                // item is the current weapon.
                if (m_character.Stats.CurrentWeaponType == WeaponType.None ||
                    (m_character.Stats.CurrentWeapon != null &&  item == m_character.Stats.CurrentWeapon.Item))
                {
                    m_character.Components.Animator.SetHandSprite("Nothing");
                    m_character.Components.Animator.SwitchItem("Nothing");
                    m_character.Components.Animator.SetSwoshAnimation(PickupItem.SwoshAnimationType.None);

                    // Clips are reset only for Wanst, Monkey or Monster, and only when the item
                    // has an animation set for that character. A running "transform TO the
                    // monster" state gets ResetAnimationClips(true).
                    if ((m_character.CharacterName == LocaDatabase.Characters.Wanst &&
                         item.AnimationSheet != null) ||
                        (m_character.CharacterName == LocaDatabase.Characters.Monkey &&
                         item.MonkeyAnimation != null) ||
                        (m_character.CharacterName == LocaDatabase.Characters.Monster &&
                         item.MonsterAnimation != null))
                    {
                        if (m_character.Components.Animator.IsAnimationState("transform TO the monster", 2))
                        {
                            m_character.Components.Animator.ResetAnimationClips(true);
                        }
                        else
                        {
                            m_character.Components.Animator.ResetAnimationClips();
                        }
                    }
                }
            }
            else if(m_character.Stats.CharacterType == CharacterTypes.Companion)
            {
                // A random companion whose current weapon has no owner gets its hand visuals and
                // clips reset the same way.
                if (m_character.Stats.IsRandoCompanion && m_character.Stats.CurrentWeapon != null && m_character.Stats.CurrentWeapon.Owner == null)
                {
                    m_character.Components.Animator.SetHandSprite("Nothing");
                    m_character.Components.Animator.SwitchItem("Nothing");
                    m_character.Components.Animator.SetSwoshAnimation(PickupItem.SwoshAnimationType.None);
                    m_character.Components.Animator.ResetAnimationClips();
                }
            }

            
            if (item.GetComponent<ObjectLayerSet>() != null)
                item.GetComponent<ObjectLayerSet>().enabled = true;

            // Listeners are notified after the item is fully released but before any standard
            // weapon is re-equipped.
            OnDrop?.Invoke(item);
            
            if (m_character.Components.OriginalWeaponAttachement != null)
            {
                m_character.Components.WeaponAttachment = m_character.Components.OriginalWeaponAttachement;
            }

            // The standard weapon comes back when the current weapon is disabled or the item was
            // thrown. CurrentWeapon is read here, so it must be set whenever a standard weapon
            // exists.
            if (m_character.Stats.StandardWeapon != null)
            {
                if ((m_character.Stats.CurrentWeapon.enabled == false || ThrowItem == true) && m_character.Stats.StandardWeapon != null)
                {
                    EquipWeapon(m_character.Stats.StandardWeapon,true, true);
                }
            }
            else
            {
                if(m_character.Stats.StandardWeapon == null)
                    m_character.Stats.CurrentWeapon = null; //to force empty handed animation
            }
            
            // If the dropped character was carrying a weapon item, the ragdolls inside that weapon
            // lose the Threesome flag and are told the carrier turned around. This applies to a
            // living character and to a corpse graphics handler alike.
            Character character = item.GetComponent<Character>();
            if(character != null && character.Stats.HasWeapon)
            {
                CorpseGraphicsHandler ragdollHandlerWeapon =
                    character.Stats.WeaponItem.GetComponentInChildren<CorpseGraphicsHandler>();
                Character characterInWeapon=
                    character.Stats.WeaponItem.GetComponentInChildren<Character>();
                
                if (characterInWeapon)
                {
                    characterInWeapon.Components.Animator.ragdoll.Threesome = false;
                    characterInWeapon.Components.Animator.ragdoll.CarryingCharacterTurnsAround();
                }

                if (ragdollHandlerWeapon)
                {
                    ragdollHandlerWeapon.Ragdoll.Threesome = false;
                    ragdollHandlerWeapon.Ragdoll.CarryingCharacterTurnsAround();
                }
            }
        }

        /// <summary>
        /// Checks overlaps of the character's own collider on PickUpLayer, triggers included, and
        /// takes the first collider whose rigidbody holds an active FillChest. Nothing happens when
        /// no chest is found.
        /// </summary>
        public void DropItemInChest()
        {
            FillChest chestInRange = null;
            ContactFilter2D filter = new ContactFilter2D
            {
                useLayerMask = true,
                useTriggers = true,
                layerMask = m_character.Components.PickUpLayer
            };

            List<Collider2D> colliderList = new List<Collider2D>();

            if (m_character.Components.Collider.OverlapCollider(filter,colliderList)>0)
            {
                foreach (var t in colliderList)
                {
                    if (t.attachedRigidbody.GetComponentInChildren<FillChest>(false) != null)
                    {
                        chestInRange = t.attachedRigidbody.GetComponentInChildren<FillChest>();
                        break;
                    }
                }

                if (chestInRange != null)
                {
                    // A character going into the chest is stopped first: input and movement target
                    // are cleared, it is removed from both combat lists, and its coroutines end,
                    // so it cannot act from inside.
                    if (m_character.Stats.LastDroppedItem.GetComponent<Character>() != null)
                    {
                        Character enemy = m_character.Stats.LastDroppedItem.GetComponent<Character>();
                        enemy.Stats.InputAllowed = false;
                        enemy.Stats.HasMovementTarget = false;
                        CombatManager.RemoveCompanion(enemy);
                        CombatManager.RemoveEnemy(enemy);
                        enemy.StopAllCoroutines();
                        
                    }
                    // LastDroppedItem must be set when a chest is in range; it is cleared after
                    // the hand-off so it cannot be stored twice.
                    chestInRange.FillChestWith(m_character.Stats.LastDroppedItem);
                    m_character.Stats.LastDroppedItem = null;
                }
            }
        }

        /// <summary>
        /// Uses the same overlap search as DropItemInChest, but looks for an active GoldSack and
        /// counts the dropped item as a single coin.
        /// </summary>
        public void DropItemInGoldSack()
        {
            GoldSack goldSackInRange = null;
            ContactFilter2D filter = new ContactFilter2D
            {
                useLayerMask = true,
                useTriggers = true,
                layerMask = m_character.Components.PickUpLayer
            };

            List<Collider2D> colliderList = new List<Collider2D>();

            if (m_character.Components.Collider.OverlapCollider(filter,colliderList)>0)
            {
                foreach (var t in colliderList)
                {
                    if (t.attachedRigidbody.GetComponentInChildren<GoldSack>(false) != null)
                    {
                        goldSackInRange = t.attachedRigidbody.GetComponentInChildren<GoldSack>();
                        break;
                    }
                }

                if (goldSackInRange != null)
                {
                    // A result of 0 means the coin was accepted: the dropped object is destroyed
                    // and the sack plays its bounce. Any other result leaves the item lying where
                    // it fell.
                    if (goldSackInRange.AddCoin(1) == 0)
                    {
                        GameObject.Destroy(m_character.Stats.LastDroppedItem.gameObject);
                        m_character.Stats.LastDroppedItem = null;
                        goldSackInRange.GetComponentInChildren<Animator>().Play("hood_bounce");
                    }
                    else
                    {
                        DebugX.Log("Sack already full", DebugX.Team.Braretra);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the second hand is empty. Any running wiggle-free coroutine is stopped
        /// first, so it cannot act on an item that is being released.
        /// </summary>
        public void DropItemInBackHand(bool allowOneliner = true)
        {
            if (m_character.Stats.ItemInSecondHand != null)
            {
                if (m_wiggleFree != null)
                {
                    m_character.StopCoroutine(m_wiggleFree);
                }

                // A living held character gets its input and vulnerability back, and its text box
                // is returned to its own parent with no rotation. A non-living weapon stops
                // listening for player layer changes instead.
                if (m_character.Stats.ItemInSecondHand.ItemWeapon.IsAlive)
                {
                    Character character = m_character.Stats.ItemInSecondHand.ItemWeapon.GetComponent<Character>();
                    character.Stats.InputAllowed = true;
                    character.Stats.IsInvulnerable = false;
                    if (character.Components.TextBox != null)
                    {
                        character.Components.TextBox.transform.parent.GetComponent<ReparentTextbox>().Reparent(false);
                        character.Components.TextBox.transform.parent.localRotation = Quaternion.Euler(Vector3.zero);
                    }
                }
                else
                {
                    LayerManager.CurrentPlayerLayerChanged.RemoveListener(AdjustWeaponEnemyLayer);
                }

                // Multipliers are removed by the item's GameObject, which undoes whatever that
                // item added to the stats while held.
                m_character.Stats.RemoveMultiplier(m_character.Stats.ItemInSecondHand.gameObject);

                m_character.Components.Animator.SwitchBackItem("Nothing");
                m_character.Components.GetBackArmHand(null);
                // The back-hand visuals are cleared before the shared drop, and the slot is
                // emptied only after DropItem has run.
                DropItem(m_character.Stats.ItemInSecondHand, allowOneliner);
                m_character.Stats.ItemInSecondHand = null;
                if (m_character.Stats.WaitForSwap != null) //stop waiting for swap animation to end
                {
                    m_character.StopCoroutine(m_character.Stats.WaitForSwap);
                    m_character.Stats.WaitForSwap = null;
                }
            }
        }

        /// <summary>
        /// Returns false, changing nothing, while a swap is already playing, a grab is running or
        /// the coin phase is active.
        /// </summary>
        public bool SwapItemsAnimation()
        {
            
            if(m_character.Components.Animator.IsAnimationState("Swap",2)|| m_character.Components.Animator.GetAnimationBool("Grab")
               || m_character.Components.Animator.GetAnimationBool("UseCoinPhase"))
            {
                return false;
            }

            // Also refuses when there is nothing to swap (empty second hand and no weapon) or the
            // current item is two-handed.
            if((m_character.Stats.ItemInSecondHand == null && m_character.Stats.CurrentWeaponType == WeaponType.None) || 
               (m_character.Stats.CurrentWeapon.TryGetComponent(out PickupItem currentItem) && currentItem.TwoHanded))
            {
                return false;
            }

            // SwapType defaults to 0 and only Wanst changes it: 1 when the front-hand item uses
            // the potion arm, 3 when both hands do, and 2 when only the second-hand item does.
            m_character.Components.Animator.SetAnimatorParameter("SwapType", 0f);

            if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
            {
                if (m_character.Stats.CurrentWeaponType != WeaponType.None 
                    && m_character.Stats.CurrentWeapon.TryGetComponent(out PickupItem item)
                    &&item.AnimationSheet != null && item.AnimationSheet.UsePotionArmOnSwap)
                {
                    m_character.Components.Animator.SetAnimatorParameter("SwapType", 1f);               
                        
                    if (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.AnimationSheet != null && m_character.Stats.ItemInSecondHand.AnimationSheet.UsePotionArmOnSwap)
                    {
                        m_character.Components.Animator.SetAnimatorParameter("SwapType", 3f); // both hands have potions switch them
                    } 
                }
                else if (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.AnimationSheet != null && m_character.Stats.ItemInSecondHand.AnimationSheet.UsePotionArmOnSwap)
                {
                    m_character.Components.Animator.SetAnimatorParameter("SwapType", 2f); // second hand has potions switch them
                }
            }
            
            DebugX.Log($"{Time.frameCount}: activating swap animation", DebugX.Team.Braretra);
            // The swap starts only here, after every refusal check has passed, and true reports
            // that it did.
            m_character.Components.Animator.ActivateSwapBool();

            return true;
        }
    }
}
