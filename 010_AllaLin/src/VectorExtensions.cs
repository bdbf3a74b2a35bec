using System;
using Microsoft.Xna.Framework;

namespace AllaLin
{
	public static class VectorExtensions
	{
		// A vector of the given length pointing along the angle.
		public static Vector2 CreateMagnitude(this float magnitude, Angle angle)
		{
			return new Vector2((float)Math.Cos(angle.Radians) * magnitude, (float)Math.Sin(angle.Radians) * magnitude);
		}

		// The angle of the line from a to b.
		public static Angle AngleAToB(this Vector2 a, Vector2 b)
		{
			return Angle(b - a);
		}

		public static Angle Angle(this Vector2 vector)
		{
			return new Angle(Math.Atan2(vector.Y, vector.X));
		}

		// Removes the part of the velocity that moves into the surface, so the body slides along it.
		public static Vector2 ApplyCollisionNormal(this Vector2 velocity, Vector2 normal)
		{
			if(normal == Vector2.Zero) return velocity;
			normal.Normalize();
			float into = Vector2.Dot(velocity, normal);
			return into < 0 ? velocity - normal * into : velocity;
		}

		public static bool IsNaN(this Vector2 vector)
		{
			return float.IsNaN(vector.X) || float.IsNaN(vector.Y);
		}
	}
}
