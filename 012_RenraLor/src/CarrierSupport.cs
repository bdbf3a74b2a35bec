#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Enables/Disables the ability to stand on another PlatformObject meaning it would work as extended terrain</summary>
	[Flags]
	public enum CarrierSupport : int
	{
		/// <summary>No related carrying operations</summary>
		None = 0,

		/// <summary>Object can carry other objects on it's top</summary>
		Carrier = 1,

		/// <summary>Object can be carried on another object</summary>
		Carried = 2
	}
}
