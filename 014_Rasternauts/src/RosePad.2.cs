/*
 * Declares a path scoring enum and a pad whose crouch is a downward stick move.
 */
using Microsoft.Xna.Framework;
using Calranix;
using AllaLin;
using Calranix.Pad;

namespace Rasternauts
{
  public enum GamePathScoring { None, Total, Score }
  
  public class RosePad : CalranixPad
  {
    public bool Crouch()
    {
      return Move(StickDirection.Down);
    }
  }
}
