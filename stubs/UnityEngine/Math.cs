// Stand-in for Unity's maths types (UnityEngine): vectors, rotations, rays, bounds, layer masks.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Any index other than 0 or 1 reads and writes z in this stub, where Unity throws
    /// IndexOutOfRangeException.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float this[int index]
        {
            get => index == 0 ? x : index == 1 ? y : z;
            set { if (index == 0) { x = value; } else if (index == 1) { y = value; } else { z = value; } }
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() => this = normalized;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        private static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2;
            axis *= MathF.Sin(half);
            return new Quaternion(axis.x, axis.y, axis.z, MathF.Cos(half));
        }

        //Unity's order: z, then x, then y
        public static Quaternion Euler(Vector3 euler) => AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);

        //Each angle in 0..360
        public Vector3 eulerAngles => new Vector3(
            Wrap(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Wrap(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Wrap(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

        private static float Wrap(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;

        //No roll: looks along forward with the world up above
        public static Quaternion LookRotation(Vector3 forward) => Euler(new Vector3(
            MathF.Atan2(-forward.y, MathF.Sqrt(forward.x * forward.x + forward.z * forward.z)) * Mathf.Rad2Deg,
            MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0));

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This stub always gives the collider's transform, while Unity gives the transform of the
        /// collider's attached Rigidbody first when there is one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min => center - size / 2;
        public Vector3 max => center + size / 2;

        /// <summary>
        /// Boxes that only touch do not intersect here because of the strict comparisons, unlike
        /// Unity, which counts touching faces.
        /// </summary>
        internal bool Intersects(Bounds other) =>
            min.x < other.max.x && max.x > other.min.x &&
            min.y < other.max.y && max.y > other.min.y &&
            min.z < other.max.z && max.z > other.min.z;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max, while Unity's
        /// Mathf.Clamp returns a value without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
    }

    public static class Random
    {
        //Seeded, so that runs repeat
        private static readonly System.Random random = new System.Random(1);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do
                {
                    point = new Vector3(random.NextSingle() * 2 - 1, random.NextSingle() * 2 - 1, random.NextSingle() * 2 - 1);
                } while (point.magnitude > 1);
                return point;
            }
        }
    }
}
