/*
 * Key command that plays the hand-swap animation when the character holds a weapon or has an item
 * in its second hand.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

public class SwapHandCommand : Command
{
    private Character m_character;

    public SwapHandCommand(Character character, int key, int modifierId = -1) : base (key, modifierId)
    {
        m_character = character;
    }

    public override void GetKeyDown()
    {
        if(m_character.Stats.CurrentWeaponType != WeaponType.None || m_character.Stats.ItemInSecondHand != null)
        {
            // Marked done only when the call reports success.
            if (m_character.Actions.SwapItemsAnimation())
            {
                AllActionsDone = true;
            }
        }
    }
}
