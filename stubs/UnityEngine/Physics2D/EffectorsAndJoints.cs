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
        [SerializeField] bool m_UseOneWayGrouping;
        [SerializeField] bool m_UseSideFriction;
        [SerializeField] bool m_UseSideBounce;
        [SerializeField] float m_SurfaceArc = 180f;
        [SerializeField] float m_SideArc = 1f;
        public float rotationalOffset { get => m_RotationalOffset; set => m_RotationalOffset = value; }
        public bool useOneWay { get => m_UseOneWay; set => m_UseOneWay = value; }
        public bool useOneWayGrouping { get => m_UseOneWayGrouping; set => m_UseOneWayGrouping = value; }
        public bool useSideFriction { get => m_UseSideFriction; set => m_UseSideFriction = value; }
        public bool useSideBounce { get => m_UseSideBounce; set => m_UseSideBounce = value; }
        public float surfaceArc { get => m_SurfaceArc; set => m_SurfaceArc = value; }
        public float sideArc { get => m_SideArc; set => m_SideArc = value; }
    }

    public partial struct JointAngleLimits2D { public float min { get; set; } public float max { get; set; } }
    public partial struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }

    public partial class Joint2D : Behaviour
    {
        [SerializeField] Rigidbody2D m_ConnectedRigidBody;
        [SerializeField] bool m_EnableCollision;
        [SerializeField] float m_BreakForce = float.PositiveInfinity;
        [SerializeField] float m_BreakTorque = float.PositiveInfinity;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        public Rigidbody2D connectedBody { get => m_ConnectedRigidBody; set => m_ConnectedRigidBody = value; }
        public bool enableCollision { get => m_EnableCollision; set => m_EnableCollision = value; }
        public float breakForce { get => m_BreakForce; set => m_BreakForce = value; }
        public float breakTorque { get => m_BreakTorque; set => m_BreakTorque = value; }
    }

    public partial class AnchoredJoint2D : Joint2D
    {
        [SerializeField] Vector2 m_Anchor;
        [SerializeField] Vector2 m_ConnectedAnchor;
        [SerializeField] bool m_AutoConfigureConnectedAnchor = true;
        public Vector2 anchor { get => m_Anchor; set => m_Anchor = value; }
        public Vector2 connectedAnchor { get => m_ConnectedAnchor; set => m_ConnectedAnchor = value; }
        public bool autoConfigureConnectedAnchor { get => m_AutoConfigureConnectedAnchor; set => m_AutoConfigureConnectedAnchor = value; }
    }

    public partial class HingeJoint2D : AnchoredJoint2D
    {
        [SerializeField] bool m_UseMotor;
        [SerializeField] bool m_UseLimits;
        [SerializeField] JointMotor2D m_Motor;
        [SerializeField] JointAngleLimits2D m_AngleLimits;
        public bool useMotor { get => m_UseMotor; set => m_UseMotor = value; }
        public bool useLimits { get => m_UseLimits; set => m_UseLimits = value; }
        public JointMotor2D motor { get => m_Motor; set => m_Motor = value; }
        public JointAngleLimits2D limits { get => m_AngleLimits; set => m_AngleLimits = value; }
    }

    public partial class DistanceJoint2D : AnchoredJoint2D
    {
        [SerializeField] float m_Distance = 1f;
        [SerializeField] bool m_AutoConfigureDistance = true;
        [SerializeField] bool m_MaxDistanceOnly;
        public float distance { get => m_Distance; set => m_Distance = value; }
        public bool autoConfigureDistance { get => m_AutoConfigureDistance; set => m_AutoConfigureDistance = value; }
        public bool maxDistanceOnly { get => m_MaxDistanceOnly; set => m_MaxDistanceOnly = value; }
    }

    public partial class RelativeJoint2D : Joint2D
    {
        [SerializeField] float m_MaxForce = 10000f;
        [SerializeField] float m_MaxTorque = 10000f;
        [SerializeField] float m_CorrectionScale = 0.3f;
        [SerializeField] bool m_AutoConfigureOffset = true;
        [SerializeField] Vector2 m_LinearOffset;
        [SerializeField] float m_AngularOffset;
        public float maxForce { get => m_MaxForce; set => m_MaxForce = value; }
        public float maxTorque { get => m_MaxTorque; set => m_MaxTorque = value; }
        public float correctionScale { get => m_CorrectionScale; set => m_CorrectionScale = value; }
        public bool autoConfigureOffset { get => m_AutoConfigureOffset; set => m_AutoConfigureOffset = value; }
        public Vector2 linearOffset { get => m_LinearOffset; set => m_LinearOffset = value; }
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
