// Stands in for the Unity engine (UnityEngine.dll): the value types and math. A plain replacement written for this project, not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------- math / value types ----------------
    public struct Vector2
    {
        public float x;
        public float y;
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
        {
            float sqr = vector.x * vector.x + vector.y * vector.y;
            if (sqr <= maxLength * maxLength)
            {
                return vector;
            }
            float scale = maxLength / (float)Math.Sqrt(sqr);
            return new Vector2(vector.x * scale, vector.y * scale);
        }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;

        // Vectors shorter than 1e-5 normalise to zero.
        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                if (m > 1E-05f)
                {
                    return new Vector3(x / m, y / m, z / m);
                }
                return zero;
            }
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        // t is clamped to [0, 1]; a + (b - a) * t per component.
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        // The angle in degrees between two directions.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            return d < 1E-15f ? 0f : (float)(Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * 180.0 / Math.PI);
        }

        // The stand-in's own helpers (Transform, Physics).
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Min(Vector3 a, Vector3 b) =>
            new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) =>
            new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        /// <summary>
        /// Unity's indexer is public and throws IndexOutOfRangeException for an index outside 0 to
        /// 2. This one is internal, and any index other than 0 or 1 reads or writes z.
        /// </summary>
        internal float this[int i]
        {
            get => i == 0 ? x : (i == 1 ? y : z);
            set
            {
                if (i == 0)
                {
                    x = value;
                }
                else if (i == 1)
                {
                    y = value;
                }
                else
                {
                    z = value;
                }
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);

        // == is approximate (squared distance below 1e-10); Equals is exact.
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Vector4 : IEquatable<Vector4>
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vector4 zero => new Vector4(0f, 0f, 0f, 0f);

        public static bool operator ==(Vector4 lhs, Vector4 rhs)
        {
            float dx = lhs.x - rhs.x;
            float dy = lhs.y - rhs.y;
            float dz = lhs.z - rhs.z;
            float dw = lhs.w - rhs.w;
            return dx * dx + dy * dy + dz * dz + dw * dw < 9.99999944E-11f;
        }

        public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);

        public bool Equals(Vector4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Vector4 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    }

    public struct Quaternion
    {
        /// <summary>
        /// Unity exposes x, y, z, w and this constructor publicly. Here they are internal, so
        /// scripts can only make rotations through identity, Euler, eulerAngles and Lerp.
        /// </summary>
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        internal Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Angles in degrees in [0, 360), for the rotation applied about Z, then X, then Y.
        public Vector3 eulerAngles
        {
            get
            {
                // Entries of the rotation matrix R = Ry * Rx * Rz, in double.
                double qx = x, qy = y, qz = z, qw = w;
                double n = qx * qx + qy * qy + qz * qz + qw * qw;
                double s = n > 0 ? 2.0 / n : 0;
                double m00 = 1 - s * (qy * qy + qz * qz);
                double m02 = s * (qx * qz + qw * qy);
                double m10 = s * (qx * qy + qw * qz);
                double m11 = 1 - s * (qx * qx + qz * qz);
                double m12 = s * (qy * qz - qw * qx);
                double m20 = s * (qx * qz - qw * qy);
                double m22 = 1 - s * (qx * qx + qy * qy);
                double ex, ey, ez;
                if (m12 < 0.999999 && m12 > -0.999999)
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    // Looking straight up or down: Y and Z turn about the same axis; Z is 0.
                    ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    ey = Math.Atan2(-m20, m00);
                    ez = 0;
                }
                return new Vector3(NormalizeAngle(ex), NormalizeAngle(ey), NormalizeAngle(ez));
            }
            set
            {
                this = Euler(value);
            }
        }

        static float NormalizeAngle(double radians)
        {
            double deg = radians * (180.0 / Math.PI) % 360.0;
            if (deg < 0)
            {
                deg += 360.0;
            }
            float f = (float)deg;
            return f >= 360f ? 0f : f;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * (Math.PI / 360.0), hy = y * (Math.PI / 360.0), hz = z * (Math.PI / 360.0);
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // qy * qx * qz
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        // t is clamped to [0, 1]; the shorter way round, normalised (nlerp).
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f ? -1f : 1f;
            float u = 1f - t;
            float bt = t * sign;
            return Normalize(new Quaternion(a.x * u + b.x * bt, a.y * u + b.y * bt, a.z * u + b.z * bt, a.w * u + b.w * bt));
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v + 2 * (w * (q x v) + q x (q x v)), with q the vector part.
            Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Vector3.Cross(q, point) * 2f;
            return point + t * rotation.w + Vector3.Cross(q, t);
        }

        // The stand-in's own helpers (Transform): a * b applies b first, then a.
        internal static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            // Unity gives scripts this product as the public operator * between two quaternions,
            // which this stub lacks.
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f)
            {
                return identity;
            }
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        internal static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (m < 1E-05f)
            {
                return identity;
            }
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public struct Matrix4x4
    {
        // Row r, column c: m<r><c>. Points are columns: p' = M * p.
        internal float m00, m01, m02, m03;
        internal float m10, m11, m12, m13;
        internal float m20, m21, m22, m23;
        internal float m30, m31, m32, m33;

        /// <summary>
        /// Unity's matrix elements, MultiplyPoint3x4 and MultiplyVector are public. Here they are
        /// internal, so a script can only build a matrix with TRS and pass it on.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            Matrix4x4 m = default;
            m.m00 = (1f - 2f * (yy + zz)) * s.x;
            m.m10 = 2f * (xy + wz) * s.x;
            m.m20 = 2f * (xz - wy) * s.x;
            m.m01 = 2f * (xy - wz) * s.y;
            m.m11 = (1f - 2f * (xx + zz)) * s.y;
            m.m21 = 2f * (yz + wx) * s.y;
            m.m02 = 2f * (xz + wy) * s.z;
            m.m12 = 2f * (yz - wx) * s.z;
            m.m22 = (1f - 2f * (xx + yy)) * s.z;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        // The stand-in's own helpers (Transform, Physics).
        internal Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        internal Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = 1;
        }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        // LocalNavMeshBuilder (the dungeon's bounds) and Physics.
        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        /// <summary>
        /// Unity's size, extents, min and max are public and can be set. Here they are internal and
        /// read-only, so a script can only change a box through the constructor and center.
        /// </summary>
        internal Vector3 size => m_Extents * 2f;
        internal Vector3 extents => m_Extents;
        internal Vector3 min => m_Center - m_Extents;
        internal Vector3 max => m_Center + m_Extents;

        // Touching boxes intersect.
        public bool Intersects(Bounds bounds)
        {
            Vector3 amin = min, amax = max, bmin = bounds.min, bmax = bounds.max;
            return amin.x <= bmax.x && amax.x >= bmin.x
                && amin.y <= bmax.y && amax.y >= bmin.y
                && amin.z <= bmax.z && amax.z >= bmin.z;
        }
    }

    public struct Ray
    {
        /// <summary>
        /// Unity exposes origin and direction as public properties, but here a script cannot read
        /// them back from a ray it has built.
        /// </summary>
        internal Vector3 origin;
        internal Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        // Set by Physics: the collider hit and the transform reported (its rigidbody's, else its own).
        internal Collider m_Collider;
        internal Transform m_Transform;

        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Transform;
    }

    public struct LayerMask
    {
        int m_Mask;

        // The stand-in's own: a mask from its bits (1 << layer per layer).
        internal LayerMask(int mask)
        {
            m_Mask = mask;
        }

        public static implicit operator int (LayerMask mask) => mask.m_Mask;
        // The host sets masks this way, as the inspector would.
        public static implicit operator LayerMask(int mask) => new LayerMask(mask);
    }

    public struct Mathf
    {
        public const float Rad2Deg = 57.29578F;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        /// <summary>
        /// Clamp01 is public in Unity, but here only the stub's own code can call it.
        /// </summary>
        internal static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Abs(float f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = (float)(s_Random.Next(0, 16777217) / 16777216.0);
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // max excluded; equal bounds give min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return s_Random.Next(minInclusive, maxExclusive);
            }
            if (minInclusive > maxExclusive)
            {
                return maxExclusive + 1 + s_Random.Next(minInclusive - maxExclusive);
            }
            return minInclusive;
        }
    }

}
