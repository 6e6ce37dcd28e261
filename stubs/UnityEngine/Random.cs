// Stand-in for UnityEngine.Random: seeded pseudo-random numbers, so runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _rng = new System.Random(0);

		public static void InitState(int seed) => _rng = new System.Random(seed);

		// Integers: min inclusive, max exclusive (min when max <= min).
		public static int Range(int min, int max) => max > min ? _rng.Next(min, max) : min;
		// Floats: both ends inclusive.
		public static float Range(float min, float max) => min + (max - min) * value;
		public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
				return p;
			}
		}
	}
}
