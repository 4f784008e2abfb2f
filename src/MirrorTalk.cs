/*
 * Lets the player talk to a mirror that sends them into a hair-mirror head room, then applies a
 * hairstyle from the item returned there. m_inHead blocks the prompt until the return dialogue
 * ends.
 */
using System;
using System.Collections;
using LuckyTower;
using LuckyTower.RoomGeneration;
using UnityEngine;
using Random = UnityEngine.Random;

public class MirrorTalk : DialogueTrigger
{
    [SerializeField] private Transform m_iconPosition;
    [SerializeField] private float m_menuDelayWhenPlayed = 2;
    private bool m_inHead = false;
    
    protected override bool OpenMenu()
    {
        if (m_inHead) return false;
        m_npcName = "mirror";
        // All three keys share one callback, so any key starts the talk.
        System.Action a, b, c = a = b = () =>
        {
            DialogueOptions.Talking = true;
            m_inHead = true;
            StartDialogue();
        };
        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(a, b, c, TalkState.TalkPrompt, 0f, true, target: m_iconPosition);
        return true;
    }

    protected override IEnumerator DialogueLogic()
    {
        Action<int> ExitHeadHandler = null;
        // Sets the hairstyle from the returned item id and plays the return lines, clearing
        // m_inHead afterwards; it unsubscribes itself, so it runs once.
        ExitHeadHandler = x =>
        {
            var key = "return";
            GameManager.Instance.Player.Components.Animator.SetHairStyle(GetHairStyle(x));
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_inHead = false;
                CancelThis();
            }, m_audioComponents, GetKeys(key)));
            VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;
        };
        System.Action action = () =>
        {
            VonWanstHeadManager.Instance.EnterHeadRoom(HeadroomType.HairMirror, 30f, "");
        };
        VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(action, m_audioComponents, GetKeys("enter")));
    }

    private int GetHairStyle(int itemID)
    {
        string name = GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;
        int result;
        // The last character of the item name is the style, so a name ending in 3 gives 3;
        // otherwise Random.Range picks 0 to 6, excluding its int maximum.
        if (int.TryParse(name.Substring(name.Length-1, name.Length - (name.Length-1)), out result))
            return result;
        return Random.Range(0, 7);
    }
}
