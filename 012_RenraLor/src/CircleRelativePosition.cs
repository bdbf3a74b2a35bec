#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>The possible positions of one circle relative to another (projections are inside the projector circle)</summary>
	internal enum CircleRelativePosition
	{
		/// <summary>The test circle is before the projector</summary>
		Before = -1,

		/// <summary>The test circle is inside the projector</summary>
		Inside = 0,

		/// <summary>The test circle is after the projector</summary>
		After = 1
	}
}
