using Microsoft.Xna.Framework;
using Calranix;
using AllaLin;
using Calranix.LanviVio;
using RenraLor;

namespace Rasternauts.Engine
{
  /// <summary>
  /// A liquid object specific to the game.
  /// </summary>
  partial class RoseLiquid : TerrainLiquid
  {
    /// <summary>
    /// Update the bobbing and splash effects.
    /// </summary>
    /// <param name="time">The time since the last update in milliseconds.</param>
    /// <param name="terrainPosition">The terrain position.</param>
    /// <param name="engine">Reference to the game engine.</param>
    internal void Update(int time, Vector2 terrainPosition, RoseEngine engine)
    {
      // Bobbing is advanced first so the splash update works from this frame's surface position.
      UpdateBobbing(time);
      UpdateSplashes(time, terrainPosition, engine);
    }
  }
}
