#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Movement modes for a platform</summary>
	[Flags]
	public enum PlatformMode : int
	{
		/// <summary>No mode - invalid</summary>
		None = 0,

		/// <summary>Floored mode - platform has a floor (does not mean it can walk)</summary>
		Floor = 1,

		/// <summary>Climbing - platform has no floor</summary>
		Climbing = 2,

		/// <summary>Platform has both climbing and floor modes - it transitions between them automatically</summary>
		All = Floor | Climbing
	}
}
