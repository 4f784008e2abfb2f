/*
 * Three commands bind option keys to the FirstAction, SecondAction and ThirdAction slots of the
 * character's InteractionWindow, and each reads all of its state through the one Character it was
 * built with. On key down, each command ignores presses during the Evelius dialogue. With the menu
 * closed and its own slot empty, it interrupts a running companion dialogue, except during
 * DoorInitiative. On key up, a command whose slot holds an action closes the menu and refreshes
 * input. It then hides the character's and the current trigger's text boxes, schedules them to
 * reappear after SubtitlesDelay, and invokes the action. Only SecondOptionCommand also plays a
 * situational one-liner when no dialogue is running.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

/// <summary>
/// Implementation of the Command base classt with the Action interface for any dialogue option.
/// </summary>
public class FirstOptionCommand : Command
{
    /// <summary>
    /// Holds reference to the character.
    /// </summary>
    private Character m_character;
    /// <summary>
    /// Constructor that initializes the FirstOptionCommand instance with the explicit values.
    /// </summary>
    /// <param name="character">Character that commands the command.</param>
    /// <param name="key">Id of the executing key.</param>
    /// <param name="modifierIde">Id of the optional modifier key.</param>
    public FirstOptionCommand(Character character, int key, int modifierIde = -1) : base(key, modifierIde)
    {
        // Dialogue manager, interaction window, command pattern and audio components are all read
        // through this reference on every key event, never stored separately.
        m_character = character;
    }

    /// <summary>
    /// Functionality that standard command only applies when key is pressed down.
    /// </summary>
    public override void GetKeyDown()
    {

        // Only key down is blocked during the Evelius dialogue; GetKeyUp has no such check, so an
        // action in FirstAction can still run on release.
        if (m_character.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius)
            return;


        // Prevents the character excuting the dialogue option action until the menu opens if the key is not bound to the open menu action too.
        if (!m_character.Stats.CommandPattern.OpenMenu && m_character.Components.DialogueManager.InDialogue && m_character.Components.InteractionWindow.FirstAction == null && m_character.Components.DialogueManager.CurrentDialogueTrigger != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() == typeof(CompanionDialogueTrigger) && m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.DoorInitiative)
        {
            // Interrupt(false) is reached only when all of these hold: the menu is closed, a
            // dialogue is running, FirstAction is empty, a trigger exists, and the dialogue is not
            // DoorInitiative. The trigger must also be exactly CompanionDialogueTrigger, because
            // GetType equality rejects subclasses.
            m_character.Components.DialogueManager.Interrupt(false);
            return;
        }
    }
    /// <summary>
    /// Functionality that standard command only applies when key is released.
    /// </summary>
    public override void GetKeyUp()
    {
        // Checks if an action is given.
        if (m_character.Components.InteractionWindow.FirstAction == null)
            return;

        // Checks if the character is in a dialogue and that the dialogue is no companion dialogue, although an action is given.
        if (m_character.Components.DialogueManager.InDialogue && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() != typeof(CompanionDialogueTrigger))
            return;

        // Closes the menu.
        m_character.Stats.CommandPattern.OpenMenu = false;
        // UpdateInput runs after OpenMenu is cleared, so anything it reads from the command
        // pattern already sees the menu as closed.
        m_character.Utilities.UpdateInput();


        // Both text boxes are hidden through alpha alone and set back to 1 by the delayed
        // callback, so they stay blank for SubtitlesDelay after the option is chosen.
        m_character.Components.AudioComponents.TextBox.alpha = 0;
        if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
            m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 0;

        // The callback is scheduled before the action is invoked, and it reads
        // CurrentDialogueTrigger again when it runs. If the action changes the current trigger,
        // the new trigger's text box is the one set back to 1. The coroutine runs on the
        // character, so it belongs to that MonoBehaviour.
        m_character.StartCoroutine(UtilityFunctions.Wait(m_character.Components.DialogueManager.SubtitlesDelay, () =>
        {
            m_character.Components.AudioComponents.TextBox.alpha = 1f;
            // Same null guards as when hiding, evaluated at callback time rather than at release.
            if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
                m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 1f;
        }));
        // Executes action that is attached to this option.
        m_character.Components.InteractionWindow.FirstAction?.Invoke();
    }
}
/// <summary>
/// Implementation of the Command base classt with the Action interface for any dialogue option.
/// </summary>
public class SecondOptionCommand : Command
{
    /// <summary>
    /// Holds reference to the character.
    /// </summary>
    private Character m_character;

    /// <summary>
    /// Constructor that initializes the SecondOptionCommand instance with the explicit values.
    /// </summary>
    /// <param name="character">Character that commands the command.</param>
    /// <param name="key">Id of the executing key.</param>
    /// <param name="modifierId">Id of the optional modifier key.</param>
    public SecondOptionCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;
    }

    /// <summary>
    /// Functionality that standard command only applies when key is pressed down.
    /// </summary>
    public override void GetKeyDown()
    {

        // Same Evelius and companion-interrupt checks as FirstOptionCommand, keyed on
        // SecondAction.
        if (m_character.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius)
            return;


        // Prevents the character excuting the dialogue option action until the menu opens if the key is not bound to the open menu action too.
        if (!m_character.Stats.CommandPattern.OpenMenu && m_character.Components.DialogueManager.InDialogue && m_character.Components.InteractionWindow.SecondAction == null && m_character.Components.DialogueManager.CurrentDialogueTrigger != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() == typeof(CompanionDialogueTrigger) && m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.DoorInitiative)
        {
            m_character.Components.DialogueManager.Interrupt(false);
            // Returning here keeps the one-liner checks below from running right after an
            // interrupt.
            return;
        }


        // Any current dialogue type other than None ends handling, so the one-liner below is only
        // considered when no dialogue type is set.
        if (m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.None)
            return;


        // The one-liner needs the menu closed, no dialogue running, an empty SecondAction and a
        // scene other than Village. For example, a press in a non-village scene with nothing
        // offered in the second slot plays one.
        if (!m_character.Stats.CommandPattern.OpenMenu && !m_character.Components.DialogueManager.InDialogue && m_character.Components.InteractionWindow.SecondAction == null && LuckyTower.GameManager.Instance.SceneName != GameData.SceneName.Village)
        {
            m_character.Components.DialogueManager.PlaySituationalOneliner();
        }
    }
    /// <summary>
    /// Functionality that standard command only applies when key is released.
    /// </summary>
    public override void GetKeyUp()
    {
        // Checks if an action is given.
        if (m_character.Components.InteractionWindow.SecondAction == null)
            return;

        // Checks if the character is in a dialogue and that the dialogue is no companion dialogue, although an action is given.
        if (m_character.Components.DialogueManager.InDialogue && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() != typeof(CompanionDialogueTrigger))
            return;

        // Closes the menu.
        m_character.Stats.CommandPattern.OpenMenu = false;
        // From here on, release handling matches FirstOptionCommand, with SecondAction as the
        // invoked slot.
        m_character.Utilities.UpdateInput();


        m_character.Components.AudioComponents.TextBox.alpha = 0;
        if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
            m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 0;

        // Each release starts its own delayed callback. Two releases within SubtitlesDelay leave
        // two pending callbacks, and each sets the alpha back to 1 when it fires.
        m_character.StartCoroutine(UtilityFunctions.Wait(m_character.Components.DialogueManager.SubtitlesDelay, () =>
        {
            m_character.Components.AudioComponents.TextBox.alpha = 1f;
            if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
                m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 1f;
        }));
        // Executes action that is attached to this option.
        m_character.Components.InteractionWindow.SecondAction?.Invoke();
    }
}
/// <summary>
/// Implementation of the Command base classt with the Action interface for any dialogue option.
/// </summary>
public class ThirdOptionCommand : Command
{
    /// <summary>
    /// Holds reference to the character.
    /// </summary>
    private Character m_character;
    /// <summary>
    /// Constructor that initializes the ThirdOptionCommand instance with the explicit values.
    /// </summary>
    /// <param name="character">Character that commands the command.</param>
    /// <param name="key">Id of the executing key.</param>
    /// <param name="modifierId">Id of the optional modifier key.</param>
    public ThirdOptionCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;
    }

    /// <summary>
    /// Functionality that standard command only applies when key is pressed down.
    /// </summary>
    public override void GetKeyDown()
    {

        // ThirdOptionCommand has the same key-down checks but no one-liner, so Interrupt is its
        // last step and needs no return after it.
        if (m_character.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius)
            return;


        // Prevents the character excuting the dialogue option action until the menu opens if the key is not bound to the open menu action too.
        if (!m_character.Stats.CommandPattern.OpenMenu && m_character.Components.DialogueManager.InDialogue && m_character.Components.InteractionWindow.ThirdAction == null && m_character.Components.DialogueManager.CurrentDialogueTrigger != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() == typeof(CompanionDialogueTrigger) && m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.DoorInitiative)
        {
            m_character.Components.DialogueManager.Interrupt(false);
        }
    }
    /// <summary>
    /// Functionality that standard command only applies when key is released.
    /// </summary>
    public override void GetKeyUp()
    {
        // Checks if an action is given.
        if (m_character.Components.InteractionWindow.ThirdAction == null)
            return;

        // Checks if the character is in a dialogue and that the dialogue is no companion dialogue, although an action is given.
        if (m_character.Components.DialogueManager.InDialogue && m_character.Components.DialogueManager.CurrentDialogueTrigger.GetType() != typeof(CompanionDialogueTrigger))
            return;

        // Closes the menu.
        m_character.Stats.CommandPattern.OpenMenu = false;
        // Same release sequence as the other two commands, invoking ThirdAction.
        m_character.Utilities.UpdateInput();



        m_character.Components.AudioComponents.TextBox.alpha = 0;
        if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
            m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 0;

        // Because the restore is scheduled before ThirdAction runs, the boxes come back after
        // SubtitlesDelay even if the action throws.
        m_character.StartCoroutine(UtilityFunctions.Wait(m_character.Components.DialogueManager.SubtitlesDelay, () =>
        {
            m_character.Components.AudioComponents.TextBox.alpha = 1f;
            if (m_character.Components.DialogueManager.CurrentDialogueTrigger?.AudioComponents != null && m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox != null)
                m_character.Components.DialogueManager.CurrentDialogueTrigger.AudioComponents.TextBox.alpha = 1f;
        }));
        // Executes action that is attached to this option.
        m_character.Components.InteractionWindow.ThirdAction?.Invoke();
    }
}
