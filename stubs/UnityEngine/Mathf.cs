// Stand-in for UnityEngine.Mathf: float maths helpers, including Perlin noise.
using System;
namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float f) => (float)Math.Sin(f);

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int v) => Math.Abs(v);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;

		// Unity rounds halves to even, as Math.Round does by default.
		public static float Round(float f) => (float)Math.Round(f);
		public static float Floor(float f) => (float)Math.Floor(f);

		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

		// Gradient noise on a lattice of pseudo-random gradients, in about 0..1 (0.5 at lattice points).
		static readonly int[] _perm = MakePermutation();

		static int[] MakePermutation()
		{
			var p = new int[512];
			var rng = new System.Random(1);
			for (int i = 0; i < 256; i++) p[i] = i;
			for (int i = 255; i > 0; i--) { int j = rng.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
			for (int i = 0; i < 256; i++) p[256 + i] = p[i];
			return p;
		}

		static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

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

		/// <summary>
		/// The result is clamped to 0..1, whereas Unity's own PerlinNoise may return values
		/// slightly below 0 or slightly above 1.
		/// </summary>
		public static float PerlinNoise(float x, float y)
		{
			int xi = (int)Floor(x) & 255, yi = (int)Floor(y) & 255;
			float xf = x - Floor(x), yf = y - Floor(y);
			float u = Fade(xf), v = Fade(yf);
			int aa = _perm[_perm[xi] + yi], ab = _perm[_perm[xi] + yi + 1];
			int ba = _perm[_perm[xi + 1] + yi], bb = _perm[_perm[xi + 1] + yi + 1];
			float x1 = Grad(aa, xf, yf) + (Grad(ba, xf - 1f, yf) - Grad(aa, xf, yf)) * u;
			float x2 = Grad(ab, xf, yf - 1f) + (Grad(bb, xf - 1f, yf - 1f) - Grad(ab, xf, yf - 1f)) * u;
			float n = x1 + (x2 - x1) * v;
			return Clamp01(0.5f + n * 0.5f);
		}
	}
}
