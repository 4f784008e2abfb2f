/*
 * Pairs a set of allowed potion effects with the object those effects act on.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// Anything a potion can be used on: it says which effects reach it and which object they act upon.
    /// </summary>
    public interface IAffectedByPotion
    {
        PotionEffectBools PotionEffects { get; set; }

        GameObject ObjectToAffect { get; }
    }
}
