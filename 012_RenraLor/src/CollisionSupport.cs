#region Using Statements
using System;
#endregion

namespace RenraLor
{
	/// <summary>Enables/Disables a kind of collision support</summary>
	/// <see cref="PlatformObject"/>
	[Flags]
	public enum CollisionSupport : int
	{
		/// <summary>No Support</summary>
		None = 0,

		/// <summary>Enable support to collide with terrian</summary>
		Terrain = 1,

		/// <summary>Enable support to collide with platform objects (needs 'Report' enabled too)</summary>
		Object = 2,

		/// <summary>Enable support to send/receive collision notifications about collision</summary>
		Report = 4,

		/// <summary>Enables objects to bounce up/down on a floor even if it's like a 'top only'  terrain</summary>
		TopOnly = 8,

		/// <summary>Enables the ability of a PlatformObject to to ignore any terrain that is only collidable from the top</summary>
		IgnoreTopOnly = 16,

		/// <summary>Enable the receiving of a collision with an object from another object but dont allow them to collide with each other if they have conditions to do so</summary>
		SpecialOnly = 32,

		/// <summary>Enables an object to receive report on and take notice (if reporters are supported too) about 'Special' terrain</summary>
		Special = 64,

		/// <summary>Enables objects to ignore terrain and objects that are aware of same, where the terrain named the same, or the platform object is the same type</summary>
		IgnoreSameType = 128,

		/// <summary>Enables normal movement of the platform object when it enters a liquid</summary>
		NormalLiquidMovement = 256,

		/// <summary>Enables terrain and object collision support</summary>
		All = Terrain | Object | Report
	}
}
