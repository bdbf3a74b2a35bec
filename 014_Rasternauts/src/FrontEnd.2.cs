using System;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.Speech;
using Rasternauts.Speech;
using Rasternauts.Action;

namespace Rasternauts
{
  /// <summary>
  /// The front end is the first screen. Basically it handles the press start screen and the
  /// menu.
  /// </summary>
  public partial class FrontEnd : GameStateComponent
  {
    /// <summary>
    /// Any mode except Title counts as past press start.
    /// </summary>
    public bool ReachedPressStart { get { return _FrontEndMode != FrontEnd.Mode.Title; } }

    /// <summary>
    /// Create a new front end object with an update order and game reference.
    /// </summary>
    /// <param name="game">The game object.</param>
    /// <param name="update">The updating order.</param>
    public FrontEnd(Game game, int update)
      : base(game, update, false)
    {
      Enabled = false;
      _FrontEndMode = Mode.Title;
      _FrontEndInput = new FrontEndInput();
      _EngineDisplay = EngineDisplay.Dimmed;
    }

    public override void Exit()
    {
      base.Exit();
      // The cursor index is kept so the menu comes back on the same item.
      MenuItem = Rasternauts.Gui.Cursor.Index;
    }

    public void StartGame(StartGame.GameStartMode startMode)
    {
      Rasternauts.StartGame.SetStartMode(startMode);
      Rasternauts.SetGameState(GameState.StartGame, 0, false);
    }

    public void QuitGame()
    {
      // The save is started before the mode changes to Exit.
      Rasternauts.Save();
      _FrontEndMode = Mode.Exit;
    }

    public void ReturnFromCredits()
    {
      Rasternauts.Gui.BackScreen();
      // The cursor goes back to main menu item 5, the credits entry.
      Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.MainMenuScreen.Menu, 5);
    }
  }
}
