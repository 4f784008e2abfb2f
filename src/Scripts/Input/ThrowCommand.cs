/*
 * Handles the throw key. With a weapon, it starts the throw animation and, once the attack state
 * is 20% through, unequips the weapon and later plays the swap-items animation. If the Throw flag
 * is already set and a second-hand item exists, it swaps that item in and replays the throw. The
 * pending swap coroutine is kept in Stats.WaitForSwap so a second press can cancel it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using static LuckyTower.LocaDatabase;
using LuckyTower.Items;


/// <summary>
/// to Throw
/// </summary>
public class ThrowCommand : Command
{
    private Character m_character;

    public ThrowCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;
    }

    public override void GetKeyDown()
    {
        // Proceeds only with a weapon, or with the Throw flag set and a second-hand item.
        if (m_character.Stats.CurrentWeaponType == WeaponType.None && (!m_character.Components.Animator.GetAnimationBool("Throw") || m_character.Stats.ItemInSecondHand == null))
        {
            return;
        }

        // Wanst's one-handed weapon is flagged so its next hit does no damage.
        if(m_character.CharacterName == Characters.Wanst && m_character.Stats.CurrentWeaponType != WeaponType.None && !m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().TwoHanded)
        {
            m_character.Stats.CurrentWeapon.DontDoDamageNextHit = true;
        }

        if (m_character.Components.Animator.GetAnimationBool("Throw") && m_character.Stats.ItemInSecondHand != null)
        {
            // Cancels the pending post-attack swap so it cannot run after this manual swap.
            if(m_character.Stats.WaitForSwap != null)
            {
                m_character.StopCoroutine(m_character.Stats.WaitForSwap);
                m_character.Stats.WaitForSwap = null;
            }
            m_character.Actions.SwapItemsInHand(false);
            m_character.Components.Animator.PlayAnimationState("Throw", 2);
        }
        else
        {
            m_character.Components.Animator.SetAnimatorParameter("Throw", true);
            m_character.StartCoroutine(WaitForAnimationStart());
        }

        AllActionsDone = true;
    }

    IEnumerator WaitForAnimationStart()
    {
        yield return new WaitUntil(() => m_character.Components.Animator.IsAnimationState("attack", 2) && m_character.Components.Animator.GetAnimationStateProgress("attack", 2) > 0.2f);

        m_character.Actions.ThrowItem = true;

        if(m_character.Stats.CurrentWeapon.GetComponent<BreakFromFall>())
        {
            m_character.Stats.CurrentWeapon.GetComponent<BreakFromFall>().Thrown = true;
        }

        m_character.Actions.EquipWeapon(null, false, true);
        m_character.Stats.CurrentWeapon.DontDoDamageNextHit = true;

        // The handle is stored so a new press can stop the coroutine before it fires.
        m_character.Stats.WaitForSwap = m_character.StartCoroutine(WaitForAttack());
    }

    IEnumerator WaitForAttack()
    {
        // Once the attack state ends on layer 2, the second-hand item is swapped in.
        yield return new WaitUntil(() => !m_character.Components.Animator.IsAnimationState("attack", 2));

        m_character.Actions.SwapItemsAnimation();
        m_character.Stats.WaitForSwap = null;
    }
}
