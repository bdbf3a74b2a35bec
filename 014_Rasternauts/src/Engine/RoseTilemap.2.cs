using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;
using RenraLor;

namespace Rasternauts.Engine
{
  /// <summary>
  /// A tilemap background layer.
  /// </summary>
  internal partial class RoseTilemap : Tilemap
  {
    /// <summary>
    /// Get the screen height in terms of the units which the tilemap is configured for.
    /// </summary>
    internal float UnitsHeight { get { return MapHeight * TileHeight / 48f; } }

    /// <summary>
    /// Reset the tilemap back to its default position.
    /// </summary>
    internal void Reset()
    {
      // Restores the start position; any scrolling applied since loading is discarded.
      Position = _DefaultPosition;
    }
  }
}
