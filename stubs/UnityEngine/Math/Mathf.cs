// Stand-in for Unity's Mathf (plain maths, not the engine).
using System;

namespace UnityEngine
{
    public struct Mathf
    {
        public const float PI = 3.1415927f;
        public const float Deg2Rad = 0.017453292f;
        internal const float Rad2Deg = 57.29578f;
        internal const float Epsilon = float.Epsilon;

        public static float Abs(float f) => Math.Abs(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Exp(float power) => (float)Math.Exp(power);

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }
        internal static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        internal static float Sqrt(float f) => (float)Math.Sqrt(f);
        internal static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        // Like Unity: Math.Round (halves go to the even number).
        public static int RoundToInt(float f) => (int)Math.Round(f);

        // Improved Perlin noise in 2-D, remapped to 0..1.
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
            float xf = x - (float)fx, yf = y - (float)fy;
            float u = Fade(xf), v = Fade(yf);
            int aa = Perm[Perm[xi] + yi], ab = Perm[Perm[xi] + yi + 1];
            int ba = Perm[Perm[xi + 1] + yi], bb = Perm[Perm[xi + 1] + yi + 1];
            float x1 = Lerp0(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
            float x2 = Lerp0(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
            // The result is clamped to 0..1 here, whereas Unity's PerlinNoise may fall slightly
            // outside that range.
            return Clamp01((Lerp0(x1, x2, v) + 1f) * 0.5f);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
        static float Lerp0(float a, float b, float t) => a + (b - a) * t;

        static float Grad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        // Fixed permutation of 0..255 (shuffled by a seeded xorshift), doubled to avoid wrapping.
        static readonly int[] Perm = MakePerm();

        static int[] MakePerm()
        {
            int[] p = new int[256];
            for (int i = 0; i < 256; i++)
                p[i] = i;
            uint s = 2463534242u;
            for (int i = 255; i > 0; i--)
            {
                s ^= s << 13;
                s ^= s >> 17;
                s ^= s << 5;
                int j = (int)(s % (uint)(i + 1));
                (p[i], p[j]) = (p[j], p[i]);
            }
            int[] r = new int[512];
            for (int i = 0; i < 512; i++)
                r[i] = p[i & 255];
            return r;
        }
    }
}
