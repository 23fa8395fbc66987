// Stand-in for the engine's value types (vectors, colours, rects, bounds, matrices, Mathf):
// plain structs with the members and operators the scripts use.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 right => new Vector2(1, 0);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>
        /// Compares components exactly, unlike Unity, whose Vector2 == counts vectors within a
        /// small epsilon of each other as equal. Results that differ only by float rounding are
        /// unequal here.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException();
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Exact per-component comparison, unlike Unity's Vector3 ==, which treats vectors within a
        /// small epsilon as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color clear => new Color(0, 0, 0, 0);
        /// <summary>
        /// Exact comparison, whereas Unity compares colours as Vector4 values with the same epsilon
        /// tolerance as its vector ==.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = Vector3.Min(min, p), hi = Vector3.Max(max, p);
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }
    }

    // Row-major 4x4 matrix (m[row, col]); points are column vectors.
    public struct Matrix4x4
    {
        /// <summary>
        /// This field holds a reference to an array, so a copy of the struct shares its sixteen
        /// values with the original. Unity's Matrix4x4 instead stores m00 to m33 as fields that are
        /// copied by value.
        /// </summary>
        float[] m;
        /// <summary>
        /// A matrix whose array is null, such as default(Matrix4x4), reads as identity here. In
        /// Unity the default matrix is all zeros.
        /// </summary>
        float M(int r, int c) => m == null ? (r == c ? 1 : 0) : m[r * 4 + c];
        public static Matrix4x4 identity => new Matrix4x4 { m = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } };

        /// <summary>
        /// Takes Euler angles in degrees and is internal, whereas Unity's public TRS takes a
        /// Quaternion for the rotation.
        /// </summary>
        internal static Matrix4x4 TRS(Vector3 t, Vector3 euler, Vector3 s)
        {
            // Rotation in the engine's order: z, then x, then y (R = Ry * Rx * Rz).
            Matrix4x4 Rot(int axis, float deg)
            {
                float rad = deg * Mathf.Deg2Rad, c = (float)Math.Cos(rad), n = (float)Math.Sin(rad);
                var r = identity;
                int i = (axis + 1) % 3, j = (axis + 2) % 3;
                r.m[i * 4 + i] = c; r.m[i * 4 + j] = -n; r.m[j * 4 + i] = n; r.m[j * 4 + j] = c;
                return r;
            }
            var rs = Rot(1, euler.y) * Rot(0, euler.x) * Rot(2, euler.z);
            var res = identity;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) res.m[r * 4 + c] = rs.m[r * 4 + c] * s[c];
                res.m[r * 4 + 3] = t[r];
            }
            return res;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var res = new Matrix4x4 { m = new float[16] };
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    float sum = 0;
                    for (int k = 0; k < 4; k++) sum += a.M(r, k) * b.M(k, c);
                    res.m[r * 4 + c] = sum;
                }
            return res;
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            M(0, 0) * p.x + M(0, 1) * p.y + M(0, 2) * p.z + M(0, 3),
            M(1, 0) * p.x + M(1, 1) * p.y + M(1, 2) * p.z + M(1, 3),
            M(2, 0) * p.x + M(2, 1) * p.y + M(2, 2) * p.z + M(2, 3));

        // Inverse of an affine matrix (rotation/scale block and translation).
        public Matrix4x4 inverse
        {
            get
            {
                float a = M(0, 0), b = M(0, 1), c = M(0, 2), d = M(1, 0), e = M(1, 1), f = M(1, 2), g = M(2, 0), h = M(2, 1), k = M(2, 2);
                float det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
                if (det == 0) return identity;
                float[] inv = { (e * k - f * h) / det, (c * h - b * k) / det, (b * f - c * e) / det,
                                (f * g - d * k) / det, (a * k - c * g) / det, (c * d - a * f) / det,
                                (d * h - e * g) / det, (b * g - a * h) / det, (a * e - b * d) / det };
                var res = identity;
                for (int r = 0; r < 3; r++)
                {
                    for (int col = 0; col < 3; col++) res.m[r * 4 + col] = inv[r * 3 + col];
                    res.m[r * 4 + 3] = -(inv[r * 3] * M(0, 3) + inv[r * 3 + 1] * M(1, 3) + inv[r * 3 + 2] * M(2, 3));
                }
                return res;
            }
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }
}
