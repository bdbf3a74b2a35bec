using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.LanviVio;
using Calranix.Pad;
using Calranix.Action;
using Calranix.Speech;
using Rasternauts.Speech;
using Rasternauts.Engine;
using Rasternauts.Action;

namespace Rasternauts
{
  /// <summary>
  /// The time spent in progress, preparing for and exiting a level.
  /// This is the Hub, where players can choose the next level.
  /// </summary>
  public partial class GameProgress : GameStateComponent
  {
    #region    //Initialisation
    /// <summary>
    /// Create a new game progress state and set its initial values.
    /// </summary>
    /// <param name="game"></param>
    /// <param name="update"></param>
    public GameProgress(Game game, int update) : base(game, update, false)
    {
      Enabled = false;
      // NoChange leaves the engine display as the previous state set it.
      _EngineDisplay = EngineDisplay.NoChange;
    }
    #endregion //Initialisation

    #region    //Controls
    /// <summary>
    /// Called from the game manager to force the player back to the hub after completing
    /// the level.
    /// </summary>
    private void ReturnToHub()
    {
      // Steps back only for levels marked to return to the hub.
      if (_CurrentPathItem.ReturnToHub)
      {
        Rasternauts.Path.StepBackProgress(Rasternauts.Characters.CurrentPlayerCharacter);
      }
    }

    /// <summary>
    /// Called from the game manager to update the scoring.
    /// </summary>
    internal void ExitPlay()
    {
      _State = ProgressState.Idle;
      // Carried tokens are handed to the path scoring when play ends.
      Rasternauts.Path.UpdateTokens(Rasternauts.Gameplay.CarriedTokens);
    }

    /// <summary>
    /// Determine whether the "level complete" message should be displayed.
    /// </summary>
    /// <returns>True if the returnToHub is true - the player has completed the level.</returns>
    internal bool HasLevelCompleteMessage()
    {
      // Returning to the hub also means the level-complete message is shown.
      return _CurrentPathItem.ReturnToHub;
    }
    #endregion //Controls

    #region    //Game Mechanics
    /// <summary>
    /// Load the next level.
    /// </summary>
    private void LoadNextLevel()
    {
      _CurrentPathItem = Rasternauts.Path.GetLevel();
      //is there is a prohibit level here?
      if (Rasternauts.XboxManagement.IsTrialMode && _CurrentPathItem.NoTrial)
      {
        EnterTrialEnd();
      }
      else
      {
        Rasternauts.Engine.LoadGameLevel(_CurrentPathItem);
        _State = ProgressState.Loading;
        Rasternauts.Gui.SetScreen(Rasternauts.Gui.HudScreen);
        // The HUD is switched to before loading, with its door and skip-scene markers hidden.
        Rasternauts.Gui.HudScreen.FadeHud(false, true);
        Rasternauts.Gui.HudScreen.HideDoorIndicator(true, true);
        Rasternauts.Gui.HudScreen.HideSkipSceneIndicator(true, true);
      }
    }

    /// <summary>
    /// Manage the loading in the heartbeat method.
    /// </summary>
    private void ManageLoading()
    {
      if (!Rasternauts.Engine.Loading)
      {
        // Loading has finished, so LevelLoaded now tells success from failure.
        if (Rasternauts.Engine.LevelLoaded)
        {
          Rasternauts.Gameplay.SetupLevel(_CurrentPathItem);
          Rasternauts.SetGameState(GameState.Gameplay, 0, false);
          // Pause menu items follow the level: return to hub and skip follow its flags.
          Rasternauts.Gui.PauseScreen.UpdateMenu(_CurrentPathItem.ReturnToHub, _CurrentPathItem.SkipLevel);
          _State = ProgressState.Playing;
        }
        else
        {
          //level didn't load for some reason - probably end of game
          Rasternauts.SetGameState(GameState.FrontEnd, 0, false);
          // A failed load sends play to the front end and sets progress back to idle.
          _State = ProgressState.Idle;
        }
      }
    }

    /// <summary>
    /// The player has reached the end of the density of the game for a game behind paywall.
    /// </summary>
    private void EnterTrialEnd()
    {
      // Must run before the state changes below, since it reads whether play was in progress.
      Rasternauts.Gui.TrialEnd.UpdatePlayingState(_State == ProgressState.Playing);
      Rasternauts.Gui.TrialEnd.UpdateBought(false);
      _State = ProgressState.TrialEnd;
      _TrialEndTimer = TrialEndTime;
      Rasternauts.Gui.SetScreen(Rasternauts.Gui.TrialEnd);
    }

    /// <summary>
    /// Handle when the reject word for purchase is selected.
    /// </summary>
    public void RefusePurchase()
    {
      Rasternauts.SetGameState(GameState.FrontEnd, 0, false);
      // Refusing saves progress, after switching to the front end.
      Rasternauts.Save();
      _State = ProgressState.Idle;
    }
    /// <summary>
    /// Handle when the exit word is selected the level purchased screen.
    /// </summary>
    public void ExitStoryEnd()
    {
      // Unlike refusing, this does not save.
      Rasternauts.SetGameState(GameState.FrontEnd, 0, false);
      _State = ProgressState.Idle;
    }
    #endregion //Game Mechanics
  }
}
