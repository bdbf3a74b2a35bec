/*
 * Keeps the player's settings for difficulty, controls, audio, speech speed, background detail and
 * HUD position, applies them to the engine, control pad, audio and HUD, and persists them. Each
 * Set method stores a private copy and pushes the value into the matching subsystem, and some also
 * write to the ini file. Load and Reset both work by calling these setters, while Save reads
 * values back from the settings gadgets rather than the private fields. Update polls for a new key
 * or mouse control while a redefinition started by RedefineControl is pending.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.IO;

using Calranix;
using Calranix.GUI;
using Calranix.Pad;
using Calranix.Speech;

using static Rasternauts.RosePad;

using Rasternauts.Engine;

namespace Rasternauts
{
    public class Options : GameStateComponent
    {
        #region Fields
        private const string ClearProfilePromptTitle = "Clear Game Profile";
        private const string ClearProfilePromptMessage = "Are you sure you " +
            "want to delete your profile?\n\nAll progress and records will be lost!";

        // Input and Display Options
        private DifficultyLevel _Difficulty;
        /// <summary>
        /// Private copies of the applied settings; only the setters below change them, and Enter
        /// and Reset copy most of them back into the settings gadgets.
        /// </summary>
        private LeftStickControl _LeftStick;
        private FaceButtonSystem _FaceButtons;
        private ShoulderButtonSystem _ShoulderButtons;
        private ControlMethod _ControlMethod;
        private bool _UseHighMomentum;
        private int _BackgroundDetail;
        private int _HudX;
        private int _HudY;
        private int _HudStretch;

        // Audio Options
        private int _SfxVolume = 8;
        /// <summary>
        /// Both volumes start at 8, the same value Reset applies.
        /// </summary>
        private int _MusicVolume = 8;

        // Visual Options
        private bool _QuickSpeechSpeed = true;

        // Control Redefinition Support
        private bool _RedefiningControl  = false;
        /// <summary>
        /// Set together by RedefineControl and read by Update; the redefining flag is cleared only
        /// when Update captures a control.
        /// </summary>
        private bool _AllowMouse  = false;

        // Joypad Options
        private bool _Rumble = true;

        // Miscellaneous Options
        public bool DisplayControlsOnPlaying = true;
        private string[] _PromptCaption = { "Yes", "No" };
        #endregion

        #region Constructor
        public Options(Game game, int update)
            : base(game, update, false) 
        {
            Enabled = false;
            _EngineDisplay = EngineDisplay.Dimmed;
        }
        #endregion

        #region Load & Save
        #region Load
        /// <summary>
        /// Reads fields in exactly the order Save writes them; fields added later are read only
        /// from saves of that version or newer, and otherwise keep the defaults set here. Because
        /// &amp;&amp; binds tighter than ||, each check means major 1 with at least that minor, or
        /// any major above 1. So a 1.3 save supplies momentum but not the control method, which
        /// stays Keyboard.
        /// </summary>
        public void Load(BinaryReader stream, byte majorVersion, byte minorVersion)
        {
            // Input and Display
            int difficulty = stream.ReadInt32();
            int leftStickControl = stream.ReadInt32();
            int faceButtons = stream.ReadInt32();
            int shoulderButtons = stream.ReadInt32();
            bool highMomentum = false;
            ControlMethod controlMethod = ControlMethod.Keyboard;
            if (majorVersion == 1 && minorVersion >= 4 || majorVersion > 1)
                controlMethod = (ControlMethod)stream.ReadInt32();
            if (majorVersion == 1 && minorVersion >= 2 || majorVersion > 1)
                highMomentum = stream.ReadBoolean();

            // joypad
            bool rumble = stream.ReadBoolean();
            // Loaded values go into the settings gadgets first, so the menus and a later Save
            // reflect them; the setters at the end apply them to the game.
            Rasternauts.Gui.JoypadSettings.SetValues(leftStickControl, faceButtons, shoulderButtons, rumble);
            Rasternauts.Gui.ControlSettings.SetValues(controlMethod, highMomentum);

            // audio:
            int sfxVolume = stream.ReadInt32();
            int musicVolume = stream.ReadInt32();
            Rasternauts.Gui.AudioSettings.SetValues(sfxVolume, musicVolume);

            // visual:
            stream.ReadInt32();
            // The int read just before this is a reserved slot, read only to keep the stream
            // aligned; Save writes whatever the visual gadget reports for it.
            int speechSpeed = stream.ReadInt32();
            int bgDetail = stream.ReadInt32();
            int hudX = stream.ReadInt32();
            int hudY = stream.ReadInt32();
            int hudStretch = stream.ReadInt32();
            Rasternauts.Gui.VisualSettings.SetValues(speechSpeed, bgDetail);
            Rasternauts.Gui.HudPosition.SetValues(hudX, hudY, hudStretch);


            // misc
            // Controls on playing
            if (majorVersion == 1 && minorVersion >= 2 || majorVersion > 1)
            {
                DisplayControlsOnPlaying = stream.ReadBoolean();
            }
            else
            {
                // Saves older than 1.2 have no flag here, so the controls are shown by default.
                DisplayControlsOnPlaying = true;
            }

            // Mouse and keyboard bindings follow the options block in the same stream. They are
            // loaded before SetControlMethod runs, which reads HUD key names from these same
            // settings.
            SetMouseControls(Rasternauts.Gui.MouseSettings.Load(stream, majorVersion, minorVersion));
            SetKeyboardControls(Rasternauts.Gui.KeyboardSettings.Load(stream, majorVersion, minorVersion));

            SetSFXVolume(sfxVolume);
            SetMusicVolume(musicVolume);
            SetDifficulty((DifficultyLevel)difficulty);
            // Speech speed is stored as an int; any value above zero means quick.
            SetSpeechSpeed(speechSpeed > 0);
            SetLeftStickControl((LeftStickControl)leftStickControl);
            SetFaceButtonSystem((FaceButtonSystem)faceButtons);
            SetShoulderButtonSystem((ShoulderButtonSystem)shoulderButtons);
            // Passing false keeps the pads from vibrating while loading.
            SetVibration(rumble, false);
            SetControlMethod(controlMethod);
            SetBackgroundDetail(bgDetail);
            SetHudPosition(hudX, hudY, hudStretch);
            SetMomentum(highMomentum);
        }
        #endregion
        #region Save
        /// <summary>
        /// Saves options
        /// </summary>
        public void Save(BinaryWriter stream)
        {
            // Every value comes from its live source, the difficulty from RoseDifficulty and the
            // rest from the settings gadgets, not from this class's private fields; the write
            // order below is the layout Load expects.
            int difficulty = (int)RoseDifficulty.Difficulty;
            int leftStickControl;
            int faceButtons;
            int shoulderButtons;
            bool rumble;
            Rasternauts.Gui.JoypadSettings.GetValues(out leftStickControl, out faceButtons, out shoulderButtons, out rumble);
            ControlMethod controlMethod;
            bool highMomentum;
            Rasternauts.Gui.ControlSettings.GetValues(out controlMethod, out highMomentum);
            int sfxVolume;
            int musicVolume;
            Rasternauts.Gui.AudioSettings.GetValues(out sfxVolume, out musicVolume);
            int reserved;
            int speechSpeed;
            int bgDetail;
            int hudX;
            int hudY;
            int hudStretch;
            Rasternauts.Gui.VisualSettings.GetValues(out reserved, out speechSpeed, out bgDetail);
            Rasternauts.Gui.HudPosition.GetValues(out hudX, out hudY, out hudStretch);

            // Write everything
            stream.Write(difficulty);
            stream.Write(leftStickControl);
            stream.Write(faceButtons);
            stream.Write(shoulderButtons);
            // These two are always written, so the stream matches Load's layout only when it is
            // read with version 1.4 or later.
            stream.Write((int)controlMethod);
            stream.Write(highMomentum);
            stream.Write(rumble);

            stream.Write(sfxVolume);
            stream.Write(musicVolume);

            stream.Write(reserved);
            stream.Write(speechSpeed);
            stream.Write(bgDetail);
            stream.Write(hudX);
            stream.Write(hudY);
            stream.Write(hudStretch);

            // Controls on playing
            stream.Write(DisplayControlsOnPlaying);

            // Appended after the fixed block, in the same order Load reads them.
            Rasternauts.Gui.MouseSettings.Save(stream);
            Rasternauts.Gui.KeyboardSettings.Save(stream);
        }
        #endregion
        #endregion

        #region Enter, Update
        public override void Enter(int code)
        {
            base.Enter(code);

            // Set the Options menu as the current screen
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.Options);
            // The menu is told whether the previous state was the front end and whether cheat mode
            // is on.
            Rasternauts.Gui.Options.UpdateMenu(
                Rasternauts.PreviousGameState == GameState.FrontEnd,
                Rasternauts.CheatMode);

            // Update the gadgets to reflect the current options
            Rasternauts.Gui.AudioSettings.SetValues(_SfxVolume, _MusicVolume);
            // Speech speed goes to the gadget as 1 for quick and 0 for slow, the same encoding
            // Load turns back into a bool.
            Rasternauts.Gui.VisualSettings.SetValues(((_QuickSpeechSpeed) ? 1 : 0), _BackgroundDetail);
            Rasternauts.Gui.JoypadSettings.SetValues((int)_LeftStick, (int)_FaceButtons, (int)_ShoulderButtons, _Rumble);
            Rasternauts.Gui.ControlSettings.SetValues(_ControlMethod, _UseHighMomentum);
        }

        public override void Update(GameTime gameTime)
        {
            // If we are redefining control settings, we need to look for input
            if (_RedefiningControl)
            {
                // If we allow the mouse to be part of a button key pattern
                if (_AllowMouse)
                {
                    Enum control;
                    // Polled every frame until it reports a control; until then GUI input stays
                    // disabled by RedefineControl.
                    if (ControlCapture.ReadControl(out control))
                    {
                        // GUI input is re-enabled before the flag is cleared and the control is
                        // handed to the mouse settings; only this path also flushes the GUI mouse
                        // state.
                        Rasternauts.Gui.EnableInput();
                        _RedefiningControl = false;

                        Rasternauts.Gui.MouseSettings.RedefineControl(control);
                        Rasternauts.Gui.FlushMouse();
                    }
                }
                else
                {
                    // We only detect the keyboard
                    Keys key;
                    // With the mouse excluded, only keys are captured, and the result goes to the
                    // keyboard settings instead.
                    if (ControlCapture.ReadKey(out key))
                    {
                        Rasternauts.Gui.EnableInput();
                        _RedefiningControl = false;

                        Rasternauts.Gui.KeyboardSettings.RedefineControl(key);
                    }
                }
            }

            base.Update(gameTime);
        }
        #endregion

        #region User Interface Navigation
        #region Back
        /// <summary>
        /// Moves back to the Front End screen
        /// </summary>
        public void GoBack()
        {
            // Leaves Options for the previous game state with code 1, then writes the options out.
            Rasternauts.SetPreviousGameState(1);
            Rasternauts.SaveOptions();
        }

        /// <summary>
        /// Returns from a submenu to the main options screen
        /// </summary>
        public void ReturnFromSubMenu()
        {
            // The current name is taken before BackScreen, because the cursor position depends on
            // both the screen left and the screen returned to.
            string currentScreen = Rasternauts.Gui.ScreenName;
            Rasternauts.Gui.BackScreen();

            // Position the menu cursor appropriately
            int cursorIndex;
            // Matching is by screen name strings, which must equal the names the GUI reports. For
            // example, going from Hud Position back to Visual Settings puts the cursor on item 1
            // and hides the HUD again; any unlisted pair uses item 0.
            switch (Rasternauts.Gui.ScreenName)
            {
                case ("Visual Settings"):
                    switch (currentScreen)
                    {
                        case ("Hud Position"):
                            cursorIndex = 1;
                            ReturnFromHudPosition();
                            break;
                        case ("Resolution Settings"):
                            cursorIndex = 0;
                            break;
                        default:
                            cursorIndex = 0;
                            break;
                    }
                    break;
                case ("Control Settings"):
                    switch (currentScreen)
                    {
                        case ("Keyboard and Mouse Settings"):
                        case ("Keyboard Settings"):
                        case ("Joypad Settings"):
                            cursorIndex = 3; // the 'change inputs' menu item
                            break;
                        default:
                            cursorIndex = 0;
                            break;
                    }
                    break;
                default:
                    switch (currentScreen)
                    {
                        case ("Difficulty Select"):
                            cursorIndex = 1;
                            break;
                        case ("Control Settings"):
                            cursorIndex = 2;
                            break;
                        case ("Audio Settings"):
                            cursorIndex = 3;
                            break;
                        case ("Visual Settings"):
                            cursorIndex = 4;
                            break;
                        default:
                            cursorIndex = 0;
                            break;
                    }
                    break;
            }
            Rasternauts.Gui.Cursor.SetGadgetIndex(cursorIndex);
        }

        public void ReturnFromHudPosition()
        {
            // Undoes the DisplayAllItems(true) call made by ShowHudPositionScreen.
            Rasternauts.Gui.HudScreen.DisplayAllItems(false);
        }
        #endregion
        #region Other Options
        /// <summary>
        /// Shows the screen to let the player reposition the HUD
        /// elements.
        /// </summary>
        public void ShowHudPositionScreen()
        {
            // Indicate that the HUD should be shown
            Rasternauts.Gui.HudScreen.DisplayAllItems(true);
            
            // Set the screen
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.HudPosition);
        }

        /// <summary>
        /// Shows the screen to let the player pick which pre-defined mode lines
        /// are used
        /// </summary>
        public void ShowResolutionScreen()
        {
            Rasternauts.Gui.ResolutionSettings.RefreshMenu();
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.ResolutionSettings);
        }

        public void StartClearProfile()
        {
        }

        public void ShowHelpScreen()
        {
            // The help screen shows controls for the face button system last applied through
            // SetFaceButtonSystem.
            Rasternauts.Gui.HelpScreen.UpdateControls(_FaceButtons);
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.HelpScreen);
        }
        #endregion
        #endregion

        #region Control Redefinition
        #region Start Redefine
        /// <summary>
        /// Starts waiting for the next control input
        /// </summary>
        /// <param name="allowMouse">whether the mouse is allowed as 
        /// part of a control pattern</param>
        public void RedefineControl(bool allowMouse)
        {
            // Turns off GUI input so the next control pressed is captured by Update rather than
            // acting on the menu; it stays off until a control is read.
            Rasternauts.Gui.DisableInput();
            _RedefiningControl = true;
            _AllowMouse = allowMouse;
        }
        #endregion
        #endregion

        #region Full Options
        #region Audio Settings
        /// <summary>
        /// Sets the sound effect volume
        /// </summary>
        public void SetSFXVolume(int volume)
        {
            // The volume is divided by ten for the audio system, so the default 8 becomes 0.8f;
            // the raw value is kept for the gadgets and written to the ini file.
            Rasternauts.Audio.SetVolume(GameAudio.VolumeType.SFX, volume / 10f);
            _SfxVolume = volume;

            GameIni.Settings.WriteValue("audio.sfx", volume);
        }

        /// <summary>
        /// Sets the music volume
        /// </summary>
        public void SetMusicVolume(int volume)
        {
            // Same scaling and ini write as SetSFXVolume, under the music key.
            Rasternauts.Audio.SetVolume(GameAudio.VolumeType.Music, volume / 10f);
            _MusicVolume = volume;

            GameIni.Settings.WriteValue("audio.music", volume);
        }
        #endregion

        #region Input and Display Settings
        /// <summary>
        /// Sets the difficulty level of the game
        /// </summary>
        /// <param name="difficulty">the difficulty level</param>
        public void SetDifficulty(DifficultyLevel difficulty)
        {
            _Difficulty = difficulty;
            // Save takes the difficulty from RoseDifficulty, not from _Difficulty.
            RoseDifficulty.Difficulty = difficulty;
        }

        /// <summary>
        /// Sets whether text scrolls by quickly or slowly
        /// </summary>
        public void SetSpeechSpeed(bool quick)
        {
            _QuickSpeechSpeed = quick;

            // Tell the world to update the text
            SpeechInfo info = (quick) ? SpeechInfo.Fast : SpeechInfo.Slow;
            ((Rasternauts)Game).Engine.Engine.World.SetSpeechSpeed(info);
        }

        /// <summary>
        /// Sets the control method for player 1
        /// </summary>
        public void SetControlMethod(ControlMethod method)
        {
            _ControlMethod = method;
            // The control pad is set first, then each HUD element that depends on the method: the
            // crosshair only for mouse, the speech notifier only for joypad, and the control
            // image.
            Rasternauts.Gameplay.ControlPad.SetControlMethod(method);

            // Update the crosshair
            Rasternauts.Gui.HudScreen.SetCrosshair(method == ControlMethod.Mouse);

            // Update the HUD visibility
            Rasternauts.Gui.SetSpeechNotifier(method == ControlMethod.Joypad);

            Rasternauts.Gui.ControlSettings.UpdateControlImage(method);

            if (method == ControlMethod.Joypad)
            {
                Rasternauts.Gui.HudScreen.SetJoypadControlIndicators();
            }
            else
            {
                string shootKeys;
                string reloadKeys;

                // Keyboard and mouse each report their own bound names for shooting and reloading;
                // any method that is neither joypad nor keyboard takes the mouse names.
                if (method == ControlMethod.Keyboard)
                {
                    Rasternauts.Gui.KeyboardSettings.GetHudControlNames(out shootKeys, out reloadKeys);
                }
                else
                {
                    Rasternauts.Gui.MouseSettings.GetHudControlNames(out shootKeys, out reloadKeys);
                }

                Rasternauts.Gui.HudScreen.SetKeyboardControlIndicators(shootKeys, reloadKeys);
            }

            // The control tilemaps are refreshed after the pad and HUD changes.
            Rasternauts.Engine.UpdateControlTilemaps();
        }

        public void SetLeftStickControl(LeftStickControl control)
        {
            _LeftStick = control;
            // Unlike the face and shoulder setters, this does not refresh the control tilemaps.
            Rasternauts.Gameplay.ControlPad.SetLeftStickControl(control);
        }

        public void SetFaceButtonSystem(FaceButtonSystem system)
        {
            _FaceButtons = system;
            Rasternauts.Gameplay.ControlPad.SetFaceButtonSystem(system);
            // Face and shoulder layout changes also refresh the control tilemaps.
            Rasternauts.Engine.UpdateControlTilemaps();
        }

        public void SetShoulderButtonSystem(ShoulderButtonSystem system)
        {
            _ShoulderButtons = system;
            Rasternauts.Gameplay.ControlPad.SetShoulderButtonSystem(system);
            Rasternauts.Engine.UpdateControlTilemaps();
        }

        public void SetKeyboardControls(Keys[] controls)
        {
            Rasternauts.Gameplay.ControlPad.SetKeyboardControls(controls);
        }

        public void SetMouseControls(Enum[] controls)
        {
            Rasternauts.Gameplay.ControlPad.SetMouseControls(controls);
        }

        public void SetVibration(bool on, bool vibrateNow = false)
        {
            _Rumble = on;
            CalranixPad.AllowGlobalVibration = on;
            // Only a call asking to vibrate now, with vibration on, pulses all pads; turning
            // vibration off or using the default never vibrates.
            if (vibrateNow) { if (on) CalranixPad.VibrateAll(200, CalranixPad.VibrationSpeed.Medium); }
        }

        public void SetMomentum(bool highMomentum)
        {
            _UseHighMomentum = highMomentum;
            Rasternauts.Engine.SetPlayerMomentum(highMomentum);
        }

        public void SetBackgroundDetail(int detail)
        {
            _BackgroundDetail = detail;
            Rasternauts.Engine.Engine.SetBackgroundDetail(detail);
        }

        public void SetHudPosition(int x, int y, int stretch)
        {
            // Offset and stretch are applied to the HUD, then kept in fields; Save reads them from
            // the HudPosition gadget instead.
            Rasternauts.Gui.HudScreen.AdjustPosition(x, y, stretch);
            _HudX = x;
            _HudY = y;
            _HudStretch = stretch;
        }
        #endregion

        #region Visual Settings

        /// <summary>
        /// Graphics and lighting quality go only to the ini file, not to the binary stream handled
        /// by Load and Save.
        /// </summary>
        public void SetGraphicsQuality(bool useLowQuality)
        {
            Rasternauts.Engine.SetCameraLowQuality(useLowQuality);

            GameIni.Settings.WriteValue("display.lowquality", useLowQuality);
        }

        public void SetLightingQuality(bool useHighQuality)
        {
            Rasternauts.Engine.SetCameraLighting(useHighQuality);
            GameIni.Settings.WriteValue("display.maxlighting", useHighQuality);
        }

        #endregion
        #endregion
        #region Restore Default
        /// <summary>
        /// Resets to default state of options
        /// </summary>
        public void Reset()
        {
            // Defaults go through the setters, so each subsystem and ini key changes just as if
            // the player had picked them.
            SetSFXVolume(8);
            SetMusicVolume(8);
            SetDifficulty(DifficultyLevel.Normal);
            SetLeftStickControl(LeftStickControl.Movement);
            SetFaceButtonSystem(FaceButtonSystem.XToShoot);
            SetShoulderButtonSystem(ShoulderButtonSystem.LeftAim);
            SetBackgroundDetail(0);
            SetSpeechSpeed(true);
            SetHudPosition(0, 0, 0);
            SetMomentum(false);
            SetVibration(true);

            DisplayControlsOnPlaying = true;

            // Mouse is the default control method here, while Load falls back to Keyboard for
            // saves that lack a stored method.
            SetControlMethod(ControlMethod.Mouse);
            SetMouseControls(Rasternauts.Gui.MouseSettings.Reset());
            SetKeyboardControls(Rasternauts.Gui.KeyboardSettings.Reset());

            // The gadgets are refreshed after applying the defaults, so the menu shows them.
            // Rumble is shown as true, matching the SetVibration call above.
            Rasternauts.Gui.AudioSettings.SetValues(_SfxVolume, _MusicVolume);
            Rasternauts.Gui.VisualSettings.SetValues((_QuickSpeechSpeed ? 1 : 0), 
                _BackgroundDetail);
            Rasternauts.Gui.JoypadSettings.SetValues((int)_LeftStick, (int)_FaceButtons, 
                (int)_ShoulderButtons, true);
            Rasternauts.Gui.ControlSettings.SetValues(_ControlMethod, _UseHighMomentum);

            // The HUD position gadget is zeroed separately, matching SetHudPosition(0, 0, 0)
            // above.
            Rasternauts.Gui.HudPosition.SetValues(0, 0, 0);
        }
        #endregion
    }
}
