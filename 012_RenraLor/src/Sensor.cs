using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	/// <summary>
	/// A line segment recognized by the physics engine
	/// </summary>
	internal struct Sensor
	{
        /// <summary>
        /// The vertical sensor width.  Calculated left and right sensors start inset by this proportion of the bounding box width
        /// </summary>
        internal static float VerticalSensorWidth = 0.9f;
		/// <summary>
		/// The length of the floor sensor as a multiple of the bounding box height
		/// </summary>
		internal static float FloorSensorLength = 1.33f;

        /// <summary>
        /// One shared array is refilled on every call, so the returned sensors are overwritten by
        /// the next GetSensors call and must be used first.
        /// </summary>
        private static Sensor[] _SensorArray = new Sensor[2];

        /// <summary>
        /// The line segment defining the sensor
        /// </summary>
        internal readonly Line Line;

		/// <summary>
		/// The offset to use when fixing the position
		/// </summary>
		/// <remarks>For downward-facing sensors, the base distance to fix up the base of the bound after collision.  Ignored by other types of sensors</remarks>
        internal readonly float ObjectBase;

        /// <summary>
        /// The type of sensor
        /// </summary>
        internal readonly SensorType Type;

		internal Sensor(SensorType type, Vector2 start, Vector2 end, float objectBase = 0f)
		{
			Line = new Line(start, end);
			ObjectBase = objectBase;
			Type = type;
		}

        /// <summary>
        /// Sensors are built in terrain-local coordinates, so the bound is shifted by the terrain
        /// origin; the bound is a copy.
        /// </summary>
        internal static Sensor[] GetSensors(Bound bound, Terrain terrain, SensorType type)
        {
            bound.X -= terrain.Bound.X;
            bound.Y -= terrain.Bound.Y;

            Vector2 centre = bound.Centre;
            // The inset is half the width left outside the sensor span; for width 40 and 0.9 that
            // is (40-36)/2 = 2 on each side.
            float sensorInset = (bound.Width - (bound.Width * VerticalSensorWidth)) / 2f;

            switch (type)
            {
                case SensorType.Floor:
                    // The floor sensor runs from the centre to Top plus 1.33 heights, reaching
                    // below the bound: height 30 at Top 0 ends at 39.9, about 10 past Bottom 30.
                    float sensorTop = bound.Top + bound.Height * FloorSensorLength;
                    _SensorArray[0] = new Sensor(type, new Vector2(bound.Left + sensorInset, centre.Y), new Vector2(bound.Left + sensorInset, sensorTop), bound.Bottom);
                    _SensorArray[1] = new Sensor(type, new Vector2(bound.Right - sensorInset, centre.Y), new Vector2(bound.Right - sensorInset, sensorTop), bound.Bottom);
                    break;

                case SensorType.Ceiling:
                    _SensorArray[0] = new Sensor(type, new Vector2(bound.Left + sensorInset, centre.Y), new Vector2(bound.Left + sensorInset, bound.Top));
                    _SensorArray[1] = new Sensor(type, new Vector2(bound.Right - sensorInset, centre.Y), new Vector2(bound.Right - sensorInset, bound.Top));
                    break;

                // A wall request yields one left and one right sensor, typed LeftWall and
                // RightWall instead of Wall.
                case SensorType.Wall:
                    _SensorArray[0] = new Sensor(SensorType.LeftWall, centre, new Vector2(bound.Left, centre.Y));
                    _SensorArray[1] = new Sensor(SensorType.RightWall, centre, new Vector2(bound.Right, centre.Y));
                    break;

                case SensorType.Climb:
                    _SensorArray[0] = new Sensor(type, new Vector2(bound.Left + sensorInset, centre.Y), new Vector2(bound.Left + sensorInset, bound.Bottom), bound.Bottom);
                    _SensorArray[1] = new Sensor(type, new Vector2(bound.Right - sensorInset, centre.Y), new Vector2(bound.Right - sensorInset, bound.Bottom), bound.Bottom);
                    break;

                // Other sensor types give null, not an empty array.
                default:
                    return null;
            }

            return _SensorArray;
        }
	}
}
