#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>An open bit-field with state information about which sides a PlatformObject can pop on</summary>
	[Flags]
	public enum PopState : int
	{
		/// <summary>No pop states</summary>
		None = 0,

		/// <summary>Pop from the left</summary>
		Left = 1,

		/// <summary>Pop from the right</summary>
		Right = 2,

		/// <summary>Pop from the above</summary>
		Up = 4,

		/// <summary>Pop from the below</summary>
		Down = 8
	}
}
