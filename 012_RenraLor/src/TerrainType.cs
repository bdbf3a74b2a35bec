#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>Contains types of terrain - objects that implement 'TerrainObject' but not derive from TerrainObject can have one of the types here</summary>
	/// <see cref="Terrain"/>
	/// <see cref="TerrainObject"/>
	public enum TerrainType : int
	{
		/// <summary>Surface type terrain - only floors, walls and ceilings</summary>
		Surface,

		/// <summary>Block type terrain - only causes blockage i.e. a sensor will fire a collision - no type information, no push information - just stop the sensors where the sensor starts at or starts inside this object</summary>
		Block,

		/// <summary>Climbing mesh - edges not polygon shapes as usual, instead they are boxes that may contain points at the top indicating the height at which the platform object has to walk up  in climbing mode</summary>
		Mesh,

		/// <summary>Polygon based terrain</summary>
		Poly,

		/// <summary>Liquid</summary>
		Liquid,

		/// <summary>Spikes type terrain</summary>
		Spikes
	}
}
