/*
 * Handles one input key for picking up, dropping and unequipping items. A press (GetKeyDown)
 * chooses between a special pickup, picking up the item in range, dropping the held or back-hand
 * item, arming a hold-to-unequip, or playing a decoration one-liner. While the key is held, GetKey
 * adds Time.deltaTime to m_holdCounter; once it reaches the configured hold time, it strips one
 * equipped piece and restarts the count if more remain. GetKeyUp disarms and resets. The hold path
 * only runs after a press has set m_unequipping, and branches that complete an action set
 * AllActionsDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using LuckyTower;
using LuckyTower.Items;

public class PickUpCommand : Command
{
    /// <summary>
    /// Builds one reusable contact filter, limited to the character's pickup layer and including
    /// triggers, which GetKeyDown and CheckForChest pass to their overlap queries; key and
    /// modifierId go to the base Command.
    /// </summary>
    public PickUpCommand(LuckyTower.CharacterSystem.Character character, float timeToUnequip, int key, int modifierId = -1) : base(key, modifierId)
    {
        this.character = character;
        m_holdTimeToUnequip = timeToUnequip;
        filter = new ContactFilter2D();
        filter.useLayerMask = true;
        filter.useTriggers = true;
        filter.SetLayerMask(character.Components.PickUpLayer);
    }

    public override void GetKeyDown()
    {
        // When DialogueRework is off, every press restarts the dialogue idle routine first,
        // whichever branch follows.
        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        // EquipOther is cleared on every press before any branch runs.
        character.Actions.EquipOther = false;

        // Special pickups are only checked while nothing is already targeted as ItemToPickUp, and
        // only the first overlap result is examined.
        if (character.Components.PickupRange != null && character.Stats.ItemToPickUp == null)
        {
            character.Components.PickupRange.OverlapCollider(filter, results);

            if (results.Count > 0)
            {
                if (results[0].GetComponent<PickupItem>() != null || results[0].GetComponent<ISpecialPickup>() != null)
                {
                    ISpecialPickup pickupComp = results[0].GetComponentInChildren<ISpecialPickup>();

                    // A true result from Pickup() consumes the press. If it returns false, or the
                    // first hit has a PickupItem but no ISpecialPickup in its children, the normal
                    // pickup and drop logic below still runs.
                    if (pickupComp != null && pickupComp.Pickup())
                    {
                        return;
                    }
                }
            }
        }

        // The Monkey uses a simpler rule set: with empty hands it picks up an enabled item,
        // otherwise it drops what it holds. It never arms the hold-to-unequip, which is why
        // GetKeyUp skips the indicators for it.
        if (character.CharacterName == LuckyTower.LocaDatabase.Characters.Monkey)
        {
            if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None && character.Stats.ItemToPickUp != null && character.Stats.ItemToPickUp.EnablePickup)
            {
                HandlePickup();
            }
            else if (character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.None)
            {
                HandleDrop();
            }
        }
        else
        {
            // Requires empty hands, no melee, slide or drop animation running, and either an
            // enabled item in range or an equipped gold sack.
            if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None && character.Components.Animator.GetAnimationBool("MeleeAttack") == false && character.Components.Animator.GetAnimationBool("Sliding") == false && character.Components.Animator.GetAnimationBool("Drop") == false && ((character.Stats.ItemToPickUp != null && character.Stats.ItemToPickUp.EnablePickup) || character.Stats.CurrentGoldSack != null))
            {
                // An item in range takes precedence over unequipping the gold sack.
                if (character.Stats.ItemToPickUp != null && character.Stats.ItemToPickUp.EnablePickup)
                {
                    HandlePickup();
                }
                else if (character.Stats.CurrentGoldSack != null && character.Components.Animator.GetAnimationBool("Swapping") == false && character.Stats.WaitForSwap == null)
                {
                    // Unequipping the sack is only armed when no swap animation is playing and no
                    // WaitForSwap coroutine is pending; the actual removal happens in GetKey after
                    // the hold time.
                    m_unequipping = true;
                }
                else if (character.Stats.ItemInSecondHand != null)
                {
                    // Reached when a sack is equipped but a swap is still pending, in which case a
                    // back-hand item is dropped instead.
                    HandleDrop();
                }
            }
            else if (character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.None && character.Stats.ItemToPickUp != null && character.Stats.ItemToPickUp.EnablePickup && character.Stats.ItemInSecondHand == null)
            {
                // Because && binds tighter than ||, this drops when the coin phase is running with
                // a sack to equip that differs from the current weapon, or whenever layer 2 is in
                // an attack state. Otherwise the item in range is picked up.
                if (character.Components.Animator.GetAnimationBool("UseCoinPhase") && character.Actions.SackToEquip != null && character.Stats.CurrentWeapon != character.Actions.SackToEquip.ItemWeapon || character.Components.Animator.IsAnimationState("attack", 2))
                {
                    HandleDrop();
                }
                else
                {
                    HandlePickup();
                }
            }
            else if (character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.None || character.Stats.ItemInSecondHand != null)
            {
                // Reached when something is held and the previous branch did not apply, for
                // example when a back-hand item is held. An enabled item in range is still picked
                // up unless a melee attack or coin phase is running; otherwise the press drops.
                if (character.Stats.ItemToPickUp != null && character.Stats.ItemToPickUp.EnablePickup && character.Components.Animator.GetAnimationBool("MeleeAttack") == false && character.Components.Animator.GetAnimationBool("UseCoinPhase") == false)
                {
                    HandlePickup();
                }
                else
                {
                    HandleDrop();
                }
            }
            else
            {
                // Hands are empty and nothing can be picked up. Wearing any non-default armor or
                // helmet, or a gold sack, arms the hold-to-unequip; otherwise, outside a melee
                // attack, touching a decoration triggers a one-liner.
                if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem || character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem || character.Stats.CurrentGoldSack != null)
                {
                    m_unequipping = true;
                }
                else if (character.Components.Animator.GetAnimationBool("MeleeAttack") == false)
                {
                    // A separate list and filter are built because this query uses the character's
                    // body collider and the decoration layer, not the pickup range and the shared
                    // filter.
                    List<Collider2D> tempResults = new List<Collider2D>();
                    ContactFilter2D tempFilter = new ContactFilter2D()
                    {
                        useLayerMask = true,
                        useTriggers = true,
                        layerMask = character.Components.DecorationLayer
                    };
                    if (character.Components.Collider.OverlapCollider(tempFilter, tempResults) > 0)
                    {
                        // Only the first overlapping decoration is passed to the one-liner.
                        character.Components.DialogueManager.PlayActionOneliner(LuckyTower.LocaDatabase.ActionType.Decoration, tempResults[0].gameObject,-1,null,false,false,false,null);
                    }
                }
            }
        }
    }

    public override void GetKey()
    {
        // Does nothing unless the last press armed unequipping.
        if (m_unequipping != true)
        {
            return;
        }
        // For example, with timeToUnequip 0.5 at 60 frames per second, about 30 held frames pass
        // before the first piece comes off.
        if (m_holdCounter >= m_holdTimeToUnequip)
        {
            // Indicators are hidden after each removal so the next hold cycle can show the
            // indicator for whichever piece is next.
            HandleUnequip();
            character.Components.UnequipBodyIndicator.Active = false;
            character.Components.UnequipHelmetIndicator.Active = false;
            if (character.Components.UnequipGoldIndicator != null)
            {
                character.Components.UnequipGoldIndicator.Active = false;
            }
            // If anything removable remains, the counter restarts so continued holding removes the
            // next piece after another full hold time; otherwise unequipping ends until the next
            // press.
            if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem || character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem || character.Stats.CurrentGoldSack != null)
            {
                m_holdCounter = 0;
            }
            else
            {
                m_unequipping = false;
            }
        }
        else
        {
            // The indicator chosen follows HandleUnequip's priority order (Prio helmet, Prio
            // armor, gold sack, any non-default helmet, then non-default armor), so the lit
            // indicator matches the piece that will be removed.
            m_holdCounter += Time.deltaTime;
            if (character.Stats.CurrentHelmet.Prio)
            {
                if (character.Components.UnequipHelmetIndicator.Active == false)
                {
                    character.Components.UnequipHelmetIndicator.Active = true;
                }
            }
            else if (character.Stats.CurrentArmor.Prio)
            {
                if (character.Components.UnequipBodyIndicator.Active == false)
                {
                    character.Components.UnequipBodyIndicator.Active = true;
                }
            }
            else if (character.Stats.CurrentGoldSack != null)
            {
                if (character.Components.UnequipGoldIndicator.Active == false)
                {
                    character.Components.UnequipGoldIndicator.Active = true;
                }
            }
            else if (character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem)
            {
                if (character.Components.UnequipHelmetIndicator.Active == false)
                {
                    character.Components.UnequipHelmetIndicator.Active = true;
                }
            }
            else if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem)
            {
                if (character.Components.UnequipBodyIndicator.Active == false)
                {
                    character.Components.UnequipBodyIndicator.Active = true;
                }
            }
        }
    }

    public override void GetKeyUp()
    {
        // Releasing always disarms and zeroes the counter, so a partial hold never carries over
        // into the next press.
        m_unequipping = false;

        // Only non-Monkey characters hide their indicators, matching the Monkey never arming the
        // hold in GetKeyDown.
        if (character.CharacterName != LuckyTower.LocaDatabase.Characters.Monkey)
        {
            character.Components.UnequipBodyIndicator.Active = false;
            character.Components.UnequipHelmetIndicator.Active = false;
            if (character.Components.UnequipGoldIndicator != null)
            {
                character.Components.UnequipGoldIndicator.Active = false;
            }
        }

        m_holdCounter = 0;
    }

    /// <summary>
    /// Starts the Grab animation for the targeted item and stops any pending WaitForSwap coroutine,
    /// clearing the reference so later checks see no swap pending.
    /// </summary>
    private void HandlePickup()
    {
        character.Actions.PickUpAnimation(character.Stats.ItemToPickUp, "Grab");
        if (character.Stats.WaitForSwap != null)
        {
            character.StopCoroutine(character.Stats.WaitForSwap);
            character.Stats.WaitForSwap = null;
        }
        AllActionsDone = true;
    }

    /// <summary>
    /// Releases what is held, checking cases in order. During a Grab or Drop state on animator
    /// layer 2, only a back-hand item may drop. During the coin phase, a differing sack-to-equip is
    /// abandoned by equipping nothing, or else the back-hand item drops. With an empty main hand,
    /// the back-hand item is dropped through a swap. Otherwise the main weapon is dropped or
    /// thrown.
    /// </summary>
    private void HandleDrop()
    {
        if (character.Components.Animator.IsAnimationState("Grab", 2) || character.Components.Animator.IsAnimationState("Drop", 2))
        {
            if (character.Stats.ItemInSecondHand != null)
            {
                character.Actions.DropItemInBackHand(true);
                AllActionsDone = true;
            }
            else
            {
                // Nothing is in the back hand during Grab or Drop, so the press is only logged and
                // AllActionsDone is left unchanged.
                DebugX.Log(Time.frameCount + ": Attempt to drop denied", Color.white, DebugX.Team.Braretra);
            }
        }
        else if (character.Components.Animator.GetAnimationBool("UseCoinPhase") == true)
        {
            if (character.Actions.SackToEquip != null && character.Actions.SackToEquip.ItemWeapon != character.Stats.CurrentWeapon)
            {
                character.Actions.EquipWeapon(null, false, true);
                AllActionsDone = true;
            }
            else if (character.Stats.ItemInSecondHand != null)
            {
                character.Actions.DropItemInBackHand(true);
                AllActionsDone = true;
            }
        }
        else if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None && character.Stats.ItemInSecondHand != null)
        {
            // Recorded first so that the drop-force flag and the BreakFromFall setup below read
            // from the back-hand item.
            character.Stats.LastDroppedItem = character.Stats.ItemInSecondHand;
            BreakFromFall breakFromFall = character.Stats.ItemInSecondHand.GetComponent<BreakFromFall>();
            // A BreakFromFall item released while airborne is marked as Thrown.
            if (breakFromFall != null && character.Utilities.IsGrounded() != true)
            {
                breakFromFall.Thrown = true;
            }
            character.Actions.AddRandomDropVector = character.Stats.LastDroppedItem.AddForceOnDrop;
            character.Actions.ThrowItem = false;
            // DropType is reset to 0 and raised to 2 only when the current weapon is tagged Coin,
            // so a value left from an earlier drop never persists.
            character.Components.Animator.SetAnimatorParameter("DropType", 0f);
            if (CheckForGoldSack() == true)
            {
                character.Components.Animator.SetAnimatorParameter("DropType", 2f);
            }
            if (character.Stats.WaitForSwap != null)
            {
                character.Components.Animator.StopCoroutine(character.Stats.WaitForSwap);
                character.Stats.WaitForSwap = null;
            }
            // SwapItemsInHand runs before EquipWeapon(null, true, true), which is the same call
            // the main-hand branch uses to drop a weapon.
            character.Actions.SwapItemsInHand(false);
            character.Actions.EquipWeapon(null, true, true);
            AllActionsDone = true;
        }
        else
        {
            // For a main-hand drop, the weapon's PickupItem becomes LastDroppedItem. A
            // BreakFromFall on it is set to Thrown during a layer-2 attack or while airborne, and
            // explicitly reset to false otherwise, so an earlier Thrown flag never carries over.
            character.Stats.LastDroppedItem = character.Stats.CurrentWeapon.GetComponent<PickupItem>();

            BreakFromFall breakFromFall = character.Stats.CurrentWeapon.GetComponent<BreakFromFall>();
            if (breakFromFall != null)
            {
                if (character.Components.Animator.IsAnimationState("attack", 2) == true || character.Utilities.IsGrounded() != true)
                {
                    breakFromFall.Thrown = true;
                }
                else
                {
                    breakFromFall.Thrown = false;
                }
            }

            character.Actions.AddRandomDropVector = character.Stats.LastDroppedItem.AddForceOnDrop;
            character.Actions.ThrowItem = false;
            if (character.Components.Animator.IsAnimationState("attack", 2))
            {
                // Within the first 40% of the attack clip the weapon is thrown through the Throw
                // parameter instead of being dropped; for example, at normalizedTime 0.25 it is
                // thrown, while at 0.6 it drops with the usual DropType setup.
                if (character.Components.Animator.AnimatorComponent.GetCurrentAnimatorStateInfo(2).normalizedTime < 0.4f)
                {
                    character.Components.Animator.SetAnimatorParameter("Throw", true);
                }
                else
                {
                    character.Components.Animator.SetAnimatorParameter("DropType", 0f);
                    if (CheckForGoldSack() == true)
                    {
                        character.Components.Animator.SetAnimatorParameter("DropType", 2f);
                    }
                    character.Actions.EquipWeapon(null, true, true);
                }
            }
            else
            {
                character.Components.Animator.SetAnimatorParameter("DropType", 0f);
                if (CheckForGoldSack() == true)
                {
                    character.Components.Animator.SetAnimatorParameter("DropType", 2f);
                }
                character.Actions.EquipWeapon(null, true, true);
            }
            // While a back-hand item remains, AllActionsDone is left unset.
            if (character.Stats.ItemInSecondHand == null)
            {
                AllActionsDone = true;
            }
        }
    }

    /// <summary>
    /// Waits until the Drop animation bool clears, then starts the swap animation.
    /// </summary>
    private IEnumerator WaitForDrop()
    {
        yield return new WaitUntil(() => character.Components.Animator.GetAnimationBool("Drop") == false);
        character.Actions.SwapItemsAnimation();
    }

    /// <summary>
    /// Waits until animator layer 2 leaves the attack state, then starts the swap animation.
    /// </summary>
    private IEnumerator WaitForAttack()
    {
        yield return new WaitUntil(() => character.Components.Animator.IsAnimationState("attack", 2) == false);
        character.Actions.SwapItemsAnimation();
    }

    /// <summary>
    /// Removes exactly one piece per call, in the same priority order GetKey uses for its
    /// indicators, records that piece as LastDroppedItem, and enables the random drop force.
    /// </summary>
    private void HandleUnequip()
    {
        character.Actions.AddRandomDropVector = true;
        if (character.Stats.CurrentHelmet.Prio)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentHelmet.HelmetObject.GetComponent<PickupItem>();
            character.Actions.UnequipHelmet();
            AllActionsDone = true;
        }
        else if (character.Stats.CurrentArmor.Prio)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentArmor.ArmorObject.GetComponent<PickupItem>();
            character.Actions.UnequipArmor();
            AllActionsDone = true;
        }
        else if (character.Stats.CurrentGoldSack != null)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentGoldSack.GetComponent<PickupItem>();
            character.Actions.UnequipGoldSack();
            // With empty hands, the removed sack is immediately picked up again as a held item,
            // with DroppedByPlayer cleared first.
            if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None)
            {
                character.Stats.LastDroppedItem.DroppedByPlayer = false;
                character.Actions.PickUp(character.Stats.LastDroppedItem,false,true);
            }
            AllActionsDone = true;
        }
        else if (character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentHelmet.HelmetObject.GetComponent<PickupItem>();
            character.Actions.UnequipHelmet();
            AllActionsDone = true;
        }
        else if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentArmor.ArmorObject.GetComponent<PickupItem>();
            character.Actions.UnequipArmor();
            AllActionsDone = true;
        }
    }

    /// <summary>
    /// Reuses the shared filter and results list against the body collider. Returns true at the
    /// first overlap whose attached rigidbody has an active FillChest among its children, and false
    /// when nothing overlaps or no chest is found.
    /// </summary>
    private bool CheckForChest()
    {
        if (character.Components.Collider.OverlapCollider(filter, results) > 0)
        {
            FillChest chest = null;
            foreach (Collider2D result in results)
            {
                if (result.attachedRigidbody != null && result.attachedRigidbody.GetComponentInChildren<FillChest>(false) != null)
                {
                    chest = result.attachedRigidbody.GetComponentInChildren<FillChest>();
                    break;
                }
            }
            if (chest != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the current weapon's GameObject carries the Coin tag; callers use
    /// this to select DropType 2.
    /// </summary>
    private bool CheckForGoldSack()
    {
        if (character.Stats.CurrentWeapon.tag == "Coin")
        {
            return true;
        }
        return false;
    }

    private LuckyTower.CharacterSystem.Character character;
    private float m_holdTimeToUnequip;
    /// <summary>
    /// Built once in the constructor and shared by the pickup-range and chest overlap queries.
    /// </summary>
    private ContactFilter2D filter;
    private PickupItem item;
    /// <summary>
    /// Set by GetKeyDown and read by GetKey; GetKeyUp and the end of a full unequip clear it.
    /// </summary>
    private bool m_unequipping;
    /// <summary>
    /// Seconds the key has been held in the current cycle, compared against m_holdTimeToUnequip.
    /// </summary>
    private float m_holdCounter;
    /// <summary>
    /// Reused by every overlap query in this class instead of allocating a new list each time.
    /// </summary>
    private List<Collider2D> results = new List<Collider2D>();
}
