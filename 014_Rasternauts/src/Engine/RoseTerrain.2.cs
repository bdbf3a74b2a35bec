using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;
using RenraLor;
using AllaLin;

namespace Rasternauts.Engine
{
/// <summary>
  /// The terrain which the game takes places on. This class contains and overrides the 
  /// operations of the ordinary terrain in the game calranix engine to permit the game customisations.
  /// </summary>
  internal partial class RoseTerrain : Terrain
  {
    /// <summary>
    /// Set or get the terrain bounding area. (overrides the default
    /// property to refresh the vector map whenever the bound is set.
    /// </summary>
    internal new Bound Bound
    {
      // The getter is plain; only setting the bound has a side effect.
      get
      {
        return base.Bound;
      }
      set
      {
        // The vector maps are sized from the bound, so they are rebuilt whenever it changes.
        base.Bound = value;
        RefreshVectorMaps();
      }
    }

    /// <summary>
    /// Set or get the color of the terrain vectors - the geometry.
    /// </summary>
    internal Color Color
    {
      // Reads the geometry layer only; the setter keeps both layers the same colour, so either
      // layer would do.
      get { return _VectorMap[GEOMETRY_LAYER_INDEX].Color; }
      set 
      { 
        _VectorMap[GEOMETRY_LAYER_INDEX].Color = value;
        _VectorMap[BACKGROUND_LAYER_INDEX].Color = value;
      }
    }

    /// <summary>
    /// The total number of vector objects in the terrain.
    /// </summary>
    internal int VectorObjects
    {
      // Counts objects on the geometry and background layers together.
      get { return _VectorMap[GEOMETRY_LAYER_INDEX].Objects + _VectorMap[BACKGROUND_LAYER_INDEX].Objects; }
    }

    /// <summary>
    /// Create the vector maps used to depict the terrain in the current bounding area size.
    /// </summary>
    private void CreateVectorMaps()
    {
      // Two layers, geometry in front and background behind, at the same position.
      _VectorMap = new VectorMap[2];
      //Geometry layer
      _VectorMap[GEOMETRY_LAYER_INDEX] = new VectorMap(
        Bound.Width * 48,
        Bound.Height * 48);
      // Each map is sized in pixels at 48 per bound unit; for example, a bound 20 wide gives a map
      // 960 wide.
      _VectorMap[GEOMETRY_LAYER_INDEX].Z = ForegroundZ;
      _VectorMap[GEOMETRY_LAYER_INDEX].Position = Bound.Location;
      // Both layers ignore foreground ambience, so they are not tinted by the foreground ambient
      // light.
      _VectorMap[GEOMETRY_LAYER_INDEX].IgnoreForegroundAmbience = true;
      //Background layer
      _VectorMap[BACKGROUND_LAYER_INDEX] = new VectorMap(
        Bound.Width * 48,
        Bound.Height * 48);
      _VectorMap[BACKGROUND_LAYER_INDEX].Z = BackgroundZ;
      _VectorMap[BACKGROUND_LAYER_INDEX].Position = Bound.Location;
      _VectorMap[BACKGROUND_LAYER_INDEX].IgnoreForegroundAmbience = true;
    }

    /// <summary>
    /// Add a terrain object to the terrain.
    /// (overriden method to include option to not add collision bounds).
    /// </summary>
    /// <param name="obj">The terrain object.</param>
    /// <param name="collisionType">The collision type; no collision bounds are added when it is None.</param>
    public void AddObject(TerrainObject obj, Microsoft.Xna.Framework.Color color, int Z = -1, float intensity = 0.5f,
      RoseTerrain.TextureType texture = RoseTerrain.TextureType.None,
      RoseTerrain.CollisionType collisionType = RoseTerrain.CollisionType.Full)
    {
      // With collision None the object gets no collision bounds but is still drawn through its
      // vectors.
      if (collisionType != CollisionType.None)
      {
        AddObject(obj);
      }
      AddTerrainVectors(obj, color, Z, intensity, texture, collisionType);
    }

    /// <summary>
    /// Remove a terrain object. Also removes the vector objects.
    /// </summary>
    /// <param name="obj">The terrain object.</param>
    public override void RemoveObject(TerrainObject obj)
    {
      // Collision data is removed first, then the drawn vectors, so no visual stays behind for a
      // removed object.
      base.RemoveObject(obj);
      RemoveTerrainVectors(obj);
    }

    /// <summary>
    /// Clear the terrain
    /// </summary>
    public override void Clear()
    {
      // After clearing, the vector maps are rebuilt so nothing from the old terrain remains drawn.
      base.Clear();
      RefreshVectorMaps();
    }

    /// <summary>
    /// Add the terrain to the world to enable processing.
    /// </summary>
    /// <param name="world"></param>
    internal void BuildWorld(RoseWorld world)
    {
	    // The terrain is added before its two vector layers; both layers must exist, which
	    // CreateVectorMaps ensures.
	    world.AddTerrain(this);
      world.AddVisual(_VectorMap[GEOMETRY_LAYER_INDEX]);
      world.AddVisual(_VectorMap[BACKGROUND_LAYER_INDEX]);
    }
  }
}
