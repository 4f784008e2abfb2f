/*
 * Holds combat tuning values in an asset created from the editor menu: knockback strengths for
 * light, medium and heavy hits, death modifiers, knockback easing and timing, throwing and item
 * pushing. Every value is a private serialized field exposed through a read-only property, so
 * other code can read the asset but cannot change it through this class.
 */
using UnityEngine;

namespace LuckyTower.Combat
{
    [CreateAssetMenu(fileName = "New Combat Settings", menuName = "Lucky Tower/Combat/Combat Settings", order = 1)]
    public class CombatSettings : ScriptableObject
    {
        [Header("Knockback")]
        [SerializeField]
        private Vector2 m_lightKnockbackStrength = new Vector2(7, 2);

        [SerializeField]
        private Vector2 m_mediumKnockbackStrength = new Vector2(9, 2);

        [SerializeField]
        private Vector2 m_heavyKnockbackStrength = new Vector2(13, 5);

        [SerializeField]
        private Vector2 m_deathKnockbackMod = new Vector2(0, 3);

        [SerializeField]
        private Vector2 m_deathHeadKnockback = new Vector2(5, 10);

        [SerializeField]
        private Vector2 m_enemyKnockbackDecrease = Vector2.zero;

        [SerializeField]
        private Vector2 m_hitDuringMovementIncrease = Vector2.zero;

        /// <summary>
        /// Min only clamps values entered in the inspector, which keeps this threshold above zero.
        /// The field initialisers are the defaults for a newly created asset.
        /// </summary>
        [Space, SerializeField, Min(0.001f)]
        private float m_knockbackStopVelocity = 0.1f;

        /// <summary>
        /// Inspector input under 0.1 is clamped to 0.1; the default of 0.95 sits above that limit.
        /// </summary>
        [SerializeField, Min(0.1f)]
        private float m_easeModifier = 0.95f;

        /// <summary>
        /// Same 0.1 floor as the ease modifier; the default of 0.2 satisfies it.
        /// </summary>
        [SerializeField, Min(0.1f)]
        private float m_minKnockbackTime = 0.2f;

        [Header("Other")]
        [SerializeField]
        private Vector2 m_throwStrength = new Vector2(2f, 1f);

        [SerializeField]
        private float m_minimumThrowDamageVelocity = 0;

        /// <summary>
        /// Off by default in a new asset.
        /// </summary>
        [SerializeField]
        private bool m_hitItems = false;

        [SerializeField]
        private Vector2 m_itemPushForce = new Vector2(120, 180);

        public Vector2 LightKnockbackStrength => m_lightKnockbackStrength;

        public Vector2 MediumKnockbackStrength => m_mediumKnockbackStrength;

        public Vector2 HeavyKnockbackStrength => m_heavyKnockbackStrength;

        public Vector2 DeathKnockbackMod => m_deathKnockbackMod;

        public Vector2 DeathHeadKnockback => m_deathHeadKnockback;

        public Vector2 EnemyKnockbackDecrease => m_enemyKnockbackDecrease;

        public Vector2 HitDuringMovementIncrease => m_hitDuringMovementIncrease;

        public float KnockbackStopVelocity => m_knockbackStopVelocity;

        public float EaseModifier => m_easeModifier;

        public float MinKnockbackTime => m_minKnockbackTime;

        public Vector2 ThrowStrength => m_throwStrength;

        public float MinimumThrowDamageVelocity => m_minimumThrowDamageVelocity;

        public bool HitItems => m_hitItems;

        public Vector2 ItemPushForce => m_itemPushForce;
    }
}
