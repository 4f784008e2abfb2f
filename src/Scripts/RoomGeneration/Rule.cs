/*
 * Base class for generation rules kept as assets. Evaluate receives the generator and the
 * candidate list by ref, and the base version only retires once rules.
 */
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public class Rule : ScriptableObject
    {
        public bool once;

        [SerializeField] private bool m_onceInRoom;
        public bool OnceInRoom => m_onceInRoom;

        public virtual void Evaluate(RoomGenerator roomGenerator, ref List<WeightedElement<LevelElement>> candidates)
        {
            HandleOnce(roomGenerator);
        }

        public void HandleOnce(RoomGenerator roomGenerator)
        {
            // Only once rules leave m_rules, so an override must call base.Evaluate or HandleOnce
            // for this to happen.
            if (once)
                roomGenerator.m_rules.Remove(this);
        }
    }
}
