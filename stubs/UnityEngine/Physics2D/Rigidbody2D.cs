// Stand-in for UnityEngine.Rigidbody2D: a body moved by the physics step (PhysicsWorld2D) by its velocity and gravity.
// Its position and rotation are its transform's (x, y and the z angle), so they are always in sync.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] RigidbodyConstraints2D m_Constraints;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_LinearDrag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] PhysicsMaterial2D m_Material;
        internal Vector2 m_Velocity;
        internal float m_AngularVelocity;                    // degrees per second
        internal float m_ForceX, m_ForceY, m_Torque;         // accumulated until the next step
        internal bool m_HasMovePosition, m_HasMoveRotation;
        internal Vector2 m_MovePosition;
        internal float m_MoveRotation;

        public Rigidbody2D() { PhysicsWorld2D.Register(this); }

        public RigidbodyType2D bodyType { get => m_BodyType; set { m_BodyType = value; if (value == RigidbodyType2D.Static) { m_Velocity = new Vector2(0f, 0f); m_AngularVelocity = 0f; } } }
        public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool simulated { get => m_Simulated; set { m_Simulated = value; Engine.s_liveVersion++; } }
        public RigidbodyConstraints2D constraints { get => m_Constraints; set => m_Constraints = value; }
        public bool freezeRotation
        {
            get => (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => m_Constraints = value ? m_Constraints | RigidbodyConstraints2D.FreezeRotation : m_Constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public float mass { get => m_Mass; set => m_Mass = value > 0.0001f ? value : 0.0001f; }
        public float drag { get => m_LinearDrag; set => m_LinearDrag = value < 0f ? 0f : value; }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value < 0f ? 0f : value; }
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }
        public Vector2 velocity { get => m_Velocity; set { if (m_BodyType != RigidbodyType2D.Static) m_Velocity = value; } }
        public float angularVelocity { get => m_AngularVelocity; set { if (m_BodyType != RigidbodyType2D.Static) m_AngularVelocity = value; } }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }
        /// <summary>The z angle in degrees.</summary>
        public float rotation
        {
            get => PhysicsWorld2D.AngleZ(transform);
            set => PhysicsWorld2D.SetAngleZ(transform, value);
        }
        /// <summary>
        /// The centre of mass here is always the body's position; Unity derives it from the
        /// attached colliders, so there it can lie away from the position. That also moves the
        /// lever arm that AddForceAtPosition uses for its torque.
        /// </summary>
        public Vector2 worldCenterOfMass => position;

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity = new Vector2(m_Velocity.x + force.x / m_Mass, m_Velocity.y + force.y / m_Mass);
            else { m_ForceX += force.x; m_ForceY += force.y; }
        }
        public void AddForceAtPosition(Vector2 force, Vector2 position) { AddForceAtPosition(force, position, ForceMode2D.Force); }
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            AddForce(force, mode);
            Vector2 c = worldCenterOfMass;
            AddTorque((position.x - c.x) * force.y - (position.y - c.y) * force.x, mode);
        }
        /// <summary>Torque in newton-metres; the inertia is that of the body's collider bounds.</summary>
        public void AddTorque(float torque) { AddTorque(torque, ForceMode2D.Force); }
        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_AngularVelocity += torque / inertia * Mathf2.Rad2Deg;
            else m_Torque += torque;
        }
        /// <summary>Moved there during the next physics step.</summary>
        public void MovePosition(Vector2 position) { m_HasMovePosition = true; m_MovePosition = position; }
        public void MoveRotation(float angle) { m_HasMoveRotation = true; m_MoveRotation = angle; }

        /// <summary>Mass times (w² + h²) / 12 of the bounds of the attached colliders.</summary>
        public float inertia
        {
            get
            {
                float w = 0f, h = 0f;
                foreach (Collider2D c in PhysicsWorld2D.AttachedColliders(this)) { Bounds b = c.bounds; w = System.Math.Max(w, b.size.x); h = System.Math.Max(h, b.size.y); }
                // Unity derives inertia from each collider's actual shape and offset about the
                // centre of mass. Only a single box centred on the body gives the same value as
                // this bounds formula.
                return System.Math.Max(0.001f, m_Mass * (w * w + h * h) / 12f);
            }
        }

        public int GetAttachedColliders(Collider2D[] results) { return PhysicsWorld2D.CopyTo(PhysicsWorld2D.AttachedColliders(this), results); }
    }

    /// <summary>Small constants of our own (the math stand-in owns Mathf).</summary>
    internal static class Mathf2
    {
        internal const float Deg2Rad = (float)(System.Math.PI / 180.0);
        internal const float Rad2Deg = (float)(180.0 / System.Math.PI);
    }
}
