/*
 * Handles the equip or interact key by trying a fixed cascade of actions and stopping at the first
 * one that succeeds. Special-equip objects in pickup range get the first chance. Then, depending
 * on whether the character carries a gold sack, it either collects coins and sacks into a sack
 * with room or equips armor, helmets and teeth. If nothing was taken, it tries looting the held
 * target (corpses, drop items, enemies, NPCs), then the held item's special use, and finally a
 * plain grab of the item marked for pickup. The results and filteredResults buffers are reused
 * between presses, and damagableHold and dropItemHold keep the held object's components from one
 * press to the next.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipCommand : Command
{
    /// <summary>
    /// Set once in the constructor; every branch reads its Components and Stats and acts through
    /// its Actions.
    /// </summary>
    private Character character = null;
    private PickupItem item = null;
    private PickupItem oldItem = null;
    /// <summary>
    /// Filled by OverlapCollider on each press and reused, so presses don't allocate a new list.
    /// </summary>
    private List<Collider2D> results = null;
    /// <summary>
    /// Pickup items from results whose rigidbody has a PickupItem with EnablePickup on; cleared
    /// before each refill, and replaced by a sorted copy in the gold branch.
    /// </summary>
    private List<PickupItem> filteredResults = null;
    /// <summary>
    /// Limits overlap queries to the character's pickup layer and includes trigger colliders.
    /// </summary>
    private ContactFilter2D filter;
    /// <summary>
    /// Damagable on the currently held object as of the last loot check, or null; as a field it
    /// survives between presses.
    /// </summary>
    private Damagable damagableHold;
    /// <summary>
    /// DropItem found under the currently held object as of the last loot check, or null.
    /// </summary>
    private DropItem dropItemHold;
    /// <summary>
    /// True when a sack is carried in some slot but none has room; it lets the common gold path
    /// still grab a sack that holds gold.
    /// </summary>
    private bool m_fullSack;

    /// <summary>
    /// key and modifierId go to the base Command. PickUpLayer is read only here, so a later change
    /// to the character's mask doesn't reach this filter.
    /// </summary>
    public EquipCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        this.character = character;
        results = new List<Collider2D>();
        filteredResults = new List<PickupItem>();

        filter = new ContactFilter2D
        {
            useLayerMask = true,
            useTriggers = true,
            layerMask = character.Components.PickUpLayer
        };
    }

    public override void GetKeyDown()
    {
        // Unless DialogueRework is set, every press force-restarts the dialogue idle routine, even
        // if nothing is picked up.
        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(force: true);
        }
        // The special-equip shortcut runs only when no item is marked for pickup and the character
        // isn't Monkey.
        if (character.Components.PickupRange != null && character.Stats.ItemToPickUp == null && character.CharacterName != LocaDatabase.Characters.Monkey)
        {
            character.Components.PickupRange.OverlapCollider(filter, results);

            if (results.Count > 0)
            {
                // Only results[0] is checked, which is the first collider the query returned, not
                // necessarily the nearest.
                ISpecialEquip spEquip = results[0].GetComponentInChildren<ISpecialEquip>();
                if (spEquip != null)
                {
                    // A successful Equip returns without setting AllActionsDone; a false result
                    // falls through to the normal cascade.
                    if (spEquip.Equip(character))
                    {
                        return;
                    }
                }
            }
        }

        //Check if Player has a GoldSack in Hand
        if ((character.Stats.CurrentWeaponType == WeaponType.Gold
             || character.Stats.CurrentGoldSack != null
             || character.Stats.ItemInSecondHand?.GetComponent<GoldSack>() != null))
        {
            #region Checking the Coins around player


            // This gold branch is entered when the hand weapon type is Gold, a sack sits on the
            // back, or the second hand holds a sack.
            if (character.Components.PickupRange.OverlapCollider(filter, results) > 0)
            {
                filteredResults.Clear();
                foreach (var colliderResult in results)
                {
                    // Looking through attachedRigidbody maps a collider on a child object to the
                    // item on its rigidbody; colliders without a rigidbody give null and are
                    // skipped.
                    var item = colliderResult.attachedRigidbody?.GetComponent<PickupItem>();
                    if (item != null && item.EnablePickup)
                    {
                        filteredResults.Add(item);
                    }
                }

                //GoldItems in Range
                //IF there are Coins or goldsacks around the player and player has goldsack
                if (filteredResults.Count > 0 && (filteredResults.Any(b => b.CompareTag("Coin")) || filteredResults.Any(a => a.GetComponent<GoldSack>() != null)))
                {
                    // The first sack with free room wins, checked in order hand, back, second
                    // hand. Example: hand sack 10/10 and back sack 3/10 picks the back sack.
                    GoldSack activeSack;

                    // Reset on every press so a full state from an earlier press doesn't carry
                    // over.
                    m_fullSack = false;
                    //Check if player is holding a goldsack with gold and assign
                    if (character.Stats.CurrentWeaponType == WeaponType.Gold && character.Stats.CurrentWeapon.TryGetComponent(out GoldSack currentWeapon) && currentWeapon.CurrentGold < currentWeapon.MaxGold)
                    {
                        activeSack = currentWeapon;
                    }
                    else
                    //Check if player has a goldsack on his back and has gold (depends on ability)
                    if (character.Stats.CurrentGoldSack != null && character.Stats.CurrentGoldSack.CurrentGold < character.Stats.CurrentGoldSack.MaxGold)
                    {
                        activeSack = character.Stats.CurrentGoldSack;
                    }
                    else
                    //Check if player has a goldsack in his other hand and has gold (depends on ability)
                    if (character.Stats.ItemInSecondHand != null && character.Stats.ItemInSecondHand.TryGetComponent(out GoldSack goldSack) && goldSack.CurrentGold < goldSack.MaxGold)
                    {
                        activeSack = goldSack;
                    }
                    else
                    {
                        // This repeats the condition that admitted the gold branch, so when no
                        // sack has room m_fullSack is set.
                        if (character.Stats.CurrentWeaponType == WeaponType.Gold
                       || character.Stats.CurrentGoldSack != null
                       || character.Stats.ItemInSecondHand?.GetComponent<GoldSack>() != null)
                        {
                            m_fullSack = true;
                        }
                        activeSack = null;
                    }


                    //Get closest Item
                    filteredResults = filteredResults.OrderBy(i => i.SortingGroup != null ? i.SortingGroup.sortingLayerID : i.Renderer.sortingLayerID)
                                                     .ThenBy(j => j.SortingGroup != null ? j.SortingGroup.sortingOrder : j.Renderer.sortingOrder)
                                                     .ToList();

                    // filteredResults is now sorted ascending by sorting layer ID, then sorting
                    // order, so Last() below is the item drawn on top, which the code treats as
                    // the closest.
                    if (activeSack != null)
                    {
                        //Coin Pickup Animation
                        if (filteredResults.Last().tag == "Coin")
                        {
                            //Start Animation
                            if (!character.Components.Animator.GetAnimationBool("UseCoinPhase"))
                            {
                                //Do everything at once
                                character.Actions.PickupGoldCoin(activeSack, filteredResults.Last().gameObject, false);
                                // After an immediate coin pickup, the sack's special item is
                                // marked not lootable, which IsGoldsackInHandLootable reads later.
                                activeSack.GetComponentInChildren<GoldSackSpecialItem>(true).Lootable = false;
                            }
                            else
                            //Player has goldsack in hand and picks multiple coins up
                            if (activeSack.CurrentGold < activeSack.MaxGold - 1)
                            {
                                //Add Coin without animation
                                activeSack.AddCoin();
                                // During the coin phase, a coin is added without animation only
                                // when at least two slots are free. Example: 8 of 10 adds it, 9 of
                                // 10 does not.
                                GameObject.Destroy(filteredResults.Last().gameObject);
                            }
                            else
                            {
                                // Otherwise the coin only plays its jump animation and stays in
                                // the world.
                                filteredResults.Last().GetComponent<Animator>().Play("coin jump");
                            }

                            // Set on all three coin outcomes, including the jump, so the press
                            // ends here.
                            AllActionsDone = true;
                            return;
                        }
                        else
                        //Check if Player picks up other goldsacks
                        if (filteredResults.Last().TryGetComponent(out GoldSack toPickup))
                        {
                            //PickupAnimation
                            if (toPickup.CurrentGold > 0 && !character.Components.Animator.GetAnimationBool("UseCoinPhase"))
                            {
                                // Only a sack holding gold, and only outside the coin phase, is
                                // picked up. Otherwise execution leaves the gold branch and
                                // continues with the loot checks.
                                character.Actions.PickupGoldSack(toPickup);

                                //Make other pickup events unable until goldsack pickup is finished
                                AllActionsDone = true;
                                return;
                            }
                        }
                    }

                    #region Common

                    else
                    {
                        // With every carried sack full, a sack in range that holds gold is still
                        // taken with the plain grab animation.
                        if (m_fullSack && filteredResults.Last().TryGetComponent(out GoldSack fromPickup) && fromPickup.CurrentGold > 0)
                        {
                            //PickupAnimation
                            character.Actions.PickUpAnimation(filteredResults.Last(), "Grab");
                            //Always take first swap command
                            if (character.Stats.WaitForSwap != null)
                            {
                                // A pending swap coroutine is stopped so this grab takes
                                // precedence, and it is cleared to null so later checks see no
                                // swap.
                                character.StopCoroutine(character.Stats.WaitForSwap);
                                character.Stats.WaitForSwap = null;
                            }

                            //Make other pickup events unable until goldsack pickup is finished
                            AllActionsDone = true;
                            return;
                        }
                    }
                    #endregion

                }
                //Player doesnt carry Coin or Goldsack
                else if (character.Stats.CurrentWeaponType != WeaponType.Gold)
                {
                    #region splitfix
                    // Reached when no coins or sacks are in range and the hand weapon isn't Gold,
                    // so the sack is on the back or in the second hand.
                    if (filteredResults.Count > 0)
                    {
                        #region Common
                        //Equip Armor
                        foreach (var item in filteredResults.Where(a => a.GetComponent<Armor>() != null
                                                            //Get Closest Item
                                                            && a == character.Stats.ItemToPickUp))
                        {
                            // Only the in-range item that is also ItemToPickUp is equipped, and
                            // the return means the loop body runs at most once. The pickup event
                            // fires before the price tag drops and before equipping.
                            item.OnPickupEvent?.Invoke(character);
                            item.DropPriceTag();
                            item.GetComponentInChildren<ArmorSpecialItem>().SetupEvents();
                            character.Actions.EquipArmor(item.GetComponent<Armor>());
                            AllActionsDone = true;
                            return;
                        }

                        //Equip Helmets
                        foreach (var item in filteredResults.Where(a => a.GetComponent<Helmet>() != null
                                                                        //Get Closest Item
                                                                        && a == character.Stats.ItemToPickUp))
                        {
                            // Same order as for armor: event, price tag, special item events, then
                            // equip.
                            item.OnPickupEvent?.Invoke(character);
                            item.DropPriceTag();
                            item.GetComponentInChildren<HelmetSpecialItem>().SetupEvents();
                            character.Actions.EquipHelmet(item.GetComponent<Helmet>());
                            AllActionsDone = true;
                            return;
                        }
                        //Equip Teeth
                        foreach (var item in filteredResults.Where(a => a.GetComponent<Tooth>() != null
                                                                && a == character.Stats.ItemToPickUp))
                        {
                            // Teeth drop no price tag and play the insert sound before equipping.
                            item.OnPickupEvent?.Invoke(character);
                            var tooth = item.GetComponent<Tooth>();
                            character.Sounds.PlaySound(SoundEffects.PutInTooth);
                            // A new WanstTooth is built from the item's color and max hits; the
                            // tooth's game object is passed along as well.
                            character.Actions.EquipTooth(new WanstTooth(tooth.WanstTooth.Color, tooth.WanstTooth.MaxHits), tooth.gameObject);
                            AllActionsDone = true;
                            return;
                        }
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    // With the hand weapon Gold and no gold items in range, the loot checks are
                    // skipped and the held item's special use is tried directly.
                    goto Equipped;
                }
            }

            #endregion
        }
        else if (character.CharacterName != LocaDatabase.Characters.Monkey && !IsPlayerInAnimation())
        {
            #region Without Gold 2
            // Runs only for non-Monkey characters and outside the attack, slide, grab, swap and
            // drop states checked by IsPlayerInAnimation.
            if (character.Components.PickupRange.OverlapCollider(filter, results) > 0)
            {

                filteredResults.Clear();
                foreach (var colliderResult in results)
                {


                    var item = colliderResult.attachedRigidbody?.GetComponent<PickupItem>();
                    if (item != null && item.EnablePickup)
                    {
                        filteredResults.Add(item);
                    }
                }

                if (filteredResults.Count > 0)
                {
                    #region Sacks
                    // Every sack in range whose special item is Equippable gets Use; the first
                    // that returns true ends the press, and false moves on to the next sack.
                    foreach (var item in filteredResults.Where(a => a.GetComponent<GoldSack>() != null))
                    {
                        var ssi = item.GetComponentInChildren<GoldSackSpecialItem>();
                        if (ssi.Equippable)
                        {
                            if (ssi.Use(character))
                            {
                                AllActionsDone = true;
                                return;
                            }
                        }
                    }

                    #endregion
                }

                #region Common

                // The marked item is equipped by its component type, tried as armor, helmet, then
                // tooth. It need not be in filteredResults, but something must overlap for this
                // block to run.
                if (character.Stats.ItemToPickUp != null)
                {
                    if (character.Stats.ItemToPickUp.TryGetComponent(out Armor armor))
                    {
                        // Here the price tag drops before the pickup event, the reverse of the
                        // order in the gold branch.
                        character.Stats.ItemToPickUp.DropPriceTag();
                        character.Stats.ItemToPickUp.OnPickupEvent?.Invoke(character);
                        character.Actions.EquipArmor(armor);
                        AllActionsDone = true;
                        return;
                    }
                    if (character.Stats.ItemToPickUp.TryGetComponent(out Helmet helmet))
                    {
                        character.Stats.ItemToPickUp.DropPriceTag();
                        character.Stats.ItemToPickUp.OnPickupEvent?.Invoke(character);
                        character.Actions.EquipHelmet(helmet);
                        AllActionsDone = true;
                        return;
                    }
                    if (character.Stats.ItemToPickUp.TryGetComponent(out Tooth tooth))
                    {
                        character.Stats.ItemToPickUp.OnPickupEvent?.Invoke(character);
                        character.Sounds.PlaySound(SoundEffects.PutInTooth);
                        // Built from the tooth's color and max hits, as in the gold branch.
                        character.Actions.EquipTooth(new WanstTooth(tooth.WanstTooth.Color, tooth.WanstTooth.MaxHits), tooth.gameObject);
                        AllActionsDone = true;
                        return;
                    }
                }
                #endregion
            }

            #endregion
        }

        // True when the held weapon is a gold sack whose GoldSackSpecialItem is missing or
        // Equippable. Called only after the weapon type is checked to be Gold.
        bool IsGoldsackInHandEquippable()
        {
            if (!character.Stats.CurrentWeapon.TryGetComponent<GoldSack>(out var goldSack))
            {
                return false;
            }
            if (goldSack.GetComponentInChildren<GoldSackSpecialItem>() != null && !goldSack.GetComponentInChildren<GoldSackSpecialItem>().Equippable)
            {
                return false;
            }
            return true;
        }

        // Same test on the Lootable flag, which an immediate coin pickup clears.
        bool IsGoldsackInHandLootable()
        {
            if (!character.Stats.CurrentWeapon.TryGetComponent<GoldSack>(out var goldSack))
            {
                return false;
            }
            if (goldSack.GetComponentInChildren<GoldSackSpecialItem>() != null && !goldSack.GetComponentInChildren<GoldSackSpecialItem>().Lootable)
            {
                return false;
            }
            return true;
        }


        #region ADD STUFF HERE IF STUFF IS NOT WORKING
        // The loot checks run only when the command pattern allows looting.
        if (character.Stats.CommandPattern.CanLoot)
        {
            if (character.Stats.CurrentWeaponType == WeaponType.Gold)
            {
                // With no back sack, or a back sack that has room, an equippable hand sack skips
                // looting and jumps to its special use. Example: a back sack at 10/10 fails this
                // test, so looting is tried.
                if (character.Stats.CurrentGoldSack == null || character.Stats.CurrentGoldSack?.CurrentGold < character.Stats.CurrentGoldSack?.MaxGold)
                {
                    if (IsGoldsackInHandEquippable())
                    {
                        goto Equipped;
                    }
                }
            }


            // An unlooted corpse is looted right away, before any drop item checks.
            if (character.Stats.CurrentWeapon.TryGetComponent(out CorpseGraphicsHandler corpseGraphicsHandler) &&
            !corpseGraphicsHandler.Looted)
            {
                character.Actions.Loot();
                AllActionsDone = true;
                return;
            }


            #region Damagable stuff like cacti

            if (character.Stats.CurrentWeapon.GetComponent<Damagable>() != null)
            {
                // After this, damagableHold is the held object's Damagable.
                if (damagableHold == null || damagableHold != character.Stats.CurrentWeapon.GetComponent<Damagable>())
                {
                    damagableHold = character.Stats.CurrentWeapon.GetComponent<Damagable>();
                }
            }
            else
            {
                damagableHold = null;
            }
            #endregion

            #region DropItems like barrels or bosses or chests

            //Bosses can have drop items

            if (character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>() != null)
            {
                // After this, dropItemHold is the first DropItem under the held object.
                if (dropItemHold == null || dropItemHold != character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>())
                {
                    dropItemHold = character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>();
                }
            }
            else
            {
                if (character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>() == null)
                {
                    dropItemHold = null;
                }
            }
            #endregion


            // Looting by use needs either no drop item, where only the sack and NPC cases below
            // can pass, or one marked LootWithUse that isn't looted yet.
            if (dropItemHold == null || (dropItemHold.LootWithUse && !dropItemHold.Looted))
            {
                // The alternatives are: an interactable drop item that isn't destroyable and isn't
                // on an enemy; a destroyable one at zero health or LootWhenAlive; an enemy drop
                // item when the enemy is dead or LootWhenAlive; a lootable hand sack outside
                // combat; an NPC that is alive or a rando companion. Example: an unlooted
                // LootWithUse drop item whose Damagable has Health 0 passes the second
                // alternative.
                if ((damagableHold == null && dropItemHold != null && !dropItemHold.Looted && dropItemHold.Lootable &&
character.Stats.CurrentWeaponType != WeaponType.Enemy) //Item is not destroyable but is interactable
||
(damagableHold != null && dropItemHold != null && (damagableHold.Health <= 0 || dropItemHold.LootWhenAlive) && !dropItemHold.Looted) // Looting forcefully
||
(dropItemHold != null && character.Stats.CurrentWeaponType == WeaponType.Enemy && (character.Stats.CurrentWeapon.GetComponent<Character>().Stats.Health <= 0 || dropItemHold.LootWhenAlive) && !dropItemHold.Looted) || //Dropitem is pinata
(CombatManager.InCombat == false && character.Stats.CurrentWeaponType == WeaponType.Gold && IsGoldsackInHandLootable()) || //Getting Goldsackdrops outside combat
(character.Stats.CurrentWeaponType == WeaponType.NPC && character.Stats.CurrentWeapon.TryGetComponent<Character>(out var npcCharacter) && (npcCharacter.Stats.Health > 0 || npcCharacter.Stats.IsRandoCompanion)) //NPCHugs
)
                {
                    character.Actions.Loot();
                    AllActionsDone = true;
                    return;
                }
            }
        }
    // Reached by falling through from the checks above or by either goto.
    Equipped:

        //Checks if the Player uses a weapon and has a special attack
        if (character.Stats.CurrentWeaponType != WeaponType.None)
        {
            // Unity's object-to-bool check on specialItem is false for a missing component, so
            // only a present special item gets Use.
            var specialItem = character.Stats.CurrentWeapon.GetComponentInChildren<SpecialItem>();
            if (specialItem && specialItem.Use(character))
            {
                AllActionsDone = true;
                return;
            }
        }

        #region NormalItemPickUp
        // A plain grab of the marked item, only outside the blocking animations and while its
        // pickup is enabled.
        if (character.Stats.ItemToPickUp != null && !IsPlayerInAnimation() && character.Stats.ItemToPickUp.EnablePickup)
        {

            character.Actions.PickUpAnimation(character.Stats.ItemToPickUp, "Grab");
            //Always take first swap command
            if (character.Stats.WaitForSwap != null)
            {
                character.StopCoroutine(character.Stats.WaitForSwap);
                character.Stats.WaitForSwap = null;
            }
            //Make other pickup events unable until goldsack pickup is finished
            AllActionsDone = true;
            return;

        }
        #endregion
        // Reached only when no action was taken; AllActionsDone stays unchanged.
        DebugX.Log("Item could not be used");
        return;
        #endregion
    }

    /// <summary>
    /// Each state is checked with the same argument 2. Drop blocks only while a weapon is held, so
    /// an empty-handed character can act during Drop.
    /// </summary>
    private bool IsPlayerInAnimation()
    {
        return character.Components.Animator.IsAnimationState("attack", 2)     //Not while attacking
            || character.Components.Animator.IsAnimationState("Slide", 2)       //Not while sliding
            || character.Components.Animator.IsAnimationState("Grab", 2)        //Not while grabbing
            || character.Components.Animator.IsAnimationState("Swap", 2)        //Not while swapping
            //Can drop again while in dodge
            || (character.Components.Animator.IsAnimationState("Drop", 2)       //Not while dropping and having a weapon
            && character.Stats.CurrentWeaponType != WeaponType.None);
    }
}
