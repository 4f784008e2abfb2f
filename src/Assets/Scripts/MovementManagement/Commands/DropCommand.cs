/*
 * Turns one input key into two behaviours: a press drops whatever is held in either hand, while a
 * hold with both hands empty removes worn gear. GetKeyDown chooses the mode. With a weapon or
 * second-hand item it runs HandleDrop at once; otherwise it sets m_unequipping. GetKey then runs
 * each frame while the key is held, adds Time.deltaTime to m_holdCounter and shows the indicator
 * for the piece that will come off. When the hold time is reached, HandleUnequip removes one
 * piece, and GetKeyUp clears the flag, counter and indicators. Each path that completes an action
 * sets AllActionsDone.
 */
using System.Collections;
using LuckyTower;
using UnityEngine;

public class DropCommand : Command
{
    private LuckyTower.CharacterSystem.Character character;
    /// <summary>
    /// timeToUnequip is the number of seconds the key must be held before HandleUnequip runs; key
    /// and modifierId go unchanged to the base command.
    /// </summary>
    public DropCommand(LuckyTower.CharacterSystem.Character character, float timeToUnequip, int key, int modifierId = -1) : base(key, modifierId)
    {
        this.character = character;
        this.m_holdTimeToUnequip = timeToUnequip;
    }

    /// <summary>
    /// Compared against m_holdCounter, which grows by Time.deltaTime on each GetKey call;
    /// m_unequipping is true only between an empty-handed key-down and either completion or key-up.
    /// </summary>
    float m_holdTimeToUnequip;
    bool m_unequipping;
    float m_holdCounter;


    public override void GetKeyDown()
    {
        // A held weapon or any second-hand item makes this press a drop; hold-to-unequip starts
        // only when both hands are empty, so gear can't be stripped while something is carried.
        if (character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.None || character.Stats.ItemInSecondHand != null)
        {
            HandleDrop();
        }
        else
        {
            m_unequipping = true;
        }
    }

    public override void GetKey()
    {
        // Monkey characters never unequip: GetKeyDown still sets the flag for them, but the hold
        // is ignored here.
        if (!m_unequipping || character.CharacterName == LuckyTower.LocaDatabase.Characters.Monkey)
        {
            return;
        }

        // Example: with a hold time of 1 second at 60 frames per second, about 60 GetKey calls
        // pass before this branch runs. It runs once, because the flag is cleared, so further
        // holding does nothing until the key is released and pressed again.
        if (m_holdCounter >= m_holdTimeToUnequip)
        {
            HandleUnequip();
            character.Components.UnequipBodyIndicator.Active = false;
            character.Components.UnequipHelmetIndicator.Active = false;
            character.Components.UnequipGoldIndicator.Active = false;
            m_unequipping = false;
        }
        else
        {
            m_holdCounter += Time.deltaTime;
            // The indicator is chosen in the same priority as HandleUnequip (helmet, then gold
            // sack, then armour), so the indicator shown matches the piece that will be removed.
            if (character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem)
            {
                if (!character.Components.UnequipHelmetIndicator.Active)
                {
                    character.Components.UnequipHelmetIndicator.Active = true;

                    return;
                }
            }
            else if (character.Stats.CurrentGoldSack != null)
            {
                if (!character.Components.UnequipGoldIndicator.Active)
                {
                    character.Components.UnequipGoldIndicator.Active = true;
                    return;
                }
            }
            else
            {
                if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem)
                {
                    if (!character.Components.UnequipBodyIndicator.Active)
                    {
                        character.Components.UnequipBodyIndicator.Active = true;
                    }
                }
            }
        }
    }

    public override void GetKeyUp()
    {
        m_unequipping = false;
        // Indicators are reset on release for every character except Monkey and Monster, while the
        // counter is always reset so the next hold starts from zero.
        if (character.CharacterName != LuckyTower.LocaDatabase.Characters.Monkey && character.CharacterName != LuckyTower.LocaDatabase.Characters.Monster)
        {
            character.Components.UnequipBodyIndicator.Active = false;
            character.Components.UnequipHelmetIndicator.Active = false;
            character.Components.UnequipGoldIndicator.Active = false;
        }
        m_holdCounter = 0;
    }

    private void HandleDrop()
    {
        // While a Grab or Drop animation state is active (checked with index 2), only the
        // second-hand item can be dropped; with none, the attempt is logged and nothing changes.
        // The reference is nulled only after DropItem has received it.
        if (character.Components.Animator.IsAnimationState("Grab", 2) ||
            character.Components.Animator.IsAnimationState("Drop", 2))
        {
            if (character.Stats.ItemInSecondHand != null)
            {
                character.Stats.RemoveMultiplier(character.Stats.ItemInSecondHand.gameObject);
                character.Components.Animator.SwitchBackItem("Nothing");
                character.Components.GetBackArmHand(null);
                character.Actions.DropItem(character.Stats.ItemInSecondHand);

                character.Stats.ItemInSecondHand = null;
                AllActionsDone = true;
            }
            else
            {
                Debug.Log("Attempt to drop denied");
            }
        }
        else
        {
            // During the coin-use phase, a pending sack whose weapon differs from the current
            // weapon releases the current weapon via EquipWeapon(null, false). Otherwise only a
            // second-hand item is dropped, and with neither, AllActionsDone stays unset.
            if (character.Components.Animator.GetAnimationBool("UseCoinPhase"))
            {
                if (character.Actions.SackToEquip != null && character.Actions.SackToEquip.ItemWeapon != character.Stats.CurrentWeapon)
                {
                    character.Actions.EquipWeapon(null, false);
                    AllActionsDone = true;
                }
                else
                {
                    if (character.Stats.ItemInSecondHand != null)
                    {
                        character.Actions.DropItemInBackHand(true);

                        AllActionsDone = true;
                    }
                }
            }
            else
            {

                // Main hand empty but back hand full: the back item is recorded as
                // LastDroppedItem, marked not thrown if it is a PuzzlePotion, swapped into the
                // main hand and then dropped through EquipWeapon(null, true).
                if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None && character.Stats.ItemInSecondHand != null)
                {
                    character.Stats.LastDroppedItem = character.Stats.ItemInSecondHand;
                    LuckyTower.Potions.PuzzlePotion potion = character.Stats.ItemInSecondHand.GetComponent<LuckyTower.Potions.PuzzlePotion>();
                    if (potion != null)
                    {
                        potion.BreakFromFall.Thrown = false;
                    }
                    character.Actions.AddRandomDropVector = false;
                    character.Actions.ThrowItem = false;
                    character.Components.Animator.SetAnimatorParameter("DropType", 0f);
                    if (CheckForGoldSack())
                    {
                        character.Components.Animator.SetAnimatorParameter("DropType", 2f);
                    }
                    character.Actions.SwapItemsInHand(false);
                    character.Actions.EquipWeapon(null, true);
                    AllActionsDone = true;
                }
                else
                {

                    character.Stats.LastDroppedItem = character.Stats.CurrentWeapon.GetComponent<LuckyTower.PickupItem>();
                    LuckyTower.Potions.PuzzlePotion potion = character.Stats.CurrentWeapon.GetComponent<LuckyTower.Potions.PuzzlePotion>();

                    if (potion != null)
                    {
                        // The potion's BreakFromFall.Thrown flag is set only when the attack state
                        // is active on index 2, so dropping it mid-attack counts as a throw.
                        if (character.Components.Animator.IsAnimationState("attack", 2))
                        {
                            potion.BreakFromFall.Thrown = true;
                        }
                        else
                        {
                            potion.BreakFromFall.Thrown = false;
                        }
                    }

                    character.Actions.AddRandomDropVector = false;
                    character.Actions.ThrowItem = false;
                    // DropType is reset to 0 before the Coin tag check, so a value of 2 left by an
                    // earlier gold drop doesn't carry over.
                    character.Components.Animator.SetAnimatorParameter("DropType", 0f);
                    if (CheckForGoldSack())
                    {
                        character.Components.Animator.SetAnimatorParameter("DropType", 2f);
                    }
                    character.Actions.EquipWeapon(null, true);
                    // If the back hand still holds something, WaitForDrop is started on the
                    // character and stored in WaitForSwap, and AllActionsDone stays false; the
                    // command counts as done here only when no back-hand item remains.
                    if (character.Stats.ItemInSecondHand != null)
                    {
                        character.Stats.WaitForSwap = character.StartCoroutine(WaitForDrop());
                    }

                    if (character.Stats.ItemInSecondHand == null)
                    {
                        AllActionsDone = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes one piece per call, in priority helmet, gold sack, armour, and records
    /// LastDroppedItem from that piece's pickup component before unequipping it. With only nude
    /// items and no sack, nothing happens and AllActionsDone stays unset.
    /// </summary>
    private void HandleUnequip()
    {
        character.Actions.AddRandomDropVector = false;
        if (character.Stats.CurrentHelmet != character.Stats.NudeHelmetItem)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentHelmet.HelmetObject.GetComponent<LuckyTower.PickupItem>();
            character.Actions.UnequipHelmet();

            AllActionsDone = true;
        }
        else if (character.Stats.CurrentGoldSack != null)
        {
            character.Stats.LastDroppedItem = character.Stats.CurrentGoldSack.GetComponent<LuckyTower.PickupItem>();
            character.Actions.UnequipGoldSack();
            // When the main hand is empty, the sack just taken off is picked up again as
            // LastDroppedItem, so it moves from worn to held.
            if (character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.None)
            {
                character.Actions.PickUp(character.Stats.LastDroppedItem);
            }

            AllActionsDone = true;
        }
        else
        {
            if (character.Stats.CurrentArmor != character.Stats.NudeArmorItem)
            {
                character.Stats.LastDroppedItem = character.Stats.CurrentArmor.ArmorObject.GetComponent<LuckyTower.PickupItem>();
                character.Actions.UnequipArmor();

                AllActionsDone = true;
            }
        }
    }

    /// <summary>
    /// Waits until the animator's Drop bool turns false, then swaps the back item forward and
    /// clears WaitForSwap; EnterDoorCommand checks that field to force the swap itself when a door
    /// is entered mid-drop.
    /// </summary>
    private IEnumerator WaitForDrop()
    {
        yield return new WaitUntil(() => (!character.Components.Animator.GetAnimationBool("Drop")));

        character.Actions.SwapItemsAnimation();

        character.Stats.WaitForSwap = null;

    }

    /// <summary>
    /// True only when the held weapon's tag is exactly "Coin"; the drop code turns this into
    /// DropType 2.
    /// </summary>
    private bool CheckForGoldSack()
    {
        if (character.Stats.CurrentWeapon.tag == "Coin")
        {
            return true;
        }
        return false;
    }
}
