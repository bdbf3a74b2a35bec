using Microsoft.Xna.Framework;
using AllaLin;

namespace RenraLor
{
	/// <summary>
	/// Base for terrain pieces sensed by platforms. The defaults have a zero bound and never
	/// collide.
	/// </summary>
	public abstract class TerrainObject
	{

		#region Public members

		public virtual Bound Bound { get { return Bound.Zero; } }

		public virtual Angle Angle { get { return Angle.Zero; } }

		internal virtual TerrainType Type { get { return TerrainType.Block; } }

		/// <summary>
		/// Defaults to true; TerrainBlock reports its Floor flag instead.
		/// </summary>
		public virtual bool IsFloorOnly { get { return true; } }

		#endregion

		#region Fields
		
		/// <summary>
		/// Can the sensor form floor connections to this piece of terrain
		/// </summary>
		public bool Floor = false;

		public object Extra = null;

		#endregion

		#region Internal Members

		/// <summary>
		/// Has this terrain's SenseTerrain method been used yet?
		/// </summary>
		internal bool Processed = false;

		/// <summary>
		/// Return a value determining if the sensor hits with this piece of terrain. Used by terrain sensors.
		/// </summary>
		/// <param name="sensor">The sensor this terrain will return a collision value to</param>
		/// <param name="initialBase">Initial collision base of the sensor</param>
		/// <param name="quickTest">Perform quick floor/wall tests only?</param>
		/// <param name="collisionPoint">The return collision point</param>
		/// <param name="angle">The return collision point angle</param>
		/// <returns>True if the sensor hits with this terrain</returns>
		internal virtual SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
		{
			collisionPoint = Vector2.Zero;
			angle = Angle.Zero;
			return SurfaceCollision.False;
		}

		/// <summary>
		/// Return a fix vector to move the platform out of the terrain. Used by bounding area collision.
		/// </summary>
		/// <param name="bound">The object's potiential collision bound</param>
		/// <param name="initialBase">Initial collision base of the sensor</param>
		/// <param name="collisionAngle"></param>
		/// <returns>True if the bounding area hits with this terrain</returns>
		internal virtual SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
		{
			collisionAngle = Angle.Zero;
			fix = Vector2.Zero;
			return SurfaceCollision.False;
		}

		/// <summary>
		/// Priority of terrain when adding platform to the terrain's nearby objects spatial hash. Defines what terrain is first sensed when moving between cells.
		/// </summary>
		internal int Priority = 0;

		#endregion
		
	}

	/// <summary>
	/// Axis-aligned rectangular terrain. With Floor set it is one-way: it hits only when the
	/// initial base starts at or above its top.
	/// </summary>
	public abstract class TerrainRect : TerrainObject
	{
		[System.Flags]
		public enum ShowLines
		{
			None = 0,
			Top = 1,
			Bottom = 2,
			Left = 4,
			Right = 8,
			All = Top | Bottom | Left | Right,
		}
		protected Bound _Bound = Bound.Zero;
		/// <summary>
		/// Stored and exposed, but not read by the collision code here.
		/// </summary>
		protected ShowLines _Lines = ShowLines.All;

		#region Public members

		/// <summary>
		/// The area occupied by the terrain in world space.
		/// </summary>
		public override Bound Bound { get { return _Bound; } }

		public ShowLines Lines { get { return _Lines; } }

		#endregion

		#region Internal Members

		internal override SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
		{
			SurfaceCollision hit = SurfaceCollision.False;
			collisionPoint = Vector2.Zero;
			angle = Angle.Zero;
			// Custom sensors test the line against the rectangle. On a floor-only block, only a
			// hit on the top edge counts, and only if the base started at or above that edge.
			if (sensor.Type == SensorType.Custom)
			{
				if (sensor.Line.BoundIntersection(_Bound, out collisionPoint))
				{
					if (collisionPoint.Y == _Bound.Top)
					{
						if (!Floor) hit = SurfaceCollision.True;
						else if (initialBase.Y <= _Bound.Top) hit = SurfaceCollision.FloorOnly;
					}
					else
					{
						if (!Floor) hit = SurfaceCollision.True;
					}
				}
			}
			else
			{
				// Built-in sensor types return a fixed surface point: the top for floors, the
				// right edge for left walls, the left edge for right walls, and the bottom for
				// ceilings.
				if (sensor.Line.InsideBound(_Bound))
				{
					switch (sensor.Type)
					{
						case SensorType.Floor:
							// Y grows downward, so <= means the base started level with the top or
							// above it.
							if (!Floor || initialBase.Y <= _Bound.Y)
							{
								collisionPoint = new Vector2(sensor.Line.Left, _Bound.Y);
								if (Floor) hit = SurfaceCollision.FloorOnly;
								else hit = SurfaceCollision.True;
							}
							break;
						case SensorType.LeftWall:
							if (!Floor)
							{
								hit = SurfaceCollision.True;
								collisionPoint = new Vector2(_Bound.Right, sensor.Line.Top);
								angle = Angle.Up;
							}
							break;
						case SensorType.RightWall:
							if (!Floor)
							{
								hit = SurfaceCollision.True;
								collisionPoint = new Vector2(_Bound.Left, sensor.Line.Top);
								angle = Angle.Up;
							}
							break;
						case SensorType.Ceiling:
							if (!Floor)
							{
								hit = SurfaceCollision.True;
								collisionPoint = new Vector2(sensor.Line.Left, _Bound.Bottom);
							}
							break;
						// The combined flag gives no hit.
						case (SensorType.Floor | SensorType.LeftWall):
							break;
					}
				}
			}

			return hit;
		}

		internal override SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
		{
			SurfaceCollision col = SurfaceCollision.False;
			collisionAngle = Angle.Zero;
			fix = Vector2.Zero;
			
			// The same one-way rule applies to bounding areas. On a floor-only block, an overlap
			// counts only when the fix pushes upward; otherwise the fix is cleared and no
			// collision is reported.
			if (!Floor || initialBase.Y <= _Bound.Y)
			{
				bool overlap = false;

				if (boundingArea is BoundingRect) overlap = _Bound.OverlapProjection(bound, out fix);
				else if (boundingArea is BoundingCircle) overlap = _Bound.OverlapCircleProjection(bound.Centre, boundingArea.Radius, out fix);

				if (overlap)
				{
					if (Floor)
					{
						if (fix.Y < 0) col = SurfaceCollision.FloorOnly;
						else fix = new Vector2();
					}
					else col = SurfaceCollision.True;

					// The surface angle is perpendicular to the push-out direction.
					collisionAngle = fix.Angle() + Angle.Ninety;
				}
			}

			return col;
		}

		#endregion

	}

	public class TerrainBlock : TerrainRect
	{
		internal override TerrainType Type { get { return TerrainType.Block; } }

		public override bool IsFloorOnly { get { return Floor; } }

		public TerrainBlock(Vector2 topLeft, Vector2 bottomRight, bool floorOnly, ShowLines lines)
		{
			_Bound = new Bound(topLeft, bottomRight);
			_Lines = lines;
			Floor = floorOnly;
			// Floor-only blocks get priority 2 and solid blocks 4.
			Priority = floorOnly ? 2 : 4;
		}

	}
}
