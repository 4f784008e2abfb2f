// Stand-in for Unity's 2D colliders (Collider2D and its kinds) and PhysicsMaterial2D: world-space boxes and circles.
// Shapes: a box is offset+size (plus edgeRadius) scaled by lossyScale; under a z rotation the shape used is the
// axis-aligned box around the rotated box. A circle is offset+radius scaled by the larger |lossyScale| axis.
// An EdgeCollider2D is one thin box per segment, a PolygonCollider2D one box per path (the bounding box of its
// points), a CompositeCollider2D has no shape of its own: the colliders with usedByComposite under its body act
// as its parts, reported as the composite.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class PhysicsMaterial2D : Object
    {
        [SerializeField] float m_Friction = 0.4f;
        [SerializeField] float m_Bounciness;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float friction { get => m_Friction; set => m_Friction = value; }
        public float bounciness { get => m_Bounciness; set => m_Bounciness = value; }
    }

    public partial class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] bool m_UsedByEffector;
        [SerializeField] bool m_UsedByComposite;
        [SerializeField] PhysicsMaterial2D m_Material;
        [SerializeField] LayerMask m_ExcludeLayers;
        [SerializeField] float m_Density = 1f;

        public Collider2D() { PhysicsWorld2D.Register(this); }

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public bool usedByEffector { get => m_UsedByEffector; set => m_UsedByEffector = value; }
        public bool usedByComposite { get => m_UsedByComposite; set { m_UsedByComposite = value; Engine.s_liveVersion++; } }
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }
        public LayerMask excludeLayers { get => m_ExcludeLayers; set => m_ExcludeLayers = value; }
        internal Rigidbody2D m_exitBody;   // while the exit of a collider gone from the world is sent: the body it was attached to
        public Rigidbody2D attachedRigidbody => m_exitBody != null ? m_exitBody : GetComponentInParent<Rigidbody2D>();

        /// <summary>The world box around the collider's shapes (z at the transform).</summary>
        public Bounds bounds
        {
            get
            {
                var shapes = new List<Shape2D>();
                BuildShapes(shapes, this, null);
                float z = transform.position.z;
                if (shapes.Count == 0) { Vector3 p = transform.position; return new Bounds(new Vector3(p.x, p.y, z), new Vector3(0f, 0f, 0f)); }
                Aabb2 b = shapes[0].box;
                for (int i = 1; i < shapes.Count; i++) b = Aabb2.Union(b, shapes[i].box);
                return new Bounds(new Vector3((b.minX + b.maxX) * 0.5f, (b.minY + b.maxY) * 0.5f, z), new Vector3(b.maxX - b.minX, b.maxY - b.minY, 0f));
            }
        }

        /// <summary>Adds this collider's world shapes, reported as owner and moving with body.</summary>
        internal virtual void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body) { }

        public bool OverlapPoint(Vector2 point)
        {
            foreach (Shape2D s in PhysicsWorld2D.ShapesOf(this)) if (s.ContainsPoint(point.x, point.y)) return true;
            return false;
        }
        public Vector2 ClosestPoint(Vector2 position)
        {
            float bx = position.x, by = position.y, best = float.PositiveInfinity;
            foreach (Shape2D s in PhysicsWorld2D.ShapesOf(this))
            {
                s.Closest(position.x, position.y, out float cx, out float cy);
                float d = (cx - position.x) * (cx - position.x) + (cy - position.y) * (cy - position.y);
                if (d < best) { best = d; bx = cx; by = cy; }
            }
            return new Vector2(bx, by);
        }
        public ColliderDistance2D Distance(Collider2D collider) { return PhysicsWorld2D.Distance(this, collider); }
        public bool IsTouching(Collider2D collider) { return PhysicsWorld2D.Touching(this, collider); }
        public bool IsTouchingLayers(int layerMask) { return PhysicsWorld2D.TouchingLayers(this, layerMask); }
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(PhysicsWorld2D.OverlapCollider(this, contactFilter));
            return results.Count;
        }

        internal Pose2D Pose() { return Pose2D.Of(transform); }
        internal Aabb2 WorldBox(Pose2D pose, float minX, float minY, float maxX, float maxY)
        {
            Aabb2 b = Aabb2.Empty;
            b.Add(pose, minX, minY); b.Add(pose, maxX, minY); b.Add(pose, minX, maxY); b.Add(pose, maxX, maxY);
            return b;
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = new Vector2(1f, 1f);
        [SerializeField] float m_EdgeRadius;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body)
        {
            float hx = System.Math.Abs(m_Size.x) * 0.5f + m_EdgeRadius, hy = System.Math.Abs(m_Size.y) * 0.5f + m_EdgeRadius;
            Vector2 o = offset;
            into.Add(Shape2D.Box(this, owner, body, WorldBox(Pose(), o.x - hx, o.y - hy, o.x + hx, o.y + hy)));
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body)
        {
            Pose2D pose = Pose();
            pose.Apply(offset.x, offset.y, out float cx, out float cy);
            into.Add(Shape2D.Circle(this, owner, body, cx, cy, System.Math.Abs(m_Radius) * pose.MaxScale));
        }
    }

    public partial class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        [SerializeField] float m_EdgeRadius;
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set => m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public int pointCount => m_Points.Length;
        internal override void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body)
        {
            Pose2D pose = Pose();
            Vector2 o = offset;
            float r = m_EdgeRadius;
            for (int i = 0; i + 1 < m_Points.Length; i++)
            {
                Aabb2 b = Aabb2.Empty;
                b.Add(pose, m_Points[i].x + o.x, m_Points[i].y + o.y);
                b.Add(pose, m_Points[i + 1].x + o.x, m_Points[i + 1].y + o.y);
                b.minX -= r; b.minY -= r; b.maxX += r; b.maxY += r;
                into.Add(Shape2D.Box(this, owner, body, b));
            }
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        internal override void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body)
        {
            Pose2D pose = Pose();
            Vector2 o = offset;
            foreach (Vector2[] path in m_Paths)
            {
                if (path.Length == 0) continue;
                Aabb2 b = Aabb2.Empty;
                foreach (Vector2 p in path) b.Add(pose, p.x + o.x, p.y + o.y);
                into.Add(Shape2D.Box(this, owner, body, b));
            }
        }
    }

    public enum CompositeGeometryType { Outlines = 0, Polygons = 1 }
    public enum CompositeGenerationType { Synchronous = 0, Manual = 1 }

    public partial class CompositeCollider2D : Collider2D
    {
        [SerializeField] CompositeGeometryType m_GeometryType = CompositeGeometryType.Outlines;
        [SerializeField] CompositeGenerationType m_GenerationType = CompositeGenerationType.Synchronous;
        /// <summary>The parts are read live from the source colliders, so there is nothing to rebuild.</summary>
        public void GenerateGeometry() { }
        internal override void BuildShapes(List<Shape2D> into, Collider2D owner, Rigidbody2D body)
        {
            Rigidbody2D rb = attachedRigidbody;
            if (rb == null) return;
            foreach (Collider2D c in rb.GetComponentsInChildren<Collider2D>())
                if (c != this && c.usedByComposite && c.attachedRigidbody == rb) c.BuildShapes(into, owner, body);
        }
    }
}
