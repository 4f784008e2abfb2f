/*
 * Binds a key to a character's attack. On key down the command restarts the dialogue idle routine
 * when the non-rework dialogue path is in use, starts the attack and marks itself finished. There
 * is no hold or release handling, so one press means one attack call.
 */
using LuckyTower.CharacterSystem;

/// <summary>
/// Implementation of the Command base class with the attack-Action interface.
/// </summary>
public class AttackCommand : Command
{
    /// <summary>
    /// Holds the reference to the character.
    /// </summary>
    private Character m_character;

    /// <summary>
    /// Constructor that initializes an attack command.
    /// </summary>
    /// <param name="character">The character the command applies to.</param>
    /// <param name="key">Id of the corresponding key.</param>
    /// <param name="modifierId">Id of the corresponding key that acts like a modifier key.</param>
    public AttackCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;
    }

    /// <summary>
    /// Starts the character's attack when the key is pressed down.
    /// </summary>
    public override void GetKeyDown()
    {
        // The idle routine is restarted only on the non-rework dialogue path; the attack itself
        // runs either way.
        if (!m_character.Components.DialogueManager.DialogueRework)
        {
            m_character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        m_character.Actions.Attack();
        // Marked done as soon as the attack starts; its end is not awaited.
        AllActionsDone = true;
    }
}
