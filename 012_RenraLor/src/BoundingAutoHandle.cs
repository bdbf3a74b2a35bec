#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Instructs how an auto-adjustment of a PlatformObject's bounding should be handled</summary>
	/// <see cref="BoundingArea"/>
	/// <see cref="PlatformObject"/>
	/// <see cref="BoundingArea.AutoAdjust"/>
	[Flags]
	public enum BoundingAutoHandle : int
	{
		/// <summary>Handles the Centre boundary</summary>
		Centre = 0,

		/// <summary>Handles the Top boundary</summary>
		Top = 1,

		/// <summary>Handles the Bottom boundary</summary>
		Bottom = 2,

		/// <summary>Handles the Left boundary</summary>
		Left = 4,

		/// <summary>Handles the Right boundary</summary>
		Right = 8
	}
}
