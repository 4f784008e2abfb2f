/*
 * A serializable UnityEvent that passes a Collider2D, so listeners can be wired in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
    [System.Serializable]
    public class OnCollisionEvent : UnityEvent<Collider2D>
    {
    }
}
