/*
 * Moves wearable items between a character's hand, the hidden ArmorInventory transform and the
 * room floor, keeping stats, animator and listeners in step. Each equip method first unequips the
 * old piece, parents the new one inactive under ArmorInventory, applies stat changes that depend
 * on the character type, and then updates Stats, animator, effects and events. Each unequip method
 * finds the hidden child again, or rebuilds it from Stats, then reactivates it, drops it and
 * undoes those changes. A gold sack either merges its coins into a carried sack or becomes the
 * carried sack. Teeth go into a small positional inventory, and one is thrown out once it holds
 * two or more.
 */
using UnityEngine;
using LuckyTower.RoomGeneration;
using System.Collections;
using System;
using System.Linq;
using LuckyTower.Items;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Handles formerly StandardActions including equip, drop and stuff like that.
    /// </summary>
    public partial class CharacterAction
    {
        #region Equip/Unequip

        /// <summary>
        /// Equips a helmet
        /// </summary>
        /// <param name="helmet">Helmet we equip</param>
        public void EquipHelmet(Helmet helmet, bool fromHand = true, bool allowOneliner = true)
        {
            #region Unequip
            // Unequipping first undoes the old helmet's health offsets and movement multiplier
            // before the new helmet adds its own, so two helmets never stack. The nude item stands
            // for an empty slot, so in that case there is nothing to drop.
            if (m_character.Stats.CurrentHelmet != m_character.Stats.NudeHelmetItem)
            {
                UnequipHelmet();
            }
            #endregion

            #region Equip            
            // Equipped items live as inactive children of ArmorInventory. The unequip methods find
            // them there again with GetComponentInChildren(true), which is why they are parented
            // here and why that search includes inactive objects.
            helmet.transform.SetParent(m_character.Components.ArmorInventory);
            helmet.transform.localPosition = Vector3.up;            
            helmet.gameObject.SetActive(false);

            // For companions and enemies a helmet adds armorValue to both MaximumHealth and
            // CurrentDamage, and UnequipHelmet subtracts the same amounts, so the two places must
            // change together. Example: MaximumHealth 10 with armorValue 3 becomes 13. Players get
            // no health bonus here.
            if (m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                m_character.Stats.MaximumHealth += helmet.HelmetItem.armorValue;
                m_character.Stats.CurrentDamage += helmet.HelmetItem.armorValue;                               
            }
            
            // Heal the player when he picks up an armor with extra health
            m_character.Utilities.HandleEquipHealth(helmet.HelmetItem.HealthWhenDropped);

            // HairCovered follows the helmet's FullCover flag and goes back to false on unequip.
            m_character.Stats.HairCovered = helmet.HelmetItem.FullCover;

            // Players are slowed by weight. The PickupItem Weight is copied into
            // MovementMultiplier and registered with AddMultiplier under the helmet's GameObject,
            // the same key that RemoveMultiplier uses in UnequipHelmet.
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                helmet.HelmetItem.MovementMultiplier = helmet.GetComponent<PickupItem>().Weight;
                m_character.Stats.AddMultiplier(helmet.gameObject, helmet.HelmetItem.MovementMultiplier);
            }
            #endregion

            // Animation
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // Only the player plays the Equip state and the equip sound. Companions just set
                // the Equip parameter and may speak a oneliner instead.
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);
                m_character.Components.Animator.PlayAnimationState("Equip", 5);
                m_character.Sounds.PlaySound(SoundEffects.Equip);
            }
            else if (m_character.Stats.CharacterType == CharacterTypes.Companion)
            {
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);
                // Oneliner                
                if (allowOneliner) GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Equip, helmet.gameObject, 50, null, false, false, false, m_character.Components.AudioComponents);
            }   
            
            // If we grabbed it from the hand, switch to standard            
            if (fromHand && m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // The helmet was held as the current weapon, so that weapon is disabled and the
                // hand falls back to StandardWeapon showing "Nothing". Without this the equipped
                // helmet would still count as the item in hand.
                m_character.Stats.CurrentWeapon.enabled = false;
                EquipWeapon(m_character.Stats.StandardWeapon, true);                
                m_character.Components.Animator.ResetAnimationClips(false);
                m_character.Components.Animator.SwitchItem("Nothing", false);
                // On the player path only Wanst speaks a oneliner, and only when the helmet came
                // from the hand.
                if(allowOneliner && (m_character.CharacterName == LocaDatabase.Characters.Wanst))
                    GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Equip, helmet.gameObject, 50, null, false, false, false, m_character.Components.AudioComponents);
            }            
            
            // Stats are switched only after the previous helmet was dropped, so CurrentHelmet and
            // CurrentHelmetInstance always describe the object now under ArmorInventory.
            // ChangeHelmetDamage receives the instance's CurrentArmorValue rather than the item's
            // armorValue.
            m_character.Stats.CurrentHelmet = helmet.HelmetItem;
            m_character.Stats.CurrentHelmetInstance = helmet;
            m_character.Components.Animator.SwitchHelmetAnimation(helmet.HelmetItem);
            m_character.Components.Animator.ChangeHelmetDamage(helmet.HelmetItem, helmet.CurrentArmorValue);

            // Spawn equip fx if allowed
            if (m_character.Components.ShowEquipFX && m_character.Components.EquipHelmetParticles != null)
            {
                // Assign new materials if Balcony
                if(GameManager.Instance.CurrentRoom != null && GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
                {
                    // In a balcony room, a material with the Balcony_Projection_Amount property
                    // gets ResetBalconyMaterials on equip and SetBalconyMaterials on unequip, so
                    // the two calls pair up as the item enters and leaves the inventory.
                    if (helmet.GetComponent<PickupItem>().Renderer.material.HasProperty("Balcony_Projection_Amount"))
                        GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().ResetBalconyMaterials(helmet.GetComponent<PickupItem>().Renderer);
                }
                // The particle effect is parented to the character so it follows it. Casting the
                // position to Vector2 drops z before the 2D offset is added, so the effect spawns
                // at world z 0.
                GameObject.Instantiate(m_character.Components.EquipHelmetParticles, (Vector2)m_character.transform.position + m_character.Components.HelmetParticlesOffset, Quaternion.identity,
                    m_character.transform);
            }

            // Owner is set before the events fire, so OnEquip and OnEquipEvent listeners can
            // already read the new owner.
            helmet.Owner = m_character;
            OnEquip?.Invoke();
            helmet.OnEquipEvent?.Invoke();
            if(m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // TrackEquip runs after CurrentHelmet was updated, so GetCurrentEquipment already
                // includes the new helmet.
                AchievementManager.Instance.TrackEquip(m_character.Stats.GetCurrentEquipment());
            }
            
            // Foley keys are loaded per sound material. While the PickupItem's SoundMaterial is
            // still None, loading is handed to UtilityFunctions.WaitUntil with a condition that
            // turns true once a material is set, rather than loading keys for None.
            if (GameManager.Instance.EnableFoleySounds && AudioManager.Instance != null && helmet.TryGetComponent<PickupItem>(out var pickup))
            {
                if (pickup.SoundMaterial == SoundMaterials.None)
                {
                    DebugX.Log($"{pickup.ItemName} is waiting for a sound material type to be set");
                    UtilityFunctions.WaitUntil(() => pickup.SoundMaterial != SoundMaterials.None, () =>
                    {
                        AudioManager.Instance.LoadKeysForMaterial(pickup);
                    });
                }
                else
                    AudioManager.Instance.LoadKeysForMaterial(pickup);
            }
        }

        /// <summary>
        /// Unequips the helmet and adds it to the inventory
        /// </summary>
        public void UnequipHelmet()
        {
            // Get current helmet
            Helmet currentHelmet = m_character.Components.ArmorInventory.GetComponentInChildren<Helmet>(true);
            // Stats can name a helmet while no Helmet child exists under ArmorInventory. In that
            // case a new instance is built from the item's HelmetObject at the character, so there
            // is still something to drop. If the slot holds the nude item there is nothing to
            // remove and the method returns.
            if (currentHelmet == null)
            {
                Debug.LogError("No Helmet found in inventory. Current helmet appears to be: " + m_character.Stats.CurrentHelmet.name);
                if (m_character.Stats.CurrentHelmet != m_character.Stats.NudeHelmetItem)
                {
                    GameObject helmetInstance = GameObject.Instantiate(m_character.Stats.CurrentHelmet.HelmetObject, m_character.transform.position, m_character.transform.rotation);
                    currentHelmet = helmetInstance.GetComponent<Helmet>();                    
                }
                else
                    return;
            }

            // Equipped items are kept inactive, so the helmet is reactivated before it goes back
            // into the room.
            currentHelmet.gameObject.SetActive(true);

            #region Unequip
            // Removes the multiplier that EquipHelmet registered under this GameObject.
            m_character.Stats.RemoveMultiplier(currentHelmet.gameObject, true);

            PickupItem pickup = currentHelmet.GetComponent<PickupItem>();
            m_character.Stats.LastDroppedItem = pickup;
            // ThrowItem is member state shared with the drop code, and it is cleared before
            // DropItem runs here.
            ThrowItem = false;
            this.DropItem(pickup, true);
            // Records how much health is missing at drop time, while this helmet's bonus is still
            // counted, so that a later EquipHelmet can pass the value to HandleEquipHealth.
            // Example: MaximumHealth 12 and Health 9 give 3. A negative result, when Health is
            // above MaximumHealth, is clamped to 0 below.
            currentHelmet.HelmetItem.HealthWhenDropped = m_character.Stats.MaximumHealth - m_character.Stats.Health;
            if (pickup.SortingGroup != null)
            {
                // The dropped item goes through AssignSortingLayer with the character's render
                // layer and 110. Its SortingGroup is used when present, otherwise its single
                // Renderer.
                m_character.Utilities.AssignSortingLayer(pickup.SortingGroup, m_character.Components.CharacterRenderLayer, 110);
            }
            else
            {
                m_character.Utilities.AssignSortingLayer(pickup.Renderer, m_character.Components.CharacterRenderLayer, 110);
            }
            
            if (currentHelmet.HelmetItem.HealthWhenDropped < 0)
            {
                currentHelmet.HelmetItem.HealthWhenDropped = 0;
            }

            if (m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                // Reverses the armorValue that EquipHelmet added for companions and enemies.
                m_character.Stats.MaximumHealth -= currentHelmet.HelmetItem.armorValue;
                m_character.Stats.CurrentDamage -= currentHelmet.HelmetItem.armorValue;
            }

            m_character.Stats.HairCovered = false;

            // MaxFightDangerLevel is raised back to at least StartFightDangerLevel. Example: a
            // level of 2 with a start of 4 becomes 4, while a level of 6 stays 6.
            if(m_character.Stats.MaxFightDangerLevel < m_character.Stats.StartFightDangerLevel)
            {
                m_character.Stats.MaxFightDangerLevel = m_character.Stats.StartFightDangerLevel;
            }

            m_character.Utilities.HandleUnequipHealth();

            // The slot falls back to the nude item rather than null, because that is the value the
            // equip methods compare against to decide whether an unequip is needed first.
            m_character.Stats.CurrentHelmet = m_character.Stats.NudeHelmetItem;            
            m_character.Stats.CurrentHelmetInstance = null;
            m_character.Components.Animator.SwitchHelmetAnimation(m_character.Stats.NudeHelmetItem);
            if(m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);
                m_character.Components.Animator.PlayAnimationState("Equip", 5);
            }
            #endregion

            // Owner is cleared before the unequip events run, so their listeners already see the
            // helmet as unowned.
            currentHelmet.Owner = null;
            OnUnequip?.Invoke();
            currentHelmet.OnUnequipEvent?.Invoke();
            m_character.Sounds.PlaySound(SoundEffects.Unequip);
            // Counterpart of the ResetBalconyMaterials call in EquipHelmet: the dropped helmet
            // gets balcony materials again.
            if (GameManager.Instance.CurrentRoom != null && GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
            {
                if (currentHelmet.GetComponent<PickupItem>().Renderer.material.HasProperty("Balcony_Projection_Amount"))
                    GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(currentHelmet.GetComponent<PickupItem>().Renderer);
            }
        }

        /// <summary>
        /// Equips an armor, changing the stats and also the animations of the player
        /// </summary>
        /// <param name="armor">Armor we equip</param>
        public void EquipArmor(Armor armor, bool fromHand = true, bool allowOneliner = true)
        {
            // Remove Current Equipment
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                // Each character type has its own branch, and each first unequips any non-nude
                // armor so the old changes are undone. The player branch applies movement weight.
                // Enemies and companions instead add armorValue to MaximumHealth and
                // CurrentDamage.
                if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
                {
                    UnequipArmor();
                }

                #region Equip
                armor.transform.SetParent(m_character.Components.ArmorInventory);
                armor.transform.localPosition = Vector3.zero;
                armor.gameObject.SetActive(false);                                                

                // On the player path only Wanst hides Underpants. UnequipArmor restores them from
                // the global Underpants setting.
                if(m_character.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    m_character.Components.Underpants.SetActive(false);
                }

                m_character.Utilities.HandleEquipHealth(armor.ArmorItem.HealthWhenDropped);

                // The weight multiplier is keyed by the armor's GameObject. UnequipArmor removes
                // it only for players, which matches this being the only branch that adds it.
                armor.ArmorItem.MovementMultiplier = armor.GetComponent<PickupItem>().Weight;
                m_character.Stats.AddMultiplier(armor.gameObject, armor.ArmorItem.MovementMultiplier);

                // Same hand switch as for helmets: armor held as a weapon leaves the hand, and
                // StandardWeapon takes its place.
                if (fromHand)
                {
                    m_character.Stats.CurrentWeapon.enabled = false;
                    EquipWeapon(m_character.Stats.StandardWeapon, true);                    
                    m_character.Components.Animator.ResetAnimationClips(false);
                    m_character.Components.Animator.SwitchItem("Nothing", false);
                }

                m_character.Stats.CurrentArmor = armor.ArmorItem;
                m_character.Stats.CurrentArmorInstance = armor;
                m_character.Components.Animator.SwitchArmorAnimation(armor.ArmorItem);
                m_character.Components.Animator.ChangeArmorDamage(armor.ArmorItem, armor.CurrentArmorValue);
                // ColorInStomach runs after every armor change, both here and in UnequipArmor.
                m_character.Components.Animator.ColorInStomach();
                #endregion

                // Animation
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);
                m_character.Components.Animator.PlayAnimationState("Equip", 5);
                m_character.Sounds.PlaySound(SoundEffects.Equip);
            }
            else if (m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                #region Unequip
                // The enemy branch has no weight, no hand switch and no equip animation or sound;
                // it changes only stats and animator state.
                if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
                {
                    UnequipArmor();
                }
                #endregion

                #region Equip
                armor.transform.SetParent(m_character.Components.ArmorInventory);
                armor.transform.localPosition = Vector3.zero;
                // Unlike the player branch, enemy and companion armor also has its local rotation
                // reset.
                armor.transform.localRotation = Quaternion.identity;
                armor.gameObject.SetActive(false);

                m_character.Stats.MaximumHealth += armor.ArmorItem.armorValue;
                m_character.Stats.CurrentDamage += armor.ArmorItem.armorValue;
                
                // Heal the enemy when he picks up an armor with extra health
                m_character.Utilities.HandleEquipHealth(armor.ArmorItem.HealthWhenDropped);

                m_character.Stats.CurrentArmor = armor.ArmorItem;
                m_character.Stats.CurrentArmorInstance = armor;
                m_character.Components.Animator.SwitchArmorAnimation(armor.ArmorItem);
                m_character.Components.Animator.ChangeArmorDamage(armor.ArmorItem, armor.CurrentArmorValue);
                m_character.Components.Animator.ColorInStomach();
                #endregion
            }
            else if (m_character.Stats.CharacterType == CharacterTypes.Companion)
            {
                #region Unequip
                if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
                {
                    UnequipArmor();
                }
                #endregion

                #region Equip
                armor.transform.SetParent(m_character.Components.ArmorInventory);
                armor.transform.localPosition = Vector3.zero;
                armor.transform.localRotation = Quaternion.identity;
                armor.gameObject.SetActive(false);

                // Any companion with an Underpants object hides it, not just Wanst.
                if(m_character.Components.Underpants != null)
                    m_character.Components.Underpants.SetActive(false);

                // Same health offset as for enemies; UnequipArmor subtracts it again for both
                // types.
                m_character.Stats.MaximumHealth += armor.ArmorItem.armorValue;
                m_character.Stats.CurrentDamage += armor.ArmorItem.armorValue;

                m_character.Utilities.HandleEquipHealth(armor.ArmorItem.HealthWhenDropped);

                m_character.Stats.CurrentArmor = armor.ArmorItem;
                m_character.Stats.CurrentArmorInstance = armor;

                // For companions the hand switch happens after the stats were set, whereas the
                // player branch does it before.
                if (fromHand)
                {
                    m_character.Stats.CurrentWeapon.enabled = false;
                    EquipWeapon(m_character.Stats.StandardWeapon, true);                    
                    m_character.Components.Animator.ResetAnimationClips(false);
                    m_character.Components.Animator.SwitchItem("Nothing", false);
                }
                m_character.Components.Animator.SwitchArmorAnimation(armor.ArmorItem);
                m_character.Components.Animator.ChangeArmorDamage(armor.ArmorItem, armor.CurrentArmorValue);
                m_character.Components.Animator.ColorInStomach();

                #endregion

                // Animation
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);                
            }

            // Spawn equip fx if allowed
            if (m_character.Components.ShowEquipFX && m_character.Components.EquipArmorParticles != null)
            {
                // Assign new materials if Balcony
                if (GameManager.Instance.CurrentRoom != null && GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && armor != null)
                {
                    // Balcony material reset for armor, paired with SetBalconyMaterials in
                    // UnequipArmor.
                    if(armor.GetComponent<PickupItem>().Renderer.material.HasProperty("Balcony_Projection_Amount"))
                        GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().ResetBalconyMaterials(armor.GetComponent<PickupItem>().Renderer);
                }

                GameObject.Instantiate(m_character.Components.EquipArmorParticles, (Vector2)m_character.transform.position + m_character.Components.ArmorParticlesOffset, Quaternion.identity,
                    m_character.transform);
            }

            // From here on the steps run for every character type: owner, events, shoulder
            // material, achievement tracking, oneliner and foley.
            armor.Owner = m_character;
            armor.OnEquipEvent?.Invoke();
            OnEquip?.Invoke();
            // Recomputes the shoulder armor material after every armor equip.
            m_character.Components.ColorReplacer.SetMaterialForShoulderArmor();
            if(m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                AchievementManager.Instance.TrackEquip(m_character.Stats.GetCurrentEquipment());
            }

            // Equip Oneliner
            if (allowOneliner)
            {
                // The oneliner plays for Wanst or for any companion; enemies never speak here.
                if (m_character.CharacterName == LocaDatabase.Characters.Wanst || m_character.Stats.CharacterType == CharacterTypes.Companion)
                    GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Equip, armor.gameObject, 50, null, false, false, false, m_character.Components.AudioComponents);
            }

            // Same foley rule as in EquipHelmet: loading waits while the sound material is None.
            if (GameManager.Instance.EnableFoleySounds && AudioManager.Instance != null && armor.TryGetComponent<PickupItem>(out var pickup))
            {
                if (pickup.SoundMaterial == SoundMaterials.None)
                {
                    DebugX.Log($"{pickup.ItemName} is waiting for a sound material type to be set");
                    UtilityFunctions.WaitUntil(() => pickup.SoundMaterial != SoundMaterials.None, () =>
                    {
                        AudioManager.Instance.LoadKeysForMaterial(pickup);
                    });
                }
                else
                    AudioManager.Instance.LoadKeysForMaterial(pickup);
            }
        }

        /// <summary>
        /// Unequips armor, removing the changes caused by it
        /// </summary>
        public void UnequipArmor()
        {
            // Same fallback as UnequipHelmet: if no Armor child is found, one is built from
            // ArmorObject. The error log is skipped only for Monster.
            Armor currentArmor = m_character.Components.ArmorInventory.GetComponentInChildren<Armor>(true);
            if (currentArmor == null)
            {
                if (m_character.CharacterName != LocaDatabase.Characters.Monster)
                {
                    Debug.LogError("No Armor found in inventory. Current armor appears to be: " + m_character.Stats.CurrentArmor.name);
                }
                if (m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem)
                {
                    GameObject armorInstance = GameObject.Instantiate(m_character.Stats.CurrentArmor.ArmorObject, m_character.transform.position, m_character.transform.rotation);
                    currentArmor = armorInstance.GetComponent<Armor>();
                }
                else
                    return;
            }                                

            PickupItem pickup = currentArmor.GetComponent<PickupItem>();            
            currentArmor.gameObject.SetActive(true);

            #region Unequip
            // Underpants come back according to the global setting, the counterpart of hiding them
            // on equip.
            if (m_character.Components.Underpants != null)
                m_character.Components.Underpants.SetActive(DataManager.Instance.GlobalSettings.Underpants);

            // Only players had a movement multiplier added in EquipArmor, so only players remove
            // one.
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                m_character.Stats.RemoveMultiplier(currentArmor.gameObject, true);
            }

            m_character.Stats.LastDroppedItem = pickup;
            ThrowItem = false;
            this.DropItem(pickup, false);
            // Same missing-health record as for helmets, taken while the armor's bonus is still
            // counted and clamped to 0 below.
            currentArmor.ArmorItem.HealthWhenDropped = m_character.Stats.MaximumHealth - m_character.Stats.Health;
            if (pickup.SortingGroup != null)
            {
                m_character.Utilities.AssignSortingLayer(pickup.SortingGroup, m_character.Components.CharacterRenderLayer, 110);
            }
            else
            {
                m_character.Utilities.AssignSortingLayer(pickup.Renderer, m_character.Components.CharacterRenderLayer, 110);
            }

            if (currentArmor.ArmorItem.HealthWhenDropped < 0)
            {
                currentArmor.ArmorItem.HealthWhenDropped = 0;
            }

            // Reverses the armorValue that EquipArmor added for companions and enemies.
            if (m_character.Stats.CharacterType == CharacterTypes.Companion || m_character.Stats.CharacterType == CharacterTypes.Enemy)
            {
                m_character.Stats.MaximumHealth -= currentArmor.ArmorItem.armorValue;
                m_character.Stats.CurrentDamage -= currentArmor.ArmorItem.armorValue;
            }

            if (m_character.Stats.MaxFightDangerLevel < m_character.Stats.StartFightDangerLevel)
            {
                m_character.Stats.MaxFightDangerLevel = m_character.Stats.StartFightDangerLevel;
            }
            m_character.Utilities.HandleUnequipHealth();

            m_character.Stats.CurrentArmor = m_character.Stats.NudeArmorItem;
            m_character.Stats.CurrentArmorInstance = null;
            m_character.Components.Animator.SwitchArmorAnimation(m_character.Stats.NudeArmorItem);
            m_character.Components.Animator.ColorInStomach();
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                m_character.Components.Animator.SetAnimatorParameter("Equip", true);
                m_character.Components.Animator.PlayAnimationState("Equip", 5);                
            }
            // Restores the original hat sprite when the character has a hat renderer.
            if(m_character.Components.HatSpriteRenderer != null)
            {                
                m_character.Components.HatSpriteRenderer.sprite = m_character.Components.OriginalHatSprite;
            }
            #endregion
            currentArmor.Owner = null;
            OnUnequip?.Invoke();
            currentArmor.OnUnequipEvent?.Invoke();
            m_character.Sounds.PlaySound(SoundEffects.Unequip);
            // Dropped armor gets balcony materials again, paired with the reset in EquipArmor.
            if (GameManager.Instance.CurrentRoom != null && GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony && currentArmor.GetComponent<PickupItem>().Renderer.material.HasProperty("Balcony_Projection_Amount"))
            {
                GameManager.Instance.CurrentRoom.GetComponent<BalconyGenerator>().SetBalconyMaterials(currentArmor.GetComponent<PickupItem>().Renderer);
            }
        }

        /// <summary>
        /// Equips a Goldsack as armor.
        /// </summary>
        /// <param name="goldSack">Goldsack to equip.</param>
        public void EquipGoldSack(GoldSack goldSack, bool fromHand = true, bool swapAfterEquip = true)
        {
            // Only Wanst carries gold sacks; the call does nothing for any other character.
            if (m_character.CharacterName != LocaDatabase.Characters.Wanst)
                return;

            #region Gather gold
            // If a sack is already carried and the PlaceToPutCoin animator float is not 1, the new
            // sack is emptied into the carried one instead of being equipped, and the method
            // returns.
            if (m_character.Stats.CurrentGoldSack != null && m_character.Components.Animator.GetAnimatorFloat("PlaceToPutCoin") != 1)
            {
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Money, goldSack.gameObject, -1, null, false);
                
                // The gold removed from the picked-up sack is its gold minus AddCoin's return
                // value. Example: with 50 gold and a return of 20, RemoveCoin takes 30, leaving 20
                // in the picked-up sack.
                goldSack.RemoveCoin(goldSack.CurrentGold - m_character.Stats.CurrentGoldSack.AddCoin(goldSack.CurrentGold));
                m_character.Components.Animator.ChangeGoldSackSprite(m_character.Stats.CurrentGoldSack.CurrentGold);
                // The picked-up sack is still a held weapon, so its movement multiplier is
                // recomputed from its Weight after losing coins.
                goldSack.GetComponent<Weapon>().SetMovementMultiplier(goldSack.GetComponent<PickupItem>().Weight);                
                OnAddGold?.Invoke();
                return;
            }
            // When PlaceToPutCoin is 1 and the hand holds a gold sack, coins go into that held
            // sack instead, using the same transfer arithmetic.
            if (m_character.Components.Animator.GetAnimatorFloat("PlaceToPutCoin") == 1 && m_character.Stats.CurrentWeapon.TryGetComponent<GoldSack>(out var existingGoldSack))
            {
                goldSack.RemoveCoin(goldSack.CurrentGold - existingGoldSack.AddCoin(goldSack.CurrentGold));
                goldSack.GetComponent<Weapon>().SetMovementMultiplier(goldSack.GetComponent<PickupItem>().Weight, true);
                OnAddGold?.Invoke();
                return;
            }
            #endregion

            // Only reached when no merge happened; the sack really becomes the carried one.
            if (fromHand)
            {
                m_character.Components.Animator.SetAnimatorParameter("Grab", false);
            }

            // A null key from GetGoldsackKey is replaced by an empty string before it is passed to
            // the oneliner.
            string goldsackKey = GameManager.Instance.Player.Utilities.GetGoldsackKey(goldSack);

            GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(goldsackKey ?? "", 30);

            m_character.Stats.CurrentGoldSack = goldSack;
            m_character.Components.Animator.ChangeGoldSackSprite(goldSack.CurrentGold);
            m_character.Components.Animator.ActivateGoldSack();
            goldSack.transform.SetParent(m_character.Components.ArmorInventory);
            // Unlike helmet and armor, the sack is parented with a small x offset and stays hidden
            // like the other equipped items.
            goldSack.transform.localPosition = new Vector3(0.3f, 0f, 0f);
            goldSack.gameObject.SetActive(false);

            if (fromHand)
            {
                m_character.Stats.CurrentWeapon.enabled = false;                
                EquipWeapon(m_character.Stats.StandardWeapon, true);                
                m_character.Components.Animator.SwitchItem("Nothing", false);
                m_character.Components.Animator.SetHandSprite("Nothing");
                m_character.Components.Animator.ResetAnimationClips(false);
                // swapAfterEquip lets the caller skip SwapItemsAnimation after the hand was reset.
                if (swapAfterEquip)
                {
                    SwapItemsAnimation();
                }
                // OnEquip is raised only for equips from the hand, while OnAddGold fires on every
                // path that moves gold.
                OnEquip?.Invoke();
            }

            OnAddGold?.Invoke();
        }

        /// <summary>
        /// Unequips the current Goldsack as armor.
        /// </summary>
        public void UnequipGoldSack()
        {
            // Without a carried sack there is nothing to drop, not even a warning.
            if (m_character.Stats.CurrentGoldSack == null)
            {
                return;
            }

            // The sack animation is turned off before the object is looked up, so it is off even
            // when a lookup below ends the method early.
            m_character.Components.Animator.DeactivateGoldSack();
            GoldSack currentGoldSack = m_character.Components.ArmorInventory.GetComponentInChildren<GoldSack>(true);
            // If no GoldSack child exists, the Stats reference is used instead. For Monster the
            // method returns, leaving CurrentGoldSack set.
            if (currentGoldSack == null)
            {
                if (m_character.CharacterName != LocaDatabase.Characters.Monster)
                {
                    Debug.LogError("No Gold Sack found in inventory. Current Gold Sack appears to be: " + m_character.Stats.CurrentGoldSack.name);
                    if (m_character.Stats.CurrentGoldSack != null)
                    {
                        currentGoldSack = m_character.Stats.CurrentGoldSack;
                    }
                }
                else
                    return;
            }            

            PickupItem pickup = currentGoldSack.GetComponent<PickupItem>();
            currentGoldSack.gameObject.SetActive(true);

            m_character.Stats.LastDroppedItem = pickup;
            // The reactivated sack is dropped, and CurrentGoldSack is cleared afterwards so
            // EquipGoldSack takes the equip path again next time.
            this.DropItem(pickup, true);
            m_character.Stats.CurrentGoldSack = null;
            OnUnequip?.Invoke();
            OnUnequipGoldsack?.Invoke();
        }

        /// <summary>
        /// Starts the animation with which the player can equip Wanst's tooth.
        /// It takes the player's current hand item and shows that in the animation.
        /// </summary>
        public void EquipToothAnimation()
        {
            // Only starts the animation; EquipTooth must run afterwards to move the held tooth
            // into the inventory.
            m_character.Components.Animator.SetAnimatorParameter("ToothEquip", true);
        }

        /// <summary>
        /// Equips the currently held item as tooth.
        /// </summary>
        public void EquipTooth()
        {
            // Needs a held weapon that carries a Tooth component; otherwise nothing happens.
            if (m_character.Stats.CurrentWeaponType == WeaponType.None || !m_character.Stats.CurrentWeapon.TryGetComponent(out Tooth tooth))
                return;

            OnEquip?.Invoke();
            // A new WanstTooth is built from the held tooth's color and MaxHits, and the overload
            // then destroys the held object.
            EquipTooth(new WanstTooth(tooth.WanstTooth.Color, tooth.WanstTooth.MaxHits));

            // Any pending swap coroutine is stopped first, so only one WaitForTooth runs at a time
            // and WaitForSwap always refers to it.
            if (m_character.Stats.WaitForSwap != null)
                m_character.StopCoroutine(m_character.Stats.WaitForSwap);
            m_character.Stats.WaitForSwap = m_character.StartCoroutine(WaitForTooth());
        }

        /// <summary>
        /// Waits until the animator's ToothEquip flag turns false, then runs the item swap and
        /// clears the stored coroutine handle.
        /// </summary>
        IEnumerator WaitForTooth()
        {
            yield return new WaitUntil(() => !m_character.Components.Animator.GetAnimationBool("ToothEquip"));
            SwapItemsAnimation();
            m_character.Stats.WaitForSwap = null;
        }

        /// <summary>
        /// Equips a tooth as if it was a Piece of Armor, meaning that it cannot be thrown or removed
        /// and it gets integrated into the UI.
        /// </summary>
        /// <param name="tooth">Tooth to equip</param>
        /// <param name="toothObject">Object of the tooth to destroy; the held item if not set</param>
        public void EquipTooth(WanstTooth tooth, GameObject toothObject = null)
        {
            #region Get position
            // With two or more teeth one must leave. If any stored tooth differs in color from the
            // new one, the pick is among those of other colors, lowest ToothColor value first and
            // then lowest CurrentHits. If all match the new tooth's color, the first entry is
            // taken.
            if (m_character.Stats.TeethInventory.Count > 1)
            {
                WanstTooth selectedTooth = null;
                if (m_character.Stats.TeethInventory.Any(a => a.Color != tooth.Color))
                {
                    selectedTooth = m_character.Stats.TeethInventory
                        .Except(m_character.Stats.TeethInventory.Where(c => c.Color == tooth.Color)) //Not existing color
                        .OrderBy(a => a.Color).ThenBy(b => b.CurrentHits) //Order by color, then by health
                        .ElementAt(0);
                }
                else
                    selectedTooth = m_character.Stats.TeethInventory.ElementAt(0);
                // The chosen tooth leaves the inventory and is thrown out as a prefab matching its
                // color. The Normal prefab is the default for any other value.
                m_character.Stats.TeethInventory.Remove(selectedTooth);

                GameObject droppedTooth = m_character.Components.NormalTooth;
                switch (selectedTooth.Color)
                {
                    case WanstTooth.ToothColor.Normal:
                        droppedTooth = m_character.Components.NormalTooth;
                        break;
                    case WanstTooth.ToothColor.Gold:
                        droppedTooth = m_character.Components.GoldTooth;
                        break;
                    case WanstTooth.ToothColor.Diamond:
                        droppedTooth = m_character.Components.DiamondTooth;
                        break;
                    default:
                        break;
                }

                // Drop the choosed tooth.
                ThrowItem = false;
                // The thrown tooth spawns at ArmorInventory and is parented to the current room,
                // so it stays in the room rather than on the character.
                Rigidbody2D rb = GameObject.Instantiate(droppedTooth, m_character.Components.ArmorInventory.position, Quaternion.identity,
                    GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
                 
                rb.GetComponent<PickupItem>().DroppedByPlayer = true;                
                // The force points along the character's localScale.x sign, with an upward
                // component of 2, scaled by ItemDropForce and mass. Example: with scale x -1 the
                // tooth flies up and to the left.
                rb.AddForce(
                    new Vector2(m_character.transform.localScale.x, 2) *
                    m_character.Components.ItemDropForce * rb.mass);
                // The random factor between 0.5 and 1 scales MaxItemDropRotationForce, so the spin
                // varies but never exceeds that value times mass.
                rb.AddTorque(UnityEngine.Random.Range(.5f, 1f) * m_character.Components.MaxItemDropRotationForce * rb.mass);

                // The new tooth takes over the slot Position of the tooth that was thrown out.
                tooth.Position = selectedTooth.Position;
            }
            else if (m_character.Stats.TeethInventory.Count > 0 && m_character.Stats.TeethInventory[0].Position == 0)
            {
                // A single tooth at position 0 sends the new tooth to position 1. Otherwise, with
                // no teeth or a single tooth elsewhere, the new tooth takes 0.
                tooth.Position = 1;
            }
            else
                tooth.Position = 0;
            #endregion

            // ColorInTeeth runs after the inventory changed, so it sees the new tooth.
            m_character.Stats.TeethInventory.Add(tooth);            
            m_character.Stats.ColorInTeeth();

            // Unity's null check also treats a destroyed object as missing. In that case the held
            // weapon is used, and the hand is emptied with EquipWeapon(null, false) before the
            // destroy.
            if (!toothObject)
            {
                toothObject = m_character.Stats.CurrentWeapon.gameObject;
                EquipWeapon(null, false);
            }
            GameObject.Destroy(toothObject);
            // Spawn equip fx if allowed
            if (m_character.Components.ShowEquipFX & m_character.Components.EquipHelmetParticles != null)
            {
                // Teeth reuse the helmet particle prefab and offset.
                GameObject.Instantiate(m_character.Components.EquipHelmetParticles, (Vector2)m_character.transform.position + m_character.Components.HelmetParticlesOffset, Quaternion.identity,
                    m_character.transform);
            }

            // Invoke action for the companions.
            OnToothEquip?.Invoke();
            // Tracking runs after the inventory update, so the tracked equipment includes the new
            // tooth.
            if(m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                AchievementManager.Instance.TrackEquip(m_character.Stats.GetCurrentEquipment());
            }
        }

        /// <summary>
        /// Starts the animation with which a character can eat an object
        /// </summary>        
        public void StartEatAnimation()
        {           
            // Stores the held object in m_objectToEat for later use, so the eat logic acts on this
            // object even if the hand changes meanwhile.
            m_objectToEat = m_character.Stats.CurrentWeapon.GameObject;
            // EatType is 1 for items with Size above 1 and 0 otherwise. Example: Size 2 gives 1
            // and Size 1 gives 0.
            m_character.Components.Animator.SetAnimatorParameter("EatType", m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().Size > 1 ? 1f : 0f);
            m_character.Components.Animator.SetAnimatorParameter("Eat", true);
        }
        
        #endregion
    }
}
