/*
 * Plays a riddle NPC's talk and judges the items dropped into its area as answers. Start fixes one
 * riddle for the object's lifetime and subscribes Answer to the drop area's OnWrongItemDropped
 * event. Talk passes a callback that sets m_asked. Answer judges only after that and only until
 * the first win, and m_solved then makes sure the win is tracked once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.Evelius;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The riddle NPC's dialogue (its trigger type is DialoguePriorityOptions.TriggerTypes.RiddleMaster). Talked to, it asks a
/// riddle drawn from its RiddleDatabase (the dialogue sheets hold its lines under the riddle's name); an item dropped into
/// its drop area answers it, and any item of the riddle's solutions wins (AchievementManager.TrackRiddleWin). The
/// character logic itself lives in RiddleMasterAction and RiddleMasterUtilities.
/// </summary>
public class RiddleMaster : DialogueTrigger
{
    #region Nested Types
    /// <summary>
    /// One riddle: its name is the key of its lines in the dialogue sheets, and every item of its solutions answers it.
    /// </summary>
    [Serializable]
    public class Riddle
    {
        [Tooltip("Identifier of the riddle; the dialogue sheets hold its lines under this name.")]
        [SerializeField] private string m_name;
        [Tooltip("Every item in this list is a correct answer.")]
        [SerializeField] private List<PickupItem> m_solutions = new List<PickupItem>();

        public string Name { get => m_name; set => m_name = value; }

        /// <summary>
        /// Compares ItemID rather than references, so any instance of a solution item answers; with
        /// an empty list no item is ever right.
        /// </summary>
        public bool IsSolution(PickupItem item) => m_solutions.Any(solution => solution.ItemID == item.ItemID);
    }
    #endregion

    #region Fields
    [SerializeField] private RiddleDatabase m_riddleDatabase;
    [SerializeField] private EveliusDropArea m_dropArea;

    private Riddle m_riddle;
    private bool m_asked;
    private bool m_solved;
    /// <summary>
    /// Kept in a field so that OnDestroy removes the very delegate that Start added; removing a
    /// fresh lambda would leave the listener attached.
    /// </summary>
    private UnityAction OnItemDropped;

    // KEYS
    private const string c_right = "right";
    private const string c_wrong = "wrong";
    private const string c_solved = "solved";
    #endregion

    #region Unity Functions
    public override void Start()
    {
        base.Start();

        m_npcName = "riddlemaster";
        m_riddle = m_riddleDatabase.GetRandomRiddle();

        // DroppedItem is read when the event fires, not when the lambda is created.
        OnItemDropped = () => Answer(m_dropArea.DroppedItem);
        m_dropArea.OnlyPickCorrect = false;
        m_dropArea.TakeAnyItem = true;
        m_dropArea.EatMultiple = true;
        m_dropArea.OnWrongItemDropped.AddListener(OnItemDropped);
    }

    private void OnDestroy()
    {
        // Unity's null check skips the removal if the drop area is already destroyed.
        if (m_dropArea) m_dropArea.OnWrongItemDropped.RemoveListener(OnItemDropped);
    }
    #endregion

    #region Dialogue
    protected override bool OpenMenu()
    {
        Action interaction = delegate
        {
            DialogueOptions.Talking = true;
            Talk();
        };
        // The same delegate is passed three times, so whichever of the three the window invokes
        // starts the talk.
        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(interaction, interaction, interaction, TalkState.TalkPrompt, 0, true, false, true, transform, m_offset);
        return true;
    }

    void Talk()
    {
        GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.RiddleMaster;
        // After a win the keys switch from the riddle's name to the solved lines, so the riddle is
        // not asked again.
        m_talkRoutine = StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
        {
            m_asked = true;
            ResetRoutine();
        }, m_audioComponents, GetKeys(m_solved ? c_solved : m_riddle.Name)));
    }

    /// <summary>The item dropped into the drop area answers the riddle asked: a solution wins it, another item is handed back.</summary>
    void Answer(PickupItem item)
    {
        m_dropArea.ItemsInArea.Remove(item);
        // All three must hold. A solution dropped before the riddle was heard counts as wrong, and
        // so does a solution dropped after a win.
        bool right = m_asked && !m_solved && m_riddle.IsSolution(item);
        if (!right)
        {
            item.EnablePickup = true;
            item.EnableItemPush = true;
            // Outside the asked-and-unsolved window, a wrong item is only made pickable again and
            // no line plays.
            if (!m_asked || m_solved) return;
        }
        else
        {
            m_solved = true;
            AchievementManager.Instance.TrackRiddleWin(m_riddle.Name);
        }

        CancelThis();
        DialogueOptions.Talking = true;
        GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.RiddleMaster;
        // m_asked stays true after a wrong answer, so the player can drop another item at once
        // without hearing the riddle again.
        m_talkRoutine = StartCoroutine(DialogueManager.PlayDialogueRoutine(() => ResetRoutine(), m_audioComponents, GetKeys(right ? c_right : c_wrong)));
    }
    #endregion
}
