// Stand-in helper: the vector and quaternion arithmetic the engine core needs (Transform math), computed on fields.
using System;

namespace UnityEngine
{
    internal static class CoreMath
    {
        internal const float Deg2Rad = (float)(Math.PI / 180.0), Rad2Deg = (float)(180.0 / Math.PI);
        internal static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);
        internal static readonly Vector3 Zero = new Vector3(0, 0, 0), One = new Vector3(1, 1, 1);

        internal static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        internal static Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static Vector3 Mul(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        internal static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        internal static Vector3 InvScale(Vector3 a, Vector3 s) { return new Vector3(Div(a.x, s.x), Div(a.y, s.y), Div(a.z, s.z)); }
        internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        internal static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        internal static float Length(Vector3 a) { return (float)Math.Sqrt(Dot(a, a)); }
        internal static Vector3 Normalize(Vector3 a) { float l = Length(a); return l > 1e-5f ? Mul(a, 1f / l) : Zero; }

        internal static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) return Identity;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }
        internal static Quaternion Normalize(Quaternion q)
        {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n < 1e-6f ? Identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
        }
        internal static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            axis = Normalize(axis);
            double half = degrees * Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }
        /// <summary>Unity's Euler order: rotate about z, then x, then y.</summary>
        internal static Quaternion Euler(Vector3 e)
        {
            Quaternion qx = AngleAxis(e.x, new Vector3(1, 0, 0)), qy = AngleAxis(e.y, new Vector3(0, 1, 0)), qz = AngleAxis(e.z, new Vector3(0, 0, 1));
            return Mul(Mul(qy, qx), qz);
        }
        internal static Vector3 ToEuler(Quaternion q)
        {
            q = Normalize(q);
            // Rotation matrix entries of q (R = Ry * Rx * Rz)
            float m12 = 2 * (q.y * q.z - q.w * q.x); // row 1 col 2
            float sx = -m12;
            float x, y, z;
            if (Math.Abs(sx) < 0.99999f)
            {
                x = (float)Math.Asin(Math.Max(-1, Math.Min(1, sx)));
                float m02 = 2 * (q.x * q.z + q.w * q.y), m22 = 1 - 2 * (q.x * q.x + q.y * q.y);
                float m10 = 2 * (q.x * q.y + q.w * q.z), m11 = 1 - 2 * (q.x * q.x + q.z * q.z);
                y = (float)Math.Atan2(m02, m22);
                z = (float)Math.Atan2(m10, m11);
            }
            else
            {
                x = (float)(Math.PI / 2 * Math.Sign(sx));
                float m00 = 1 - 2 * (q.y * q.y + q.z * q.z), m20 = 2 * (q.x * q.z - q.w * q.y);
                y = (float)Math.Atan2(-m20, m00);
                z = 0;
            }
            return new Vector3(Wrap(x * Rad2Deg), Wrap(y * Rad2Deg), Wrap(z * Rad2Deg));
        }
        static float Wrap(float a) { a %= 360f; if (a < 0) a += 360f; if (a >= 360f) a = 0; return a; }
        internal static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            from = Normalize(from); to = Normalize(to);
            float d = Dot(from, to);
            if (d >= 1f - 1e-6f) return Identity;
            if (d <= -1f + 1e-6f)
            {
                Vector3 axis = Cross(new Vector3(1, 0, 0), from);
                if (Length(axis) < 1e-6f) axis = Cross(new Vector3(0, 1, 0), from);
                return AngleAxis(180f, axis);
            }
            Vector3 c = Cross(from, to);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1 + d));
        }
        internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = Normalize(forward);
            // A zero forward vector gives the identity rotation silently here, while Unity's
            // Quaternion.LookRotation also logs "Look rotation viewing vector is zero".
            if (Length(f) < 1e-6f) return Identity;
            Vector3 r = Normalize(Cross(up, f));
            if (Length(r) < 1e-6f) return FromToRotation(new Vector3(0, 0, 1), f);
            Vector3 u = Cross(f, r);
            // Matrix with columns r, u, f to quaternion
            float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
            float tr = m00 + m11 + m22;
            Quaternion q;
            if (tr > 0) { float s = (float)Math.Sqrt(tr + 1) * 2; q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
            else if (m00 > m11 && m00 > m22) { float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2; q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            else if (m11 > m22) { float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2; q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            else { float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2; q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
            return Normalize(q);
        }
    }
}
