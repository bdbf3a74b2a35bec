/*
 * Pause state component. It is created disabled with the engine display dimmed. On exit it records
 * the cursor index as the menu item and disables the gameplay engine pad. Returning to the hub or
 * quitting to the menu tells gameplay first and then reverts to the game progress state.
 */
using System;
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.LanviVio;

namespace Rasternauts
{
  public partial class GamePaused : GameStateComponent
  {
    /// <summary>
    /// Create the paused state component.
    /// </summary>
    /// <param name="game"></param>
    /// <param name="update"></param>
    public GamePaused(Game game, int update)
      : base(game, update, false)
    {
      Enabled = false;
      _EngineDisplay = EngineDisplay.Dimmed;
    }

    public override void Exit()
    {
      base.Exit();
      MenuItem = Rasternauts.Gui.Cursor.Index;
      Rasternauts.Gameplay.EnginePad.Enabled = false;
    }

    public void SkipLevel()
    {
      Rasternauts.Gameplay.SkipLevel();
    }

    public void ReturnToHub()
    {
      Rasternauts.Gameplay.ReturnToHub();
      Rasternauts.RevertToGameState(GameState.GameProgress, 1);
    }

    public void QuitToMenu()
    {
      Rasternauts.Gameplay.QuitToMenu();
      Rasternauts.RevertToGameState(GameState.GameProgress, 1);
    }
  }
}
