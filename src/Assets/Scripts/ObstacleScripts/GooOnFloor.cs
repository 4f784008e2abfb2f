/*
 * Applies a goo patch's effect to whatever stands on it. When m_hammerGuy is non-null the methods
 * act on its TrapHammerGuy; otherwise they act on m_character. Slow goo lowers movement speed and
 * jump force, and ReleaseSlow restores them. Speed goo makes a moving player slide through the
 * Slip coroutine. Slip blocks input and ramps the movement multiplier along an animation curve
 * toward m_targetSpeed over m_slideDuration. It then restores input and the recalculated
 * multiplier unless the character has died.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System.Collections;

public class GooOnFloor : MonoBehaviour
{
    /// <summary>
    /// The goo type
    /// </summary>
    public enum GooType
    {
        Speed,
        Slow
    }

    // Configs - Goo type
    [Header("Base")] 
    [SerializeField] private GooType m_gooType;
    [SerializeField] private BoxCollider2D m_triggerCollider;
    [SerializeField] private GooOnFloorTrigger m_gooOnFloorTrigger;
    
    // Configs - Speed values
    [Header("Speed")]
    [SerializeField] private Vector2 m_causedKnockbackForce = new Vector2(10, .5f);
    /// <summary>
    /// How many seconds the slide lasts; it is also the divisor that turns elapsed time into the
    /// curve time t in Slip.
    /// </summary>
    [SerializeField] private float m_slideDuration = 0.25f;
    /// <summary>
    /// The curve value is multiplied by this to give the slide's target movement multiplier.
    /// </summary>
    [SerializeField] private float m_targetSpeed = 10f;
    
    // Configs - Curve
    [SerializeField] private AnimationCurve m_animationCurve;
    [SerializeField] private AnimationCurve m_enemyAnimationCurve;
    
    // Configs - Speed slow
    [Header("Slow")]
    [SerializeField] private float m_gooSlowMovementSpeed = 0.78f;
    [SerializeField] private float m_gooSlowHammerGuyMovementSpeed = 0.5f;
    [SerializeField] private float m_gooSlowJumpForce = 6.5f;
    
    
    // Props - Speed slow
    private float m_originalJumpForce = 13f;
    private float m_originalSpeed = 2.6f;
    
    // Data
    private Vector2 m_slipDirection;
    
    private float m_originalHammerGuySpeed;
    
    private Character m_character;
    private GameObject m_hammerGuy;
    private FloorTypes m_playerBeforeFloorType;

    /// <summary>
    /// Trigger slow goo effect
    /// </summary>
    public void TriggerSlow()
    {
        if (m_hammerGuy != null)
        {
            TrapHammerGuy trapHammerGuy = m_hammerGuy.GetComponentInParent<TrapHammerGuy>();
            // Resetting to StartSpeed first stops repeated calls from compounding. With StartSpeed
            // 4 and factor 0.5 the speed is always 2, not 1 and then 0.5.
            trapHammerGuy.Speed = trapHammerGuy.StartSpeed;
            trapHammerGuy.Speed *= m_gooSlowHammerGuyMovementSpeed;
        }
        else
        {
            // Only the player is slowed here, and the slide oneliner plays on every call.
            if (m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Slide);
                if (m_character != null && m_character.Stats.CharacterType == CharacterTypes.Player)
                {
                    m_character.Stats.MovementSpeed = m_gooSlowMovementSpeed;
                    m_character.Stats.JumpForce = m_gooSlowJumpForce;
                }
            }
        }
    }
    
    /// <summary>
    /// Release slow goo effect
    /// </summary>
    public void ReleaseSlow()
    {
        if (m_hammerGuy != null)
        {
            TrapHammerGuy trapHammerGuy = m_hammerGuy.GetComponentInParent<TrapHammerGuy>();
            trapHammerGuy.Speed = trapHammerGuy.StartSpeed;
        }
        else
        {
            if (m_character != null && m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                m_character.Stats.MovementSpeed = m_character.Stats.OriginalMovementSpeed;
                m_character.Stats.JumpForce = m_originalJumpForce;
            }
        }
    }

    /// <summary>
    /// Trigger speed goo effect
    /// </summary>
    public void TriggerSpeed()
    {
        m_playerBeforeFloorType = m_character.Components.TrekParticles.CurrentFloorType;
        
        if (m_hammerGuy != null)
        {
            m_hammerGuy.GetComponentInParent<TrapHammerGuy>().Slip();
        }
        else
        {
            // A standing player does not slide: the velocity must be non-zero.
            if (m_character.Components.Rigidbody.velocity != Vector2.zero && m_character.Stats.CharacterType == CharacterTypes.Player)
            {
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Slide);
                StartCoroutine(Slip(m_character));
            }
        }
    }
    
    /// <summary>
    /// Slip the player
    /// </summary>
    private IEnumerator Slip(Character character)
    {
        character.Components.Animator.SetAnimatorParameter("Sliding", true);
        // Input stays blocked for the whole slide; only ReEnablePlayer or ReEnableCharacter gives
        // it back.
        character.Stats.InputAllowed = false;
        if (character.Stats.CharacterType == CharacterTypes.Player && character.CharacterName == LocaDatabase.Characters.Monster)
        {
            character.Actions.UnequipArmor();
        }

        // The slide starts from this baseline multiplier, which is always read from the player's
        // stats, even when an enemy slides.
        float original = GameManager.Instance.Player.Stats.CalculateMovementMultiplier(true);
        float elapsed = 0f;
        // A character with no direction is given one. If movement input is allowed it uses the
        // facing from localScale.x; otherwise it slides away from whoever last damaged it. For
        // example, an attacker at x 2 and the character at x 5 give direction +1.
        if (character.Stats.Direction == Vector2.zero)
        {
            if (character.Actions.AllowMovementInput)
            {
                character.Stats.Direction = m_slipDirection =
                    new Vector2(character.transform.localScale.x, 0f);
            }
            else if (character.Stats.LastDamageReceivedFrom != null)
            {
                character.Stats.Direction = m_slipDirection = new Vector2(character.Stats.LastDamageReceivedFrom.transform.position.x < character.transform.position.x ? 1 : -1, 0f);
            }
        }
        
        // Needs to be set here since it is possible that the enemy dies and then the enemy does not get assigned a new direction and gets teleported to 0,0 by the physics update
        if (character.Stats.CharacterType == CharacterTypes.Enemy) 
        {
            m_slipDirection = character.Stats.Direction;
        
            // If an area trap pushes the enemy against its facing, the slide direction flips to
            // follow the trap.
            if (character.Stats.AreaTrapVelocity != Vector2.zero && Mathf.Sign(character.Stats.AreaTrapVelocity.x) != Mathf.Sign(character.Stats.Direction.x))
            {
                m_slipDirection.x *= -1f;
            }
        }
        // The loop runs once per frame. The last pass can give t above 1, which Mathf.Lerp clamps
        // to 1.
        while (elapsed <= m_slideDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / m_slideDuration;

            // Stairs going up end the slide: elapsed is set to the full duration and velocity is
            // zeroed, so the loop finishes after one more frame.
            if (character.Utilities.OnStairsUp)
            {
                elapsed = m_slideDuration;
                character.Components.Rigidbody.velocity = Vector2.zero;
            }

            // Non-players are held on the stored slip direction every frame, so their direction
            // cannot change mid-slide.
            if (character.Stats.CharacterType != CharacterTypes.Player)
            {
                character.Stats.Direction = m_slipDirection;
            }
            // Blends from the starting multiplier toward curve(t) times m_targetSpeed. For
            // example, original 1, curve 0.8 at t 0.5 and target 10 give Lerp(1, 8, 0.5) = 4.5.
            character.Stats.MovementSpeedMultiplier =
                Mathf.Lerp(original, (character.Stats.CharacterType == CharacterTypes.Enemy ? m_enemyAnimationCurve.Evaluate(t) : m_animationCurve.Evaluate(t)) * m_targetSpeed,
                    t);

            yield return null;
        }

        if (character.Stats.CharacterType == CharacterTypes.Player)
        {
            ReEnablePlayer();
        }
        else
        {
            ReEnableCharacter(character);
        }

        if (character.Stats.CharacterType != CharacterTypes.Player)
        {
            character.Components.Animator.SetAnimatorParameter("Sliding", false);
        }
    }

    /// <summary>
    /// Re-enable player
    /// </summary>
    private static void ReEnablePlayer()
    {
        // A dead player keeps input disabled and keeps the slide multiplier.
        if (GameManager.Instance.Player.Stats.Health <= 0)
        {
            return;
        }
        GameManager.Instance.Player.Stats.InputAllowed = true;
        GameManager.Instance.Player.Stats.MovementSpeedMultiplier = GameManager.Instance.Player.Stats.CalculateMovementMultiplier(true);
    }

    /// <summary>
    /// Re-enable character
    /// </summary>
    private static void ReEnableCharacter(Character character)
    {
        if (character.Stats.Health <= 0)
        {
            return;
        }
        
        character.Stats.InputAllowed = true;
        character.Stats.MovementSpeedMultiplier = character.Stats.CalculateMovementMultiplier(true);
    }
}
