using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.LanviVio;

namespace Rasternauts
{
  /// <summary>
  /// The splash shows the opening logos, and links to the start screen.
  /// </summary>
  public partial class Splash : GameStateComponent
  {
    /// <summary>
    /// Create a new object of this class with an update order and game reference.
    /// </summary>
    /// <param name="game">The game object.</param>
    /// <param name="update">The updating order.</param>
    public Splash(Game game, int update) : base(game, update, false)
    {
      // The splash is disabled until entered.
      Enabled = false;
    }

    public override void Enter(int code)
    {
      base.Enter(code);
      // History is cleared so back navigation cannot return to screens from before the splash.
      Rasternauts.Gui.ClearHistory();
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.SplashScreen);
      //stop any fades
      Rasternauts.Gui.SplashScreen.CancelFade(true);
      _State = State.Start;
      // Starts with a buffer delay before the first fade.
      _Timer = FadeBufferTime;
    }
  }
}
