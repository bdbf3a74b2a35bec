#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>Describes the amount of submersion that a platform object has within a liquid</summary>
	public enum LiquidSubmersion : int
	{
		/// <summary>No submersion</summary>
		None,

		/// <summary>The bottom hits the liquid</summary>
		Bottom,

		/// <summary>The object is partially submerged</summary>
		Partial,

		/// <summary>Completely submerged</summary>
		Submerged
	}
}
