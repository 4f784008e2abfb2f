// Stand-in for Unity's 2D physics value types: RaycastHit2D, ContactFilter2D, Collision2D, ContactPoint2D, ColliderDistance2D, enums.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    [System.Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    /// <summary>One hit of a ray or shape cast; converts to false when nothing was hit.</summary>
    public partial struct RaycastHit2D
    {
        internal Vector2 m_Point, m_Normal, m_Centroid;
        internal float m_Distance, m_Fraction;
        internal Collider2D m_Collider;
        public Vector2 point { get => m_Point; set => m_Point = value; }
        public Vector2 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider2D collider => m_Collider;
        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody2D body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    /// <summary>Which results a query or overlap keeps: layer mask, triggers.</summary>
    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public bool IsFilteringTrigger(Collider2D collider) { return !useTriggers && collider != null && collider.isTrigger; }
        public bool IsFilteringLayerMask(GameObject obj) { return useLayerMask && obj != null && (layerMask.value & (1 << obj.layer)) == 0; }
        /// <summary>True when the filter keeps this collider (triggers and layer mask).</summary>
        internal bool Keeps(Collider2D c)
        {
            // Only triggers and the layer mask are checked here. Unity's ContactFilter2D also
            // filters by depth and normal angle when those options are switched on.
            return !IsFilteringTrigger(c) && !IsFilteringLayerMask(c.gameObject);
        }
    }

    /// <summary>One contact point of a collision, as seen by the receiving collider (otherCollider).</summary>
    public partial struct ContactPoint2D
    {
        internal Vector2 m_Point, m_Normal, m_RelativeVelocity;
        internal float m_Separation;
        internal Collider2D m_Collider, m_OtherCollider;
        public Vector2 point => m_Point;
        public Vector2 normal => m_Normal;
    }

    /// <summary>The argument of OnCollisionEnter2D/Stay2D/Exit2D: collider is the other one, otherCollider the receiver's.</summary>
    public partial class Collision2D
    {
        internal Collider2D m_Collider, m_OtherCollider;
        internal Rigidbody2D m_Rigidbody, m_OtherRigidbody;
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];
        internal Vector2 m_RelativeVelocity;
        public Collider2D collider => m_Collider;
        public Rigidbody2D rigidbody => m_Rigidbody;
        public GameObject gameObject => m_Rigidbody != null ? m_Rigidbody.gameObject : (m_Collider != null ? m_Collider.gameObject : null);
        public int contactCount => m_Contacts.Length;
        public ContactPoint2D[] contacts => (ContactPoint2D[])m_Contacts.Clone();
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = System.Math.Min(contacts.Length, m_Contacts.Length);
            for (int i = 0; i < n; i++) contacts[i] = m_Contacts[i];
            return n;
        }
    }

    /// <summary>Result of Collider2D.Distance: separation (negative when overlapped), the closest points and the normal from A to B.</summary>
    public partial struct ColliderDistance2D
    {
        internal Vector2 m_PointA, m_PointB, m_Normal;
        internal float m_Distance;
        internal bool m_IsValid;
        public Vector2 normal => m_Normal;
        public float distance { get => m_Distance; set => m_Distance = value; }
    }
}
