using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Calranix.LanviVio;
using Calranix.Log;
using Calranix.Pad;
using RenraLor;
using Calranix.Audio;
#if WINDOWS
using System.Windows.Forms;
#endif

namespace Rasternauts
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Rasternauts : Game
    {
        private static Logger _Logger = new Logger("Rasternauts");

        private const int ResolutionX = 1280; // Start game with 16:9
        private const int ResolutionY = 720;
        public const byte MajorVersion = 1;
        public const byte MinorVersion = 5;

        private const double FrameRate = 60.0;
        private const bool FullScreen = false;
        private const bool VSync = true;
        // Frames are held to FrameRate by the game loop, not only by VSync: the timers count whole
        // milliseconds per frame, and a display without vertical sync (such as Xvfb) would run
        // frames shorter than one millisecond.
        private const bool UseFixedTimeStep = true;
        private const bool SimulateTrialMode = false;

        public const int ComponentOrderBackground = 0;
        public const int ComponentOrderEngine = 1;
        public const int ComponentOrderState = 2;
        public const int ComponentOrderGui = 3;
        public const int ComponentOrderPerformance = 4;

        public const int VirtualX = 1280;
        public const int VirtualY = 720;
        public const bool UseVirtual = true;

        public const CameraBoundary CameraBound = CameraBoundary.All;

        public readonly bool DebugMode;

        GraphicsDeviceManager graphics;

        private GameGui _Gui;
        private XboxManagement _Xbox;
        private GameAudio _Audio;
        private GameEngine _Engine;
        private FrameRateCounter _FPSCounter;
        private GameStorage _GameStorage;

        private Splash _Splash;
        private FrontEnd _FrontEnd;
        private GameProgress _GameProgress;
        private Gameplay _Gameplay;
        private GamePaused _GamePaused;
        private LevelSelect _LevelSelect;
        private Options _Options;
        private CharacterSelect _CharacterSelect;
        private StorageState _GameStorageState;
        private EndCredits _EndCredits;
        private StartGame _StartGame;
        private ProfileSelect _ProfileSelect;

        private GameState _State;
        private GameStateComponent _CurrentStateComponent;
        private Stack<GameState> _StateHistory = new Stack<GameState>();
        private PlayerIndex? _ActivePlayer = null;

        private GamePath _Path;
        private GameCharacters _Characters;
        private bool _CheatMode;

        private bool _LoadedAllContent;

#region Constructor

        /// <summary>
        /// Sets up the graphics manager and display settings before Initialize runs. The ini
        /// settings are loaded before SetupGraphics, because GetDisplayProperties reads the display
        /// size and mode from them.
        /// </summary>
        public Rasternauts()
        {
            graphics = new GraphicsDeviceManager(this);
            GameIni.LoadSettings();
            GameProfile.Initialise();
            // Passes false because no GraphicsDevice exists yet. The preferred settings are
            // applied when the device is created.
            this.SetupGraphics(false);

            Content.RootDirectory = "Content";
        }

#endregion

#region Properties

        public int VirtualResX
        {
            get { return VirtualX; }
        }

        public int VirtualResY
        {
            get { return VirtualY; }
        }

        public GameGui Gui
        {
            get { return _Gui; }
        }

        public FrontEnd FrontEnd
        {
            get { return _FrontEnd; }
        }

        public GameProgress GameProgress
        {
            get { return _GameProgress; }
        }

        public Gameplay Gameplay
        {
            get { return _Gameplay; }
        }

        public GamePaused GamePaused
        {
            get { return _GamePaused; }
        }

        public LevelSelect LevelSelect
        {
            get { return _LevelSelect; }
        }

        public Options Options
        {
            get { return _Options; }
        }

        public CharacterSelect CharacterSelect
        {
            get { return _CharacterSelect; }
        }

        public StorageState GameStorageState
        {
            get { return _GameStorageState; }
        }

        public ProfileSelect ProfileSelect
        {
            get { return _ProfileSelect; }
        }

        public XboxManagement XboxManagement
        {
            get { return _Xbox; }
        }

        public GameAudio Audio
        {
            get { return _Audio; }
        }

        public GameEngine Engine
        {
            get { return _Engine; }
        }

        public EndCredits EndCredits
        {
            get { return _EndCredits; }
        }

        public StartGame StartGame
        {
            get { return _StartGame; }
        }

        public GameState? CurrentGameState
        {
            get { return _State; }
        }

        public GameState? PreviousGameState
        {
            // Returns null when there is no back history. This happens after a return to the front
            // end clears the stack, and also before any state has been pushed.
            get { return (_StateHistory.Count > 0 ? (GameState?)_StateHistory.Peek() : null); }
        }

        public PlayerIndex? ActivePlayer
        {
            get { return _ActivePlayer; }
        }

        public GamePath Path
        {
            get { return _Path; }
        }

        public GameCharacters Characters
        {
            get { return _Characters; }
        }

        public bool CheatMode
        {
            get { return _CheatMode; }
        }

        public GameStorage GameStorage
        {
            get { return _GameStorage; }
        }

        public bool LoadAllContent
        {
            get { return _LoadedAllContent; }
            set { _LoadedAllContent = value; }
        }

        public bool Playing
        {
            get { return this.StartGame.Playing; }
        }

#endregion

#region Graphics

        /// <summary>
        /// Copies the ini display settings into the graphics manager. When applyChangesNow is true,
        /// the device is reset and LoadContent runs again. This is why LoadContent checks
        /// _LoadedAllContent before restarting the splash screen.
        /// </summary>
        public void SetupGraphics(bool applyChangesNow)
        {
            // setup the window / back buffer dimensions
            int screenWidth, screenHeight;
            bool fullScreen;
            GetDisplayProperties(out screenWidth, out screenHeight, out fullScreen);
            graphics.PreferredBackBufferWidth = screenWidth;
            graphics.PreferredBackBufferHeight = screenHeight;
            graphics.IsFullScreen = fullScreen;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            graphics.PreferMultiSampling = false;

            // Setup the Game refresh rate
            this.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / Rasternauts.FrameRate);
            graphics.SynchronizeWithVerticalRetrace = Rasternauts.VSync;
            this.IsFixedTimeStep = Rasternauts.UseFixedTimeStep;

            // Apply changes now?
            if (applyChangesNow)
            {
                graphics.ApplyChanges();
                this.GraphicsDevice.Reset();
                this.LoadContent();
            }
        }

        /// <summary>
        /// Reads the display settings, fixes any that the machine can't show, and writes the result
        /// back to the ini. The next start then uses the corrected values.
        /// </summary>
        private void GetDisplayProperties(out int width, out int height, out bool fullScreen)
        {
            width = GameIni.Settings.ReadInt("display.width");
            height = GameIni.Settings.ReadInt("display.height");
            fullScreen = GameIni.Settings.ReadBool("display.fullscreen");

            // Confirm the screen resolution on fullscreen
            if (fullScreen)
            {
                // In fullscreen the width and height must match a mode the default adapter
                // supports. If none matches, the desktop size is used.
                bool validMode = false;
                foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                {
                    if (width == mode.Width && height == mode.Height)
                    {
                        validMode = true;
                        break;
                    }
                }

                // Switch to desktop resolution if none are supported
                if (!validMode)
                {
                    width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                    height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                }
            }

            // Ensure windowed screen size is smaller than the desktop
            else
            {
                // In windowed mode, a size wider or taller than the desktop is first reduced to
                // the ini default. If the default is also too big, the desktop size is used. If
                // the width was replaced, the height follows the same source so the two stay a
                // pair.
                bool widthDefault = false;
                bool heightDefault = false;
                int defaultSize;

                // Check width and height
                if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width < width)
                {
                    defaultSize = GameIni.Settings.ReadDefaultInt("display.width");
                    if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width < defaultSize)
                    {
                        width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                        heightDefault = true;
                    }
                    else
                    {
                        width = defaultSize;
                        widthDefault = true;
                    }
                }
                // A width that fell back to the desktop forces the desktop height. A width that
                // fell back to the default forces the default height. The height is only checked
                // on its own when the width was left alone.
                if (heightDefault)
                    height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                else if (widthDefault)
                    height = GameIni.Settings.ReadDefaultInt("display.height");
                else if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height < height)
                {
                    defaultSize = GameIni.Settings.ReadDefaultInt("display.height");
                    if (GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height < defaultSize)
                        height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                    else
                        height = defaultSize;
                }
            }

            // Write ini settings
            GameIni.Settings.WriteValue("display.width", width);
            GameIni.Settings.WriteValue("display.height", height);
            GameIni.Settings.WriteValue("display.fullscreen", fullScreen);
        }
        #endregion

#region Initialise and Content Management

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // All components are added before base.Initialize, so that call initializes every one
            // of them. Background, engine, state, GUI and performance components update in that
            // order, following the ComponentOrder constants.
            _Gui = new GameGui(this, Rasternauts.ComponentOrderGui);
            this.Components.Add(_Gui);

            _Xbox = new XboxManagement(this, Rasternauts.ComponentOrderBackground);
            // Xbox, audio and engine start disabled. EnableComponents turns them on later, once
            // LoadRemainingContent has set them up.
            _Xbox.Enabled = false;
            this.Components.Add(_Xbox);

            _Audio = new GameAudio(this, Rasternauts.ComponentOrderBackground);
            _Audio.Enabled = false;
            this.Components.Add(_Audio);

            _Engine = new GameEngine(this, Rasternauts.ComponentOrderEngine);
            _Engine.Enabled = false;
            this.Components.Add(_Engine);

            _GameStorage = new GameStorage(this, Rasternauts.ComponentOrderBackground);
            this.Components.Add(_GameStorage);

            // The FPS counter exists only in debug mode. Code that uses _FPSCounter must check it
            // for null.
            if (this.DebugMode)
            {
                _FPSCounter = new FrameRateCounter(this, Rasternauts.ComponentOrderPerformance, new Vector2(100, 50));
                _FPSCounter.Visible = false;
                this.Components.Add(_FPSCounter);
            }

            _Splash = new Splash(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_Splash);

            _FrontEnd = new FrontEnd(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_FrontEnd);

            _GameProgress = new GameProgress(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_GameProgress);

            _Gameplay = new Gameplay(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_Gameplay);

            _GamePaused = new GamePaused(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_GamePaused);

            _LevelSelect = new LevelSelect(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_LevelSelect);

            _Options = new Options(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_Options);

            _CharacterSelect = new CharacterSelect(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_CharacterSelect);

            _GameStorageState = new StorageState(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_GameStorageState);

            _EndCredits = new EndCredits(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_EndCredits);

            _StartGame = new StartGame(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_StartGame);

            _ProfileSelect = new ProfileSelect(this, Rasternauts.ComponentOrderState);
            this.Components.Add(_ProfileSelect);

            // This may call LoadContent, which enters the splash state. Every state component must
            // already exist at that point.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Skipped after all content has loaded, so a graphics reset through
            // SetupGraphics(true) doesn't send the game back to the splash screen.
            if (!this._LoadedAllContent)
                this.SetGameState(GameState.SplashScreen);

            base.LoadContent();
        }

        public void LoadRemainingContent()
        {
            _Engine.Setup();
            _Audio.LoadContent();
            // Must run before LoadLevelData, because GamePath is sized by _Characters.Count.
            _Characters = GameCharacters.LoadCharacters(this.Content);
        }

        public void LoadLevelData()
        {
            _Path = new GamePath(_Characters.Count, this.Content);
        }

        public void EnableComponents()
        {
            _Xbox.Enabled = true;
            _Audio.Enabled = true;
            _Engine.Enabled = true;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        protected override void UnloadContent()
        {
            this.Content.Unload();
            global::Rasternauts.Engine.RoseEngine.UnloadContent();
        }

#endregion

#region Profile Management

        /// <summary>
        /// player must not be null, because .Value throws on an empty PlayerIndex?.
        /// </summary>
        public void SetActivePlayer(PlayerIndex? player)
        {
            _ActivePlayer = player;

            this.Gui.SetupPad(player.Value);
            this.Gameplay.SetupPad(player.Value, this.Engine.Engine);
            this.Gui.JoypadSettings.UpdatePlayerLight(player.Value);

            _Xbox.SetActivePlayer(player);
        }

        /// <summary>
        /// Queues the load on the storage state and then switches to it. The work happens over
        /// later Update calls, not inside this method.
        /// </summary>
        public void Load(bool merge)
        {
            _GameStorageState.Load(merge);
            this.SetGameState(GameState.Storage); // Note: This allows the user time to select the first storage device if necessary.
        }

        public void Save()
        {
            // Cheat mode will not save the game, just the options
            if (_CheatMode)
            {
                this.SaveOptions();
                return;
            }

            _GameStorageState.Save();
            this.SetGameState(GameState.Storage); // Note: This allows the user time to select the first storage device if necessary.
        }

        public void SaveOptions()
        {
            _GameStorageState.SaveOptions();
            this.SetGameState(GameState.Storage); // Note: This allows the user time to select the first storage device if necessary.
        }

        public void ClearProfile()
        {
            _Characters.Reset();
            _Path.Reset();
            this.Gameplay.SetPlayerTokens(0);
            this.Save();
        }

#endregion

#region State Management

        /// <summary>
        /// Pushes the state being left so that SetPreviousGameState can return to it. Going to
        /// FrontEnd clears the history. Going to the state at the top of the history doesn't push
        /// again, so moving back and forth between two screens doesn't grow the stack. When state
        /// equals the current state and force is false, nothing is pushed, but the component still
        /// exits and re-enters.
        /// </summary>
        public void SetGameState(GameState state, int code=0, bool force=false)
        {
            // Sets the game state and remembers the history
            if (state != _State || force)
            {
                if (state == GameState.FrontEnd)
                {
                    // Back at the beginning so forget history
                    _StateHistory.Clear();
                }
                else if (_StateHistory.Count == 0 || state != _StateHistory.Peek())
                {
                    // New state so remember previous for back function
                    _StateHistory.Push(_State);
                }
            }

            // Change the game state
            ChangeGameState(state, code);
        }

        /// <summary>
        /// With an empty history this falls back to FrontEnd. The default code of 1 passes that
        /// value to the Enter of the state being returned to.
        /// </summary>
        public void SetPreviousGameState(int code=1)
        {
            // If we have state history then load it
            if (_StateHistory.Count > 0)
            {
                ChangeGameState(_StateHistory.Pop(), code);
                return;
            }

            // Otherwise default from the main tile
            ChangeGameState(GameState.FrontEnd, code);
        }

        /// <summary>
        /// Pops entries until the requested state is on top, then returns to it. If the state is
        /// never found, the history ends up empty and the game goes to FrontEnd.
        /// </summary>
        public void RevertToGameState(GameState state, int code=1)
        {
            // Back until we have or don't have...
            bool reverted = false;
            while (!reverted && _StateHistory.Count > 0)
            {
                if (_StateHistory.Peek() == state)
                {
                    SetPreviousGameState(code);
                    reverted = true;
                }
                else
                    _StateHistory.Pop();
            }

            // Otherwise default from the main tile
            if (!reverted)
                ChangeGameState(GameState.FrontEnd, code);
        }

        /// <summary>
        /// The old component exits before _State changes. A GameState without a case below keeps
        /// the previous component, and that component is entered again.
        /// </summary>
        private void ChangeGameState(GameState state, int code)
        {
            // Exit last state
            if (_CurrentStateComponent != null)
                _CurrentStateComponent.Exit();

            // Change the current state
            _State = state;

            // Change the current state component
            switch (_State)
            {
                case GameState.SplashScreen: _CurrentStateComponent = _Splash; break;
                case GameState.FrontEnd: _CurrentStateComponent = this.FrontEnd; break;
                case GameState.GameProgress: _CurrentStateComponent = this.GameProgress; break;
                case GameState.Gameplay: _CurrentStateComponent = this.Gameplay; break;
                case GameState.GamePaused: _CurrentStateComponent = this.GamePaused; break;
                case GameState.LevelSelect: _CurrentStateComponent = this.LevelSelect; break;
                case GameState.Options: _CurrentStateComponent = this.Options; break;
                case GameState.CharacterSelect: _CurrentStateComponent = this.CharacterSelect; break;
                case GameState.Storage: _CurrentStateComponent = this.GameStorageState; break;
                case GameState.EndCredits: _CurrentStateComponent = this.EndCredits; break;
                case GameState.StartGame: _CurrentStateComponent = _StartGame; break;
                case GameState.ProfileSelect: _CurrentStateComponent = _ProfileSelect; break;
            }

            // Enter new state
            _CurrentStateComponent.Enter(code);
        }

        #endregion

        #region Run and Draw

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Gamepads are polled before the components update, so every component sees this
            // frame's input.
            CalranixPad.PollAll(gameTime.ElapsedGameTime.Milliseconds);

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);
        }

#endregion

#region Game Functions

        public void Pause(bool pause)
        {
            this.Engine.Paused = pause;
            this.Audio.PauseAmbient(pause);
        }

        public void ReturnToTitle()
        {
            // The return to title only happens once the front end has reached its press-start
            // screen. The Xbox flags are reset in every case.
            if (_FrontEnd.ReachedPressStart == true)
            {
                _FrontEnd.GoToPressStart();

                // Close game progress
                _GameProgress.ExitPlay();

                // Change state to front end and let it handle the loading state
                this.SetGameState(GameState.FrontEnd, 1, true);

                // Reset storage tiles
                _GameStorageState.Reset();

                // Reset player
                _ActivePlayer = null;
            }

            // Reset Xbox booleans
            _Xbox.ReturnToTitle();
        }

        public void ExitGame()
        {
            // Lose game state
            if (_CurrentStateComponent != null)
                _CurrentStateComponent.Exit();

            // Exit game
            this.Exit();
        }

        public void SetCheatMode(bool cheatMode)
        {
            _CheatMode = cheatMode;
            _Gui.SetCheatMode(_CheatMode);
        }

        public void SetMetricsDisplay(bool display)
        {
            _Gui.HudScreen.SetMetricsDisplay(display);
            if (_FPSCounter != null)
                _FPSCounter.Visible = display;
        }

#endregion

#region Window Events

#if WINDOWS
        /// <summary>
        /// A user close of the window is cancelled, and the game is treated as activated again.
        /// </summary>
        private void f_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.OnActivated(this, EventArgs.Empty);
            }
        }
#endif

        protected override void OnExiting(Object sender, ExitingEventArgs args)
        {
            // Stops the ambient sound and music before the base class shuts down.
            _Audio.StopAmbient();
            _Audio.StopMusic();
            base.OnExiting(sender, args);
        }

        #endregion

    }
}
