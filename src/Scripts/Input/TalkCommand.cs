/*
 * Handles the talk key. It closes an open interaction window and ignores the key during dialogue
 * or combat. Otherwise it chooses an action from how many NPCs are visible: a dialogue trigger or
 * oneliner for none, a single-partner talk window for one, and a group window for more. Nearby
 * NPCs are found by collider overlaps on the NPC layer, using one shared filter and one shared
 * result list.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using UnityEngine;
using UnityEngine.UI;
using LuckyTower;
using static LuckyTower.LocaDatabase;
using LuckyTower.Items;
using System.Linq;
using LuckyTower.Combat;
using LuckyTower.CharacterSystem;

/// <summary>
/// talks
/// </summary>
public class TalkCommand : Command
{
    Character m_character;

    /// <summary>
    /// Reused overlap buffer; each OverlapCollider call refills it, so it holds only the latest
    /// query's hits.
    /// </summary>
    List<Collider2D> m_results;
    ContactFilter2D m_filter;

    /// <summary>
    /// Callbacks for the window's A, S and D slots. They are reset to null before each opening so
    /// that += never stacks handlers from an earlier window.
    /// </summary>
    Action actionA;
    Action actionS;
    Action actionD;

    public TalkCommand(Character character, int id, int modifierId = -1) : base(id, modifierId)
    {
        m_character = character;
        m_results = new List<Collider2D>();
        // NPC-layer filter that also counts trigger colliders; both the talk-range check and the
        // dialogue-trigger check use it.
        m_filter = new ContactFilter2D { useLayerMask = true, useTriggers = true, layerMask = character.Components.NPCLayer };

    }

    public override void GetKeyDown()
    {
        m_character.Components.DialogueManager.RestartIdleRoutine(true);

        // With a menu open, the press only closes the window (if it may close) and clears the
        // partner and dialogue type; the command is finished either way.
        if (m_character.Stats.CommandPattern.OpenMenu)
        {
            if (m_character.Components.InteractionWindow.CanBeClosed)
            {
                m_character.Components.InteractionWindow.CloseWindow();
                m_character.Components.DialogueManager.StopAllAudio();
                m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
                m_character.Components.DialogueManager.DialoguePartner = null;
            }

            AllActionsDone = true;
            return;
        }
        // Returns without marking the command done, so an ongoing dialogue is left alone.
        if (m_character.Components.DialogueManager.InDialogue || m_character.Components.DialogueManager.CurrentDialogue != DialogueManager.DialogueTypes.None)
        {
            return;
        }

        if (CombatManager.InCombat || m_character.Stats.NonCharacterEnemies > 0) return;

        int npcCount = 0;
        Character npcInRange = null;

        if (m_character.Components.TalkRange != null)
        {
            npcCount = m_character.Components.TalkRange.OverlapCollider(m_filter, m_results);
        }

        if(npcCount > 0)
        {
            // Keeps the first hit that carries a Character outside the player group. Every other
            // hit resets npcInRange, so it ends null when none qualifies.
            for (int i = 0; i < m_results.Count; i++)
            {
                m_results[i].gameObject.TryGetComponent<Character>(out npcInRange);
                if (npcInRange != null)
                {
                    if (!npcInRange.Stats.InPlayerGroup) break;
                }

                npcInRange = null;
            }

            // A living non-group NPC in talk range ends the command here without any talk action.
            if (npcInRange && !npcInRange.Stats.Dead)
            {
                AllActionsDone = true;
                return;
            }
        }

        // With no visible NPCs, a dialogue trigger on the character's own collider wins over a
        // oneliner. Only the first hit is checked; if it has no trigger, the press does nothing
        // and the command stays open.
        if (m_character.Stats.VisibleNPCCount() <= 0)
        {
            //DialogueTrigger
            int dialogueTriggerCount;
            dialogueTriggerCount = m_character.Components.Collider.OverlapCollider(m_filter, m_results);

            if (dialogueTriggerCount > 0)
            {
                m_results[0].gameObject.TryGetComponent(out DialogueTrigger dialogueTrigger);

                if (dialogueTrigger != null)
                {
                    dialogueTrigger.StartDialogue();
                    AllActionsDone = true;
                    return;
                }

                return;
            }

            //playStandardOneliner
            PlaySituationalOneliner();
            AllActionsDone = true;
        }
        else if(m_character.Stats.VisibleNPCCount() == 1)
        {
            // With exactly one visible NPC, the character talks to it unless it is being carried
            // (PickedUp), which falls back to a oneliner.
            Character talkCharacter = m_character.Stats.GetVisiblePlayerGroup()[0];

            if(talkCharacter.Stats.WalkBehaviour != WalkBehaviours.PickedUp)
            {
                SetSingleActions(talkCharacter);
                AllActionsDone = true;
            }
            else
            {
                PlaySituationalOneliner();
                AllActionsDone = true;
            }
        }
        else
        {
            List<Character> visibleNPCs = m_character.Stats.GetVisiblePlayerGroup();
            SetAllActions(visibleNPCs);
            AllActionsDone = true;
        }



    }

    /// <summary>
    /// Prefers a decoration oneliner about the first decoration overlapping the character; with
    /// none, plays the idle oneliner.
    /// </summary>
    private void PlaySituationalOneliner()
    {
        ContactFilter2D filter = new ContactFilter2D { useLayerMask = true, useTriggers = true, layerMask = m_character.Components.DecorationLayer };
        List<Collider2D> results = new List<Collider2D>();

        if (m_character.Components.Collider.OverlapCollider(filter, results) > 0)
        {
            m_character.Components.DialogueManager.PlayActionOneliner(ActionType.Decoration, results[0].gameObject, -1, null, true);
            return;
        }

        //nothingToDoOneliner
        m_character.Components.DialogueManager.PlayActionOneliner(ActionType.Idle, null, -1, null, false);
    }

    /// <summary>
    /// Group window: only the D slot is filled, and it switches to a single talk with the first
    /// group member.
    /// </summary>
    private void SetAllActions(List<Character> playerGroup)
    {
        m_character.Actions.OnDialogue?.Invoke();

        actionA = actionS = actionD = null;

        actionD += () => { SetSingleActions(playerGroup[0]); };

        m_character.Components.InteractionWindow.OpenWindow(actionA, actionS, actionD, TalkState.All);
    }

    /// <summary>
    /// Binds npc as partner and talk target. In a HUB room whose second exit door sprite is seen by
    /// a camera, the window opens in SendIn state and S sends the npc in; otherwise it opens in
    /// StopDialogue state and S restores following.
    /// </summary>
    private void SetSingleActions(Character npc)
    {
        m_character.Components.DialogueManager.DialoguePartner = npc;
        m_character.Actions.OnDialogue?.Invoke();

        actionA = actionS = actionD = null;
        m_character.Utilities.TalkToCharacter = npc;

        if (GameManager.Instance.CurrentRoom.RoomType == LuckyTower.RoomGeneration.RoomType.HUB && GameManager.Instance.CurrentRoom.ExitDoors[1].GetComponentInChildren<SpriteRenderer>().isVisible)
            actionS += () =>
            {
                SendInRoom(npc);
            };
        else
            actionS += () =>
            {
                m_character.Stats.ResetFollowAfterDialouge();
            };

        m_character.Components.InteractionWindow.OpenWindow(actionA, actionS, actionD,
            GameManager.Instance.CurrentRoom.RoomType == LuckyTower.RoomGeneration.RoomType.HUB && GameManager.Instance.CurrentRoom.ExitDoors[1].GetComponentInChildren<SpriteRenderer>().isVisible ? TalkState.SendIn : TalkState.StopDialogue, 3f, false, npc.Stats.Following);

        npc.Actions.MoveToTalkDistance();
    }

    /// <summary>
    /// When still in a HUB room, reopens the window in EnterDoor state with empty actions; outside
    /// a HUB it only logs.
    /// </summary>
    private void SendInRoom(Character npc)
    {
        if (GameManager.Instance.CurrentRoom.RoomType == LuckyTower.RoomGeneration.RoomType.HUB)
        {
            LuckyTower.RoomGeneration.ElementDirection direction = GameManager.Instance.CurrentRoom.EndDirection;

            actionA = actionS = actionD = null;
            m_character.Components.InteractionWindow.OpenWindow(actionA, actionS, actionD, TalkState.EnterDoor, 0);

            return;
        }

        Debug.Log("Not a HUB Room!");
    }
}
