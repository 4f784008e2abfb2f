/*
 * Contract for damage dealers. DamageOnTouch looks for one among its parents, stores it as the
 * last damage source of whatever it hurts and raises its hit counter for every living character it
 * touches. The source also exposes the damage and animation kinds that go with its hits.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Combat
{
    /// <summary>
    /// Anything that deals damage and is remembered as the last damage source of a character or a damagable
    /// (Weapon, Sleeper, TrapHammerGuy). Achievements and death comments read it back.
    /// </summary>
    public interface IDamageSource
    {
        #region Enums
        /// <summary>
        /// A coarse kind of dealer; the GameObject property identifies the specific one.
        /// </summary>
        public enum DamageInstigators
        {
            Character,
            Sleeper,
            Hammerguy,
        }
        #endregion

        #region Properties
        /// <summary>The object that dealt the damage.</summary>
        GameObject GameObject { get; }

        /// <summary>What kind of thing dealt the damage.</summary>
        DamageInstigators DamageInstigator { get; }

        /// <summary>The character behind the damage, or null if no character was involved.</summary>
        Character DamagingCharacter { get; }

        DamageOnTouch.DamageTypes DamageType { get; set; }

        DamageOnTouch.DamageAnimationTypes DamageAnimationType { get; set; }

        /// <summary>How many targets this source has hit so far.</summary>
        int NumberOfHitTargets { get; set; }
        #endregion
    }
}
