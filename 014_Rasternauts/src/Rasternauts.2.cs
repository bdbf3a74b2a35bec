using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Calranix;
using Calranix.GUI;
using Audio = Calranix.Audio;

namespace Rasternauts
{
  /// <summary>
  /// The main game class.
  /// </summary>
  public partial class Rasternauts : Game
  {
    /// <summary>
    /// Virtual resolution is fixed at 1280x720 whatever the back buffer is.
    /// </summary>
    public int VirtualResX { get { return 1280; } }
    public int VirtualResY { get { return 720; } }
    public GameGui Gui { get { return _Gui; } }
    public FrontEnd FrontEnd { get { return _FrontEnd; } }
    public GameProgress GameProgress { get { return _GameProgress; } }
    public Gameplay Gameplay { get { return _Gameplay; } }
    public GamePaused GamePaused { get { return _GamePaused; } }
    public LevelSelect LevelSelect { get { return _LevelSelect; } }
    public Options Options { get { return _Options; } }
    public CharacterSelect CharacterSelect { get { return _CharacterSelect; } }
    public StorageState GameStorageState { get { return _GameStorageState; } }
    public XboxManagement XboxManagement { get { return _Xbox; } }
    public GameAudio Audio { get { return _Audio; } }
    public GameEngine Engine { get { return _Engine; } }
    public EndCredits EndCredits { get { return _EndCredits; } }
    public StartGame StartGame { get { return _StartGame; } }
    public PlayerIndex? ActivePlayer { get { return _ActivePlayer; } }
    public GamePath Path { get { return _Path; } }
    public GamerServicesComponent GamerServices { get { return _GamerServices; } }
    public GameCharacters Characters { get { return _Characters; } }
    public bool CheatMode { get { return _CheatMode; } }
    public GameStorage GameStorage { get { return _GameStorage; } }

    /// <summary>
    /// Determine whether or not the game is in play.
    /// </summary>
    public bool Playing { get { return StartGame.Playing; } }

    /// <summary>
    /// Set or get the preload content property.
    /// </summary>
    public bool LoadAllContent
    {
      get { return _LoadAllContent; }
      set { _LoadAllContent = value; }
    }

    /// <summary>
    /// Set the game resolution width and height.
    /// </summary>
    /// <param name="useDefault">true to set default resolution for game, false for the other.</param>
    public void SetDisplayResolution(bool useDefault)
    {
      // The default is 720p; otherwise 1600x1000. ApplyChanges must follow for the new size to
      // take effect.
      if (useDefault)
      {
        graphics.PreferredBackBufferWidth = 1280;
        graphics.PreferredBackBufferHeight = 720;
      }
      else
      {
        graphics.PreferredBackBufferWidth = 1600;
        graphics.PreferredBackBufferHeight = 1000;
      }
      graphics.ApplyChanges();
    }

    /// <summary>
    /// Load the game content referenced by any Game objects associated with it.
    /// Load all lighter content if the flag is set.
    /// </summary>
    protected override void LoadContent()
    {
      // With preloading on, the splash is skipped: components, content and level data load now and
      // play goes straight to the front end.
      if (_LoadAllContent)
      {
        EnableComponents();
        LoadRemainingContent();
        LoadLevelData();
        SetGameState(GameState.FrontEnd, 0, false);
      }
      else
      {
        SetGameState(GameState.SplashScreen, 0, false);
      }
    }

    /// <summary>
    /// Load all the relevant content for the rest of the game.
    /// </summary>
    public void LoadRemainingContent()
    {
      Engine.Setup();
      Audio.LoadContent();
      // Characters are loaded before level data, because the game path is sized from the character
      // count.
      _Characters = GameCharacters.LoadCharacters();
    }

    /// <summary>
    /// Load all the level data.
    /// </summary>
    public void LoadLevelData()
    {
      // Needs characters loaded first; a null character set would fail here.
      _Path = new GamePath(_Characters.Count);
    }

    /// <summary>
    /// Enable all the game components.
    /// </summary>
    public void EnableComponents()
    {
      _Xbox.Enabled = true;
      _Audio.Enabled = true;
      _Engine.Enabled = true;
    }
    
    /// <summary>
    /// Load the game settings.
    /// </summary>
    /// <param name="merge">True if the load is a merge - don't overwrite some settings.</param>
    public void Load(bool merge)
    {
      // Storage only records the request here; the work is done while the storage state is active.
      _GameStorageState.Load(merge);
      SetGameState(GameState.Storage, 0, false);
    }

    /// <summary>
    /// Save the game settings.
    /// </summary>
    public void Save()
    {
      // In cheat mode only the options are saved, so profile progress is never written.
      if (_CheatMode)
      {
        SaveOptions();
      }
      else
      {
        _GameStorageState.Save();
        SetGameState(GameState.Storage, 0, false);
      }
    }

    /// <summary>
    /// Save the options (profile is ignored).
    /// </summary>
    public void SaveOptions()
    {
      _GameStorageState.SaveOptions();
      SetGameState(GameState.Storage, 0, false);
    }

    /// <summary>
    /// Reset the game profile.
    /// </summary>
    public void ClearProfile()
    {
      // Characters and path are reset and carried tokens set to zero before saving, so the cleared
      // profile is what gets written.
      _Characters.Reset();
      _Path.Reset();
      Gameplay.SetPlayerTokens(0);
      Save();
    }

    /// <summary>
    /// Pause the engine (and ambient audio).
    /// </summary>
    public void Pause(bool pause)
    {
      // Music is left playing; only the engine and ambient sound pause.
      Engine.Paused = pause;
      Audio.PauseAmbient(pause);
    }

    /// <summary>
    /// Exit the Game
    /// </summary>
    public void ExitGame()
    {
      // The active state gets its Exit first so its cleanup runs before the game closes.
      if (_CurrentStateComponent != null)
      {
        _CurrentStateComponent.Exit();
      }
      Exit();
    }

    public void SetCheatMode(bool cheatMode)
    {
      _CheatMode = cheatMode;
      Gui.SetCheatMode(_CheatMode);
    }

    /// <summary>
    /// Set whether the metrics display should be displayed.
    /// </summary>
    /// <param name="display">True if the metrics display should be shown.</param>
    public void SetMetricsDisplay(bool display)
    {
      Gui.HudScreen.SetMetricsDisplay(display);
      // The frame counter shows or hides together with the HUD metrics.
      _FPSCounter.Visible = display;
    }
  }
}
