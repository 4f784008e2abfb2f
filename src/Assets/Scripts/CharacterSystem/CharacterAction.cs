/*
 * Handles how a character picks up, drops and throws items and how it fills gold sacks, mostly by
 * setting animator parameters and finishing the work in a later call. PickUpAnimation and
 * DropItemAnimation store the target in m_itemToUse and start an animation, and the parameterless
 * PickUp and DropItem later use that field and clear it. PickupGoldCoin(sack, coin, fromHand) and
 * PickupGoldSack store m_sackToFill and m_coinToDestroy and choose the CoinDistance and
 * PlaceToPutCoin values. The parameterless PickupGoldCoin then adds the coin or equips the sack,
 * and can spread that work over two calls through m_waitWithAddCoin. PickUp(item, ...) also uses
 * m_lastWeapon and the m_resetItems coroutine, which PickUpAnimation sets up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        /// <summary>
        /// Set whenever m_itemToUse is assigned by the pickup or drop paths, and never cleared
        /// here, so it still holds the last item after m_itemToUse has been reset to null.
        /// </summary>
        public PickupItem LastItemUsed { get; private set; }

        /// <summary>Spawns a random throwing weapon at the characters attachment point. Spawns invisible, if not otherwise specified.</summary>
        /// <param name="spawnVisible">If set true the weapon will spawn and will remain visible during potion animation</param>
        public void EquipThrowItem(bool spawnVisible = false)
        {
            // Instantiates a copy of one entry chosen from ItemsToThrow by weighted random pick.
            var thrownItem = GameObject.Instantiate(WeightedElement<PickupItem>.GetRandomElement(m_character.Stats.ItemsToThrow));
            thrownItem.SetStartsKinematic(false);

            // The weapon attachment is pointed at the potion attachment before EquipWeapon runs,
            // and it stays that way after this method returns.
            m_character.Components.WeaponAttachment = m_character.Components.PotionAttachement;
            EquipWeapon(thrownItem.ItemWeapon);
            // While held, the item has no physics, no collider and cannot be picked up, and it
            // records its owner so later code knows who holds it.
            thrownItem.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            thrownItem.Rigidbody.simulated = false;

            thrownItem.Collider.enabled = false;
            thrownItem.EnablePickup = false;
            thrownItem.ItemCharacter = m_character;
            thrownItem.FirstTimeGrounded = true;

            m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Components.WeaponLayer);

            PuzzlePotion potion;
            // Only PuzzlePotions are retargeted, and only when their mask is already non-empty or
            // when the holder is a Witch enemy, which retargets even an empty mask.
            if (m_character.Stats.CurrentWeaponType == WeaponType.Potion
                && m_character.Stats.CurrentWeapon.TryGetComponent<PuzzlePotion>(out potion)
                && (potion.TargetMask.value != 0
                    || (m_character.Stats.CharacterType == CharacterTypes.Enemy
                    && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch)))
            {
                potion.TargetMask = m_character.Components.WeaponLayer;

                // A damage potion whose mask does not yet contain layer index 14 gets the
                // character's PickUpLayer added to its mask.
                if (potion.PotionStatusEffect == Status.Damage
                    && !UtilityFunctions.LayerInMask(potion.TargetMask, 14))
                {
                    potion.TargetMask += m_character.Components.PickUpLayer;

                }
                // When anyone later picks this potion up, its mask switches to the current
                // player's weapon layer, whoever the picker is.
                thrownItem.OnPickupEvent += (character) =>
                {
                    potion.TargetMask = Player.CurrentPlayer.Components.WeaponLayer;
                };
            }
            // The item spawns inactive unless spawnVisible is set.
            thrownItem.gameObject.SetActive(spawnVisible);
        }

        public PickupItem SackToEquip
        {
            get
            {
                // Null when no sack is waiting to be filled.
                return m_sackToFill?.SackWeapon.GetComponent<PickupItem>();
            }
        }

        public void ResetItemToUse()
        {
            m_itemToUse = null;
        }

        public void SetDropToRoom(bool value)
        {
            m_dropInPlayerRoom = value;
        }

        public void PickUpAnimation(PickupItem item, string animation = "Grab")
        {
            // While animator layer 2 is in any of these states, the request is dropped silently
            // and no state changes.
            bool isAnimatorCloseEnough = m_character.Components.Animator.IsAnimationState("Grab", 2)
            || m_character.Components.Animator.IsAnimationState("Drop", 2)
            || m_character.Components.Animator.IsAnimationState("transform TO end", 2)
            || m_character.Components.Animator.IsAnimationState("Slide", 2)
            || m_character.Components.Animator.IsAnimationState("attack", 2)
            || m_character.Components.Animator.IsAnimationState("Throw", 2)
            || m_character.Components.Animator.IsAnimationState("hurt", 2);

            if(isAnimatorCloseEnough)
            {
                return;
            }
            
            // A Blob enemy whose Iteration equals NumberOfScales is marked as assembling and made
            // invulnerable while it is carried.
            if (item.TryGetComponent(out Character c)
                && c.Stats.CharacterType == CharacterTypes.Enemy
                && c.Stats.EnemyType == CharacterStats.EnemyTypes.Blob
                && c.Stats.Iteration == c.Stats.NumberOfScales)
            {
                Action<bool> resetAssembling = (bool x) =>
                {
                    c.Stats.Assembling = false;
                    c.Stats.IsInvulnerable = false;
                };
                // The lambda captures the variable, so when the drop event fires it removes the
                // combined delegate and both handlers go at once. The flags are therefore reset on
                // the first drop only.
                resetAssembling += (bool x) =>
                {
                    item.OnDropEvent -= resetAssembling;
                };
                c.Stats.Assembling = true;
                c.Stats.IsInvulnerable = true;
                item.OnDropEvent += resetAssembling;
            }

            // A companion that is already armed drops its weapon before the new pickup starts.
            if (m_character.Stats.CharacterType == CharacterTypes.Companion && m_character.Stats.HasWeapon)
            {
                EquipWeapon(null, false, true);
            }

            if (m_character.Components.Animator.GetAnimationBool("UseCoinPhase"))
            {
                // This parses as (sack pending && item is that sack) ? count < 2 : count < 1. For
                // example, with PotentialItemsToPickUp = 1 and the item being the pending sack,
                // the pickup is abandoned.
                if (m_sackToFill != null
                    && item == m_sackToFill.SackWeapon.GetComponent<PickupItem>() ?
                    m_character.Stats.PotentialItemsToPickUp < 2 :
                    m_character.Stats.PotentialItemsToPickUp < 1)
                {
                    return;
                }

                if (m_sackToFill != null && item == m_sackToFill.SackWeapon.GetComponent<PickupItem>())
                {
                    // Searches again, limited to the sack alone. A null result means the sack
                    // can't be reached, and the pickup ends there.
                    item = m_character.Utilities.CheckForPickupItem(new PickupItem[] { m_sackToFill.SackWeapon.GetComponent<PickupItem>() });
                }
                
                if (item == null)
                {
                    return;
                }

                // Finishes the pending coin or sack step before the grab goes on, then leaves the
                // coin phase.
                PickupGoldCoin();
                m_character.Components.Animator.DeactivateCoinPickupPhase();
            }

            // An empty second hand takes the current weapon, so the main hand is free for the new
            // item.
            if (m_character.Stats.CurrentWeaponType != WeaponType.None
                && m_character.Stats.ItemInSecondHand == null)
            {
                SwapItemsInHand();
            }

            if (item.AnimationSheet != null
            || item.MonsterAnimation != null
            || item.MonkeyAnimation != null
            || item.CompanionAnimationSheet != null)
            {
                m_character.Components.Animator.SetAnimationClips(item);
            }

            // Until PickUp completes, the item is neither pickable nor simulated.
            item.EnablePickup = false;
            item.Rigidbody.simulated = false;

            // This only logs; the new coroutine below replaces the stored handle.
            if (m_resetItems != null)
            {
                DebugX.Log("a different item is still being checked, while trying to pickup " + item.ItemName, Color.red);
            }

            // Acts as a one-second watchdog. PickUp(item, ...) stops it, but if that doesn't
            // happen in time, the item becomes pickable and simulated again so it does not stay
            // frozen in the air.
            m_resetItems = m_character.StartCoroutine(UtilityFunctions.Wait(1f, () =>
            {
                DebugX.Log($"{Time.frameCount}: resetting {item.ItemName}, as it appeas to be floating mid-air");
                item.EnablePickup = true;
                item.Rigidbody.simulated = true;
            }));

            DebugX.Log($"{Time.frameCount}: starting pickup animation for {item.ItemName}");

            m_character.Components.Animator.SetAnimatorParameter(animation, true);
            m_itemToUse = item;
            LastItemUsed = m_itemToUse;
        }


        /// <summary>
        /// Starts the looting animation
        /// </summary>
        public void Loot()
        {
            m_character.Components.Animator.SetAnimatorParameter("Loot", true);
            // Raises OnLoot only after the animator parameters have been set.
            m_character.Components.Animator.DeactivateLootBool();
            OnLoot?.Invoke();
        }

        public void PickupGoldCoin(GoldSack sack, GameObject coin, bool fromHand)
        {
            // Ignored during a swap, so the pending sack and coin from an earlier request are
            // kept.
            if (m_character.Components.Animator.GetAnimationBool("Swapping"))
            {
                return;
            }

            // Stored even when the sack is already full, in which case no animation starts and the
            // fields stay set.
            m_sackToFill = sack;
            m_coinToDestroy = coin;

            if (sack.CurrentGold < sack.MaxGold)
            {
                //decides the row from where to pick up the "grab" animation
                if (fromHand)
                {
                    // CoinDistance picks the grab row: -1 for a coin in hand, 0 within
                    // CoinClosePickupDistance horizontally, 1 beyond it. For example, a character
                    // at x = 2 and a coin at x = 3.5 with a close distance of 1 are 1.5 apart,
                    // which gives 1.
                    m_character.Components.Animator.SetAnimatorParameter("CoinDistance", -1f);
                }
                else if (Mathf.Abs(m_character.transform.position.x - coin.transform.position.x) <= m_character.Stats.CoinClosePickupDistance)
                {
                    m_character.Components.Animator.SetAnimatorParameter("CoinDistance", 0f);
                }
                else
                {
                    m_character.Components.Animator.SetAnimatorParameter("CoinDistance", 1f);
                }

                //decides the arm to put the gold into    
                if (sack == m_character.Stats.CurrentGoldSack)
                {
                    PickupItem currentWeaponAsItem;
                    if (m_character.Stats.CurrentWeaponType != WeaponType.None
                       && m_character.Stats.CurrentWeapon.TryGetComponent<PickupItem>(out currentWeaponAsItem)
                       && currentWeaponAsItem.AnimationSheet != null
                       && currentWeaponAsItem.AnimationSheet.UsePotionArmOnSwap)
                    {
                        m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 3f);
                    }
                    else
                    {
                        m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 0f);
                    }
                }
                else if (m_character.Stats.CurrentWeaponType == WeaponType.Gold
                    && m_character.Stats.CurrentWeapon.GetComponentInChildren<GoldSack>() == sack)
                {
                    m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 1f);
                }
                else
                {
                    PickupItem currentWeaponAsItem;
                    if (m_character.Stats.CurrentWeaponType != WeaponType.None
                       && m_character.Stats.CurrentWeapon.TryGetComponent<PickupItem>(out currentWeaponAsItem)
                       && currentWeaponAsItem.AnimationSheet != null
                       && currentWeaponAsItem.AnimationSheet.UsePotionArmOnSwap)
                    {
                        m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 4f);
                    }
                    else
                    {
                        m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 2f);
                    }
                }

                // Both flags are set. PickUpAnimation checks UseCoinPhase to route a grab through
                // the coin logic.
                m_character.Components.Animator.SetAnimatorParameter("UseCoin", true);
                m_character.Components.Animator.SetAnimatorParameter("UseCoinPhase", true);
            }
        }

        public void PickupGoldSack(GoldSack sack)
        {
            // A swap blocks this, leaving any earlier pending sack untouched.
            if (m_character.Components.Animator.GetAnimationBool("Swapping"))
            {
                return;
            }

            m_sackToFill = sack;

            // The sack is already in hand, so CoinDistance becomes -1. Only Wanst goes on to set
            // the coin target and start the animation; others leave with just the sack stored.
            if (m_character.Stats.CurrentWeaponType == WeaponType.Gold
                && m_character.Stats.CurrentWeapon.GetComponentInChildren<GoldSack>() == sack)
            {
                m_character.Components.Animator.SetAnimatorParameter("CoinDistance", -1f);

                if (m_character.CharacterName != LocaDatabase.Characters.Wanst)
                {
                    return;
                }
            }
            else if (Mathf.Abs(m_character.transform.position.x - sack.transform.position.x) <= m_character.Stats.CoinClosePickupDistance)
            {
                m_character.Components.Animator.SetAnimatorParameter("CoinDistance", 0f);
            }
            else
            {
                m_character.Components.Animator.SetAnimatorParameter("CoinDistance", 1f);
            }

            // Equivalent to "no current sack, or current sack not full". That case uses 0, or 3
            // when a held weapon other than this sack uses the potion arm. A full current sack
            // uses 1.
            if ((m_character.Stats.CurrentGoldSack != null && m_character.Stats.CurrentGoldSack.CurrentGold < m_character.Stats.CurrentGoldSack.MaxGold) || m_character.Stats.CurrentGoldSack == null)
            {
                PickupItem currentWeapon;
                if (m_character.Stats.CurrentWeaponType != WeaponType.None
                && m_character.Stats.CurrentWeapon.TryGetComponent<PickupItem>(out currentWeapon)
                && currentWeapon != sack.SackWeapon.Item
                && currentWeapon.AnimationSheet != null
                && currentWeapon.AnimationSheet.UsePotionArmOnSwap)
                {
                    m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 3f);
                }
                else
                {
                    m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 0f);
                }
            }
            else
            {
                m_character.Components.Animator.SetAnimatorParameter("PlaceToPutCoin", 1f);
            }

            m_character.Components.Animator.SetAnimatorParameter("UseCoin", true);
            m_character.Components.Animator.SetAnimatorParameter("UseCoinPhase", true);
        }

        public void PickupGoldCoin()
        {
            DebugX.Log(
                $"{Time.frameCount}: event sack {m_sackToFill != null}, coin {m_coinToDestroy != null}, {m_waitWithAddCoin}");

            // Unity's bool conversion treats a destroyed sack as missing, so a destroyed sack also
            // ends the call.
            if (!m_sackToFill)
            {
                return;
            }

            if (!m_coinToDestroy)
            {
                // No coin means a sack pickup. On the first call the sack is still on the ground
                // and not held: the call flags a wait and takes the sack. While holding a
                // two-handed item it only parents the sack to the attachment; otherwise it runs a
                // full PickUp without the too-many-weapons check.
                if (!m_waitWithAddCoin && m_character.Components.Animator.GetAnimatorFloat("CoinDistance") != -1 && m_character.Stats.CurrentWeapon != m_sackToFill.SackWeapon)
                {
                    m_waitWithAddCoin = true;
                    if (m_character.Stats.HasWeapon && m_character.Stats.WeaponItem.TwoHanded)
                    {
                        m_sackToFill.transform.SetParent(m_character.Components.WeaponAttachment);
                    }
                    else
                    {
                        PickUp(m_sackToFill.SackWeapon.GetComponent<PickupItem>(), false, false);
                    }
                }
                else
                {
                    // On the second call, or when the sack was already in hand, the sack is
                    // equipped. A weapon stashed in m_lastWeapon by PickUp during the coin phase
                    // is picked back up. Without one, a sack parented next to a two-handed item is
                    // released into the current room.
                    m_waitWithAddCoin = false;
                    EquipGoldSack(m_sackToFill, !m_character.Stats.HasWeapon || !m_character.Stats.WeaponItem.TwoHanded, m_lastWeapon == null);
                    if (m_lastWeapon != null)
                    {
                        EquipWeapon(null, false, true);
                        PickUp(m_lastWeapon.Item, false, true);
                    }
                    else if (m_character.Stats.HasWeapon && m_character.Stats.WeaponItem.TwoHanded)
                    {
                        m_sackToFill.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                    }

                    m_lastWeapon = null;
                }
            }
            else
            {
                // This reduces to: UseCoin off, or target 1 (the held sack), or a coin from hand.
                // Only then is the coin added at once; otherwise the wait flag defers it to the
                // next call.
                if (!m_character.Components.Animator.GetAnimationBool("UseCoin")
                    || (m_character.Components.Animator.GetAnimatorFloat("PlaceToPutCoin") == 1
                    && m_character.Components.Animator.GetAnimationBool("UseCoin"))
                    || m_character.Components.Animator.GetAnimatorFloat("CoinDistance") == -1)
                {
                    m_waitWithAddCoin = false;
                    m_sackToFill.AddCoin();
                }
                else
                {
                    m_waitWithAddCoin = true;
                }


                // Once the coin is added: the sprite is updated only for the character's own sack,
                // a coin held in hand is unequipped, the player's dialogue manager says a money
                // line, and the coin is destroyed.
                if (!m_waitWithAddCoin)
                {
                    if (m_sackToFill == m_character.Stats.CurrentGoldSack)
                    {
                        m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.CurrentGoldSack.CurrentGold);
                    }

                    if (m_character.Components.Animator.GetAnimatorFloat("CoinDistance") == -1)
                    {
                        EquipWeapon(null, false, true);
                    }

                    GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Money, LocaDatabase.ObjectType.None, "goldcoin");
                    GameObject.Destroy(m_coinToDestroy);
                }

                // Runs in both branches, so a deferred coin is hidden until the next call adds it.
                m_coinToDestroy?.gameObject.SetActive(false);
            }

            // While waiting, the sack and coin stay stored so that the next call can finish with
            // them.
            if (!m_waitWithAddCoin)
            {
                m_sackToFill = null;
                m_coinToDestroy = null;

            }
        }

        public void PickUp()
        {
            // Unity's null comparison also catches an item destroyed during the grab animation.
            if (m_itemToUse != null)
            {
                PickUp(m_itemToUse, false);
            }
            else
            {
                DebugX.Log($"{Time.frameCount}: the item to pick up has been destroyed or is missing");

                // With nothing to pick up, the clips go back to those of the held weapon's sheets,
                // or to the defaults when it has none or no weapon is held.
                if (m_character.Stats.CurrentWeaponType != WeaponType.None)
                {
                    if (m_character.Stats.WeaponItem.AnimationSheet != null
                    || m_character.Stats.WeaponItem.MonkeyAnimation != null
                    || m_character.Stats.WeaponItem.MonsterAnimation != null)
                    {
                        m_character.Components.Animator.SetAnimationClips(m_character.Stats.WeaponItem);
                    }
                    else
                    {
                        m_character.Components.Animator.ResetAnimationClips();
                    }
                }
                else
                {
                    m_character.Components.Animator.ResetAnimationClips();
                }
            }

            m_itemToUse = null;
        }

        public void PickUp(PickupItem item, bool startItem = false, bool checkForTooManyWeapons = true)
        {
            // A start item skips all hand handling, events and dialogue, and goes straight to the
            // physics, sorting and sprite setup below.
            if (startItem)
            {
                item.SetStartsKinematic(false);
            }
            else
            {
                DebugX.Log($"{Time.frameCount}: picking up {item.ItemName}");

                if (m_character.Stats.CharacterType == CharacterTypes.Player)
                {
                    AchievementManager.Instance.TrackPickup(item);
                }

                // If something is held and it is two-handed, the second hand is full, or the new
                // item is two-handed, the held weapon is dropped rather than thrown. It gets a
                // random drop force if it has AddForceOnDrop. During the coin phase it is stashed
                // in m_lastWeapon instead, for PickupGoldCoin to re-equip.
                if (m_character.Stats.CurrentWeaponType != WeaponType.None
                && ((m_character.Stats.CurrentWeapon.TryGetComponent<PickupItem>(out var weaponItem) && weaponItem.TwoHanded)
                || (m_character.Stats.ItemInSecondHand != null || item.TwoHanded)))
                {
                    ThrowItem = false;

                    if (weaponItem != null && weaponItem.AddForceOnDrop)
                    {
                        AddRandomDropVector = true;
                    }
                    else
                    {
                        AddRandomDropVector = false;
                    }

                    if (m_character.Components.Animator.GetAnimationBool("UseCoinPhase"))
                    {
                        m_lastWeapon = m_character.Stats.CurrentWeapon;
                    }
                    else
                    {
                        EquipWeapon(null, false, true);
                    }
                }

                // A two-handed item needs both hands, so the second-hand item is swapped into the
                // main hand and then dropped.
                if (item.TwoHanded && m_character.Stats.ItemInSecondHand != null)
                {
                    ThrowItem = false;

                    if (m_character.Stats.ItemInSecondHand.AddForceOnDrop)
                    {
                        AddRandomDropVector = true;
                    }
                    else
                    {
                        AddRandomDropVector = false;
                    }

                    SwapItemsInHand();

                    EquipWeapon(null, false, true);
                }

                // Whatever is still held moves to the empty second hand.
                if (m_character.Stats.CurrentWeaponType != WeaponType.None
                && m_character.Stats.ItemInSecondHand == null)
                {
                    SwapItemsInHand();
                }

                // Cancels the watchdog that PickUpAnimation started, so the item is not released
                // again after it has been picked up.
                if (m_resetItems != null)
                {
                    m_character.StopCoroutine(m_resetItems);
                    m_resetItems = null;
                }

                // Lets the item react to its new holder, such as the thrown potion's retargeting,
                // before it is equipped.
                item.OnPickupEvent?.Invoke(m_character);

                if (item.TryGetComponent(out Weapon weapon))
                {
                    // Ends before equipping, so no weight, physics or sprite changes are applied.
                    if (weapon.IsAlive && weapon.GetComponent<Character>().Stats.Health <= 0)
                    {
                        Debug.LogError("The thing you picked says it is alive but has no health. That shouldn't have happend.");
                        return;
                    }

                    EquipWeapon(weapon, true, true);

                    if (checkForTooManyWeapons)
                    {
                        // With more than two children, every PickupItem child except the new one
                        // is dropped, so three children leave only the new item. Walking from the
                        // last index keeps the lower indices valid if a drop reparents a child.
                        if (m_character.Components.WeaponAttachment.childCount > 2)
                        {
                            for (int i = m_character.Components.WeaponAttachment.childCount - 1; i >= 0; i--)
                            {
                                if (m_character.Components.WeaponAttachment.GetChild(i)
                                   .TryGetComponent<PickupItem>(out var childItem))
                                {
                                    DebugX.Log("too many items in hand: " + childItem.ItemName, DebugX.Team.All);
                                    if (childItem != item)
                                    {
                                        ThrowItem = false;
                                        AddRandomDropVector = true;
                                        DropItem(childItem, true);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError("The thing you picked up is not a weapon. This will probably lead to more errors");
                }

                OnPickup?.Invoke();

                var sack = item.GetComponent<GoldSack>();
                
                // Only Wanst and companions speak, and only when EquipOther is false. A plain item
                // gets a pickup line. For a sack, only Wanst speaks, using the player's gold-sack
                // key or an empty key when there is none.
                if (!EquipOther)
                {
                    if (m_character.CharacterName == LocaDatabase.Characters.Wanst
                        || m_character.Stats.CharacterType == CharacterTypes.Companion)
                    {
                        if (sack == null)
                        {
                            GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Pickup, item.gameObject, 50, null, false, false, false, m_character.Components.AudioComponents);
                        }
                        else if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                        {
                            string key = GameManager.Instance.Player.Utilities.GetGoldsackKey(sack);
                            GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(key ?? "", 30);
                        }

                    }
                }
                
            }

            // Weight is added on every path, start items included.
            m_character.Stats.Weight += item.Weight;

            item.Rigidbody.velocity = Vector2.zero;
            item.Rigidbody.freezeRotation = true;
            item.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            item.Rigidbody.simulated = false;
            item.Collider.enabled = false;

            // The current sorting layer and order are stored before AssignSortingLayer overwrites
            // them below.
            if (item.ShowOutline)
            {
                item.RenderLayer = item.SortingGroup != null ? item.SortingGroup.sortingLayerName : item.Renderer.sortingLayerName;
                item.RenderOrder = item.SortingGroup != null ? item.SortingGroup.sortingOrder : item.Renderer.sortingOrder;
            }

            // Moves the item to layer 0 so it no longer sits on its pickup layer while held.
            item.Rigidbody.gameObject.layer = 0;
            item.EnablePickup = false;

            if (item.SortingGroup != null)
            {
                // The item's override layer is used when one is set, otherwise the character's
                // layer. A sorting order of 0 is read as unset and replaced by 110.
                m_character.Utilities.AssignSortingLayer(item.SortingGroup, string.IsNullOrEmpty(item.OverridePickupLayer) ? m_character.Components.CharacterRenderLayer : item.OverridePickupLayer, item.OverridePickupLayerIndex == 0 ? 110 : item.OverridePickupLayerIndex);
            }
            else
            {
                m_character.Utilities.AssignSortingLayer(item.Renderer, string.IsNullOrEmpty(item.OverridePickupLayer) ? m_character.Components.CharacterRenderLayer : item.OverridePickupLayer, item.OverridePickupLayerIndex == 0 ? 110 : item.OverridePickupLayerIndex);
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    m_character.Components.Animator.SetHandSprite(item.HandSpriteWanst);
                }
                else if (m_character.CharacterName == LocaDatabase.Characters.Monster)
                {
                    m_character.Components.Animator.SetHandSprite(item.HandSpriteMonster);
                }

                m_character.Components.Animator.SetSwoshAnimation(item.SwoshAnimation);

                if (!string.IsNullOrEmpty(item.SpriteName))
                {
                    m_character.Components.Animator.SwitchItem(item.SpriteName, item.TwoHanded);
                }
            }
            else if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                DebugX.Log($"setting hand sprite on {m_character.Stats.EnemyType} to {item.HandSpriteMonster}");

                // Among enemies, only normal monsters get a hand sprite; the item sprite is
                // switched for all of them.
                if (m_character.Stats.EnemyType == CharacterStats.EnemyTypes.NormalMonster)
                {
                    m_character.Components.Animator.SetHandSprite(item.HandSpriteMonster);
                }

                if (!string.IsNullOrEmpty(item.SpriteName))
                {
                    m_character.Components.Animator.SwitchItem(item.SpriteName, item.TwoHanded);
                }
            }
            else if (m_character.Stats.CharacterType == CharacterTypes.Companion && m_character.Stats.IsRandoCompanion)
            {
                m_character.Components.Animator.SetHandSprite(item.HandSpriteWanst);
                m_character.Components.Animator.SetSwoshAnimation(item.SwoshAnimation);
                if (!string.IsNullOrEmpty(item.SpriteName))
                {
                    m_character.Components.Animator.SwitchItem(item.SpriteName, item.TwoHanded);
                }

                if (item.ItemType == PickupItem.ItemTypes.Gold)
                {
                    // Moves coins one at a time until GoldValue is reached or StartGold reaches
                    // MaxGold. For example, GoldValue 5 with StartGold 8 and MaxGold 10 moves 2
                    // coins.
                    int coinAdded = 0;
                    for (; coinAdded < item.GoldValue && m_character.Stats.StartGold < m_character.Stats.MaxGold; coinAdded++)
                    {
                        m_character.Actions.AddGold(true);
                    }

                    if (item.TryGetComponent(out GoldSack sack))
                    {
                        // If the sack's whole content was moved, it is unequipped and emptied.
                        // Otherwise only the moved coins are taken out of it. Loose gold that gave
                        // at least one coin is unequipped and destroyed.
                        if (sack.CurrentGold == coinAdded)
                        {
                            EquipWeapon(null, true);
                            sack.SetCoins(0);
                        }
                        else
                        {
                            sack.RemoveCoin(coinAdded);
                        }
                    }
                    else if (coinAdded > 0)
                    {
                        EquipWeapon(null, false);
                        GameObject.Destroy(item.gameObject);
                    }
                }
            }

            if (item.AnimationSheet != null
            || item.MonsterAnimation != null
            || item.MonkeyAnimation != null
            || item.CompanionAnimationSheet != null)
            {
                m_character.Components.Animator.SetAnimationClips(item);
            }

            // The item's ObjectLayerSet stays disabled for as long as it is held.
            if (item.GetComponent<ObjectLayerSet>() != null)
            {
                item.GetComponent<ObjectLayerSet>().enabled = false;
            }
        }

        public void EnterDoorAnimation(bool regular = true)
        {
            // A regular door hides the two tooth holes for player Wanst. The other mode starts the
            // bubble entry instead.
            if (regular)
            {
                if (m_character.Stats.CharacterType == CharacterTypes.Player
                    && m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    m_character.Components.ToothHole1.SetActive(false);
                    m_character.Components.ToothHole2.SetActive(false);
                }

                m_character.Components.Animator.ActivateEnterDoorBool();
            }
            else
            {
                m_character.Components.Animator.ActivateEnterBubbleBool();
            }

            // Cleared for both entry types, so no dropped item is remembered across the door.
            m_character.Stats.LastDroppedItem = null;
        }

        public void DropItemAnimation(PickupItem item)
        {
            // A drop is ignored while a grab or swap is running, and m_itemToUse keeps its value.
            if (m_character.Components.Animator.GetAnimationBool("Grab")
                || m_character.Components.Animator.GetAnimationBool("Swapping"))
            {
                return;
            }

            // When the item has a sheet for this character but that sheet has no drop clip, the
            // clips are reset before the drop plays.
            if ((m_character.CharacterName == LocaDatabase.Characters.Wanst
                && (item.AnimationSheet != null && item.AnimationSheet.DropClip == null))
                || (m_character.CharacterName == LocaDatabase.Characters.Monkey
                && (item.MonkeyAnimation != null && item.MonkeyAnimation.DropClip == null))
                || (m_character.CharacterName == LocaDatabase.Characters.Monster
                && (item.MonsterAnimation != null && item.MonsterAnimation.DropClip == null))
                || (m_character.Stats.CharacterType == CharacterTypes.Companion
                && (item.CompanionAnimationSheet != null && item.CompanionAnimationSheet.DropClip == null)))
            {
                m_character.Components.Animator.ResetAnimationClips();
            }

            DebugX.Log($"{Time.frameCount}: starting drop animation for {item.ItemName}");
            
            m_character.Components.Animator.SetAnimatorParameter("Drop", true);

            m_itemToUse = item;
            LastItemUsed = m_itemToUse;
        }

        public void DropItem()
        {
            // When a weapon is held, it becomes the item to drop, replacing any item stored by
            // DropItemAnimation. With nothing held, that stored item is dropped instead.
            if (m_character.Stats.CurrentWeaponType != WeaponType.None)
            {
                m_itemToUse = m_character.Stats.CurrentWeapon.GetComponent<PickupItem>();
                LastItemUsed = m_itemToUse;

                if (m_character.Stats.CharacterType == CharacterTypes.Player)
                {
                    // The player gets a coroutine that swaps the second-hand item in once the drop
                    // animation ends. Alva drops with a random force instead of a throw.
                    m_character.Stats.WaitForSwap = m_character.StartCoroutine(WaitForDrop());
                }
                else if (m_character.CharacterName == LocaDatabase.Characters.Alva)
                {
                    AddRandomDropVector = true;
                    ThrowItem = false;
                }

                // Everyone except rando companions falls back to the standard weapon.
                if (m_character.Stats.CharacterType != CharacterTypes.Companion
                    || !m_character.Stats.IsRandoCompanion)
                {
                    EquipWeapon(m_character.Stats.StandardWeapon, false, true);
                }
            }

            if (m_itemToUse != null)
            {
                // On a balcony, the item's materials are switched to the balcony variants before
                // it is dropped there.
                if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony
                    && m_itemToUse.Renderer.material.HasProperty("Balcony_Projection_Amount"))
                {
                    GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(m_itemToUse.Renderer);
                }

                if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && m_itemToUse.TryGetComponent(out ReplaceColor rc))
                {
                    rc.SetCompanionBalconyMaterials();
                }

                DropItem(m_itemToUse, true);
            }

            // Cleared even when nothing was dropped, so a later call can't reuse a stale item.
            m_itemToUse = null;
        }

        private IEnumerator WaitForDrop()
        {
            // Waits for the Drop flag to clear, plus 0.3 seconds, before the swap animation. The
            // handle is cleared afterwards to show that no swap is pending.
            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("Drop"));
            yield return new WaitForSeconds(0.3f);
            SwapItemsAnimation();
            m_character.Stats.WaitForSwap = null;
        }
    }
}
