#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>Possible results from a surface collision detection</summary>
	/// <see cref="Surface.Collision"/>
	public enum SurfaceCollision : int
	{
		/// <summary>The supplied sensor did not hit this surface</summary>
		False,

		/// <summary>The supplied sensor hit this surface and this surface was on the active platform mode for the user testing (Floor vs Climbing)</summary>
		True,

		/// <summary>The supplied point was either 'already' coincident with this surface (inside it) or it lays on the surface</summary>
		Coincident,

		/// <summary>The supplied sensor hit this surface but the surface was 'IsFloorOnly' so it should only be applied as or on a floor</summary>
		FloorOnly
	}
}
