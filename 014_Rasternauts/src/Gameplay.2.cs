using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.Pad;
using Calranix.LanviVio;
using Calranix.Action;
using Calranix.Speech;
using Rasternauts.Engine;
using Rasternauts.Action;
using Rasternauts.Speech;

namespace Rasternauts
{
  /// <summary>
  /// This is the main structure for the gameplay state. It handles the game state transition
  /// code. The gameplay is largely handled by the methods in the engine.
  /// </summary>
  public partial class Gameplay : GameStateComponent
  {
    /// <summary>
    /// The HUD screen belongs to the shared GUI; this is only a shortcut to it.
    /// </summary>
    public HudScreen Hud { get { return Rasternauts.Gui.HudScreen; } }

    /// <summary>
    /// The main gameplay controls.
    /// </summary>
    public RosePad ControlPad { get { return _ControlPad; } }

    /// <summary>
    /// Create the gameplay state.
    /// </summary>
    /// <param name="game">The Game Manager.</param>
    /// <param name="update">The update order.</param>
    public Gameplay(Game game, int update) : base(game, update, true)
    {
      // Gameplay starts inactive and hidden until it is entered; it shows the engine at full
      // display, not dimmed.
      Enabled = false;
      Visible = false;
      _EngineDisplay = EngineDisplay.Full;
    }

    /// <summary>
    /// Entering play hands input to the game pads and takes it away from the GUI, then unpauses the
    /// engine and ambient audio.
    /// </summary>
    public override void Enter(int code)
    {
      base.Enter(code);
      _ControlPad.Enabled = true;
      EnginePad.Enabled = true;
      _SpeechPad.Enabled = true;
      // GUI input is turned off so menu navigation does not react to in-game button presses.
      Rasternauts.Gui.DisableInput();
      Rasternauts.Gui.SetScreen(Hud);
      Rasternauts.Pause(false);
    }

    /// <summary>
    /// Exit reverses Enter: game pads off and GUI input back on, so menus respond again after play.
    /// </summary>
    public override void Exit()
    {
      base.Exit();
      _ControlPad.Enabled = false;
      EnginePad.Enabled = false;
      _SpeechPad.Enabled = false;
      Rasternauts.Gui.EnableInput();
    }

    /// <summary>
    /// Update the reaction timer.
    /// </summary>
    /// <param name="time">The time since the last update.</param>
    /// <returns>true if the timer has expired.</returns>
    private bool UpdateReactTimer(int time)
    {
      // The timer only counts down while it is positive, so it never drifts further below zero
      // once it has expired.
      if (_ReactTimer > 0)
      {
        _ReactTimer -= time;
      }
      // Zero or a negative value counts as expired, so a timer never set reports expired at once.
      return _ReactTimer <= 0;
    }

    /// <summary>
    /// Complete the level.
    /// </summary>
    /// <param name="time">The time since the last update.</param>
    private void UpdateLevelComplete(GameTime time)
    {
      // The fade is requested on every update; the level completes only once the engine reports
      // the fade has finished.
      Rasternauts.Engine.Fade(GameEngine.FadeMode.FadeOut, 1000);
      if (!Rasternauts.Engine.Fading)
      {
        LevelState = LevelState.Complete;
        // Tokens the player holds at the end of the level are carried out to the progress scoring.
        CarriedTokens = Rasternauts.Engine.Engine.Player.Tokens;
        UpdateCharacterUnlocks();
        // Returns one step back in the state history.
        Rasternauts.SetPreviousGameState(1);
      }
    }

    public void SkipLevel()
    {
      // Ends the level through the normal completion path, marked as a skip with no end action.
      Rasternauts.Engine.Engine.CompleteLevel(LevelEndMethod.Skip, LevelEndAction.None, 0, -1);
    }

    public void SetRejectPause(bool reject)
    {
      _RejectPause = reject;
    }

    /// <summary>
    /// The level state is marked paused before the switch, so gameplay knows why it was left.
    /// </summary>
    private void Pause()
    {
      LevelState = LevelState.Paused;
      Rasternauts.SetGameState(GameState.GamePaused, 0, false);
    }

    public void SetPlayerTokens(int tokens)
    {
      CarriedTokens = tokens;
    }
  }
}
