#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Platform Boundaries</summary>
	/// <see cref="PlatformObject"/>
	[Flags]
	public enum PlatformBoundary : int
	{
		/// <summary>No boundary</summary>
		None = 0,

		/// <summary>Top boundary</summary>
		Top = 1,

		/// <summary>Bottom boundary</summary>
		Bottom = 2,

		/// <summary>Left boundary</summary>
		Left = 4,

		/// <summary>Right boundary</summary>
		Right = 8,

		/// <summary>Horizontal boundaries</summary>
		Horizontal = Left | Right,

		/// <summary>Vertical boundaries</summary>
		Vertical = Top | Bottom,

		/// <summary>Bucket boundaries - bottom, left and right</summary>
		Bucket = Bottom | Left | Right,

		/// <summary>All the boundaries</summary>
		All = Top | Bottom | Left | Right,

		/// <summary>Only used internally or for Event type - doesn't do anything in PlatformObject only used by the boundary events to pro-actively lock the area</summary>
		UseTempLockArea = 16
	}
}
