/*
 * Turns the weighted step's reached and released transitions into a true or false call on the
 * TriggerElements delegate, and a handler added in Init maps that value to one of two inspector
 * events. Blocked silences only that handler, so anything else subscribed to TriggerElements still
 * receives the value.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Animator))]
public class PuzzleWeightedStep : WeightedStepParent, IElementSender
{
    [SerializeField] UnityEvent m_triggerFalseEvent;
    [SerializeField] UnityEvent m_triggerTrueEvent;

    public bool Blocked { get; set; }
    public Action<bool> TriggerElements
    {
        get; set;
    }

    protected override void OnWeightReached()
    {
        TriggerElements?.Invoke(true);
    }

    protected override void OnWeightNotReached()
    {
        TriggerElements?.Invoke(false);
    }

    protected override void Init()
    {
        // Init runs from the base Start, so transitions raised earlier, in OnEnable, find no
        // handler here yet.
        TriggerElements += x =>
        {
            if (Blocked)
                return;

            if (x) m_triggerTrueEvent?.Invoke();
            else m_triggerFalseEvent?.Invoke();
        };
    }

    GameObject IElementSender.gameObject => gameObject;
}
