#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>The types of sensors that a sensor can be</summary>
	/// <see cref="Sensor"/>
	[Flags]
	internal enum SensorType
	{
		/// <summary>Invalid sensor type</summary>
		None = 0,

		/// <summary>A floor sensor</summary>
		Floor = 1,

		/// <summary>A left wall sensor</summary>
		LeftWall = 2,

		/// <summary>A right wall sensor</summary>
		RightWall = 4,

		/// <summary>A wall - a combined left right wall sensor type for checking both walls with one sensor</summary>
		Wall = LeftWall | RightWall,

		/// <summary>A ceiling sensor</summary>
		Ceiling = 8,

		/// <summary>A climbing sensor</summary>
		Climb = 16,

		/// <summary>A custom user defined sensorw</summary>
		Custom = 32
	}
}
