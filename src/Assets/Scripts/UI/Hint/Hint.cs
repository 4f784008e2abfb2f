/*
 * Serializable entry pairing a hint prefab with the flag HintCollection sets once it spawns it.
 */
using System;
using UnityEngine;

namespace LuckyTower.UI
{
    [Serializable]
    public class Hint
    {
        [SerializeField] private HintObject m_hint;
        public bool Initialized { get; set; } = false;
        public HintObject HintObject => m_hint;
    }
}
