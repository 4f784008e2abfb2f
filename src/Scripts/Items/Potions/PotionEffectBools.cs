/*
 * Independent switches, one per potion effect, set in the inspector. Because this is a struct,
 * reading it through a property returns a copy, so changes must be made by assigning the whole
 * value.
 */
using System;

namespace LuckyTower
{
    /// <summary>
    /// Which potion effects can affect an object (a character, a damagable or a weapon).
    /// </summary>
    [Serializable]
    public struct PotionEffectBools
    {
        public bool CanBeDrunk;
        public bool CanBeFast;
        public bool CanBeInLove;
        public bool CanBeKilled;
        public bool CanBePoisoned;
        public bool CanBeSilenced;
        public bool CanBeStrengthened;
        public bool CanBeTransformed;
        public bool CanBeWeirdened;
        public bool CanBeCleansed;
        public bool CanBeWatered;
        public bool CanBeGoldened;
        public bool CanBeDamaged;
    }
}
