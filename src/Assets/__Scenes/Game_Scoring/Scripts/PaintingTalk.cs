/*
 * Lets the player talk to a painting. Opening the menu shows a talk prompt whose three callbacks
 * all start the same dialogue, drawn at random from keys built from the current character's name
 * plus "_painting". On the first close the trigger event fires, and every close cancels the
 * interaction.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public class PaintingTalk : DialogueTrigger
{
    [SerializeField] private UnityEvent m_triggerEvent;

    private bool m_played = false;

    protected override bool OpenMenu()
    {
        System.Action Talk = () =>
        {
            this.Talk();
            DialogueOptions.Talking = true;
        };
        
        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(Talk, Talk, Talk, TalkState.TalkPrompt, 0, true, false, true, transform);
        return true;
    }

    private void Talk()
    {
        string characterName = GameManager.Instance.Player.CharacterName.ToString();
        string[] strings = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(characterName + "_painting");
        System.Action Close = () =>
        {
            if (!m_played)
            {
                // m_played is set before invoking, so the event fires only on the first close per
                // instance.
                m_played = true;
                m_triggerEvent?.Invoke();
            }
            CancelThis();
        };
        StartCoroutine(GameManager.Instance.Player.Components.DialogueManager.PlayDialogueRoutine(Close, null, strings));
    }
}
