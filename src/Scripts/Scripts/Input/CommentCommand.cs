/*
 * Makes the character speak a one-liner on a rapid triple press. It is a decoration line about the
 * first overlapping decoration collider, or an idle line when none overlaps.
 */
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

public class CommentCommand : Command
{
    private int keyCount;
    private float lastDown;
    private Character m_character;
    private ContactFilter2D m_filter;
    private List<Collider2D> m_results;

    public CommentCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;

        m_results = new List<Collider2D>();

        m_filter = new ContactFilter2D();
        m_filter.useLayerMask = true;
        m_filter.useTriggers = true;
        m_filter.layerMask = character.Components.DecorationLayer;
    }

    public override void GetKeyDown()
    {
        if (m_character.Components.DialogueManager != null && !m_character.Components.DialogueManager.DialogueRework)
        {
            m_character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        // Presses within 0.33 s of the press that set lastDown count up without moving it.
        // Example: presses at 10.0, 10.2 and 10.3 give keyCount 0, 1 and 2, and the third one
        // plays a line.
        if (lastDown + .33f >= Time.time)
        {
            keyCount++;

            if (keyCount >= 2)
            {
                if (m_character.Components.Collider.OverlapCollider(m_filter, m_results) > 0)
                {
                    m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Decoration, m_results[0].gameObject);
                }
                else
                {
                    m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Idle, null);
                }
            }
        }
        else
        {
            lastDown = Time.time;
            keyCount = 0;
        }

        AllActionsDone = true;
    }
}
