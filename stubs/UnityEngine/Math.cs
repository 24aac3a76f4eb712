// Stand-in for the Unity engine's math types (UnityEngine): vectors, quaternions, matrices, bounds,
// rects, colours, Mathf and Random, as the engine defines them. System.Numerics does the arithmetic.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        internal N.Vector3 N => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        internal N.Quaternion Q;

        internal Quaternion(N.Quaternion q)
        {
            Q = q;
        }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        /// <summary>Rotates z degrees around forward, then x around right, then y around up.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            N.Quaternion Axis(N.Vector3 axis, float degrees) => N.Quaternion.CreateFromAxisAngle(axis, degrees * Mathf.Deg2Rad);
            return new Quaternion(Axis(N.Vector3.UnitY, y) * Axis(N.Vector3.UnitX, x) * Axis(N.Vector3.UnitZ, z));
        }

        /// <summary>The rotation whose forward is <paramref name="forward"/> and whose up leans to world up.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            N.Vector3 f = N.Vector3.Normalize(forward.N);
            N.Vector3 up = MathF.Abs(N.Vector3.Dot(f, N.Vector3.UnitY)) > 0.9999f ? N.Vector3.UnitZ : N.Vector3.UnitY;
            N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(up, f));
            N.Vector3 u = N.Vector3.Cross(f, r);
            var basis = new N.Matrix4x4(r.X, r.Y, r.Z, 0f, u.X, u.Y, u.Z, 0f, f.X, f.Y, f.Z, 0f, 0f, 0f, 0f, 1f);
            return new Quaternion(N.Quaternion.Normalize(N.Quaternion.CreateFromRotationMatrix(basis)));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Q * b.Q);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(N.Vector3.Transform(v.N, q.Q));

        internal Quaternion Inverse() => new Quaternion(N.Quaternion.Inverse(Q));
    }

    /// <summary>Column-vector matrix as the engine has it; held transposed in a row-vector System.Numerics matrix.</summary>
    public struct Matrix4x4
    {
        internal N.Matrix4x4 M;

        internal Matrix4x4(N.Matrix4x4 m)
        {
            M = m;
        }

        public static Matrix4x4 identity => new Matrix4x4(N.Matrix4x4.Identity);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(
            N.Matrix4x4.CreateScale(s.N) * N.Matrix4x4.CreateFromQuaternion(q.Q) * N.Matrix4x4.CreateTranslation(pos.N));

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.M * a.M);

        public Vector4 GetColumn(int index) => index switch
        {
            0 => new Vector4(M.M11, M.M12, M.M13, M.M14),
            1 => new Vector4(M.M21, M.M22, M.M23, M.M24),
            2 => new Vector4(M.M31, M.M32, M.M33, M.M34),
            _ => new Vector4(M.M41, M.M42, M.M43, M.M44),
        };

        public Quaternion rotation => N.Matrix4x4.Decompose(M, out _, out N.Quaternion q, out _) ? new Quaternion(q) : Quaternion.identity;
        public Vector3 lossyScale => N.Matrix4x4.Decompose(M, out N.Vector3 s, out _, out _) ? Vector3.From(s) : Vector3.one;
        public Matrix4x4 inverse => N.Matrix4x4.Invert(M, out N.Matrix4x4 inv) ? new Matrix4x4(inv) : identity;

        public Vector3 MultiplyPoint(Vector3 p) => Vector3.From(N.Vector3.Transform(p.N, M));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = new Vector3(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y), MathF.Min(min.z, p.z));
            Vector3 hi = new Vector3(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y), MathF.Max(max.z, p.z));
            center = (lo + hi) * 0.5f;
            size = hi - lo;
        }

        public void Encapsulate(Bounds b)
        {
            Encapsulate(b.min);
            Encapsulate(b.max);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);

        public static Color HSVToRGB(float h, float s, float v)
        {
            float sector = (h * 6f) % 6f;
            int i = (int)sector;
            float f = sector - i, p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            return i switch
            {
                0 => new Color(v, t, p),
                1 => new Color(q, v, p),
                2 => new Color(p, v, t),
                3 => new Color(p, q, v),
                4 => new Color(t, p, v),
                _ => new Color(v, p, q),
            };
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            static byte B(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f);
            return new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Exp(float f) => MathF.Exp(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - MathF.Abs(t - length);
        }
        public static bool Approximately(float a, float b) =>
            MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);

        /// <summary>Smooth gradient noise in about 0..1, the same for the same point.</summary>
        public static float PerlinNoise(float x, float y)
        {
            int x0 = FloorToInt(x), y0 = FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            float Grad(int ix, int iy, float dx, float dy)
            {
                int h = unchecked(ix * 374761393 + iy * 668265263);
                h = unchecked((h ^ (h >> 13)) * 1274126177);
                float angle = (h & 0xFFFF) / 65536f * 2f * PI;
                return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
            }
            float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
            float u = Fade(fx), v = Fade(fy);
            float top = Lerp(Grad(x0, y0, fx, fy), Grad(x0 + 1, y0, fx - 1f, fy), u);
            float bottom = Lerp(Grad(x0, y0 + 1, fx, fy - 1f), Grad(x0 + 1, y0 + 1, fx - 1f, fy - 1f), u);
            return Clamp01(0.5f + Lerp(top, bottom, v) * 0.7071f);
        }
    }

    /// <summary>Marsaglia's xorshift128, seeded as the engine seeds it.</summary>
    public static class Random
    {
        private static uint _x, _y, _z, _w;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        /// <summary>Seeds the generator so that a run can be repeated.</summary>
        public static void InitState(int seed)
        {
            _x = (uint)seed;
            _y = _x * 1812433253u + 1u;
            _z = _y * 1812433253u + 1u;
            _w = _z * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            return _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
        }

        /// <summary>0 to 1, both inclusive.</summary>
        public static float value => Next() / (float)uint.MaxValue;

        /// <summary>The upper bound is exclusive; an empty range gives min.</summary>
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

        /// <summary>Both bounds are inclusive.</summary>
        public static float Range(float min, float max) => min + value * (max - min);
    }
}
