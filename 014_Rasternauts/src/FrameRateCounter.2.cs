using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calranix;


/// <summary>
/// This is a game component that implements IUpdateable.
/// </summary>
public partial class FrameRateCounter : DrawableGameComponent
{
  /// <summary>
  /// Unloads everything this counter's own content manager loaded before the base class releases
  /// the rest.
  /// </summary>
  protected override void UnloadContent()
  {
    content.Unload();
    base.UnloadContent();
  }
}
