using System;

namespace Horizon.PathFinding
{
    /// <summary>
    /// The library's own vector. Create takes one from VectorPool and Clear gives it back; the
    /// operators, Normal and Lerp hand out pooled vectors that the caller clears.
    /// </summary>
    public class Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3()
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Create()
        {
            return VectorPool.GetInstance().Pop();
        }

        public void Clear()
        {
            VectorPool.GetInstance().Push(this);
        }

        public void Init()
        {
            x = 0;
            y = 0;
            z = 0;
        }

        public void Clone(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public float SquareLength()
        {
            return x * x + y * y + z * z;
        }

        public float Length()
        {
            return (float)Math.Sqrt(SquareLength());
        }

        /// <summary>
        /// A new unit vector in this direction; a zero vector gives a zero vector.
        /// </summary>
        public Vector3 Normal()
        {
            Vector3 v = Create();
            float length = Length();
            if (length > 0)
            {
                v.x = x / length;
                v.y = y / length;
                v.z = z / length;
            }
            return v;
        }

        /// <summary>
        /// Squared distance between two points.
        /// </summary>
        public static float Square(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            float dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz;
        }

        public static bool Equal(Vector3 a, Vector3 b)
        {
            return Math.Abs(a.x - b.x) < 0.0001f && Math.Abs(a.y - b.y) < 0.0001f && Math.Abs(a.z - b.z) < 0.0001f;
        }

        /// <summary>
        /// t is clamped to 0..1.
        /// </summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            Vector3 v = Create();
            v.x = a.x + (b.x - a.x) * t;
            v.y = a.y + (b.y - a.y) * t;
            v.z = a.z + (b.z - a.z) * t;
            return v;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            Vector3 v = Create();
            v.x = a.x + b.x;
            v.y = a.y + b.y;
            v.z = a.z + b.z;
            return v;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            Vector3 v = Create();
            v.x = a.x - b.x;
            v.y = a.y - b.y;
            v.z = a.z - b.z;
            return v;
        }

        public static Vector3 operator *(Vector3 a, float f)
        {
            Vector3 v = Create();
            v.x = a.x * f;
            v.y = a.y * f;
            v.z = a.z * f;
            return v;
        }
    }
}
