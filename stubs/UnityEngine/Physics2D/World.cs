// Stand-in for the 2D physics engine behind Unity's Physics2D: registry of colliders and bodies, the fixed step
// (gravity, drag, moving, pushing out of solid colliders), contacts and the trigger/collision messages.
// Geometry is axis-aligned boxes and circles in world space (see Colliders.cs). Body rotation is kept on the
// transform but does not turn shapes beyond their enclosing box.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Position, rotation matrix and scale of a transform, to map local points to the world.</summary>
    internal struct Pose2D
    {
        public float px, py, r00, r01, r10, r11, sx, sy;
        public static Pose2D Of(Transform t)
        {
            Vector3 p = t.position, s = t.lossyScale;
            Quaternion q = t.rotation;
            float x = q.x, y = q.y, z = q.z, w = q.w;
            if (x == 0f && y == 0f && z == 0f && w == 0f) w = 1f;
            return new Pose2D
            {
                px = p.x, py = p.y, sx = s.x, sy = s.y,
                r00 = 1f - 2f * (y * y + z * z), r01 = 2f * (x * y - w * z),
                r10 = 2f * (x * y + w * z), r11 = 1f - 2f * (x * x + z * z),
            };
        }
        public void Apply(float lx, float ly, out float wx, out float wy)
        {
            float x = lx * sx, y = ly * sy;
            wx = px + r00 * x + r01 * y;
            wy = py + r10 * x + r11 * y;
        }
        public float MaxScale => Math.Max(Math.Abs(sx), Math.Abs(sy));
    }

    internal struct Aabb2
    {
        public float minX, minY, maxX, maxY;
        public static Aabb2 Empty => new Aabb2 { minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity };
        public void Add(Pose2D pose, float lx, float ly) { pose.Apply(lx, ly, out float x, out float y); Add(x, y); }
        public void Add(float x, float y) { minX = Math.Min(minX, x); minY = Math.Min(minY, y); maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y); }
        public static Aabb2 Union(Aabb2 a, Aabb2 b) { return new Aabb2 { minX = Math.Min(a.minX, b.minX), minY = Math.Min(a.minY, b.minY), maxX = Math.Max(a.maxX, b.maxX), maxY = Math.Max(a.maxY, b.maxY) }; }
        public Aabb2 Moved(float dx, float dy) { return new Aabb2 { minX = minX + dx, minY = minY + dy, maxX = maxX + dx, maxY = maxY + dy }; }
        public Aabb2 Grown(float hx, float hy) { return new Aabb2 { minX = minX - hx, minY = minY - hy, maxX = maxX + hx, maxY = maxY + hy }; }
        public bool Overlaps(Aabb2 o, float margin) { return minX <= o.maxX + margin && o.minX <= maxX + margin && minY <= o.maxY + margin && o.minY <= maxY + margin; }
        public float cx => (minX + maxX) * 0.5f;
        public float cy => (minY + maxY) * 0.5f;
    }

    /// <summary>One world shape of a collider: a box or a circle. owner is the collider reported (a composite for its parts).</summary>
    internal sealed class Shape2D
    {
        public Collider2D source, owner;
        public Rigidbody2D body;
        public bool circle, trigger;
        public float cx, cy, r;
        public Aabb2 box;
        public int layer;
        public PlatformEffector2D effector;

        public static Shape2D Box(Collider2D source, Collider2D owner, Rigidbody2D body, Aabb2 box)
        {
            return new Shape2D { source = source, owner = owner, body = body, box = box, cx = box.cx, cy = box.cy };
        }
        public static Shape2D Circle(Collider2D source, Collider2D owner, Rigidbody2D body, float cx, float cy, float r)
        {
            return new Shape2D { source = source, owner = owner, body = body, circle = true, cx = cx, cy = cy, r = r, box = new Aabb2 { minX = cx - r, minY = cy - r, maxX = cx + r, maxY = cy + r } };
        }
        public bool dynamic => body != null && body.bodyType == RigidbodyType2D.Dynamic;
        public bool moving => body != null && body.bodyType != RigidbodyType2D.Static;
        public void Translate(float dx, float dy) { cx += dx; cy += dy; box = box.Moved(dx, dy); }
        public bool ContainsPoint(float x, float y)
        {
            if (circle) return (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r;
            return x >= box.minX && x <= box.maxX && y >= box.minY && y <= box.maxY;
        }
        public void Closest(float x, float y, out float ox, out float oy)
        {
            if (circle)
            {
                float dx = x - cx, dy = y - cy, d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d <= r) { ox = x; oy = y; return; }
                ox = cx + dx / d * r; oy = cy + dy / d * r;
                return;
            }
            ox = Math.Min(Math.Max(x, box.minX), box.maxX);
            oy = Math.Min(Math.Max(y, box.minY), box.maxY);
        }
        /// <summary>Overlap with a circle (touching counts).</summary>
        public bool OverlapsCircle(float x, float y, float radius)
        {
            Closest(x, y, out float px, out float py);
            if (circle) { float d = (float)Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)); return d <= r + radius; }
            return (px - x) * (px - x) + (py - y) * (py - y) <= radius * radius;
        }
    }

    /// <summary>An unordered pair of colliders, compared by reference.</summary>
    internal struct ColliderPair : IEquatable<ColliderPair>
    {
        public readonly Collider2D a, b;
        public ColliderPair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }
        public bool Equals(ColliderPair o) { return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)); }
        public override bool Equals(object obj) { return obj is ColliderPair o && Equals(o); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
    }

    /// <summary>A pair in contact during a step: a and b as first found, the contacts as seen from a (normal from b to a).</summary>
    internal sealed class ContactPair
    {
        public Collider2D a, b;
        public Rigidbody2D bodyA, bodyB;
        public bool trigger;
        public Vector2 velA, velB;
        public readonly List<float[]> points = new List<float[]>();   // x, y, nx, ny, separation
    }

    internal static class PhysicsWorld2D
    {
        /// <summary>
        /// This is fixed at 0.01, Unity's default for Physics2D.defaultContactOffset. Changing that
        /// setting has no effect on the contact and touching tests that use this constant.
        /// </summary>
        internal const float c_contactOffset = 0.01f;
        const float c_slop = 1e-5f;
        const int c_iterations = 4;

        static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        static readonly Action s_step = Step;
        internal static readonly HashSet<ColliderPair> s_ignored = new HashSet<ColliderPair>();
        internal static readonly int[] s_layerMasks = NewLayerMasks();
        static Dictionary<ColliderPair, ContactPair> s_contacts = new Dictionary<ColliderPair, ContactPair>();
        static HashSet<ColliderPair> s_passing = new HashSet<ColliderPair>();   // one-way pairs entered from a blocked side

        static int[] NewLayerMasks() { var m = new int[32]; for (int i = 0; i < 32; i++) m[i] = -1; return m; }

        #region Registry
        internal static void Register(Collider2D c) { s_colliders.Add(c); Engine.s_liveVersion++; Hook(); }
        internal static void Register(Rigidbody2D b) { s_bodies.Add(b); Engine.s_liveVersion++; Hook(); }
        internal static void Hook() { if (!EngineLoop.s_fixedStepHooks.Contains(s_step)) EngineLoop.s_fixedStepHooks.Add(s_step); }

        /// <summary>In the world: alive, enabled, active, and not part of a prefab asset.</summary>
        internal static bool IsLive(Behaviour c) { return Object.IsAlive(c) && c.enabled && InWorld(c.gameObject); }
        internal static bool IsLiveBody(Rigidbody2D b) { return Object.IsAlive(b) && b.simulated && InWorld(b.gameObject); }
        static bool InWorld(GameObject go) { return Object.IsAlive(go) && go.activeInHierarchy && !Engine.IsAssetGO(go); }

        // The live colliders with their owner and body, as they stood at the live and hierarchy versions noted.
        static readonly List<(Collider2D collider, Collider2D owner, Rigidbody2D body)> s_live = new List<(Collider2D, Collider2D, Rigidbody2D)>();
        static int s_liveAt = -1, s_liveHierarchyAt = -1;

        /// <summary>Every live shape of the world, composite parts reported as their composite.</summary>
        internal static List<Shape2D> Shapes()
        {
            if (s_liveAt != Engine.s_liveVersion || s_liveHierarchyAt != Engine.s_hierarchyVersion) FindLive();
            var list = new List<Shape2D>();
            foreach (var (c, owner, body) in s_live)
            {
                int start = list.Count;
                c.BuildShapes(list, owner, body);
                Describe(list, start, owner);
            }
            return list;
        }

        static void FindLive()
        {
            s_colliders.RemoveAll(c => !Object.IsAlive(c) || Engine.IsAssetGO(c.gameObject));   // a prefab asset's collider never enters the world
            s_live.Clear();
            foreach (Collider2D c in s_colliders)
            {
                if (c is CompositeCollider2D || !IsLive(c)) continue;
                Collider2D owner = c;
                Rigidbody2D body = c.attachedRigidbody;
                if (c.usedByComposite && body != null)
                {
                    CompositeCollider2D comp = body.GetComponent<CompositeCollider2D>();
                    if (comp != null) { if (!IsLive(comp)) continue; owner = comp; }
                }
                if (body != null && !IsLiveBody(body)) continue;
                s_live.Add((c, owner, body));
            }
            s_liveAt = Engine.s_liveVersion;
            s_liveHierarchyAt = Engine.s_hierarchyVersion;
        }

        /// <summary>The shapes of one collider (its parts for a composite), live or not.</summary>
        internal static List<Shape2D> ShapesOf(Collider2D c)
        {
            var list = new List<Shape2D>();
            if (!Object.IsAlive(c)) return list;
            c.BuildShapes(list, c, c.attachedRigidbody);
            Describe(list, 0, c);
            return list;
        }

        static void Describe(List<Shape2D> list, int start, Collider2D owner)
        {
            if (start >= list.Count) return;
            bool trigger = owner.isTrigger;
            int layer = owner.gameObject.layer;
            PlatformEffector2D effector = null;
            if (owner.usedByEffector)
            {
                effector = owner.GetComponent<PlatformEffector2D>();
                if (effector != null && !IsLive(effector)) effector = null;
            }
            for (int i = start; i < list.Count; i++) { list[i].trigger = trigger; list[i].layer = layer; list[i].effector = effector; }
        }

        internal static List<Collider2D> AttachedColliders(Rigidbody2D body)
        {
            var list = new List<Collider2D>();
            foreach (Collider2D c in s_colliders.ToArray())
                if (IsLive(c) && ReferenceEquals(c.attachedRigidbody, body)) list.Add(c);
            return list;
        }

        internal static int CopyTo<T>(List<T> items, T[] results)
        {
            int n = Math.Min(items.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = items[i];
            return n;
        }
        #endregion

        #region Pair rules and geometry
        /// <summary>Whether two shapes may touch at all: different colliders and bodies, not ignored, the layer matrix, excludeLayers and effector masks.</summary>
        internal static bool CanInteract(Shape2D s, Shape2D o)
        {
            if (ReferenceEquals(s.owner, o.owner)) return false;
            if (s.body != null && ReferenceEquals(s.body, o.body)) return false;
            if (s_ignored.Count > 0 && (s_ignored.Contains(new ColliderPair(s.owner, o.owner)) || s_ignored.Contains(new ColliderPair(s.source, o.source)))) return false;
            if ((s_layerMasks[s.layer & 31] & (1 << o.layer)) == 0) return false;
            if ((s.owner.excludeLayers.value & (1 << o.layer)) != 0 || (o.owner.excludeLayers.value & (1 << s.layer)) != 0) return false;
            if (s.effector != null && s.effector.useColliderMask && (s.effector.colliderMask & (1 << o.layer)) == 0) return false;
            if (o.effector != null && o.effector.useColliderMask && (o.effector.colliderMask & (1 << s.layer)) == 0) return false;
            return true;
        }

        /// <summary>
        /// Signed penetration of a into b (negative: the gap), and the normal (nx, ny) from b to a along which a leaves b.
        /// For two boxes the axis is the one on which they were apart before this step's moves (ad, bd), else the shallower.
        /// </summary>
        internal static float Separate(Shape2D a, Shape2D b, float adx, float ady, float bdx, float bdy, out float nx, out float ny)
        {
            if (a.circle && b.circle)
            {
                float dx = a.cx - b.cx, dy = a.cy - b.cy, d = (float)Math.Sqrt(dx * dx + dy * dy);
                if (d < 1e-6f) { nx = 0f; ny = 1f; } else { nx = dx / d; ny = dy / d; }
                return a.r + b.r - d;
            }
            if (a.circle) return CircleBox(a.cx, a.cy, a.r, b.box, out nx, out ny);
            if (b.circle) { float depth = CircleBox(b.cx, b.cy, b.r, a.box, out nx, out ny); nx = -nx; ny = -ny; return depth; }
            return BoxBox(a.box, b.box, a.box.Moved(-adx, -ady), b.box.Moved(-bdx, -bdy), out nx, out ny);
        }

        static float CircleBox(float x, float y, float r, Aabb2 b, out float nx, out float ny)
        {
            float px = Math.Min(Math.Max(x, b.minX), b.maxX), py = Math.Min(Math.Max(y, b.minY), b.maxY);
            float dx = x - px, dy = y - py, d = (float)Math.Sqrt(dx * dx + dy * dy);
            if (d > 1e-6f) { nx = dx / d; ny = dy / d; return r - d; }
            float left = x - b.minX, right = b.maxX - x, down = y - b.minY, up = b.maxY - y;
            float m = Math.Min(Math.Min(left, right), Math.Min(down, up));
            if (m == up) { nx = 0f; ny = 1f; }
            else if (m == down) { nx = 0f; ny = -1f; }
            else if (m == right) { nx = 1f; ny = 0f; }
            else { nx = -1f; ny = 0f; }
            return m + r;
        }

        static float BoxBox(Aabb2 a, Aabb2 b, Aabb2 pa, Aabb2 pb, out float nx, out float ny)
        {
            float ox = Math.Min(a.maxX, b.maxX) - Math.Max(a.minX, b.minX);
            float oy = Math.Min(a.maxY, b.maxY) - Math.Max(a.minY, b.minY);
            if (ox <= 0f || oy <= 0f)
            {
                if (ox <= 0f && oy <= 0f)
                {
                    if (ox < oy) { nx = a.cx >= b.cx ? 1f : -1f; ny = 0f; } else { nx = 0f; ny = a.cy >= b.cy ? 1f : -1f; }
                    return -(float)Math.Sqrt(ox * ox + oy * oy);
                }
                if (ox <= 0f) { nx = a.cx >= b.cx ? 1f : -1f; ny = 0f; return ox; }
                nx = 0f; ny = a.cy >= b.cy ? 1f : -1f; return oy;
            }
            const float eps = 1e-4f;
            float pox = Math.Min(pa.maxX, pb.maxX) - Math.Max(pa.minX, pb.minX);
            float poy = Math.Min(pa.maxY, pb.maxY) - Math.Max(pa.minY, pb.minY);
            float up = b.maxY - a.minY, down = a.maxY - b.minY, right = b.maxX - a.minX, left = a.maxX - b.minX;
            if (poy <= eps && pox > eps)
            {
                nx = 0f;
                if (pa.cy >= pb.cy) { ny = 1f; return up; }
                ny = -1f; return down;
            }
            if (pox <= eps && poy > eps)
            {
                ny = 0f;
                if (pa.cx >= pb.cx) { nx = 1f; return right; }
                nx = -1f; return left;
            }
            float m = Math.Min(Math.Min(up, down), Math.Min(left, right));
            if (m == up) { nx = 0f; ny = 1f; }
            else if (m == down) { nx = 0f; ny = -1f; }
            else if (m == right) { nx = 1f; ny = 0f; }
            else { nx = -1f; ny = 0f; }
            return m;
        }

        /// <summary>A contact point between a and b for a normal from b to a.</summary>
        static void ContactPoint(Shape2D a, Shape2D b, float nx, float ny, out float x, out float y)
        {
            if (a.circle) { x = a.cx - nx * a.r; y = a.cy - ny * a.r; return; }
            if (b.circle) { x = b.cx + nx * b.r; y = b.cy + ny * b.r; return; }
            float lo = Math.Max(a.box.minX, b.box.minX), hi = Math.Min(a.box.maxX, b.box.maxX);
            x = lo <= hi ? (lo + hi) * 0.5f : (nx > 0f ? b.box.maxX : b.box.minX);
            lo = Math.Max(a.box.minY, b.box.minY); hi = Math.Min(a.box.maxY, b.box.maxY);
            y = lo <= hi ? (lo + hi) * 0.5f : (ny > 0f ? b.box.maxY : b.box.minY);
            if (nx > 0.5f) x = b.box.maxX; else if (nx < -0.5f) x = b.box.minX;
            if (ny > 0.5f) y = b.box.maxY; else if (ny < -0.5f) y = b.box.minY;
        }

        /// <summary>A one-way platform p lets body shape s rest on it only from its up side; s entering from elsewhere passes until it has left.</summary>
        static bool OneWayBlocks(Shape2D s, Shape2D p, float nx, float ny, bool entering)
        {
            PlatformEffector2D e = p.effector;
            if (e == null || !e.useOneWay) return true;
            var key = new ColliderPair(s.owner, p.owner);
            if (s_passing.Contains(key)) return false;
            float a = (AngleZ(e.transform) + e.rotationalOffset) * Mathf2.Deg2Rad;
            float ux = -(float)Math.Sin(a), uy = (float)Math.Cos(a);
            float limit = Math.Max((float)Math.Cos(e.surfaceArc * 0.5f * Mathf2.Deg2Rad), 0.01f);
            if (nx * ux + ny * uy > limit) return true;
            if (entering) s_passing.Add(key);
            return false;
        }

        internal static float AngleZ(Transform t)
        {
            Quaternion q = t.rotation;
            if (q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f) return 0f;
            return 2f * (float)Math.Atan2(q.z, q.w) * Mathf2.Rad2Deg;
        }
        internal static void SetAngleZ(Transform t, float degrees)
        {
            Vector3 e = t.eulerAngles;
            t.eulerAngles = new Vector3(e.x, e.y, degrees);
        }
        #endregion

        #region The step
        /// <summary>
        /// Every live simulated body is integrated on every fixed step, and none is ever put to
        /// sleep. In Unity a body that has come to rest falls asleep by default and is skipped
        /// until something wakes it.
        /// </summary>
        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            if (!(dt > 0f)) dt = 0.02f;
            s_bodies.RemoveAll(b => !Object.IsAlive(b) || Engine.IsAssetGO(b.gameObject));
            var bodies = new List<Rigidbody2D>();
            foreach (Rigidbody2D b in s_bodies.ToArray()) if (IsLiveBody(b)) bodies.Add(b);

            var moved = new Dictionary<Rigidbody2D, float[]>();
            foreach (Rigidbody2D b in bodies) moved[b] = Integrate(b, dt);

            List<Shape2D> shapes = Shapes();
            var velocities = new Dictionary<Rigidbody2D, Vector2>();
            foreach (Rigidbody2D b in bodies) velocities[b] = b.m_Velocity;
            Resolve(shapes, moved);
            Contacts(shapes, velocities);
        }

        /// <summary>Gravity, forces and drag for dynamic bodies, then the move by velocity (or MovePosition). Returns the displacement.</summary>
        static float[] Integrate(Rigidbody2D b, float dt)
        {
            var disp = new float[2];
            RigidbodyConstraints2D cons = b.constraints;
            if (b.bodyType == RigidbodyType2D.Static) { b.m_ForceX = b.m_ForceY = b.m_Torque = 0f; b.m_HasMovePosition = b.m_HasMoveRotation = false; return disp; }
            float vx = b.m_Velocity.x, vy = b.m_Velocity.y, w = b.m_AngularVelocity;
            if (b.bodyType == RigidbodyType2D.Dynamic)
            {
                Vector2 g = Physics2D.gravity;
                float im = 1f / b.mass, gs = b.gravityScale;
                vx += (g.x * gs + b.m_ForceX * im) * dt;
                vy += (g.y * gs + b.m_ForceY * im) * dt;
                float damp = 1f / (1f + dt * b.drag);
                vx *= damp; vy *= damp;
                if (b.m_Torque != 0f) w += b.m_Torque / b.inertia * dt * Mathf2.Rad2Deg;
                w *= 1f / (1f + dt * b.angularDrag);
            }
            b.m_ForceX = b.m_ForceY = b.m_Torque = 0f;
            if ((cons & RigidbodyConstraints2D.FreezePositionX) != 0) vx = 0f;
            if ((cons & RigidbodyConstraints2D.FreezePositionY) != 0) vy = 0f;
            if ((cons & RigidbodyConstraints2D.FreezeRotation) != 0) w = 0f;
            b.m_Velocity = new Vector2(vx, vy);
            b.m_AngularVelocity = w;

            Transform t = b.transform;
            Vector3 p = t.position;
            float x = p.x + vx * dt, y = p.y + vy * dt;
            if (b.m_HasMovePosition) { x = b.m_MovePosition.x; y = b.m_MovePosition.y; b.m_HasMovePosition = false; }
            if (x != p.x || y != p.y) { t.position = new Vector3(x, y, p.z); disp[0] = x - p.x; disp[1] = y - p.y; }
            if (b.m_HasMoveRotation) { SetAngleZ(t, b.m_MoveRotation); b.m_HasMoveRotation = false; }
            else if (w != 0f) SetAngleZ(t, AngleZ(t) + w * dt);
            return disp;
        }

        /// <summary>Pushes dynamic bodies out of solid shapes on the chosen axis and removes the velocity into the surface.</summary>
        static void Resolve(List<Shape2D> shapes, Dictionary<Rigidbody2D, float[]> moved)
        {
            var byBody = new Dictionary<Rigidbody2D, List<Shape2D>>();
            var dyn = new List<Shape2D>();
            var solid = new List<Shape2D>();
            foreach (Shape2D s in shapes)
            {
                if (s.trigger) continue;
                solid.Add(s);
                if (s.body == null) continue;
                if (!byBody.TryGetValue(s.body, out var l)) byBody[s.body] = l = new List<Shape2D>();
                l.Add(s);
                if (s.dynamic) dyn.Add(s);
            }
            if (dyn.Count == 0) return;
            float[] none = new float[2];
            // Overlaps are removed by moving bodies straight out along the chosen axis, for at
            // most c_iterations passes, with the push between two dynamic bodies shared by mass.
            // Unity's Box2D solver works through contact impulses over its velocity and position
            // iterations instead, so stacked and resting bodies settle differently here.
            for (int iter = 0; iter < c_iterations; iter++)
            {
                bool any = false;
                foreach (Shape2D s in dyn)
                {
                    foreach (Shape2D o in solid)
                    {
                        if (ReferenceEquals(o.body, s.body) || !s.box.Overlaps(o.box, 0f) || !CanInteract(s, o)) continue;
                        float[] sd = moved.TryGetValue(s.body, out var d1) ? d1 : none;
                        float[] od = o.body != null && moved.TryGetValue(o.body, out var d2) ? d2 : none;
                        float depth = Separate(s, o, sd[0], sd[1], od[0], od[1], out float nx, out float ny);
                        if (depth <= c_slop) continue;
                        if (!OneWayBlocks(s, o, nx, ny, true) || !OneWayBlocks(o, s, -nx, -ny, true)) continue;
                        any = true;
                        Rigidbody2D sb = s.body, ob = o.body != null && o.dynamic ? o.body : null;
                        float share = ob == null ? 1f : ob.mass / (sb.mass + ob.mass);
                        MoveBody(sb, nx * depth * share, ny * depth * share, byBody, moved);
                        if (ob != null) MoveBody(ob, -nx * depth * (1f - share), -ny * depth * (1f - share), byBody, moved);
                        Respond(s, o, nx, ny);
                    }
                }
                if (!any) break;
            }
        }

        static void MoveBody(Rigidbody2D b, float dx, float dy, Dictionary<Rigidbody2D, List<Shape2D>> byBody, Dictionary<Rigidbody2D, float[]> moved)
        {
            RigidbodyConstraints2D cons = b.constraints;
            if ((cons & RigidbodyConstraints2D.FreezePositionX) != 0) dx = 0f;
            if ((cons & RigidbodyConstraints2D.FreezePositionY) != 0) dy = 0f;
            if (dx == 0f && dy == 0f) return;
            Transform t = b.transform;
            Vector3 p = t.position;
            t.position = new Vector3(p.x + dx, p.y + dy, p.z);
            if (byBody.TryGetValue(b, out var list)) foreach (Shape2D s in list) s.Translate(dx, dy);
            if (moved.TryGetValue(b, out var d)) { d[0] += dx; d[1] += dy; }
        }

        /// <summary>Velocity change of a contact: the approach speed goes (bounciness: reversed), friction slows the sliding.</summary>
        static void Respond(Shape2D s, Shape2D o, float nx, float ny)
        {
            Rigidbody2D sb = s.body, ob = o.moving ? o.body : null;
            Vector2 vs = sb.m_Velocity, vo = ob != null ? ob.m_Velocity : new Vector2(0f, 0f);
            float rx = vs.x - vo.x, ry = vs.y - vo.y, vn = rx * nx + ry * ny;
            // Whenever a body is pushed upward by a contact, its spin is cut to 0.8 of its value
            // and zeroed below 1 degree per second. Box2D, which Unity uses, has no such rule:
            // there spin changes through contact friction and angular drag.
            if (ny > 0.5f) { sb.m_AngularVelocity *= 0.8f; if (Math.Abs(sb.m_AngularVelocity) < 1f) sb.m_AngularVelocity = 0f; }
            if (vn >= 0f) return;
            float e = Math.Max(Bounciness(s), Bounciness(o));
            // The bounce threshold is fixed at 1, which is Unity's default for
            // Physics2D.bounceThreshold. This code never reads that setting, so changing it has no
            // effect here.
            if (-vn < 1f) e = 0f;
            float mu = (float)Math.Sqrt(Friction(s) * Friction(o));
            float tx = -ny, ty = nx, vt = rx * tx + ry * ty;
            float jn = -(1f + e) * vn;
            float jt = -Math.Sign(vt) * Math.Min(Math.Abs(vt), mu * jn);
            float dvx = nx * jn + tx * jt, dvy = ny * jn + ty * jt;
            float shareS = 1f;
            if (ob != null && o.dynamic) shareS = ob.mass / (sb.mass + ob.mass);
            SetVelocity(sb, vs.x + dvx * shareS, vs.y + dvy * shareS);
            if (ob != null && o.dynamic) SetVelocity(ob, vo.x - dvx * (1f - shareS), vo.y - dvy * (1f - shareS));
        }

        static void SetVelocity(Rigidbody2D b, float x, float y)
        {
            RigidbodyConstraints2D cons = b.constraints;
            if ((cons & RigidbodyConstraints2D.FreezePositionX) != 0) x = 0f;
            if ((cons & RigidbodyConstraints2D.FreezePositionY) != 0) y = 0f;
            b.m_Velocity = new Vector2(x, y);
        }

        static PhysicsMaterial2D Material(Shape2D s)
        {
            PhysicsMaterial2D m = s.source.sharedMaterial;
            if (m == null) m = s.owner.sharedMaterial;
            if (m == null && s.body != null) m = s.body.sharedMaterial;
            return m;
        }
        static float Friction(Shape2D s) { PhysicsMaterial2D m = Material(s); return m != null ? Math.Max(0f, m.friction) : 0.4f; }
        static float Bounciness(Shape2D s) { PhysicsMaterial2D m = Material(s); return m != null ? Math.Max(0f, m.bounciness) : 0f; }

        /// <summary>Finds the touching pairs (at least one body; solid pairs need a dynamic one) and sends Enter/Stay/Exit against the previous step.</summary>
        static void Contacts(List<Shape2D> shapes, Dictionary<Rigidbody2D, Vector2> velocities)
        {
            var current = new Dictionary<ColliderPair, ContactPair>();
            var passing = new HashSet<ColliderPair>();
            foreach (Shape2D s in shapes)
            {
                if (!s.moving) continue;
                foreach (Shape2D o in shapes)
                {
                    if (ReferenceEquals(o, s) || ReferenceEquals(o.body, s.body)) continue;
                    if (!s.box.Overlaps(o.box, c_contactOffset) || !CanInteract(s, o)) continue;
                    bool trigger = s.trigger || o.trigger;
                    // A solid pair with no dynamic body is always dropped, so kinematic–kinematic
                    // and kinematic–static collisions never report here. In Unity they do report
                    // when the kinematic body has useFullKinematicContacts switched on.
                    if (!trigger && !s.dynamic && !o.dynamic) continue;
                    var key = new ColliderPair(s.owner, o.owner);
                    if (o.moving && current.TryGetValue(key, out var known) && !ReferenceEquals(known.a, s.owner)) continue;   // found from o's side
                    float depth = Separate(s, o, 0f, 0f, 0f, 0f, out float nx, out float ny);
                    if (depth <= (trigger ? -1e-4f : -c_contactOffset)) continue;
                    if (!trigger && (s_passing.Contains(key)))
                    {
                        if (depth > 0f) passing.Add(key);
                        continue;
                    }
                    if (!trigger && (!OneWayBlocks(s, o, nx, ny, false) || !OneWayBlocks(o, s, -nx, -ny, false))) continue;
                    if (!current.TryGetValue(key, out var pair))
                    {
                        pair = new ContactPair { a = s.owner, b = o.owner, bodyA = s.body, bodyB = o.body, trigger = trigger };
                        pair.velA = s.body != null && velocities.TryGetValue(s.body, out var va) ? va : new Vector2(0f, 0f);
                        pair.velB = o.body != null && velocities.TryGetValue(o.body, out var vb) ? vb : new Vector2(0f, 0f);
                        current[key] = pair;
                    }
                    ContactPoint(s, o, nx, ny, out float px, out float py);
                    pair.points.Add(new[] { px, py, nx, ny, -depth });
                }
            }
            s_passing = passing;

            Dictionary<ColliderPair, ContactPair> previous = s_contacts;
            s_contacts = current;
            var enter = new List<ContactPair>();
            var stay = new List<ContactPair>();
            var exit = new List<ContactPair>();
            foreach (var kv in current)
            {
                if (previous.TryGetValue(kv.Key, out var old))
                {
                    if (old.trigger == kv.Value.trigger) { stay.Add(kv.Value); continue; }
                    exit.Add(old);
                }
                enter.Add(kv.Value);
            }
            foreach (var kv in previous) if (!current.ContainsKey(kv.Key)) exit.Add(kv.Value);
            // A collider that an earlier callback of the step disabled or deactivated gets no more Enter or Stay, as in Unity.
            foreach (ContactPair p in enter) if (IsLive(p.a) && IsLive(p.b)) Dispatch(p, "Enter");
            foreach (ContactPair p in stay) if (IsLive(p.a) && IsLive(p.b)) Dispatch(p, "Stay");
            foreach (ContactPair p in exit) { p.points.Clear(); DispatchExit(p); }
        }

        /// <summary>
        /// A collider destroyed while it touches another: Unity disables it on its way out, and that disabling sends the exit
        /// (Physics2D.callbacksOnDisable) while its object still holds its components. Sent here, before the destruction; the
        /// next step does not send it again.
        /// </summary>
        internal static void ExitOfDestroyed(Func<Collider2D, bool> destroyed)
        {
            var gone = new List<ColliderPair>();
            foreach (var kv in s_contacts)
                if (destroyed(kv.Key.a) || destroyed(kv.Key.b)) gone.Add(kv.Key);
            foreach (ColliderPair key in gone)
            {
                if (!s_contacts.TryGetValue(key, out ContactPair p)) continue;
                s_contacts.Remove(key);
                p.points.Clear();
                Dispatch(p, "Exit");
            }
        }

        /// <summary>Unity sends the exit of a collider disabled, deactivated or destroyed as it goes, still attached to its body: it reports that body.</summary>
        static void DispatchExit(ContactPair p)
        {
            if (!IsLive(p.a)) p.a.m_exitBody = p.bodyA;
            if (!IsLive(p.b)) p.b.m_exitBody = p.bodyB;
            Dispatch(p, "Exit");
            p.a.m_exitBody = null;
            p.b.m_exitBody = null;
        }

        static void Dispatch(ContactPair p, string phase)
        {
            if (p.trigger)
            {
                Send(p.a, p.bodyA, "OnTrigger" + phase + "2D", p.b);
                Send(p.b, p.bodyB, "OnTrigger" + phase + "2D", p.a);
                return;
            }
            Send(p.a, p.bodyA, "OnCollision" + phase + "2D", MakeCollision(p, true));
            Send(p.b, p.bodyB, "OnCollision" + phase + "2D", MakeCollision(p, false));
        }

        static Collision2D MakeCollision(ContactPair p, bool forA)
        {
            Collider2D self = forA ? p.a : p.b, other = forA ? p.b : p.a;
            Vector2 vSelf = forA ? p.velA : p.velB, vOther = forA ? p.velB : p.velA;
            float sign = forA ? 1f : -1f;
            var c = new Collision2D
            {
                m_Collider = other, m_OtherCollider = self,
                m_Rigidbody = forA ? p.bodyB : p.bodyA, m_OtherRigidbody = forA ? p.bodyA : p.bodyB,
                m_RelativeVelocity = new Vector2(vOther.x - vSelf.x, vOther.y - vSelf.y),
                m_Contacts = new ContactPoint2D[p.points.Count],
            };
            for (int i = 0; i < p.points.Count; i++)
            {
                float[] q = p.points[i];
                c.m_Contacts[i] = new ContactPoint2D
                {
                    m_Point = new Vector2(q[0], q[1]), m_Normal = new Vector2(q[2] * sign, q[3] * sign), m_Separation = q[4],
                    m_Collider = other, m_OtherCollider = self, m_RelativeVelocity = c.m_RelativeVelocity,
                };
            }
            return c;
        }

        /// <summary>Sends to the collider's object and, when different, its body's object.</summary>
        static void Send(Collider2D self, Rigidbody2D body, string message, object argument)
        {
            if (!Object.IsAlive(self)) return;
            GameObject go = self.gameObject;
            if (Object.IsAlive(go)) EngineLoop.SendMessage(go, message, argument);
            if (Object.IsAlive(body) && Object.IsAlive(body.gameObject) && !ReferenceEquals(body.gameObject, go)) EngineLoop.SendMessage(body.gameObject, message, argument);
        }
        #endregion

        #region Collider queries
        /// <summary>
        /// The shapes are tested where they stand at the moment of the call, so a transform moved
        /// since the last step already counts. Unity instead answers IsTouching from the contacts
        /// found in the last simulation step.
        /// </summary>
        internal static bool Touching(Collider2D a, Collider2D b)
        {
            if (!Object.IsAlive(a) || !Object.IsAlive(b) || !IsLive(a) || !IsLive(b)) return false;
            foreach (Shape2D s in ShapesOf(a))
                foreach (Shape2D o in ShapesOf(b))
                    if (CanInteract(s, o) && Separate(s, o, 0f, 0f, 0f, 0f, out _, out _) > -c_contactOffset) return true;
            return false;
        }

        internal static bool TouchingLayers(Collider2D a, int layerMask)
        {
            if (!Object.IsAlive(a) || !IsLive(a)) return false;
            List<Shape2D> mine = ShapesOf(a);
            foreach (Shape2D o in Shapes())
            {
                if ((layerMask & (1 << o.layer)) == 0) continue;
                foreach (Shape2D s in mine)
                    if (s.box.Overlaps(o.box, c_contactOffset) && CanInteract(s, o) && Separate(s, o, 0f, 0f, 0f, 0f, out _, out _) > -c_contactOffset) return true;
            }
            return false;
        }

        /// <summary>Colliders overlapping a (not a itself nor those on a's body) that the filter keeps.</summary>
        internal static List<Collider2D> OverlapCollider(Collider2D a, ContactFilter2D filter)
        {
            var result = new List<Collider2D>();
            if (!Object.IsAlive(a) || !IsLive(a)) return result;
            List<Shape2D> mine = ShapesOf(a);
            Rigidbody2D body = a.attachedRigidbody;
            foreach (Shape2D o in Shapes())
            {
                if (ReferenceEquals(o.owner, a) || ReferenceEquals(o.source, a) || (body != null && ReferenceEquals(o.body, body)) || result.Contains(o.owner)) continue;
                if (!filter.Keeps(o.owner)) continue;
                foreach (Shape2D s in mine)
                    if (s.box.Overlaps(o.box, 0f) && Separate(s, o, 0f, 0f, 0f, 0f, out _, out _) > -1e-4f) { result.Add(o.owner); break; }
            }
            return result;
        }

        internal static ColliderDistance2D Distance(Collider2D a, Collider2D b)
        {
            var result = new ColliderDistance2D();
            if (!Object.IsAlive(a) || !Object.IsAlive(b)) return result;
            float best = float.PositiveInfinity;
            foreach (Shape2D s in ShapesOf(a))
                foreach (Shape2D o in ShapesOf(b))
                {
                    float depth = Separate(s, o, 0f, 0f, 0f, 0f, out float nx, out float ny);
                    float dist = -depth;
                    if (dist >= best) continue;
                    best = dist;
                    float ax, ay, bx, by;   // the normal from a to b is (-nx, -ny)
                    if (s.circle) { ax = s.cx - nx * s.r; ay = s.cy - ny * s.r; bx = ax - nx * dist; by = ay - ny * dist; }
                    else if (o.circle) { bx = o.cx + nx * o.r; by = o.cy + ny * o.r; ax = bx + nx * dist; ay = by + ny * dist; }
                    else
                    {
                        ContactPoint(s, o, nx, ny, out bx, out by);
                        ax = bx + nx * dist; ay = by + ny * dist;
                    }
                    result.m_PointA = new Vector2(ax, ay);
                    result.m_PointB = new Vector2(bx, by);
                    result.m_Normal = new Vector2(-nx, -ny);
                    result.m_Distance = dist;
                    result.m_IsValid = true;
                }
            return result;
        }
        #endregion
    }
}
