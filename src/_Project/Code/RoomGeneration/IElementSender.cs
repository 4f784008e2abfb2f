/*
 * TriggerElements is a settable multicast delegate, so one sender can call the ReceiveTrigger of
 * several receivers; Component.gameObject satisfies the gameObject member.
 */
using System;
using UnityEngine;

/// <summary>
/// A puzzle element that sends a trigger (a lever, a lever puzzle, a weighted step, a trigger counter). The room
/// generator links senders to receivers through TriggerElements; a blocked sender is held by what it set off.
/// </summary>
public interface IElementSender
{
    bool Blocked { get; set; }

    Action<bool> TriggerElements { get; set; }

    GameObject gameObject { get; }
}
