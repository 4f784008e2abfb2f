/*
 * Stores corpse template data set in the Inspector and exposes it read-only. That data is a pickup
 * item, a weapon, a death polygon collider, a platform effector, a graphics handler and a weapon
 * range start position.
 */
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class CorpseSpawner : MonoBehaviour
    {
        [SerializeField] PickupItem m_itemValues;
        [SerializeField] Weapon m_weaponValues;
        [SerializeField] PolygonCollider2D m_deathColliderValues;
        [SerializeField] PlatformEffector2D m_deathPlatformEffector;
        [SerializeField] CorpseGraphicsHandler m_graphicsValues;
        /// <summary>
        /// There are no setters, so these values come only from serialization.
        /// </summary>
        [SerializeField] Vector2 m_weaponRangeStartPos;

        //Properties
        public PickupItem ItemValues => m_itemValues;
        public Weapon WeaponValues => m_weaponValues;
        public PolygonCollider2D DeathColliderValues => m_deathColliderValues;
        public PlatformEffector2D DeathPlatformEffector => m_deathPlatformEffector;
        public CorpseGraphicsHandler GraphicsValues => m_graphicsValues;
        public Vector2 WeaponRangeStartPos => m_weaponRangeStartPos;
    }
}
