#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>The types of nearby mesh detections</summary>
	/// <see cref="PlatformObject.FloorToCeiling"/>
	public enum NearbyMesh
	{
		/// <summary>No mesh detection</summary>
		None,

		/// <summary>Mesh detection around the object's bound</summary>
		Around,

		/// <summary>Mesh detection below the object's bound</summary>
		Below
	}
}
