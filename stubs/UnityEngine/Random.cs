// A plain stand-in for the Unity engine: Random, seeded with a fixed value so runs repeat.
namespace UnityEngine
{
	public sealed class Random
	{
		internal const int Seed = 12345;
		static System.Random rng = new System.Random(Seed);

		internal static void Reseed() { rng = new System.Random(Seed); }

		// 0..1 inclusive.
		public static float value { get { return (float)(rng.Next(0, 0x1000001) / (double)0x1000000); } }

		// min..max inclusive.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min..max-1; min when max <= min.
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}
}
