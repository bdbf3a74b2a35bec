using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Rasternauts.Engine;
using Calranix.LanviVio;
using Calranix.Speech;
using ContentDataTypes;

namespace Rasternauts
{
    /// <summary>
    /// Game component that drives the engine. It loads levels across several frames, runs the timed
    /// screen fades, shows level titles, and passes engine events on to audio, gameplay and the
    /// HUD.
    /// </summary>
    public class GameEngine : DrawableGameComponent
    {
        // Fields : Constants

        private const string LevelPath = "Data/Levels/";

        private const string BackgroundPath = "Data/Backgrounds/";

        private const string DialoguePath = "Data/Dialogue/";
		
		private const string MenuLevelPath = "Menu/Menu";
		
		private const string LevelAgnosticSpeech = "Data/Dialogue/All Levels";

		/// <summary>
		/// All times here are in milliseconds.
		/// </summary>
		internal const int QuickFadeTime = 300;

		internal const int LongFadeTime = 1000;

		private const int LevelTitleTime = 3000;

		/// <summary>
		/// Once the level title timer drops below this value, a pending load stops waiting and
		/// fades in. With a 3000 ms title this happens after 1000 ms.
		/// </summary>
		private const int LevelTitleBlackLimit = 2000;


        // Fields

        private RoseEngine _Engine;

        private bool _EngineStateChanged;

        private bool _LevelLoaded;

        public bool Paused;

		private bool _MenuLevelLoaded;

		private GameLevel _MenuLevel;

		private bool _Fading;

		private FadeMode _FadeMode;

		private Color _InitialColor;

		private Color _TargetColor;

		private int _FadeTimer;

		private int _FullFadeTime;

		private FadeMode _PreviousFade;

		private bool _Loading;

		private GamePathItem _PathItem;

		private GameLevel _LastLevel;

		private int _LevelTitleTimer;


		// Propeties

        public RoseEngine Engine
        {
            get { return _Engine; }
        }

        public bool StateChanged
        {
            get { return _EngineStateChanged; }
        }

		public bool Fading
		{
			get { return _Fading; }
		}

		public bool Loading
		{
			get { return _Loading; }
		}

		public bool LevelLoaded
		{
			get { return _LevelLoaded; }
		}


        // Enums

		/// <summary>
		/// Background types.
		/// </summary>
		public enum BackgroundType
		{
			/// <summary>
			/// Do not change the background type.
			/// </summary>
			NoChange = -1,

			/// <summary>
			/// Character selection.
			/// </summary>
			CharacterSelect = 0,

			/// <summary>
			/// Title screen.
			/// </summary>
			Title = 1,
		}

		/// <summary>
		/// Fade mode types.
		/// </summary>
		public enum FadeMode
		{
			/// <summary>
			/// Fade the screen into view from black.
			/// </summary>
			FadeIn = 0,
			/// <summary>
			/// Fade the screen out to black.
			/// </summary>
			FadeOut = 1,
			/// <summary>
			/// Fade the screen out to white.
			/// </summary>
			FadeToWhite = 2,
			/// <summary>
			/// Dim the screen slightly.
			/// </summary>
			Dim = 3,
		}


		// Constructors

        public GameEngine(Game game, int order)
            : base(game)
        {
			_FadeMode = FadeMode.FadeOut;
			// FadeOut is the starting mode, so a first call to Fade(FadeOut, …) does nothing.
			_PreviousFade = FadeMode.Dim;
            this.UpdateOrder = this.DrawOrder = order;
        }
        
        
        // Methods

        public void Setup()
        {
            Rasternauts game = (Rasternauts)base.Game;
            RoseEngine.LoadContent(game, BackgroundPath);

			bool lowQuality = GameIni.Settings.ReadBool("display.lowquality");

            _Engine = new RoseEngine(GraphicsDevice, game.VirtualResX,
                game.VirtualResY, lowQuality,
				CameraBoundary.Bottom | CameraBoundary.Right | CameraBoundary.Left);
			SetCameraLighting(GameIni.Settings.ReadBool("display.maxlighting"));
			
			// Speech system
			SpeechBubble.SpriteFont = game.Gui.BubbleFont;
			_Engine.World.SetupSpeech(game.Gui.HudScreen.Speech);
			LoadLevelAgnosticSpeech(game.Content);

			// Audio system
			_Engine.World.Audio.SetAudioWorld(game.Audio.EngineAudio);

			// Fix for fade to black at start of game
			_Engine.World.Camera.FadeColor = Color.Black;

			// Load menu level
			_MenuLevel = GameLevel.Load(MenuLevelPath, game.Content);
		}

		private void LoadLevelAgnosticSpeech(ContentManager content)
		{
			ScriptSpeechData[] speech = content.Load<ScriptSpeechData[]>(LevelAgnosticSpeech);
			_Engine.World.SetSpeechScript(false, new SpeechScript(speech));
		}

        public override void Update(GameTime gameTime)
        {
			if (_Loading)
			{
				// LoadLevel is called every frame until it clears _Loading. It returns true only
				// on the frame the level is actually loaded.
				bool ok = LoadLevel();

				if (ok && _PathItem != null)
				{
					((Rasternauts)base.Game).Audio.PlayMusic(_PathItem.MusicTrack);
					((Rasternauts)base.Game).Audio.PlayAmbient(_PathItem.AmbientTrack);
				}
			}
			
			// update camera fade
			if (_Fading)
			{
				// The timer counts down using only the millisecond component of the elapsed time,
				// so a frame of a second or more is under-counted.
				_FadeTimer -= gameTime.ElapsedGameTime.Milliseconds;

				if (_FadeTimer <= 0)
				{
					_Fading = false;
					_Engine.World.Camera.FadeColor = _TargetColor;
				}
				else
				{
					// The ratio goes from 1 down to 0, so the colour moves from the initial colour
					// to the target. For example, 150 ms left of 300 ms gives a colour halfway
					// between the two.
					float ratio = (float)_FadeTimer / (float)_FullFadeTime;
					_Engine.World.Camera.FadeColor = Color.Lerp(
						_TargetColor, _InitialColor, ratio);
				}
			}

			if (_LevelTitleTimer > 0)
			{
				_LevelTitleTimer -= gameTime.ElapsedGameTime.Milliseconds;

				if (_LevelTitleTimer <= 0)
				{
					((Rasternauts)base.Game).Gui.HudScreen.HideLevelTitle(false);
				}
			}
			
			base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
			if (_LevelLoaded && !_Loading)
			{
				if (!Paused)
				{
					// The engine is updated in Draw rather than Update, so while paused it only
					// renders the camera.
					_EngineStateChanged = _Engine.UpdateAndRender(gameTime, 0, 0);

					if (_Engine.InitiateFadeIn)
					{
						// need to ensure completely black start for fade
						_FadeMode = FadeMode.FadeOut;
						_Engine.World.Camera.FadeColor = Color.Black;
						Fade(FadeMode.FadeIn, QuickFadeTime);
					}
				}
				else
				{
					_Engine.World.Camera.Render(0, 0);
				}
				
				// game engine events
				UpdateEvents();
			}
			else
			{
				GraphicsDevice.Clear(Color.Black);
			}
        }

        private void UpdateEvents()
        {
            // api events
            bool comingOut = false;

			RoseEventId roseEvent;
			Int32 param1, param2;

			// Exactly the number of pending events is taken from the engine's queue this frame.
			for (Int32 i = _Engine.Events; i > 0; i--)
            {
				_Engine.GetNextEventInfo(out roseEvent, out param1, out param2);

                switch (roseEvent)
                {
					case RoseEventId.Fade:
						Fade((FadeMode)param1, param2);
                        break;

					case RoseEventId.Ambient:
						((Rasternauts)base.Game).Audio.PlayAmbientId(param1);
						break;

					case RoseEventId.Music:
						((Rasternauts)base.Game).Audio.PlayMusicId(param1);
						break;

                    case RoseEventId.Door:
                        // When several door events arrive in one frame, the last one decides the
                        // indicator.
                        comingOut = (param1 == (Int32)RoseDoor.DoorState.Open);
                        break;
					
					case RoseEventId.SkipScene:
						((Rasternauts)base.Game).Gameplay.SetAllowSkipScene(
							(param1 > 0),
							(param1 == 1),
							param2);
						break;

					case RoseEventId.RejectPause:
						((Rasternauts)base.Game).Gameplay.SetRejectPause(
							(param1 > 0));
						break;
				}
            }

            ((Rasternauts)base.Game).Gui.HudScreen.HideDoorIndicator(!comingOut, false);
        }

		/// <summary>
		/// This is a multi-frame state machine. It waits for any level title, then fades out, and
		/// loads only once the fade has finished. It returns true only on the frame the level is
		/// loaded.
		/// </summary>
		private bool LoadLevel()
		{
			bool levelLoaded = false;

			// wait for level title to clear the screen
			if (_LevelTitleTimer <= 0)
			{

				// fade out first
				Fade(FadeMode.FadeOut, QuickFadeTime);
				if (!_Fading)
				{
					// load level
					Rasternauts gameClass = (Rasternauts)base.Game;

					if (_LevelLoaded)
					{
						_Engine.ClearLevel();
					}
					_LevelLoaded = false;

					// is this a game level or the menu level?
					Int32 characterIndex = -1;
					GameLevel level;
					if (_PathItem != null)
					{
						// gameplay
						characterIndex = gameClass.Characters.CurrentPlayerCharacter;
						level = _PathItem.GameLevel;
					}
					else
					{
						// menu level
						level = _MenuLevel;
					}

					// set player
					_Engine.SetPlayer(characterIndex);
					((Rasternauts)base.Game).Gui.HudScreen.SetWeaponDetails(_Engine.Player.WeaponType, _Engine.Player.MaxWeaponPower);

					// actually load level
					CharacterColorGroup colorGroup;
					if (_PathItem != null)
					{
						// gameplay
						colorGroup = _PathItem.ColorGroup;
					}
					else
					{
						// menu
						colorGroup = CharacterColorGroup.Blue;
					}

					Boolean ok = _Engine.LoadLevel(level, colorGroup);
					Boolean remainFaded = true;

					if (ok)
					{
						if (_PathItem != null)
						{
							// if it's a hub, update state of doors
							if (_PathItem is GamePathHub)
							{
								UpdateHubDoors((GamePathHub)_PathItem);
							}

							// if we never keep data from character to character
							if (_PathItem.UpdateNauts)
							{
								_Engine.Level.UpdateNauts(characterIndex);
							}

							if (_PathItem.DisplayTitle)
							{
								((Rasternauts)base.Game).Gui.HudScreen.SetLevelTitle(_PathItem
									.Name);
								_LevelTitleTimer = LevelTitleTime;
								// A titled level stays black while its title shows. The fade-in
								// and the checkpoint restore happen later, in the else-if branch
								// once the title timer runs low.
								remainFaded = false;
							}
						}

                        // need to update control tiles
                        UpdateControlTilemaps();

						if (remainFaded)
						{
							// restore player power, ammo and lives
							_Engine.LoadCheckpoint(0, true);
						}
					}

					_LastLevel = level;
					// A failed load still counts as done here. _LevelLoaded then stays false, so
					// Draw clears the screen to black.
					_LevelLoaded = ok;
					levelLoaded = true;

					// fade back in and stop looping
					if (remainFaded)
					{
						_Loading = false;
						// The fade returns to the mode that was active before the load's fade-out.
						Fade(_PreviousFade, LongFadeTime);
					}
				}
			}
			else if (_LevelTitleTimer < LevelTitleBlackLimit)
			{
				// still loading

				// fade back in, stop looping and start screen count
				_Loading = false;
				Fade(FadeMode.FadeIn, LongFadeTime);

				// restore player power, ammo and lives
				if (_LevelLoaded)
				{
					_Engine.LoadCheckpoint(0, true);
				}
			}

			return levelLoaded;
		}

		/// <summary>
		/// Setups the engine to load a new level.
		/// </summary>
		/// <param name="pathItem">The path item describing the level.</param>
		public void LoadGameLevel(GamePathItem pathItem)
		{
			_PathItem = pathItem;

			// prepare itself to for new level
			_Loading = true;
			_MenuLevelLoaded = false;

            _LevelTitleTimer = 0;
			((Rasternauts)base.Game).Gui.HudScreen.HideLevelTitle(true);

			_Engine.World.Audio.Mute = false;
		}

		/// <summary>
		/// Setups the engine to load the menu level.
		/// </summary>
		public void LoadMenuLevel()
		{
			// The menu level is not reloaded when it was the last level loaded.
			if (_LastLevel != _MenuLevel)
			{
				// prepare itself to for new level
				_PathItem = null;
				_Loading = true;
				_MenuLevelLoaded = true;

                _LevelTitleTimer = 0;
				((Rasternauts)base.Game).Gui.HudScreen.HideLevelTitle(true);
				_Engine.World.Camera.FadeColor = Color.Black;
				// With a zero time, the fade timer computes to 0 and the fade finishes on the next
				// Update.
				Fade(FadeMode.FadeOut, 0);
				_Engine.World.Audio.Mute = true;
			}
		}

		/// <summary>
		/// Update hub areas 1 and 2 depending on the current hub state.
		/// </summary>
		/// <param name="hub">The hub path item.</param>
		private void UpdateHubDoors(GamePathHub hub)
		{
			// Area 1

			bool[] state;
			bool doneIntro;

			hub.GetDoorInfo(out doneIntro, out state);

			// Object 1 in area 0 is the intro door. It is closed once the intro is done, and its
			// light is red then.
			RoseObject item = _Engine.Level.GetArea(0).GetObject(1);

			if (item is RoseDoor)
			{
				((RoseDoor)item).SetState(!doneIntro);
				((RoseDoor)item).SetLight(doneIntro ?
					RoseDoor.DoorLight.Red : RoseDoor.DoorLight.Green);
				((RoseDoor)item).SetResetPoint();
			}

			// Area 2

			int allOpen = 0, open = 0;
			for (Int32 i = 0; i < state.Length; i++)
			{
				item = _Engine.Level.GetArea(0).GetObject(2 + i);

				if (item is RoseDoor)
				{
					((RoseDoor)item).SetLight(state[i] ?
						RoseDoor.DoorLight.Red : RoseDoor.DoorLight.Green);
					((RoseDoor)item).SetState(state[i]);
					((RoseDoor)item).SetResetPoint();

					if (state[i])
					{
						// Each open door sets bit i of flag 0. For example, doors 0 and 2 open
						// give 5, and flag 1 gets the count 2.
						allOpen += (1 << i);
						open++;
					}
				}
			}

			_Engine.Level.SetFlagDefault(0, allOpen);
			_Engine.Level.SetFlagDefault(1, open);
		}

		/// <summary>
		/// Starts the process of fading the screen from black to the game screen.
		/// </summary>
		/// <param name="mode">The fade mode.</param>
		/// <param name="fadeTime">The length of time for the fade in milliseconds.</param>
		public void Fade(FadeMode mode, Int32 fadeTime)
		{
			// only fade if not already heading in that direction
			if (_FadeMode != mode)
			{
				// set initial color
				_InitialColor = _Engine.World.Camera.FadeColor;

				// set target color
				switch (mode)
				{
					case FadeMode.FadeIn:
						_TargetColor = Color.Transparent;
						break;
					case FadeMode.FadeOut:
						_TargetColor = Color.Black;
						break;
					case FadeMode.FadeToWhite:
						_TargetColor = Color.White;
						break;
					case FadeMode.Dim:
						// The dim target is black at half alpha. That is why the Dim case below
						// scales by 128 and not 255.
						_TargetColor = Color.FromNonPremultiplied(0, 0, 0, 128);
						break;
				}

				_FullFadeTime = fadeTime;

				// get color deltas and use maximum
				Int32 delta = 0;
				delta = Math.Max(Math.Abs(_InitialColor.A - _TargetColor.A), delta);
				delta = Math.Max(Math.Abs(_InitialColor.R - _TargetColor.R), delta);
				delta = Math.Max(Math.Abs(_InitialColor.G - _TargetColor.G), delta);
				delta = Math.Max(Math.Abs(_InitialColor.B - _TargetColor.B), delta);

				// calculate approximate fade time
				if (mode == FadeMode.Dim)
				{
					// The time is scaled by the largest channel change, so a partial fade takes
					// proportionally less time. For example, a FadeOut from alpha 128 over 1000 ms
					// lasts about 501 ms.
					_FadeTimer = (Int32)(((float)delta / 128) * _FullFadeTime);
				}
				else
				{
					_FadeTimer = (Int32)(((float)delta / 255) * _FullFadeTime);
				}

				// start fading
				_Fading = true;
				// The mode being left is kept so LoadLevel can return to it after a load.
				_PreviousFade = _FadeMode;
				_FadeMode = mode;
			}
		}

        internal void SetCharacterLamp(Int32 character, Boolean state)
        {
            // Character lamps exist only in the menu level.
            if (_LevelLoaded && _MenuLevelLoaded)
            {
                _Engine.SetObjectState(0, character, state);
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
			if (_Engine.Player != null)
			{
				_Engine.Player.UpdateMomentum();
			}
		}

		public void SetCameraLowQuality(bool useLowQuality)
		{
			_Engine.World.Camera.UseLowQuality(useLowQuality);
		}

		public void SetCameraLighting(bool highQuality)
		{
			_Engine.World.Camera.UseLightMap = highQuality;
		}

		/// <summary>
		/// Refreshes the screen resolution for the virtual camera.
		/// </summary>
		public void RefreshResolution()
		{
            _Engine.World.Visual.SetGraphicsDevice(GraphicsDevice);
			_Engine.World.Camera.RefreshVirtualResolution();
		}
    }
}
