/*
 * Exposes the engine and its loading, fading, loaded and state-change flags, and forwards lamp,
 * control tilemap and momentum changes to the engine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Calranix;
using Calranix.Action;
using Calranix.LanviVio;
using Calranix.Script;
using Rasternauts.Engine;
using Rasternauts.Action;

namespace Rasternauts
{
  /// <summary>
  /// Mainly this component is a bridge between the game spec and the calranix engine with respect
  /// to management.
  /// </summary>
  public partial class GameEngine : DrawableGameComponent
  {
    #region    //Member Variables
    public RoseEngine Engine { get { return _Engine; } }
    public bool StateChanged { get { return _EngineStateChanged; } }
    public bool Fading { get { return _Fading; } }
    public bool Loading { get { return _Loading; } }
    public bool LevelLoaded { get { return _LevelLoaded; } }
    #endregion //Member Variables

    #region    //Public Methods
    internal void SetCharacterLamp(int character, bool state)
    {
      // Lamp states are set only when both the level and the menu level are loaded; otherwise the
      // call does nothing.
      if (_LevelLoaded && _MenuLevelLoaded)
      {
        _Engine.SetObjectState(0, (int)character, state);
      }
    }

    internal void UpdateControlTilemaps()
    {
      if (_Engine != null)
      {
        _Engine.UpdateControlTilemaps();
      }
    }

    public void SetPlayerMomentum(bool momentum)
    {
      RosePlayer.UseHighMomentum = momentum;
      // The flag is static on RosePlayer, so it is stored even when there is no player. An
      // existing player is refreshed so the change applies at once.
      if (_Engine.Player != null)
      {
        _Engine.Player.UpdateMomentum();
      }
    }
    #endregion //Public Methods
  }
}
