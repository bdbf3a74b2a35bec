/*
 * Level select state that exposes the level select screen's menu. Its update only runs the base
 * update.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
  public class LevelSelect : GameStateComponent
  {
    public Menu Menu { get { return Rasternauts.Gui.LevelSelect.LevelSelectMenu; } }
    public override void Update(GameTime gameTime)
    {
      base.Update(gameTime);
    }
  }
}
