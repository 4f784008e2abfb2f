/*
 * Applies goo effects as colliders enter the trigger and removes them as they leave. Trap hammers
 * are slowed from their StartSpeed and restored on exit. Other colliders count only if their layer
 * is in m_collisionMask and they carry a Character that is alive and not ignored. Players get
 * lower speed and jump force plus a floor type for trek particles; other characters get a speed
 * multiplier keyed to this object and a careful-walk animation. m_charactersOnGoo pairs each enter
 * with its exit, so a character is changed once and restored once.
 */
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class GooOnFloorTrigger : MonoBehaviour
{
    /// <summary>
    /// Passed to AddMultiplier for non-players, under this gameObject as key; exit removes it with
    /// the same key.
    /// </summary>
    [SerializeField] private int m_npcSpeedModifier = 40;
    [SerializeField] private LayerMask m_collisionMask;
    /// <summary>
    /// Reference character whose kind is exempt from the goo; see CheckIgnore.
    /// </summary>
    [SerializeField] private Character m_ignore;
    [SerializeField] private bool m_ignoreSameCharacters = true;
    [SerializeField] private float m_gooSlowMovementSpeed = 0.78f;
    [SerializeField] private float m_gooSlowHammerGuyMovementSpeed = 0.5f;
    [SerializeField] private float m_gooSlowJumpForce = 6.5f;
    
    [Space]
    [Header("Goo Particles")]
    [SerializeField] private FloorTypes m_floorInType = FloorTypes.Stone;
    [SerializeField] private FloorTypes m_floorOutsideType = FloorTypes.Stone;
    
    private List<Character> m_charactersOnGoo = new List<Character>();
    
    /// <summary>
    /// Trigger enter
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (UtilityFunctions.TryGetComponentInParent<TrapHammerGuy>(collider.gameObject, out TrapHammerGuy trapHammerGuy))
        {
            trapHammerGuy.Speed = trapHammerGuy.StartSpeed;
            trapHammerGuy.Speed *= m_gooSlowHammerGuyMovementSpeed;
            return;
        }

        // The Contains check stops a character that is already on the goo from getting the effect
        // a second time.
        if (UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer) &&
            collider.TryGetComponent(out Character c) && !m_charactersOnGoo.Contains(c) && !c.Stats.Dead)
        {
            DebugX.Log($"{Time.frameCount}: {c.gameObject.name} entered, is ignored: {CheckIgnore(c)}", DebugX.Team.All);
            if (CheckIgnore(c))
            {
                return;
            }
            
            if (c.Stats.CharacterType == CharacterTypes.Player)
            {
                c.Components.TrekParticles.SetGround(m_floorInType);
                // The slow applies only when the player's origin is above the trigger's, so
                // touching it from below changes only the particles.
                if (c.transform.position.y > transform.position.y)
                {
                    c.Stats.MovementSpeed = m_gooSlowMovementSpeed;
                    c.Stats.JumpForce = m_gooSlowJumpForce;
                }
            }
            else
            {
                // Characters that have waypoints get no speed multiplier, only the animation
                // change.
                if (c.Stats.Waypoints.Count == 0)
                {
                    c.Stats.AddMultiplier(gameObject, m_npcSpeedModifier);
                }
                c.Components.Animator.SetAnimatorParameter("WalkCareful", 1f);
                // If the careful walk is at least 70% through, the walk state restarts from its
                // beginning.
                if (c.Components.Animator.IsAnimationState("walk careful", 0) && c.Components.Animator.GetAnimationStateProgress("walk careful", 0) >= 0.7f)
                {
                    c.Components.Animator.PlayAnimationState("walk", 0, 0f);
                }
            }
            m_charactersOnGoo.Add(c);

        }
    }
    
    /// <summary>
    /// Trigger exit
    /// </summary>
    private void OnTriggerExit2D(Collider2D collider)
    {
        if (UtilityFunctions.TryGetComponentInParent<TrapHammerGuy>(collider.gameObject, out TrapHammerGuy trapHammerGuy))
        {
            trapHammerGuy.Speed = trapHammerGuy.StartSpeed;
            return;
        }
        
        // Only characters recorded on entry are restored, so characters that were ignored or dead
        // on entry are left alone.
        if (UtilityFunctions.LayerInMask(m_collisionMask, collider.gameObject.layer) && collider.TryGetComponent(out Character c) && m_charactersOnGoo.Contains(c) && !c.Stats.Dead)
        {
            DebugX.Log($"{Time.frameCount}: {c.gameObject.name} left, is ignored: {CheckIgnore(c)}", Color.green, DebugX.Team.All);
            if (CheckIgnore(c))
            {
                return;
            }

            if (c.Stats.CharacterType == CharacterTypes.Player)
            {
                c.Components.TrekParticles.SetGround(m_floorOutsideType);
                // Restores the character's own original values rather than fixed numbers.
                c.Stats.MovementSpeed = c.Stats.OriginalMovementSpeed;
                c.Stats.JumpForce = c.Stats.OriginalJumpForce;
            }
            else
            {
                if (c.Stats.Waypoints.Count == 0)
                {
                    c.Stats.RemoveMultiplier(gameObject, true);
                }
                c.Components.Animator.SetAnimatorParameter("WalkCareful", 0f);
            }
            m_charactersOnGoo.Remove(c);

        }
    }

    /// <summary>
    /// Check if the character should be ignored
    /// </summary>
    /// <param name="c">The character</param>
    private bool CheckIgnore(Character c)
    {
        // With no reference set, nothing is ignored. With m_ignoreSameCharacters, players and
        // companions match by character name and enemies by enemy type. Otherwise only the exact
        // reference instance is ignored.
        if (m_ignore != null)
        {
            if (m_ignoreSameCharacters)
            {
                return c.Stats.CharacterType switch
                {
                    CharacterTypes.Player or CharacterTypes.Companion => c.CharacterName == m_ignore.CharacterName,
                    CharacterTypes.Enemy => c.Stats.EnemyType == m_ignore.Stats.EnemyType,
                    _ => false
                };
            }

            return c == m_ignore;
        }

        return false;
    }
}
