using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	public partial class TerrainLiquid : TerrainRect
	{
		internal bool SensorDetection(Sensor sensor)
		{
			bool result = true;

			// A sensor that is fully beside, above or below the liquid does not register.
			if (sensor.Line.Right < _Bound.Left || sensor.Line.Left > _Bound.Right)
				result = false;  //Ensure liquid surfaces don't receieve mysterious sensor collisions when the sensors are well off to the side
			else if (sensor.Line.Bottom < _Bound.Top || sensor.Line.Top > _Bound.Bottom)
				result = false;
			return result;
		}

		/// <summary>
		/// Liquid never blocks movement; it only supplies the surface point under the base and an
		/// up angle.
		/// </summary>
		internal override SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
		{
			collisionPoint = new Vector2(initialBase.X, _Bound.Y);
			angle = Angle.Up;
			return SurfaceCollision.False;  //Say that the liquid doesn't collide with normal rectangle-ground physics
		}

		internal override SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
		{
			fix = Vector2.Zero;
			collisionAngle = Angle.Up;
			return SurfaceCollision.False;  //Say that the liquid doesn't collide with normal rectangle-ground physics
		}
	}
}
