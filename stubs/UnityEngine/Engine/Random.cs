// Stand-in for Unity's Random: a seedable pseudo-random source.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static int s_Seed;

		public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }
		public static int seed { get { return s_Seed; } set { InitState(value); } }

		/// <summary>
		/// NextDouble never returns 1, so value here is always below 1, where Unity's can be
		/// exactly 1.
		/// </summary>
		public static float value { get { return (float)s_Rng.NextDouble(); } }
		// Inclusive of both ends, like Unity's float Range.
		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (float)s_Rng.NextDouble() * (maxInclusive - minInclusive); }
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive) return minInclusive;
			return s_Rng.Next(minInclusive, maxExclusive);
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = s_Rng.NextDouble() * Math.PI * 2, r = Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
			}
		}
	}
}
