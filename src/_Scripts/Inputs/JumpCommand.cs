/*
 * Turns the jump key into character jumps: a press calls Character.Actions.Jump. When UseNewJump
 * is set, holding the key calls UpdateJumpForce while isJumping is true, and releasing it clears
 * isJumping, which stops those updates.
 */
using LuckyTower.CharacterSystem;
using UnityEngine.InputSystem;

/// <summary>
/// Implementation of the Command base class with the jump-Actioninterface.
/// </summary>
public class JumpCommand : Command
{
    /// <summary>
    /// Holds the reference to the character.
    /// </summary>
    private Character character;

    /// <summary>
    /// Constructor that initializes a jump command.
    /// </summary>
    /// <param name="character">The character the command appiles to.</param>
    /// <param name="id">Id of the corresponding key.</param>
    /// <param name="modifierId">Id of the corresponding key that acts like a modifier key.</param>
    public JumpCommand(Character character, int id, int modifierId = -1) : base(id, modifierId)
    {
        this.character = character;
    }
    /// <summary>
    /// Used to describe the actions that are to be atken when the key is pressed down once.
    /// </summary>
    public override void GetKeyDown()
    {
        // A set CanceledHint swallows exactly one press: the flag is cleared and nothing else
        // runs, so the next press jumps.
        if (character.Stats.CanceledHint)
        {
            character.Stats.CanceledHint = false;
            return;
        }

        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        // AllActionsDone is set only when Jump reports true; a failed jump leaves it unchanged.
        if (character.Actions.Jump())
            AllActionsDone = true;
    }
    /// <summary>
    /// Used to describe the actions that are to be taken when the key is pressed down during the last frame, too.
    /// </summary>
    public override void GetKey()
    {
        // With UseNewJump off, holding and releasing the key do nothing.
        if (!character.UseNewJump)
            return;

        if (character.Actions.isJumping)
        {
            character.Actions.UpdateJumpForce();
        }
    }

    public override void GetKeyUp()
    {
        if (!character.UseNewJump)
            return;

        if (character.Actions.isJumping)
        {
            character.Actions.isJumping = false;
        }
    }
}
