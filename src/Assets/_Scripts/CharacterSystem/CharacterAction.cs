/*
 * Manages what a character holds in its two hands: a front slot (Stats.CurrentWeapon with its
 * CurrentWeaponType) and a back slot (Stats.ItemInSecondHand). SwapItemsInHand hangs a one-handed
 * front item on the back arm, then passes the back item to EquipWeapon. EquipWeapon is therefore
 * the single place that classifies a held object, parents it to the weapon attachment, grants loot
 * permission and sets attack distance; given null, it releases and drops the current weapon
 * instead. Carried living characters are frozen and made invulnerable on equip and restored on
 * drop. Carried dead characters subscribe AdjustWeaponEnemyLayer to player layer changes on equip
 * and unsubscribe on drop.
 */
using UnityEngine;
using LuckyTower.Items;
using LuckyTower.Potions;
using LuckyTower.LevelLayers;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using UnityEngine.Events;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction
    {
        /// <summary>
        /// Exchanges front and back items. Afterwards the old back item is in front, and the old
        /// front item is in the back slot if it was one-handed. Two-handed front items are never
        /// moved to the back or stored there. forceSwap skips only the animation guard below;
        /// everything else runs the same.
        /// </summary>
        public void SwapItemsInHand(bool forceSwap = false)
        {
            // The swap is refused while the animator (queried with index 2) is attacking, in a
            // ranged attack, sliding or drinking a potion. Grab and Drop block only while
            // something is held, so an empty-handed grab can still swap.
            if (!forceSwap && (m_character.Components.Animator.IsAnimationState("attack", 2) || m_character.Components.Animator.IsAnimationState("RangedAttackStart", 2)
               || m_character.Components.Animator.IsAnimationState("RangedAttackWait", 2) || m_character.Components.Animator.IsAnimationState("Slide", 2)
               || m_character.Components.Animator.IsAnimationState("drinkPotion", 2) || (((m_character.Components.Animator.IsAnimationState("Grab", 2) || m_character.Components.Animator.IsAnimationState("Drop", 2)) && m_character.Stats.CurrentWeaponType != WeaponType.None))))
            {
                // An early return raises no OnSwitchHands, so listeners only hear about swaps that
                // actually ran.
                return;
            }

            // A pending WaitForSwap coroutine is stopped and cleared first, so it cannot finish
            // after this swap has already changed both hands.
            if (m_character.Stats.WaitForSwap != null)
            {
                m_character.StopCoroutine(m_character.Stats.WaitForSwap);
                m_character.Stats.WaitForSwap = null;
            }

            DebugX.Log($"{Time.frameCount}: Swapping {(m_character.Stats.CurrentWeapon?.Item?.ItemName ?? "Nothing")} (front) with {(m_character.Stats.ItemInSecondHand?.ItemName ?? "Nothing")} (back)", DebugX.Team.Braretra);

            // The fist is equipped with type None, so it never counts as a front item and is never
            // hung on the back.
            PickupItem itemInFront = null;
            if (m_character.Stats.CurrentWeaponType != WeaponType.None)
            {
                itemInFront = m_character.Stats.CurrentWeapon.Item;
            }

            // Only a one-handed front item is moved to the back arm; a two-handed one skips this
            // whole block.
            if (itemInFront != null && !itemInFront.TwoHanded)
            {
                // A held item that can loot loses that permission once it goes to the back, and
                // UpdateInput refreshes input after every CanLoot change.
                if(m_character.Stats.CommandPattern != null && m_character.Stats.CommandPattern.CanLoot)
                {
                    m_character.Stats.CommandPattern.CanLoot = false;
                    m_character.Utilities.UpdateInput();
                }

                if (m_character.Stats.CurrentWeaponType != WeaponType.None)
                {
                    m_character.Stats.CurrentWeapon.enabled = false;
                    // The item's PermanentMovementMultiplier is added, keyed by its GameObject,
                    // while it rides on the back. The RemoveMultiplier call below takes it off
                    // again when the item returns to the front.
                    m_character.Stats.AddMultiplier(m_character.Stats.CurrentWeapon.gameObject, m_character.Stats.CurrentWeapon.PermanentMovementMultiplier);

                    // For a Monster player this undoes what EquipWeapon added: the NPC layer in
                    // the target mask and the OnEnemyHit handler.
                    if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.CharacterName == LocaDatabase.Characters.Monster)
                    {
                        m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Stats.CurrentWeapon.TargetLayerMask - m_character.Components.NPCLayer);
                        m_character.Stats.CurrentWeapon.OnEnemyHit -= TurnOnEnemyDetectionRangeLayer;
                    }
                    // Without a StandardWeapon the front is marked empty here. With one,
                    // EquipWeapon(StandardWeapon) further down sets type None anyway.
                    if (m_character.Stats.StandardWeapon == null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.None;
                    }
                }

                // Back items are drawn in the character render layer at order -10, behind the
                // character. Front items default to order 110.
                if (itemInFront.SortingGroup != null)
                {
                    m_character.Utilities.AssignSortingLayer(itemInFront.SortingGroup, m_character.Components.CharacterRenderLayer, -10);
                }
                else
                {
                    m_character.Utilities.AssignSortingLayer(itemInFront.Renderer, m_character.Components.CharacterRenderLayer, -10);
                }

                // CurrentWeapon still refers to the old front item here, so this checks whether
                // the item being moved to the back carries a ShieldSpecialItem.
                if (m_character.Stats.CurrentWeapon?.Item?.GetComponentInChildren<ShieldSpecialItem>() != null)
                {
                    m_character.Components.Animator.ActivateShieldBackHandRender();
                }
                else
                {
                    m_character.Components.Animator.DeactivateShieldBackHandRender();
                }

                // The item is parented to its back-arm hand and zeroed, so the offsets added below
                // are relative to that hand.
                m_character.Components.Animator.SwitchBackItem(itemInFront.SpriteName);
                itemInFront.transform.SetParent(m_character.Components.GetBackArmHand(itemInFront));
                itemInFront.transform.localPosition = Vector3.zero;
                // Offsets come from the Weapon… fields for Wanst and the Monster… fields for
                // everyone else. Corpses (not alive yet carrying a Character) use the Corpse…
                // variants. A backhand value wins when it is non-zero; otherwise the front-hand
                // value is reused. Example: WeaponBackhandRotation 0 and WeaponRotation 45 give z
                // = 45.
                if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    // m_rotationVector is a shared field: only z is written, so x and y keep
                    // whatever earlier code left in them.
                    if (!itemInFront.ItemWeapon.IsAlive  && itemInFront.GetComponent<Character>() != null) //im a corpse!
                    {
                        itemInFront.transform.localPosition += itemInFront.ItemWeapon.CorpseWeaponBackhandAttachmentOffset != Vector3.zero ? itemInFront.ItemWeapon.CorpseWeaponBackhandAttachmentOffset : itemInFront.ItemWeapon.CorpseWeaponAttachmentOffset;
                        m_rotationVector.z = itemInFront.ItemWeapon.CorpseWeaponBackhandRotation != 0f ? itemInFront.ItemWeapon.CorpseWeaponBackhandRotation : itemInFront.ItemWeapon.CorpseWeaponRotation;
                    }
                    else
                    {
                        itemInFront.transform.localPosition += itemInFront.ItemWeapon.WeaponBackhandAttachmentOffset != Vector3.zero ? itemInFront.ItemWeapon.WeaponBackhandAttachmentOffset : itemInFront.ItemWeapon.WeaponAttachmentOffset;
                        m_rotationVector.z = itemInFront.ItemWeapon.WeaponBackhandRotation != 0f ? itemInFront.ItemWeapon.WeaponBackhandRotation : itemInFront.ItemWeapon.WeaponRotation;
                    }
                }
                else
                {
                    if (!itemInFront.ItemWeapon.IsAlive && itemInFront.GetComponent<Character>() != null) //im a corpse!
                    {
                        itemInFront.transform.localPosition += itemInFront.ItemWeapon.CorpseWeaponMonsterBackhandAttachmentOffset != Vector3.zero ? itemInFront.ItemWeapon.CorpseWeaponMonsterBackhandAttachmentOffset : itemInFront.ItemWeapon.CorpseWeaponMonsterAttachmentOffset;
                        m_rotationVector.z = itemInFront.ItemWeapon.CorpseWeaponMonsterBackhandRotation != 0f ? itemInFront.ItemWeapon.CorpseWeaponMonsterBackhandRotation : itemInFront.ItemWeapon.CorpseWeaponMonsterRotation;
                    }
                    else
                    {
                        itemInFront.transform.localPosition += itemInFront.ItemWeapon.MonsterWeaponBackhandAttachmentOffset != Vector3.zero ? itemInFront.ItemWeapon.MonsterWeaponBackhandAttachmentOffset : itemInFront.ItemWeapon.MonsterWeaponAttachmentOffset;
                        m_rotationVector.z = itemInFront.ItemWeapon.MonsterWeaponBackhandRotation != 0f ? itemInFront.ItemWeapon.MonsterWeaponBackhandRotation : itemInFront.ItemWeapon.MonsterWeaponRotation;
                    }
                }
                // The chosen rotation is applied only after one of the four branches has set z.
                itemInFront.transform.localRotation = Quaternion.Euler(m_rotationVector);
                // The front hand is blanked (hand sprite, front item sprite, swoosh) because it
                // stays empty until the back item or fist is equipped below.
                m_character.Components.Animator.SetHandSprite("Nothing");
                m_character.Components.Animator.SwitchItem("Nothing", false);
                m_character.Components.Animator.SetSwoshAnimation(PickupItem.SwoshAnimationType.None);

                // Items with their own animation sheet have swapped in clips, so clips are reset.
                // true is passed while the "transform TO the monster" state is playing.
                if (itemInFront.AnimationSheet != null)
                {
                    if (m_character.Components.Animator.IsAnimationState("transform TO the monster", 2))
                        m_character.Components.Animator.ResetAnimationClips(true);
                    else
                        m_character.Components.Animator.ResetAnimationClips(false);
                }

                // CurrentWeapon was disabled above, so this equips the fist whenever a
                // StandardWeapon exists. If a back item follows, EquipWeapon replaces the fist
                // again and hides it, because the new type is not None.
                if (m_character.Stats.StandardWeapon != null && !m_character.Stats.CurrentWeapon.enabled)
                {
                    EquipWeapon(m_character.Stats.StandardWeapon);
                }
            }
            // The back item becomes the front item here. Its slot is emptied at the end, before
            // the old front item is stored.
            if (m_character.Stats.ItemInSecondHand != null)
            {
                // Removes the movement multiplier that was added when this item was hung on the
                // back.
                m_character.Stats.RemoveMultiplier(m_character.Stats.ItemInSecondHand.gameObject, true);

                //Equip the weapon in the second slot
                EquipWeapon(m_character.Stats.ItemInSecondHand.GetComponent<Weapon>());

                // Sorting layer is OverridePickupLayer when set, else the character render layer.
                // Order is OverridePickupLayerIndex, where 0 means the default 110. Example: index
                // 0 gives 110, index 5 gives 5.
                if (m_character.Stats.ItemInSecondHand.SortingGroup != null)
                {
                    m_character.Utilities.AssignSortingLayer(m_character.Stats.ItemInSecondHand.SortingGroup, string.IsNullOrEmpty(m_character.Stats.ItemInSecondHand.OverridePickupLayer) ? m_character.Components.CharacterRenderLayer : m_character.Stats.ItemInSecondHand.OverridePickupLayer, m_character.Stats.ItemInSecondHand.OverridePickupLayerIndex == 0 ? 110 : m_character.Stats.ItemInSecondHand.OverridePickupLayerIndex);
                }
                else
                {
                    m_character.Utilities.AssignSortingLayer(m_character.Stats.ItemInSecondHand.Renderer, string.IsNullOrEmpty(m_character.Stats.ItemInSecondHand.OverridePickupLayer) ? m_character.Components.CharacterRenderLayer : m_character.Stats.ItemInSecondHand.OverridePickupLayer, m_character.Stats.ItemInSecondHand.OverridePickupLayerIndex == 0 ? 110 : m_character.Stats.ItemInSecondHand.OverridePickupLayerIndex);
                }

                // Only Wanst and Monster get a hand sprite from the item; other characters keep
                // whatever hand sprite was set before.
                if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    m_character.Components.Animator.SetHandSprite(m_character.Stats.ItemInSecondHand.HandSpriteWanst);
                }
                else if (m_character.CharacterName == LocaDatabase.Characters.Monster)
                {
                    m_character.Components.Animator.SetHandSprite(m_character.Stats.ItemInSecondHand.HandSpriteMonster);
                }
                m_character.Components.Animator.SetSwoshAnimation(m_character.Stats.ItemInSecondHand.SwoshAnimation);

                // An empty SpriteName leaves the front item sprite unchanged.
                if (!string.IsNullOrEmpty(m_character.Stats.ItemInSecondHand.SpriteName))
                {
                    m_character.Components.Animator.SwitchItem(m_character.Stats.ItemInSecondHand.SpriteName);
                }
                // Nothing was moved to the back, so the back arm ends empty. The sprite is cleared
                // and GetBackArmHand(null) resets the back arm, as in ResetSecondHand.
                if (itemInFront == null)
                {
                    m_character.Components.Animator.SwitchBackItem("Nothing");
                    m_character.Components.GetBackArmHand(null);
                }

                // Clip choice: a Monster uses MonsterAnimation when present. Otherwise
                // AnimationSheet is used: with an OverrideAnimator only if AlternativeAnimations
                // exist (passing true), and without an OverrideAnimator passing false. An
                // OverrideAnimator with no alternatives switches no clips.
                if (m_character.Stats.ItemInSecondHand.AnimationSheet != null || m_character.Stats.ItemInSecondHand.MonsterAnimation != null)
                {
                    if (m_character.CharacterName == LocaDatabase.Characters.Monster && m_character.Stats.ItemInSecondHand.MonsterAnimation != null)
                    {
                        AnimationHelper[] ahArray = m_character.Stats.ItemInSecondHand.MonsterAnimation.GetItemAnimationClips().ToArray();
                        foreach (AnimationHelper ah in ahArray)
                        {
                            m_character.Components.Animator.SwitchAnimationClip(ah);
                        }
                    }
                    else if (m_character.Stats.ItemInSecondHand.AnimationSheet != null)
                    {
                        if (m_character.Stats.OverrideAnimator != null && m_character.Stats.ItemInSecondHand.AnimationSheet.AlternativeAnimations != null)
                        {
                            AnimationHelper[] ahArray = m_character.Stats.ItemInSecondHand.AnimationSheet.GetItemAnimationClips(true).ToArray();
                            foreach (AnimationHelper ah in ahArray)
                            {
                                m_character.Components.Animator.SwitchAnimationClip(ah);
                            }
                        }
                        else if (m_character.Stats.OverrideAnimator == null)
                        {
                            AnimationHelper[] ahArray = m_character.Stats.ItemInSecondHand.AnimationSheet.GetItemAnimationClips(false).ToArray();
                            foreach (AnimationHelper ah in ahArray)
                            {
                                m_character.Components.Animator.SwitchAnimationClip(ah);
                            }
                        }
                    }
                }

                // The slot is cleared before it is refilled. It therefore ends empty when the
                // front was empty or two-handed.
                m_character.Stats.ItemInSecondHand = null;
            }

            if (itemInFront != null && !itemInFront.TwoHanded)
            {
                // This must come after the clearing above, otherwise the item just moved to the
                // back would be wiped from the slot.
                m_character.Stats.ItemInSecondHand = itemInFront;
            }

            // Raised once both slots and visuals are final, including when neither hand held
            // anything.
            OnSwitchHands?.Invoke();
        }

        /// <summary>
        /// Requires a non-null ItemInSecondHand, since its gameObject is read directly. Removes its
        /// movement multiplier, resets the back arm and empties the slot. It does not drop,
        /// reparent or redraw the item itself.
        /// </summary>
        public void ResetSecondHand()
        {
            m_character.Stats.RemoveMultiplier(m_character.Stats.ItemInSecondHand.gameObject, true);
            m_character.Components.GetBackArmHand(null); //reset backArm
            m_character.Stats.ItemInSecondHand = null;
        }
        /// <summary>
        /// Pass a weapon to set in front. Pass null to set nothing in front.
        /// </summary>
        public void EquipWeapon(Weapon weapon = null, bool playAnimationOnDrop = true, bool allowOneliner = true)
        {
            // Classification runs in a fixed order and the first match wins. StandardWeapon and
            // StartWeapon are compared by reference first. Then components are checked:
            // PuzzlePotion, Helmet, Armor, GoldSack, Enemy, NPC, Tooth, the EveliusHunter tag, and
            // finally plain Weapon.
            if (weapon != null)
            {
                // StandardWeapon acts as a template: it is instantiated once into m_fist, and
                // later calls reuse and reactivate that same instance.
                if (weapon == m_character.Stats.StandardWeapon)
                {
                    if (m_fist == null)
                    {
                        // The instance is also published as StandardWeaponInstance, and it goes
                        // through PickUp if it carries a PickupItem.
                        m_fist = GameObject.Instantiate(m_character.Stats.StandardWeapon.gameObject).GetComponent<Weapon>();
                        m_character.Stats.StandardWeaponInstance = m_fist;
                        if (m_fist.TryGetComponent(out PickupItem fistItem))
                        {
                            //React to PickUp if we picked up fist
                            PickUp(fistItem, true);
                        }
                    }

                    m_fist.gameObject.SetActive(true);
                    weapon = m_fist;

                    // The fist counts as an empty hand (None), so swapping and dropping treat it
                    // as nothing held.
                    m_character.Stats.CurrentWeaponType = WeaponType.None;
                    if (m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        m_character.Components.Animator.SetSwoshAnimation(PickupItem.SwoshAnimationType.None);
                        // CommandPattern is read without a null check, but only on the player
                        // path.
                        if (m_character.Stats.CommandPattern.CanLoot)   // the bare hands loot nothing (a sack put on the back leaves them empty)
                        {
                            m_character.Stats.CommandPattern.CanLoot = false;
                            m_character.Utilities.UpdateInput();
                        }
                    }
                }
                else if (weapon == m_character.Stats.StartWeapon)
                {
                    // Unlike the fist, StartWeapon gets a fresh instance on every call. Its type
                    // is read from the template, checking Helmet, Armor, PuzzlePotion, then
                    // GoldSack, and defaulting to Weapon.
                    weapon = GameObject.Instantiate(m_character.Stats.StartWeapon.gameObject).GetComponent<Weapon>();
                    if (weapon.TryGetComponent(out PickupItem pickupItem))
                    {
                        //React to PickUp if we picked up starting weapon
                        PickUp(pickupItem, true);
                    }
                    m_character.Stats.CurrentWeaponType = WeaponType.Weapon;
                    if (m_character.Stats.StartWeapon.GetComponent<Helmet>() != null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.Helmet;
                    }
                    else if (m_character.Stats.StartWeapon.GetComponent<Armor>() != null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.Armor;
                    }
                    else if (m_character.Stats.StartWeapon.GetComponent<PuzzlePotion>() != null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.Potion;
                    }
                    else if (m_character.Stats.StartWeapon.GetComponent<GoldSack>() != null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.Gold;
                    }
                }
                else if (weapon.GetComponent<PuzzlePotion>() != null)
                {
                    // Potions give no loot permission.
                    m_character.Stats.CurrentWeaponType = WeaponType.Potion;
                }
                else if (weapon.gameObject.GetComponent<Helmet>() != null)
                {
                    m_character.Stats.CurrentWeaponType = WeaponType.Helmet;
                }
                else if (weapon.gameObject.GetComponent<Armor>() != null)
                {
                    m_character.Stats.CurrentWeaponType = WeaponType.Armor;
                }
                else if (weapon.gameObject.GetComponent<GoldSack>() != null)
                {
                    // A gold sack lets the player loot. Other character types only get the type
                    // set.
                    m_character.Stats.CurrentWeaponType = WeaponType.Gold;
                    if (m_character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        m_character.Stats.CommandPattern.CanLoot = true;
                        m_character.Utilities.UpdateInput();
                    }
                }
                else if (weapon.gameObject.GetComponent<Enemy>() != null)
                {
                    // Enemies are lootable when dead, or when a child DropItem has LootWhenAlive.
                    // CommandPattern is used here without a player check.
                    m_character.Stats.CurrentWeaponType = WeaponType.Enemy;
                    if (!weapon.IsAlive || (weapon.GetComponentInChildren<DropItem>() != null && weapon.GetComponentInChildren<DropItem>().LootWhenAlive))
                    {
                        m_character.Stats.CommandPattern.CanLoot = true;
                        m_character.Utilities.UpdateInput();
                    }
                    // A living enemy stops pathing and is flagged IsPickedUp. If it was in
                    // Evaluate and still has health, it reverts to LastBehaviour.
                    if (weapon.IsAlive)
                    {
                        Character character = weapon.GetComponent<Character>();
                        if (character != null)
                        {
                            character.Stats.ClearWaypoints(false);
                            character.Stats.IsPickedUp = true;
                            if(character.Stats.WalkBehaviour == WalkBehaviours.Evaluate && character.Stats.Health > 0)
                            {
                                character.Stats.WalkBehaviour = character.Stats.LastBehaviour;
                            }
                        }
                    }
                    else if (!weapon.IsAlive)
                    {
                        // A dead enemy tracks the player's layer through AdjustWeaponEnemyLayer.
                        // The drop branch removes this listener.
                        LayerManager.CurrentPlayerLayerChanged.AddListener(AdjustWeaponEnemyLayer);
                    }
                }
                else if (weapon.gameObject.GetComponent<NPC>() != null)
                {
                    // Carried NPCs are always lootable, whether alive or not.
                    m_character.Stats.CurrentWeaponType = WeaponType.NPC;
                    m_character.Stats.CommandPattern.CanLoot = true;
                    m_character.Utilities.UpdateInput();
                    if (weapon.IsAlive)  //companion is alive
                    {
                        Character character = weapon.GetComponent<Character>();
                        if (character != null)
                        {
                            character.Stats.ClearWaypoints(false);
                            character.Stats.HasMovementTarget = false;
                            // 2.5 is the same speed tested below, where it marks a companion that
                            // already has its carried speed.
                            character.Stats.MovementSpeed = 2.5f;
                            character.Stats.IsPickedUp = true;
                            if (character.Stats.WalkBehaviour == WalkBehaviours.Evaluate && character.Stats.Health > 0)
                            {
                                character.Stats.WalkBehaviour = character.Stats.LastBehaviour;
                            }

                            // If the carried NPC itself holds something with a ragdoll (from a
                            // Character animator, CorpseGraphicsHandler or EveliusHunter), that
                            // ragdoll is set Threesome and follows this character's turn-around.
                            // The drop branch subscribes it back to the NPC.
                            if (character.Stats.HasWeapon)
                            {
                                Ragdoll rag = null;
                                if (character.Stats.CurrentWeapon.TryGetComponent(out Character characterComp))
                                {
                                    rag = characterComp.Components.Animator.ragdoll;
                                }
                                else if (character.Stats.CurrentWeapon.TryGetComponent(out CorpseGraphicsHandler handler))
                                {
                                    rag = handler.Ragdoll;
                                }
                                else if (character.Stats.CurrentWeapon.TryGetComponent(out EveliusHunter evelius))
                                {
                                    rag = evelius.Ragdoll;
                                }

                                if (rag)
                                {
                                    rag.Threesome = true;
                                    rag.SubscribeToCharacterTurnAround(m_character);
                                }
                            }
                        }
                    }
                    else if (!weapon.IsAlive)
                    {
                        LayerManager.CurrentPlayerLayerChanged.AddListener(AdjustWeaponEnemyLayer);
                    }
                }
                else if (weapon.gameObject.GetComponent<Tooth>() != null)
                {
                    // Teeth only set the type.
                    m_character.Stats.CurrentWeaponType = WeaponType.Tooth;
                }
                else if (weapon.gameObject.CompareTag("EveliusHunter"))
                {
                    // Matched by tag, not component, and checked after all component tests.
                    m_character.Stats.CurrentWeaponType = WeaponType.Evelius;
                }
                else // other body
                {
                    // Other bodies are lootable when they are an unlooted corpse, or when they
                    // have a DropItem and either no Damagable with Lootable set, or a Damagable
                    // with LootWhenAlive or Health <= 0. Example: a DropItem with Damagable health
                    // 0 is lootable even without LootWhenAlive.
                    m_character.Stats.CurrentWeaponType = WeaponType.Weapon;
                    if ((weapon.GetComponent<CorpseGraphicsHandler>() != null && !weapon.GetComponent<CorpseGraphicsHandler>().Looted)
                     || (weapon.GetComponent<DropItem>() != null && ((weapon.GetComponent<Damagable>() == null && weapon.GetComponent<DropItem>().Lootable) ||
                        (weapon.GetComponent<Damagable>() != null && (weapon.GetComponent<DropItem>().LootWhenAlive || weapon.GetComponent<Damagable>().Health <= 0)))))
                    {
                        m_character.Stats.CommandPattern.CanLoot = true;
                        m_character.Utilities.UpdateInput();
                    }
                }


                // The fist stays in the scene but is hidden whenever anything else is equipped.
                if (m_character.Stats.CurrentWeaponType != WeaponType.None && m_fist != null)
                {
                    m_fist.gameObject.SetActive(false);
                }

                // Takes ownership: the weapon is enabled, parented to WeaponAttachment, given this
                // owner, and has any running damage stopped.
                m_character.Stats.CurrentWeapon = weapon;
                m_character.Stats.CurrentWeapon.enabled = true;
                m_character.Stats.CurrentWeapon.transform.SetParent(m_character.Components.WeaponAttachment);
                m_character.Stats.CurrentWeapon.SetOwner(m_character);
                m_character.Stats.CurrentWeapon.StopDamage();

                // For a Monster player, NPCLayer is added only if the mask lacks it, and
                // PlayerLayer is subtracted only if the mask has it. That way + and - never count
                // a bit twice. Example: mask 4 with NPCLayer 2 becomes 6, and a second equip
                // leaves it at 6.
                if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.CharacterName == LocaDatabase.Characters.Monster)
                {
                    if (m_character.Stats.CurrentWeapon.TargetLayerMask != (m_character.Stats.CurrentWeapon.TargetLayerMask | m_character.Components.NPCLayer))
                    {
                        m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Stats.CurrentWeapon.TargetLayerMask + m_character.Components.NPCLayer);
                    }
                    if (m_character.Stats.CurrentWeapon.TargetLayerMask == (m_character.Stats.CurrentWeapon.TargetLayerMask | m_character.Components.PlayerLayer))
                    {
                        m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Stats.CurrentWeapon.TargetLayerMask - m_character.Components.PlayerLayer);
                    }
                    m_character.Stats.CurrentWeapon.OnEnemyHit += TurnOnEnemyDetectionRangeLayer;
                }
                else if (m_character.Stats.CharacterType != CharacterTypes.Player)
                {
                    // AI attack distance: if StopDistance < WeaponLength, use WeaponLength.
                    // Otherwise, for a real weapon longer in reach than needed, clamp down to
                    // WeaponLength. Otherwise, restore OriginalAttackDistance. Example:
                    // StopDistance 2, WeaponLength 1.5, AttackDistance 3 gives 1.5.
                    if (m_character.Stats.StopDistance < weapon.WeaponLength)
                    {
                        m_character.Stats.AttackDistance = weapon.WeaponLength;
                    }
                    else if (m_character.Stats.CurrentWeaponType != WeaponType.None && m_character.Stats.AttackDistance > weapon.WeaponLength)
                    {
                        m_character.Stats.AttackDistance = weapon.WeaponLength;
                    }
                    else
                    {
                        m_character.Stats.AttackDistance = m_character.Stats.OriginalAttackDistance;
                    }
                }

                // Initialization runs only after owner and parent are set.
                m_character.Stats.CurrentWeapon.Initialization();
                // Hurting weapons start WeaponWiggleFree, kept in m_wiggleFree so the drop branch
                // can stop it. A living carried character loses input and becomes invulnerable
                // until it is dropped.
                if (m_character.Stats.CurrentWeapon.CanHurt)
                {
                    m_wiggleFree = m_character.StartCoroutine(WeaponWiggleFree(m_character.Stats.CurrentWeapon));
                    if (m_character.Stats.CurrentWeapon.IsAlive) //if the weapon is an alive character.
                    {
                        Character characterComponent = m_character.Stats.CurrentWeapon.GetComponent<Character>();
                        characterComponent.Stats.InputAllowed = false;
                        characterComponent.Stats.IsInvulnerable = true;

                        // A trapped companion whose speed is not yet 2.5 has the trap modifier
                        // divided out. Example: 1.25 / 0.5 gives 2.5.
                        if (characterComponent.Stats.TrapEnterWaypoint != null && characterComponent.Stats.CharacterType == CharacterTypes.Companion
                            && characterComponent.Stats.MovementSpeed != 2.5f) //if we are picked up we want to be comp speed
                        {
                            characterComponent.Stats.MovementSpeed /= characterComponent.Stats.TrapEnterWaypoint.TrapMovementModifier;
                        }

                        characterComponent.Stats.ClearWaypoints(false);
                        // The carried character's text box is reparented (true); the drop branch
                        // reverses this with false.
                        if (characterComponent.Components.TextBox != null)
                        {
                            characterComponent.Components.TextBox.transform.parent.GetComponent<ReparentTextbox>().Reparent(true);
                        }
                    }
                }
            }
            else
            {
                // Null weapon means drop. Non-players read CurrentWeapon.Item unconditionally to
                // record LastDroppedItem.
                if (m_character.Stats.CharacterType != CharacterTypes.Player)
                {
                    m_character.Stats.LastDroppedItem = m_character.Stats.CurrentWeapon.Item;
                }

                // Only the player loses loot permission here, and only when it currently has it.
                if (m_character.Stats.CommandPattern != null && m_character.Stats.CharacterType == CharacterTypes.Player && m_character.Stats.CommandPattern.CanLoot)
                {
                    m_character.Stats.CommandPattern.CanLoot = false;
                    m_character.Utilities.UpdateInput();
                }

                // The fist has type None, so it is never dropped by this branch.
                if (m_character.Stats.CurrentWeaponType != WeaponType.None)
                {
                    if (m_wiggleFree != null)
                    {
                        m_character.StopCoroutine(m_wiggleFree);
                    }
                    // Undoes the carry state set on equip: input, invulnerability and text box
                    // parent and rotation.
                    if (m_character.Stats.CurrentWeapon.IsAlive) //if the weapon is an alive character.
                    {
                        Character characterComponent = m_character.Stats.CurrentWeapon.GetComponent<Character>();
                        characterComponent.Stats.InputAllowed = true;
                        characterComponent.Stats.IsInvulnerable = false;
                        if (characterComponent.Components.TextBox != null)
                        {
                            characterComponent.Components.TextBox.transform.parent.GetComponent<ReparentTextbox>().Reparent(false);
                            characterComponent.Components.TextBox.transform.parent.localRotation = Quaternion.Euler(Vector3.zero);
                        }
                        // Hands the carried character's own ragdoll back to its turn-around, the
                        // reverse of the subscription made on equip.
                        if (characterComponent != null && characterComponent.Stats.HasWeapon)
                        {
                            Ragdoll rag = null;
                            if (characterComponent.Stats.CurrentWeapon.TryGetComponent(out Character characterComp))
                            {
                                rag = characterComp.Components.Animator.ragdoll;
                            }
                            else if (characterComponent.Stats.CurrentWeapon.TryGetComponent(out CorpseGraphicsHandler handler))
                            {
                                rag = handler.Ragdoll;
                            }
                            else if (characterComponent.Stats.CurrentWeapon.TryGetComponent(out EveliusHunter evelius))
                            {
                                rag = evelius.Ragdoll;
                            }
                            if (rag)
                            {
                                rag.SubscribeToCharacterTurnAround(characterComponent);
                            }
                        }
                    }
                    else if (!m_character.Stats.CurrentWeapon.IsAlive && m_character.Stats.CurrentWeapon.GetComponent<Character>() != null)
                    {
                        // Matches the AddListener done when a dead Enemy or NPC was equipped.
                        LayerManager.CurrentPlayerLayerChanged.RemoveListener(AdjustWeaponEnemyLayer);
                    }
                    // Releases ownership and any movement lock the weapon held while in use.
                    m_character.Stats.CurrentWeapon.enabled = false;
                    m_character.Stats.CurrentWeapon.SetOwner(null);
                    m_character.Stats.CurrentWeapon.PreventAllMovementWhileInUse = false;

                    // Mirrors the Monster-player mask change and handler made on equip.
                    if (m_character.Stats.CharacterType == CharacterTypes.Player && m_character.CharacterName == LocaDatabase.Characters.Monster)
                    {
                        m_character.Stats.CurrentWeapon.SetTargetLayer(m_character.Stats.CurrentWeapon.TargetLayerMask - m_character.Components.NPCLayer);
                        m_character.Stats.CurrentWeapon.OnEnemyHit -= TurnOnEnemyDetectionRangeLayer;
                    }
                    // playAnimationOnDrop picks the animated drop. Otherwise the item is dropped
                    // at once, and allowOneliner is passed through.
                    if (playAnimationOnDrop)
                    {
                        DropItemAnimation(m_character.Stats.CurrentWeapon.GetComponent<PickupItem>());
                    }
                    else
                    {
                        DropItem(m_character.Stats.CurrentWeapon.GetComponent<PickupItem>(), allowOneliner);
                    }

                    // Without a StandardWeapon the hand becomes empty. With one, the type is left
                    // as set here.
                    if (m_character.Stats.StandardWeapon == null)
                    {
                        m_character.Stats.CurrentWeaponType = WeaponType.None;
                    }
                }
            }

            //Adjust material on item if we are in Balcony room
            if (GameManager.Instance.CurrentRoom != null && GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && m_character.Stats.CurrentWeaponType != WeaponType.None)
            {
                // In a Balcony room, a held item whose material has the projection property gets
                // its materials reset. Held Enemy or NPC characters also reset their ReplaceColor
                // materials.
                if (m_character.Stats.CurrentWeapon.Item.Renderer.material.HasProperty("Balcony_Projection_Amount"))
                {
                    GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().ResetBalconyMaterials(m_character.Stats.CurrentWeapon.Item.Renderer);
                }

                if (m_character.Stats.CurrentWeaponType == WeaponType.NPC || m_character.Stats.CurrentWeaponType == WeaponType.Enemy)
                {
                    if (m_character.Stats.CurrentWeapon.TryGetComponent(out ReplaceColor replaceColor))
                        replaceColor.ResetCompanionBalconyMaterials();
                }
            }
        }

        /// <summary>
        /// Sets the layer of a carried character to the player's current layer. The front weapon is
        /// checked first, then the back item; if neither carries a Character, nothing changes.
        /// </summary>
        void AdjustWeaponEnemyLayer()
        {
            if ((m_character.Stats.CurrentWeapon != null && m_character.Stats.CurrentWeapon.gameObject.TryGetComponent<Character>(out var weaponCharacter)) ||
                (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.TryGetComponent<Character>(out weaponCharacter)))
                weaponCharacter.Stats.CurrentLayer = LayerManager.CurrentPlayerLayer;
        }
    }
}
