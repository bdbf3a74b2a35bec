/*
 * Handles collisions with a climbing mesh as a floor that objects land on from above; a mesh
 * without a floor never collides.
 */
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	public partial class TerrainClimbingMesh : TerrainRect
	{
		internal override SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
		{
			SurfaceCollision result = SurfaceCollision.False;
			collisionPoint = Vector2.Zero;
			angle = 0;

			if (Floor && sensor.Type == SensorType.Floor)
			{
				if (sensor.Line.InsideBound(_Bound))
				{
					//Only mesh collides normally if the top of the floor made contact in the sensor's last position, i.e. the sensor inadvertently re-crossed the top of mesh
                    if (initialBase.Y <= _Bound.Top)
					{
						result = SurfaceCollision.FloorOnly;
						// Floor sensors from Sensor.GetSensors are vertical, so their Left is
						// their x position.
						collisionPoint = new Vector2(sensor.Line.Left, _Bound.Top);
					}
				}
			}
			return result;
		}

		internal override SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
		{
			SurfaceCollision result = SurfaceCollision.False;
			collisionAngle = Angle.Zero;
			fix = Vector2.Zero;

			if
			(
				Floor
			)
			{
				bool overlap = false;

				if (boundingArea is BoundingRect)
					overlap = bound.OverlapProjection(_Bound, out fix);
				else if (boundingArea is BoundingCircle)
					overlap = _Bound.OverlapCircleProjection(bound.Centre, boundingArea.Radius, out fix);

				// Only an upward push (negative Y) is kept. Sideways or downward fixes are
				// dropped, so objects beside or below the mesh pass through. Bounding areas other
				// than rects and circles never overlap.
				if (overlap && fix.Y < 0f)
				{
					result = SurfaceCollision.FloorOnly;
					collisionAngle = fix.Angle();
				}
				else
					fix = Vector2.Zero;
			}

			return result;
		}
	}
}
