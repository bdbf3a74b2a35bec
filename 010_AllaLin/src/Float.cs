using System;

namespace AllaLin
{
	public static class Float
	{
		// Below this a float is taken as zero.
		public const float Epsilon = 0.0001f;

		public static int Round(float value)
		{
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public static bool NearZero(this float value)
		{
			return Math.Abs(value) < Epsilon;
		}
	}
}
