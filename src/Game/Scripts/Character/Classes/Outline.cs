using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Shader property ids of the sprite outline material.
    /// </summary>
    public static class Outline
    {
        /// <summary>
        /// Switch of the outline (int: 1 on, 0 off).
        /// </summary>
        public static readonly int EnableOutline = Shader.PropertyToID("_EnableOutline");
    }
}
