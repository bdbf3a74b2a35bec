#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>Possible floor types</summary>
	public enum FloorType : int
	{
		/// <summary>No floor</summary>
		None,

		/// <summary>A normal floor</summary>
		Normal,

		/// <summary>A mesh floor (A Mesh floor is also a kind of Normal floor - they absorb damage and have higher grips)</summary>
		Mesh,

		/// <summary>A damaging floor</summary>
		Spikes
	}
}
