// Stand-in for UnityEngine.Physics2D: global settings, collision rules and the world queries (rays, box casts,
// overlaps) against the live colliders' boxes and circles. Box casts treat circles as their enclosing box and
// take the cast box's angle as the box enclosing the turned box. Cast results are sorted by distance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static int velocityIterations { get; set; } = 8;
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        /// <summary>Queries read the transforms directly, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        #region Collision rules
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null)) return;
            var key = new ColliderPair(collider1, collider2);
            if (ignore) PhysicsWorld2D.s_ignored.Add(key); else PhysicsWorld2D.s_ignored.Remove(key);
        }
        #endregion

        #region Shape filtering
        static bool Keep(Shape2D s, int layerMask, float minDepth, float maxDepth)
        {
            if ((layerMask & (1 << s.layer)) == 0) return false;
            if (s.trigger && !queriesHitTriggers) return false;
            if (!float.IsNegativeInfinity(minDepth) || !float.IsPositiveInfinity(maxDepth))
            {
                float z = s.owner.transform.position.z;
                if (z < minDepth || z > maxDepth) return false;
            }
            return true;
        }
        static Func<Shape2D, bool> ByMask(int layerMask, float minDepth, float maxDepth) { return s => Keep(s, layerMask, minDepth, maxDepth); }
        static Func<Shape2D, bool> ByFilter(ContactFilter2D filter) { return s => filter.Keeps(s.owner); }
        #endregion

        #region Casts
        /// <summary>Ray (halfX = halfY = 0) or box cast; one hit per collider, nearest first.</summary>
        static List<RaycastHit2D> Cast(Vector2 origin, float halfX, float halfY, Vector2 direction, float distance, Func<Shape2D, bool> keep)
        {
            float len = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 1e-8f ? direction.x / len : 0f, dy = len > 1e-8f ? direction.y / len : 0f;
            if (len <= 1e-8f || distance < 0f || float.IsNaN(distance)) distance = 0f;
            var best = new Dictionary<Collider2D, RaycastHit2D>();
            var order = new List<Collider2D>();
            foreach (Shape2D s in PhysicsWorld2D.Shapes())
            {
                if (!keep(s)) continue;
                float t, nx, ny;
                bool boxCast = halfX > 0f || halfY > 0f;
                if (s.circle && !boxCast) { if (!RayCircle(origin.x, origin.y, dx, dy, distance, s, out t, out nx, out ny)) continue; }
                else if (!RayBox(origin.x, origin.y, dx, dy, distance, s.box.Grown(halfX, halfY), out t, out nx, out ny)) continue;
                if (t == 0f && !queriesStartInColliders) continue;
                if (best.TryGetValue(s.owner, out var known) && known.distance <= t) continue;
                float cx = origin.x + dx * t, cy = origin.y + dy * t;
                float px, py;
                if (!boxCast) { px = cx; py = cy; }
                else if (t == 0f) { s.Closest(cx, cy, out px, out py); }
                else
                {
                    px = nx != 0f ? cx - nx * halfX : Mid(cx - halfX, cx + halfX, s.box.minX, s.box.maxX);
                    py = ny != 0f ? cy - ny * halfY : Mid(cy - halfY, cy + halfY, s.box.minY, s.box.maxY);
                }
                if (!best.ContainsKey(s.owner)) order.Add(s.owner);
                best[s.owner] = new RaycastHit2D
                {
                    m_Collider = s.owner, m_Point = new Vector2(px, py), m_Normal = new Vector2(nx, ny), m_Centroid = new Vector2(cx, cy),
                    m_Distance = t, m_Fraction = distance > 0f && !float.IsInfinity(distance) ? t / distance : 0f,
                };
            }
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in order) hits.Add(best[c]);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static float Mid(float a0, float a1, float b0, float b1) { float lo = Math.Max(a0, b0), hi = Math.Min(a1, b1); return (lo + hi) * 0.5f; }

        /// <summary>Slab test; a start inside gives t = 0 with the normal against the direction.</summary>
        static bool RayBox(float ox, float oy, float dx, float dy, float maxT, Aabb2 b, out float t, out float nx, out float ny)
        {
            t = 0f; nx = -dx; ny = -dy;
            if (ox >= b.minX && ox <= b.maxX && oy >= b.minY && oy <= b.maxY) return true;
            float tMin = 0f, tMax = maxT, enx = 0f, eny = 0f;
            if (Math.Abs(dx) < 1e-12f) { if (ox < b.minX || ox > b.maxX) return false; }
            else
            {
                float t1 = (b.minX - ox) / dx, t2 = (b.maxX - ox) / dx, n = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n = 1f; }
                if (t1 > tMin) { tMin = t1; enx = n; eny = 0f; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (Math.Abs(dy) < 1e-12f) { if (oy < b.minY || oy > b.maxY) return false; }
            else
            {
                float t1 = (b.minY - oy) / dy, t2 = (b.maxY - oy) / dy, n = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n = 1f; }
                if (t1 > tMin) { tMin = t1; enx = 0f; eny = n; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (enx == 0f && eny == 0f) return false;
            t = tMin; nx = enx; ny = eny;
            return true;
        }

        static bool RayCircle(float ox, float oy, float dx, float dy, float maxT, Shape2D c, out float t, out float nx, out float ny)
        {
            t = 0f; nx = -dx; ny = -dy;
            float mx = ox - c.cx, my = oy - c.cy, cc = mx * mx + my * my - c.r * c.r;
            if (cc <= 0f) return true;
            float bb = mx * dx + my * dy, disc = bb * bb - cc;
            if (bb > 0f || disc < 0f) return false;
            t = -bb - (float)Math.Sqrt(disc);
            if (t > maxT) return false;
            nx = (ox + dx * t - c.cx) / c.r; ny = (oy + dy * t - c.cy) / c.r;
            return true;
        }

        static void BoxHalf(Vector2 size, float angle, out float hx, out float hy)
        {
            float a = angle * Mathf2.Deg2Rad, c = Math.Abs((float)Math.Cos(a)), s = Math.Abs((float)Math.Sin(a));
            float x = Math.Abs(size.x) * 0.5f, y = Math.Abs(size.y) * 0.5f;
            hx = c * x + s * y; hy = s * x + c * y;
        }

        static RaycastHit2D First(List<RaycastHit2D> hits) { return hits.Count > 0 ? hits[0] : new RaycastHit2D(); }
        static int Fill(List<RaycastHit2D> hits, List<RaycastHit2D> results) { results.Clear(); results.AddRange(hits); return hits.Count; }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return First(Cast(origin, 0f, 0f, direction, distance, ByMask(layerMask, minDepth, maxDepth)));
        }
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = float.PositiveInfinity)
        {
            return Fill(Cast(origin, 0f, 0f, direction, distance, ByFilter(contactFilter)), results);
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, 0f, 0f, direction, distance, ByMask(layerMask, minDepth, maxDepth)).ToArray();
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return PhysicsWorld2D.CopyTo(Cast(origin, 0f, 0f, direction, distance, ByMask(layerMask, minDepth, maxDepth)), results);
        }
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            BoxHalf(size, angle, out float hx, out float hy);
            return First(Cast(origin, hx, hy, direction, distance, ByMask(layerMask, minDepth, maxDepth)));
        }
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            BoxHalf(size, angle, out float hx, out float hy);
            return Cast(origin, hx, hy, direction, distance, ByMask(layerMask, minDepth, maxDepth)).ToArray();
        }
        #endregion

        #region Overlaps
        static List<Collider2D> Overlap(Func<Shape2D, bool> keep, Func<Shape2D, bool> touches)
        {
            var result = new List<Collider2D>();
            foreach (Shape2D s in PhysicsWorld2D.Shapes())
                if (keep(s) && touches(s) && !result.Contains(s.owner)) result.Add(s.owner);
            return result;
        }
        /// <summary>
        /// Returns the first collider in the order the shapes are listed, not the one with the
        /// least depth; when several colliders overlap, Unity's single-result overlap queries
        /// return the one with the lowest z.
        /// </summary>
        static Collider2D FirstOf(List<Collider2D> list) { return list.Count > 0 ? list[0] : null; }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return FirstOf(OverlapCircleList(point, radius, ByMask(layerMask, minDepth, maxDepth)));
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return OverlapCircleList(point, radius, ByMask(layerMask, minDepth, maxDepth)).ToArray();
        }
        static List<Collider2D> OverlapCircleList(Vector2 point, float radius, Func<Shape2D, bool> keep)
        {
            return Overlap(keep, s => s.OverlapsCircle(point.x, point.y, radius));
        }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlap(ByMask(layerMask, minDepth, maxDepth), s => s.ContainsPoint(point.x, point.y)).ToArray();
        }
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return FirstOf(OverlapAreaList(pointA, pointB, ByMask(layerMask, minDepth, maxDepth)));
        }
        /// <summary>The box is taken axis-aligned (the angle is not applied).</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            // Unity turns the tested box by angle degrees about point, so for a turned box the set
            // found here can differ from Unity's.
            return OverlapAreaList(point - size * 0.5f, point + size * 0.5f, ByMask(layerMask, minDepth, maxDepth)).ToArray();
        }
        static List<Collider2D> OverlapAreaList(Vector2 a, Vector2 b, Func<Shape2D, bool> keep)
        {
            var area = new Aabb2 { minX = Math.Min(a.x, b.x), minY = Math.Min(a.y, b.y), maxX = Math.Max(a.x, b.x), maxY = Math.Max(a.y, b.y) };
            float hx = (area.maxX - area.minX) * 0.5f, hy = (area.maxY - area.minY) * 0.5f;
            return Overlap(keep, s =>
            {
                if (!s.box.Overlaps(area, 0f)) return false;
                if (!s.circle) return true;
                float px = Math.Min(Math.Max(s.cx, area.minX), area.maxX), py = Math.Min(Math.Max(s.cy, area.minY), area.maxY);
                return (px - s.cx) * (px - s.cx) + (py - s.cy) * (py - s.cy) <= s.r * s.r;
            });
        }
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, List<Collider2D> results) { return collider.OverlapCollider(contactFilter, results); }
        #endregion
    }

    /// <summary>Stand-in for UnityEngine.Physics (3D): the game reads only its gravity.</summary>
    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }
}
