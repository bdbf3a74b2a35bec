using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;

namespace Rasternauts
{
  /// <summary>
  /// Each screen in the game inherits from this class. It is mainly an interface which adds
  /// some screen-specific methods that should be overridden to perform behaviours on the screen.
  /// </summary>
  public partial class GameStateComponent : DrawableGameComponent
  {
    /// <summary>
    /// Called when the state is exited.
    /// </summary>
    public virtual void Exit()
    {
      // Exiting both stops updates and hides the state, so a state left behind draws nothing.
      Enabled = false;
      Visible = false;
    }

    /// <summary>
    /// Method called when a game action has forced a reload on a game state.
    /// </summary>
    public virtual void Refresh()
    {
      // A refresh is a full exit followed by entry with code 0, so any cleanup in Exit runs before
      // Enter sets things up again.
      Exit();
      Enter(0);
    }
  }
}
