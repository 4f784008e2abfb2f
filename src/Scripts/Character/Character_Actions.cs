/*
 * Drives a character's movement and combat actions through its shared Stats, Components and
 * coroutines: scripted jumps to one or more points, holding a jump in the air, dropping gold,
 * melee attacks chosen by character type, and ranged throws. Most results come from setting
 * animator parameters and weapon state rather than from direct motion. Attack and RangeAttack both
 * create a hidden copy of a random throwable when the character has no weapon and equip it. Attack
 * marks the weapon as started at the end, and that state gates the next call. Coroutine handles
 * are kept in fields so a later call can stop or skip a routine that is still running.
 */
using UnityEngine;
using Rewired;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.Potions;
using LuckyTower.UI;
using LuckyTower.Utilities;
using System;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterAction 
    {
        /// <summary>
        /// Applies a jump force to reach the specified target position.
        /// </summary>
        /// <param name="target">The target position to jump to</param>
        /// <param name="angle">The angle in degrees for the jump trajectory (default: 60f)</param>
        /// <param name="setAnimator">Whether to set animator parameters for jumping (default: true)</param>
        public void JumpToPoint(Vector2 target, float angle = 60f, bool setAnimator = true)
        {
            // Target and angle go onto the shared stats before anything is cancelled or started,
            // so they always describe the newest jump, even when an earlier jump routine is
            // stopped below.
            m_character.Stats.JumpToTarget = target;
            m_character.Stats.JumpToAngle = angle;
            
            // Stop any ongoing easeOutCoroutine to prevent drag reset when jumps are queued
            if (m_easeOutRoutine != null)
            {
                // The ease-out routine is cut short, so its end steps are done here by hand: drag
                // goes back to m_startDrag and movement is allowed again. Without this, a queued
                // jump would keep the drag the interrupted routine left behind.
                m_character.StopCoroutine(m_easeOutRoutine);
                m_easeOutRoutine = null;
                m_character.Components.Rigidbody.drag = m_startDrag;
                m_allowMovement = true;
            }
            
            // Input is switched off for the jump. Nothing in this method switches it back on, so
            // it stays off until other code clears it.
            m_character.Stats.JustJumped = true;
            m_character.Stats.InputAllowed = false;
            
            // Stop any previous JumpToRoutine to prevent multiple instances running simultaneously
            if (m_character.Stats.JumpToCoroutine != null)
            {
                // Only one jump routine may run per character; the handle in Stats.JumpToCoroutine
                // is how a later call finds and stops the earlier one.
                m_character.StopCoroutine(m_character.Stats.JumpToCoroutine);
            }
            
            // The start position is read before the new velocity is applied, so the routine gets
            // the point the jump really began from.
            m_character.Stats.JumpToCoroutine = m_character.StartCoroutine(
                WaitForStopAtTarget(m_character.transform.position, target)); // waits for characters to stop at assigned target
            // Velocity is assigned, not added, so any earlier momentum is thrown away and the arc
            // depends only on the current position, the target and the angle.
            m_character.Components.Rigidbody.velocity = m_character.Utilities.CheckVelocityToPosition
                (m_character.transform.position, target, angle); // calculates and applies velocity through CheckVelocityToPosition

            // Only a target strictly to the left faces the character left. For example, with the
            // character at x = 3 and the target at x = 3, it faces right.
            m_character.Stats.Direction = target.x < m_character.transform.position.x
                ? Vector2.left
                : Vector2.right; // adjust direction of character

            // Passing false leaves all animator parameters as they were.
            if (setAnimator)
            {
                m_character.Components.Animator.SetAnimatorParameter("Walking", false);
                m_character.Components.Animator.SetAnimatorParameter("Jumping", true);
                m_character.Components.Animator.SetAnimatorParameter("Idle", false);
            }

            // Listeners are notified only after velocity and facing are already set, and the
            // null-conditional call skips this when nobody is subscribed.
            OnJump?.Invoke();
        }

        /// <summary>
        /// The returned coroutine handle is not stored, so unlike JumpToPoint this sequence is not
        /// stopped by a later call here.
        /// </summary>
        public void JumpToPoints(Vector2[] targets, float angle = 60f)
        {
            m_character.StartCoroutine(
                DoConsecutiveJumps(targets, angle));
        }

        /// <summary>
        /// Does nothing while grounded. In the air, each call adds m_jumpForce with the default
        /// force mode, so the extra lift grows with the number of physics steps it is called on.
        /// </summary>
        public void ProloungeJump()
        {
            if (m_character.Utilities.IsGrounded() == false)
            {
                m_character.Components.Rigidbody.AddForce(m_jumpForce);
            }
        }
        
        /// <summary>
        /// Returns whatever the gold source reports for the request. A carried gold sack wins over
        /// a gold-type weapon, and with neither the amount comes back unchanged; for example,
        /// DropGold(5) with no sack and a sword returns 5.
        /// </summary>
        public int DropGold(int amount)
        {
            if (m_character.Stats.CurrentGoldSack != null)
            {
                int valueToDrop = m_character.Stats.CurrentGoldSack.DropCoin(amount);
                return valueToDrop;
            }

            if (m_character.Stats.CurrentWeaponType == WeaponType.Gold)
            {
                // Requires a weapon of type Gold to carry a GoldSack component.
                int valueToDrop = m_character.Stats.CurrentWeapon.GetComponent<GoldSack>().DropCoin(amount);
                return valueToDrop;
            }

            return amount;
        }

        /// <summary>
        /// Performs a melee attack with the current weapon or fallback weapon.
        /// Handles both hero and NPC characters.
        /// </summary>
        public void Attack()
        {
            // If character does not have any specified weapon, give him one.
            void InstatiateMeleeWeapon()
            {
                // Create a deep copy of the original PickupItem 
                PickupItem item = UnityEngine.Object.Instantiate(
                        WeightedElement<PickupItem>.GetRandomElement(m_character.Stats.ItemsToThrow, false));
                    
                    // Set up the copied item
                    item.SetStartsKinematic(false);
                    // The item is an Instantiate copy, so changes here never touch the entry in
                    // ItemsToThrow that it was picked from.
                    item.FirstTimeGrounded = true;
                        
                    // The weapon is equipped while the copy is still active; only afterwards is
                    // the copy hidden and its physics and collider turned off, so it exists only
                    // to supply the equipped weapon.
                    EquipWeapon(item.ItemWeapon, true, true);
                    
                    item.gameObject.SetActive(false);
                    item.Rigidbody.simulated = false;  // Disable physics
                    item.Collider.enabled = false;    // Disable collider
                    
                    // Set the target layer for the weapon colliders
                    if (m_character.Stats.Evil)
                    {
                        // Set the target layer for the potion effect
                        if (item.TryGetComponent(out PuzzlePotion potion))
                        {
                            // For evil characters the potion targets the player layer. Damage
                            // potions also get the pickup layer, unless layer 14 is already in the
                            // mask.
                            potion.TargetMask = m_character.Components.PlayerLayer;
                            if (potion.PotionStatusEffect == Status.Damage && 
                                !UtilityFunctions.LayerInMask(potion.TargetMask, 14))
                            {
                                potion.TargetMask += m_character.Components.PickUpLayer;
                            }
                        }
                        
                        // The weapon's own colliders are pointed at the player layer too, whether
                        // or not the item carries a potion.
                        item.ItemWeapon.SetTargetLayer(m_character.Components.PlayerLayer);
                    }
            }

            // Do not spawn, if its already attacking
            if (m_character.Components.Animator.GetAnimationBool("MeleeAttack"))
                return;

            // If the player is about to throw something, don't attack.
            if (!m_character.Stats.CommandPattern.CanAttack || 
                m_character.CharacterName == LocaDatabase.Characters.Monkey)  // Hardcode for Reset -> Monkey
                return;
            
            // By C# precedence this reads (fallback weapon and it is idle or stopped) or
            // Aggressive. An Aggressive character therefore passes even while its weapon is
            // mid-attack. Any other style must wait until the WeaponStart set at the end of this
            // method becomes idle or stop again.
            if (m_character.Stats.CurrentWeaponFallback() && (m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponIdle ||
                                           m_character.Stats.CurrentWeapon.WeaponState == Weapon.WeaponStates.WeaponStop) || 
                                          m_character.Stats.CombatStyle == CombatStyles.Aggressive) // Loyalty 3, Aggressive Style: players can throw consecutively, attack can never be interrupted
            {
                // Player and Enemy cases, and a Companion with disengaged combat, fall through to
                // the shared tail after this switch. A Companion in combat returns early and skips
                // it.
                switch (m_character.Stats.CharacterType)
                {
                    // Hero Attack
                    case CharacterTypes.Player:
                        // Ranged Attack
                        if (m_character.Stats.CurrentWeapon.RangedWeapon && 
                            !m_character.Components.DialogueManager.InDialogue && 
                            m_character.CharacterName == LocaDatabase.Characters.Wanst)
                        {
                            // Deactivate attack phase if the character is spamming the attack button
                            m_character.Components.Animator.DeactivateAttackPhase();
                            // This ranged path is taken only for Wanst holding a ranged weapon
                            // outside dialogue. It skips OnAttack and the AttackIndex choice, but
                            // after the break it still reaches the shared tail that sets
                            // MeleeAttack.
                            m_character.Stats.CurrentWeapon.GetComponentInChildren<RangedSpecialItem>().RangedAttack(m_character);
                        }
                        else
                        {
                            OnAttack?.Invoke();
                            m_character.Stats.CurrentWeapon.OnAttackAction?.Invoke();
                                                          
                            m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Attack, m_character.Stats.CurrentWeapon.gameObject, 30);
                         
                            m_character.Stats.CurrentWeapon.WeaponInputStart();

                            m_character.Components.Animator.SetAnimatorParameter("Drop", false);
                            if (m_character.Stats.CurrentWeaponType != WeaponType.None)
                            {
                                if (m_character.Stats.CurrentWeapon.AttackIndices.Count > 0)
                                {
                                    // With attack indices, a random listed index is used.
                                    // Otherwise the weapon uses 0 or 1, and an empty hand uses 2
                                    // or 3, each picked with about even odds from Random.value.
                                    m_character.Components.Animator.SetAnimatorParameter("AttackIndex", (float)m_character.Stats.CurrentWeapon.AttackIndices.GetRandomElement());
                                }
                                else
                                {
                                    m_character.Components.Animator.SetAnimatorParameter("AttackIndex", UnityEngine.Random.value > 0.5f ? 1f : 0f);
                                }
                            }
                            else
                            {
                                m_character.Components.Animator.SetAnimatorParameter("AttackIndex", UnityEngine.Random.value > 0.5f ? 3f : 2f);
                            }
                        }

                        break;
                    
                    // NPC Attack, if they are empowered
                    case CharacterTypes.Companion:
                    {
                        // Default Attack
                        if (m_character.Stats.DisengagedCombat == false)
                        {
                            // Both style branches end at the return below, so in-combat companions
                            // never set WeaponStart or reset the damage area through the shared
                            // tail.
                            switch (m_character.Stats.CombatStyle)
                            {
                                case CombatStyles.Aggressive:
                                    if (m_character.Stats.CurrentWeapon != null)
                                    {
                                        DebugX.LogError(m_character.Stats.CharacterName + " attacks with " + m_character.Stats.CurrentWeapon.name,
                                            Color.green, DebugX.Team.Braretra);
                                    }
                                    else
                                    {
                                        DebugX.Log(m_character.Stats.CharacterName + " attacks with nothing",
                                            Color.green, DebugX.Team.Braretra);

                                    }

                                    // With no weapon and nothing to throw, the break only leaves
                                    // the inner switch, and the method then returns without
                                    // attacking.
                                    if (m_character.Stats.CurrentWeapon == null)
                                    {
                                        if(m_character.Stats.ItemsToThrow.Count == 0)
                                            break;
                                        
                                        InstatiateMeleeWeapon();
                                    }

                                    m_character.Stats.CurrentWeapon.WeaponInputStart();
                                    
                                    // The dialogue key is built from the character name and its
                                    // current loyalty level. The lines play through the player's
                                    // dialogue manager but with this companion's audio components.
                                    string[] dialogues = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{m_character.CharacterName}_attack_{m_character.Stats.GetLoyalityLevel()}");
                                    GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_character.Components.AudioComponents, dialogues, false, false);
                                    m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", true);
                                    break;

                                // Defensive: Stays next to player, attacks if enemy targets NPC and enters attack radius - only
                                case CombatStyles.Defensive:
                                case CombatStyles.Passive:
                                    // The first call for a Defensive or Passive companion that is
                                    // not following only turns following on, and only when no
                                    // supportive attack routine is running. It attacks on a later
                                    // call that finds following already set.
                                    if (!m_character.Stats.FollowTargetCharacter)
                                    {
                                        if (m_attackCoroutine == null)
                                        {
                                            m_character.Stats.FollowTargetCharacter = true;
                                        }
                                        
                                        break;
                                    }
                                    
                                    // Check if you are in range of any enemy in the attack area
                                    // If EnemyInRange -> Attack
                                    if (m_character.Stats.FollowTargetCharacter)
                                    {
                                        m_character.Stats.CurrentWeapon.WeaponInputStart();
                                        string[] dialogs = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{m_character.CharacterName}_attack_{m_character.Stats.GetLoyalityLevel()}");
                                        GameManager.Instance.Player.Components.DialogueManager.PlayDialogue(null, m_character.Components.AudioComponents, dialogs, false, false);
                                        
                                        m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", true);
                                        
                                        // At most one supportive attack routine is started; its
                                        // handle in m_attackCoroutine also blocks the follow
                                        // switch above while it is set.
                                        if (m_attackCoroutine == null)
                                        {
                                            m_attackCoroutine = m_character.StartCoroutine(
                                                AttackBehaviourSupportive());
                                        }
                                    }
                                    
                                    break;
                            }

                            return;
                        }

                        break;
                    }
                    // Enemy Attack
                    case CharacterTypes.Enemy:
                    {
                        // When witch has a melee weapon and is ranged witch switch the attack type
                        if (m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch &&
                            m_character.Stats.RangedWitch && m_character.Stats.CurrentWeapon !=
                            m_character.Components.KickWeapon)
                        {
                            // A ranged witch swaps to the kick weapon and keeps the old one in
                            // PreviousWeapon. Later calls see the kick weapon equipped and skip
                            // this branch.
                            m_character.Components.Animator.SetAnimatorParameter("AttackType", 1f);
                            m_character.Components.PreviousWeapon = m_character.Stats.CurrentWeapon;
                            m_character.Stats.CurrentWeapon = m_character.Components.KickWeapon;
                        }
                        else if (m_character.Stats.Evil && m_character.Stats.CurrentWeapon == null)
                        {
                            // When guardian doesnt have a melee weapon and is evil
                            InstatiateMeleeWeapon();
                        }

                        break;
                    }
                }

                
                // Shared tail for players, enemies and disengaged companions.
                m_character.Components.Animator.SetAnimatorParameter("MeleeAttack", true);

                // Hero drops grab object
                if (m_character.Stats.CharacterType == CharacterTypes.Player)
                {
                    // A player still in the Grab state on layer 2 with no weapon lets go: the grab
                    // flag is cleared, clips are reset and the items in hand are swapped before
                    // the attack plays.
                    if (m_character.Components.Animator.IsAnimationState("Grab", 2) &&
                        m_character.Stats.CurrentWeaponType == WeaponType.None)
                    {
                        m_character.Components.Animator.SetAnimatorParameter("Grab", false);
                        m_character.Components.Animator.ResetAnimationClips();
                        SwapItemsInHand(false);
                    }
                }
                
                // Deactivate damage area if it was forgotten by animation events
                m_character.Components.Animator.DeactivateDamageArea();
                
                // Marks the weapon as mid-attack, which makes the idle or stop check above fail on
                // the next call unless the style is Aggressive.
                m_character.Stats.CurrentWeapon.WeaponState = Weapon.WeaponStates.WeaponStart;
            }
        }
        
        /// <summary>
        /// Performs a ranged attack by throwing the current weapon or fallback weapon.
        /// </summary>
        public void RangeAttack()
        {
            // No Weapon, check if enough to allow range attack
            if (m_character.Stats.HasWeapon == false)
            {
                // With no weapon and nothing to throw, the method leaves before Throw is set, so
                // nothing happens. The list is not checked when a weapon is already held.
                if(m_character.Stats.ItemsToThrow.Count == 0)
                    return;

                // Witch has no missing weapon to throw range attack - Getting potion from body instead
                if (m_character.Stats.CharacterType == CharacterTypes.Enemy && m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch)
                {
                    // A weaponless witch gets its weapon through the animator instead of spawning
                    // a copy.
                    m_character.Components.Animator.ActivateWeapon();
                }
                else
                {

                    // Create a deep copy of the original PickupItem
                    PickupItem item = UnityEngine.Object.Instantiate(
                        WeightedElement<PickupItem>.GetRandomElement(m_character.Stats.ItemsToThrow, false));

                    // Set up the copied item
                    item.SetStartsKinematic(false);
                    item.FirstTimeGrounded = true;

                    EquipWeapon(item.ItemWeapon, true, true);

                    // Unlike the melee spawn, the body is made kinematic and the source character
                    // is recorded; equipping still happens before the copy is disabled.
                    item.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                    item.Rigidbody.simulated = false;
                    item.Collider.enabled = false;
                    item.gameObject.SetActive(false);
                    item.ItemCharacter = m_character; // Throwables set up their source character

                    // Set the target layer for the weapon colliders
                    if (m_character.Stats.Evil)
                    {
                        // Set the target layer for the potion effect
                        if (item.TryGetComponent(out PuzzlePotion potion))
                        {
                            // Same layer rule as the melee spawn: evil potions hit the player
                            // layer, and damage potions also the pickup layer unless layer 14 is
                            // already included.
                            potion.TargetMask = m_character.Components.PlayerLayer;
                            if (potion.PotionStatusEffect == Status.Damage && 
                                !UtilityFunctions.LayerInMask(potion.TargetMask, 14))
                            {
                                potion.TargetMask += m_character.Components.PickUpLayer;
                            }
                        }
                        
                        item.ItemWeapon.SetTargetLayer(m_character.Components.PlayerLayer);
                    }
                }
            }

            // Throw
            m_character.Components.Animator.SetAnimatorParameter("Throw", true);
            // Every path that gets here sets Throw; a witch enemy also fires GetPotion.
            if (m_character.Stats.CharacterType == CharacterTypes.Enemy &&
                m_character.Stats.EnemyType == CharacterStats.EnemyTypes.Witch)
            {
                m_character.Components.Animator.SetAnimatorTrigger("GetPotion");
            }
        }
    }
}
