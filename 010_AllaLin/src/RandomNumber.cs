using System;

namespace AllaLin
{
	// One shared generator for the game's random choices.
	public static class RandomNumber
	{
		static readonly Random _Random = new Random();

		// min and max are both included, so Int(0, 1) is a coin flip.
		public static int Int(int min, int max)
		{
			return _Random.Next(min, max + 1);
		}

		public static float Float(float min, float max)
		{
			return min + (float)_Random.NextDouble() * (max - min);
		}

		public static double Double(double min, double max)
		{
			return min + _Random.NextDouble() * (max - min);
		}
	}
}
