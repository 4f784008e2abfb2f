// Stand-in for Unity's 2D effectors and joints: they hold their values. A PlatformEffector2D with useOneWay makes a
// collider with usedByEffector solid only from its up side (PhysicsWorld2D reads it); its colliderMask, when used,
// keeps colliders on other layers from colliding with that collider at all.
namespace UnityEngine
{
    public partial class Effector2D : Behaviour
    {
        [SerializeField] bool m_UseColliderMask = true;
        [SerializeField] int m_ColliderMask = -1;
        public bool useColliderMask { get => m_UseColliderMask; set => m_UseColliderMask = value; }
        public int colliderMask { get => m_ColliderMask; set => m_ColliderMask = value; }
    }

    public partial class PlatformEffector2D : Effector2D
    {
        [SerializeField] float m_RotationalOffset;
        [SerializeField] bool m_UseOneWay = true;
        [SerializeField] float m_SurfaceArc = 180f;
        public float rotationalOffset { get => m_RotationalOffset; set => m_RotationalOffset = value; }
        public bool useOneWay { get => m_UseOneWay; set => m_UseOneWay = value; }
        public float surfaceArc { get => m_SurfaceArc; set => m_SurfaceArc = value; }
    }

    public partial class Joint2D : Behaviour
    {
        [SerializeField] Rigidbody2D m_ConnectedRigidBody;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        public Rigidbody2D connectedBody { get => m_ConnectedRigidBody; set => m_ConnectedRigidBody = value; }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
    }

    public partial class HingeJoint2D : AnchoredJoint2D
    {
    }

    public partial class DistanceJoint2D : AnchoredJoint2D
    {
    }

    public partial class RelativeJoint2D : Joint2D
    {
        [SerializeField] Vector2 m_LinearOffset;
        [SerializeField] float m_AngularOffset;
        public float angularOffset { get => m_AngularOffset; set => m_AngularOffset = value; }
        /// <summary>Where the joint pulls this body: the connected body's point at linearOffset (world origin without one).</summary>
        public Vector2 target
        {
            get
            {
                if (m_ConnectedRigidBodyOrNull() is Rigidbody2D rb)
                {
                    Pose2D pose = Pose2D.Of(rb.transform);
                    pose.Apply(m_LinearOffset.x, m_LinearOffset.y, out float x, out float y);
                    return new Vector2(x, y);
                }
                return m_LinearOffset;
            }
        }
        Rigidbody2D m_ConnectedRigidBodyOrNull() { Rigidbody2D rb = connectedBody; return rb != null ? rb : null; }
    }
}
