using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;

namespace Rasternauts.Engine
{
  /// <summary>
  /// The spawn zone defined by this class uses the Calranix SpawnZone in a very particular way
  /// which is largely meant to be a boss spawn (a more complex fight with respect to having
  /// a spawn point within it that encapsulates the players).
  /// </summary>
  internal partial class RoseSpawnZone
  {
    #region --- SpawnInfo ---
    /// <summary>
    /// A struct which holds the spawn location and time since the start of the level.
    /// </summary>
    private partial struct SpawnInfo
    {
      /// <summary>
      /// The time is counted from the start of the level.
      /// </summary>
      internal SpawnInfo(float x, float y, int time, AllaLin.Angle angle)
      {
        X = x;
        Y = y;
        SpawnTime = time;
        Angle = angle;
      }
    }    
    #endregion --- SpawnInfo ---
  }

}
