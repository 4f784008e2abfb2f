/*
 * ReceiveTrigger takes on or off; Component.gameObject satisfies the gameObject member, so a
 * MonoBehaviour needs no extra code.
 */
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary> A puzzle element that a sender sets off (a door, a portcullis). </summary>
    public interface IElementReceiver
    {
        void ReceiveTrigger(bool activate);

        GameObject gameObject { get; }
    }
}
