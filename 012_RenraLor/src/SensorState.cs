#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Represents the sensing state of a platform</summary>
	[Flags]
	public enum SensorState : int
	{
		/// <summary>No sensor state</summary>
		None = 0,

		/// <summary>Left wall sensor</summary>
		LeftWall = 1,

		/// <summary>Right wall sensor</summary>
		RightWall = 2,

		/// <summary>Left foot sensor</summary>
		LeftFloor = 4,

		/// <summary>Right foot sensor</summary>
		RightFloor = 8,

		/// <summary>Left head sensor</summary>
		LeftCeiling = 16,

		/// <summary>Right head sensor</summary>
		RightCeiling = 32
	}
}
