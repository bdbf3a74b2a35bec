/*
 * Owns the game's CalranixGUI instance, laid out at a fixed 1280×720, and wraps it for the rest of
 * the game. LoadContent builds the skin, fonts, colour schemes, shared panels and every screen,
 * and SetupPad later attaches a pad for a chosen player. Each Update sets the mouse lock, turns
 * pad stick and buttons into cursor moves and select or back events, advances the GUI, and hands
 * queued events to the current screen. It also refreshes the main menu control hints and animates
 * the storage icon and error banner. Screen changes through SetScreen and BackScreen also keep the
 * screen-name label current.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.GUI;
using Calranix.Pad;

namespace Rasternauts
{
    public class GameGui : DrawableGameComponent
    {
        /// <summary>
        /// Virtual resolution given to the GUI at creation and again by RefreshResolution.
        /// </summary>
        public const int ResX = 1280;
        public const int ResY = 720;

        public Rasternauts Rasternauts { get { return (Rasternauts)Game; } }
        /// <summary>
        /// Font registered under "SPEECH" in LoadContent.
        /// </summary>
        public SpriteFont BubbleFont { get { return _Gui.Skin.GetFont("SPEECH"); } }

        /// <summary>
        /// True only during an update in which the select or back button was hit.
        /// </summary>
        public bool ButtonInput { get { return _ButtonInput; } }
        /// <summary>
        /// Reads the pad made by SetupPad.
        /// </summary>
        public bool JoypadInput { get { return _Pad.HasInputType(CalranixPad.InputType.Joypad); } }

        /// <summary>
        /// Empty string when no screen is current.
        /// </summary>
        public string ScreenName { get { if (_Gui.CurrentScreen != null) return _Gui.CurrentScreen.Name; else return string.Empty; } }

        public enum GuiErrorMessage { SaveProfileError, LoadProfileError, DeleteProfileError, CreateProfileError, RenameProfileError }

        private const int PCTitleSafeBorder = 20;

        /// <summary>
        /// Joined as SkinPath + GraphicsPath or SkinPath + FontPath to form asset names, e.g.
        /// "Skin/Fonts/Menu".
        /// </summary>
        private const string SkinPath = "Skin/";
        private const string GraphicsPath = "Graphics/";
        private const string FontPath = "Fonts/";

        private CalranixGUI _Gui;
        private CalranixPad _Pad;

        public GuiCursor Cursor;

        private bool _ButtonInput = false;
        /// <summary>
        /// Set by SetupPad; until then Update skips all pad handling.
        /// </summary>
        private bool _Active = false;
        /// <summary>
        /// Used for the mouse lock only in windowed mode; full screen always locks while the game
        /// is active.
        /// </summary>
        private bool _MouseLock = false;

        /// <summary>
        /// Read once from settings in LoadContent.
        /// </summary>
        private bool _FullScreen = false;

        /// <summary>
        /// Indices into _Pad.Button, matching the mappings made in SetupPad.
        /// </summary>
        private const int SelectButton = 0;
        private const int BackButton = 1;

        /// <summary>
        /// +1 while the save icon fades in, -1 while it fades out.
        /// </summary>
        private int _SaveIconDirection = 1;
        /// <summary>
        /// Milliseconds for one fade of the save icon, so a full in-and-out pulse takes about twice
        /// this.
        /// </summary>
        private const int SaveIconTime = 1000;

        // // // //

        public TitleScreen TitleScreen;
        public MainMenuScreen MainMenuScreen;
        public HudScreen HudScreen;
        public PauseScreen PauseScreen;
        public LevelSelectScreen LevelSelect;
        public CharacterSelectScreen CharacterSelect;
        public LevelCompleteScreen LevelComplete;
        public DifficultySelectScreen DifficultySelect;
        public CreditsScreen Credits;
        public EndCreditsScreen EndCredits;
        public SplashScreen SplashScreen;
        public TrialEndScreen TrialEnd;
        public ExitGameScreen ExitGame;
        public StorySelectScreen StorySelect;
        public StoryEndScreen StoryEnd;
        public ProfileSelectScreen ProfileSelect;
        public ProfileOptions ProfileOptions;
        public ProfileDelete ProfileDelete;
        public ProfileName ProfileName;
        public OptionsScreen Options;
        public HelpScreen HelpScreen;
        public MouseSettings MouseSettings;
        public KeyboardSettings KeyboardSettings;
        public JoypadSettings JoypadSettings;
        public ControlSettings ControlSettings;
        public AudioSettingsScreen AudioSettings;
        public VisualSettingsScreen VisualSettings;
        public HudPositionScreen HudPosition;
        public ResolutionSettingsScreen ResolutionSettings;
        public Panel StorageAccessDialog;

        private Image _SaveIcon;
        private Label _ScreenName;
        private Panel _ErrorDialog;
        private Label _ErrorMessage;

        /// <summary>
        /// Position along the fade, kept between 0 and SaveIconTime except for the single frame
        /// that overshoots and flips direction.
        /// </summary>
        private int _SaveIconTimer;
        /// <summary>
        /// Milliseconds left before the error dialog closes; 0 or less means no countdown.
        /// </summary>
        private int _ErrorTimer;
        private const int ErrorDisplayTime = 3000;
        private const string ErrorSaveProfile = "Profile Could Not Be Saved!";
        private const string ErrorLoadProfile = "Profile Could Not Be Loaded!";
        private const string ErrorDeleteProfile = "Profile Could Not Be Deleted!";
        private const string ErrorCreateProfile = "Profile Could Not Be Created!";
        private const string ErrorRenameProfile = "Profile Could Not Be Renamed!";

        // // // //

        private Texture2D[] _SpeechNotifiers;

        /// <summary>
        /// order sets both draw and update order, so this component keeps the same position among
        /// components for both.
        /// </summary>
        public GameGui(Game game, int order)
            : base(game)
        {
            DrawOrder = order;
            UpdateOrder = order;
            Enabled = true;
        }

        /// <summary>
        /// The GUI and skin come first, then the class-level LoadContent calls, the cursor and
        /// screen-name panel, and last the screen instances and dialogs. The dialogs size
        /// themselves from _Gui.TitleSafeArea, which rests on the title-safe buffer set here.
        /// </summary>
        protected override void LoadContent()
        {
            _Gui = new CalranixGUI(GraphicsDevice, ResX, ResY);
            _Gui.SetTitleSafeBuffer(72, 72, 128, 128);

            Texture2D panel = Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "panel");
            GuiSkin guiskin = new GuiSkin(panel, 15, 15, 15, 15);
            _Gui.Skin = guiskin;
            
            guiskin.AddFont("Default", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "Menu"));
            guiskin.AddFont("Help", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "Help"));
            guiskin.AddFont("Metrics", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "Metrics"));
            guiskin.AddFont("SPEECH", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "Speech"));
            guiskin.AddFont("Badge", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "BadgeBig"));
            guiskin.AddFont("Badge Small", Game.Content.Load<SpriteFont>(SkinPath + FontPath + "BadgeSmall"));

            guiskin.AddImage("SPEECH", Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "Speech"));
            _SpeechNotifiers = new Texture2D[2];
            _SpeechNotifiers[0] = Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "joypadSpeechNotify");
            _SpeechNotifiers[1] = Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "keyboardSpeechNotify");
            // Starts with the joypad notifier; SetSpeechNotifier registers the same name again
            // later.
            guiskin.AddImage("SPEECH NOTIFY", _SpeechNotifiers[0]);

            GuiMouseCursorSkin mousenormal = new GuiMouseCursorSkin(Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "Cursors/normal"));
            GuiMouseCursorSkin mouseover = new GuiMouseCursorSkin(Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "Cursors/mouseover"), new Vector2(8, 0));
            GuiMouseCursorSkin mousedown = new GuiMouseCursorSkin(Game.Content.Load<Texture2D>(SkinPath + GraphicsPath + "Cursors/mousedown"), new Vector2(8, -3));
            guiskin.SetMouseCursorSkin(MouseCursorStyle.Normal, mousenormal);
            guiskin.SetMouseCursorSkin(MouseCursorStyle.MouseOver, mouseover);
            guiskin.SetMouseCursorSkin(MouseCursorStyle.MouseDown, mousedown);

            // Set up colour schemes for label elements.
            GuiColorScheme ElementColors = new GuiColorScheme();
            ElementColors.SetElement(ColorElement.Item, ColorType.Text, new Color(192, 69, 0));
            ElementColors.SetElement(ColorElement.Selected, ColorType.Text, new Color(224, 224, 0));
            ElementColors.SetElement(ColorElement.Main, Color.Black, new Color(224, 224, 0));

            guiskin.AddColorScheme("Default", ElementColors);

            GuiColorScheme ChatColors = new GuiColorScheme();
            ChatColors.SetElement(ColorElement.Main, Color.White, Color.Black);

            guiskin.AddColorScheme("SPEECH", ChatColors);
            
            GuiColorScheme IDCardColors = new GuiColorScheme();
            IDCardColors.SetElement(ColorElement.Main, new Color(228, 228, 192), Color.Black);
            IDCardColors.SetElement(ColorElement.Item, ColorType.Text, Color.DimGray);
            IDCardColors.SetElement(ColorElement.Selected, ColorType.Text, Color.DarkSlateGray);
            IDCardColors.SetElement(ColorElement.Heading, ColorType.Text, Color.DimGray);
            guiskin.AddColorScheme("ID Card", IDCardColors);

            // // // 

            // Global Menu Elements
            TitleScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);
            HudScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);

            MainMenuScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);
            LevelSelectScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);

            JoypadSettings.LoadContent(Game.Content, SkinPath + GraphicsPath);
            ControlSettings.LoadContent(Game.Content, SkinPath + GraphicsPath);

            CharacterSelectScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);
            SplashScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);
            DifficultySelectScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);
            HelpScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);

            StorySelectScreen.LoadContent(Game.Content, SkinPath + GraphicsPath);

            // // // 

            Cursor = _Gui.AddCursor();

            // A strip as wide as the title-safe area and 25 high, holding a right-aligned label
            // with the current screen name that UpdateScreenName refreshes.
            Calranix.GUI.Panel screenNamePanel = new Panel("ScreenNamePanel", _Gui.TitleSafeArea.Width, 25, GuiSkinDisplay.Background);
            _Gui.AddPanel(screenNamePanel);
            _ScreenName = new Label("", "", "Help", 0, 0, screenNamePanel.Area.Width, screenNamePanel.Area.Height, GuiFormat.Right, screenNamePanel);
            _ScreenName.ColorElement = ColorElement.Item;

            // // // 

            TitleScreen = new TitleScreen("Title", _Gui);
            MainMenuScreen = new MainMenuScreen("Main Menu", _Gui);
            HudScreen = new HudScreen("Hud", _Gui, Rasternauts.DebugMode);

            PauseScreen = new PauseScreen("Game Paused", _Gui);

            LevelSelect = new LevelSelectScreen("Level Select", _Gui);
            CharacterSelect = new CharacterSelectScreen("Character Select", _Gui);
            LevelComplete = new LevelCompleteScreen("Level Complete", _Gui, Rasternauts.DebugMode);

            DifficultySelect = new DifficultySelectScreen("Difficulty Select", _Gui);
            Credits = new CreditsScreen("Credits", _Gui);
            EndCredits = new EndCreditsScreen("End Credits", _Gui);
            SplashScreen = new SplashScreen("Splash", _Gui);

            TrialEnd = new TrialEndScreen("Trial Over", _Gui);
            ExitGame = new ExitGameScreen("Exit Game", _Gui);

            StorySelect = new StorySelectScreen("Story Select", _Gui);
            StoryEnd = new StoryEndScreen("Story End", _Gui);

            ProfileSelect = new ProfileSelectScreen("Profile Select", _Gui);
            ProfileOptions = new ProfileOptions("Profile Options", _Gui);
            ProfileDelete = new ProfileDelete("Profile Deletion", _Gui);
            ProfileName = new ProfileName("Profile Name", _Gui);

            Options = new OptionsScreen("Help and Options", _Gui, Rasternauts.DebugMode);
            HelpScreen = new HelpScreen("How To Play", _Gui);

            MouseSettings = new MouseSettings("Keyboard and Mouse Settings", _Gui);
            KeyboardSettings = new KeyboardSettings("Keyboard Settings", _Gui);
            JoypadSettings = new JoypadSettings("Joypad Settings", _Gui);
            ControlSettings = new ControlSettings("Control Settings", _Gui);

            AudioSettings = new AudioSettingsScreen("Audio Settings", _Gui);
            VisualSettings = new VisualSettingsScreen("Visual Settings", _Gui, Rasternauts.DebugMode);
            HudPosition = new HudPositionScreen("Hud Position", _Gui);
            ResolutionSettings = new ResolutionSettingsScreen("Resolution Settings", _Gui);

            // A 48×51 panel in the bottom-right corner of the title-safe area: x = Right - 48, y =
            // Bottom - 51.
            StorageAccessDialog = new Panel("StorageAccess", _Gui.TitleSafeArea.Right - 48, _Gui.TitleSafeArea.Bottom - 51, 48, 51, GuiSkinDisplay.Background);
            _SaveIcon = new Image("",
                Game.Content.Load<Texture2D>("Skin/Graphics/Storage"),
                0, 0, StorageAccessDialog);
            _Gui.AddPanel(StorageAccessDialog);

            // A full-width banner 30 high along the bottom of the title-safe area;
            // ShowErrorMessage opens it and Update closes it when _ErrorTimer runs out.
            _ErrorDialog = new Panel("Error Display", _Gui.TitleSafeArea.Left, _Gui.TitleSafeArea.Bottom - 30, _Gui.TitleSafeArea.Width, 30, GuiSkinDisplay.Background);
            _ErrorMessage = new Label("Error Message", "",
                0, 0, _ErrorDialog.Area.Width, _ErrorDialog.Area.Height, GuiFormat.Centre, _ErrorDialog);
            _ErrorMessage.ColorElement = ColorElement.Item;

            _Gui.AddPanel(_ErrorDialog);

            _FullScreen = GameIni.Settings.ReadBool("display.fullscreen");

            base.LoadContent();
        }

        /// <summary>
        /// Builds the menu pad for one player. Stick 0 takes cursor keys, left thumbstick and
        /// D-pad; button 0 (Z, Enter, A) selects and button 1 (Escape, B) goes back. Flush runs
        /// once all mappings are in place, and only then does _Active let Update read the pad.
        /// </summary>
        public void SetupPad(PlayerIndex index)
        {
            _Pad = new CalranixPad(index, 2, 1, false);
            _Pad.Stick[0].MapCursors();
            _Pad.Stick[0].MapThumbStick(ThumbStick.Left);
            _Pad.Stick[0].MapDPad();
            _Pad.Stick[0].AutoFire = true;

            _Pad.Button[0].MapKey(Keys.Z);
            _Pad.Button[0].MapKey(Keys.Enter);
            _Pad.Button[0].MapButton(Buttons.A);
            _Pad.Button[1].MapKey(Keys.Escape);
            _Pad.Button[1].MapButton(Buttons.B);

            _Pad.Flush();
            _Active = true;
        }

        /// <summary>
        /// Both act on the pad made by SetupPad.
        /// </summary>
        public void DisableInput() { _Pad.Enabled = false; }
        public void EnableInput() { _Pad.Enabled = true; }

        public void SetCursorGadget(Gadget gadget)
        {
            _Gui.SetCursorGadget(Cursor, gadget);
        }

        public void SetCursorGadget(Gadget gadget, int index)
        {
            _Gui.SetCursorGadget(Cursor, gadget, index);
        }

        public Point GetMousePosition()
        {
            return _Gui.Mouse.Position;
        }

        public void FlushMouse()
        {
            _Gui.Mouse.Flush();
        }

        /// <summary>
        /// true picks the joypad image and false the keyboard one; either is registered under the
        /// same "SPEECH NOTIFY" name used in LoadContent.
        /// </summary>
        public void SetSpeechNotifier(bool joypad)
        {
            int index = (joypad) ? 0 : 1;
            _Gui.Skin.AddImage("SPEECH NOTIFY", _SpeechNotifiers[index]);
        }

        public void SetMouseLock(bool mouseLock)
        {
            _MouseLock = mouseLock;
        }

        public bool IsMousePressed()
        {
            return _Gui.Mouse.ButtonInput;
        }
        public void SetMouseMode(bool mouseMode)
        {
            _Gui.SetMouseMode(mouseMode);
        }

        /// <summary>
        /// Per frame: mouse lock, pad, GUI update, event dispatch, control hints, save icon, error
        /// timer, control icon type. Pad handling comes before _Gui.Update and the event loop in
        /// the same frame. In mouse mode the hints show non-joypad icons. Otherwise they follow the
        /// pad's input type only on frames the pad has input, keeping the last choice in between.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Update Mouse Lock
            if (Game.IsActive)
            {
                if (_FullScreen)    _Gui.Mouse.SetMouseLock(true); // Lock it when FullScreen is turned on.
                else                _Gui.Mouse.SetMouseLock(_MouseLock); // Or lock it when _MouseLock is true and Game is active.
            }
            else                    _Gui.Mouse.SetMouseLock(false); // Unlock it when Game's inactivity is detected.

            // Update Pad
            if (_Active)
            {
                // Cleared each frame, so ButtonInput reports only this frame's hits. The stick's
                // direction value is cast straight to CursorDirection below, so the two enums must
                // share their values.
                _ButtonInput = false;

                // Update Direction
                if (_Pad.Stick[0].Hit)
                    Cursor.SetDirection((CursorDirection)_Pad.Stick[0].Direction);

                // Check for input.
                if (_Pad.Button[SelectButton].Hit)
                {
                    Cursor.SetSelect();
                    Rasternauts.Audio.PlaySoundEffect(GameAudio.MenuEffect.Select);
                    _ButtonInput = true;
                }

                if (_Pad.Button[BackButton].Hit)
                {
                    // Back is posted as an event, so it goes through the event loop below like any
                    // GUI-generated BackScreen event.
                    _Gui.PostEvent(EventType.BackScreen, null, 0, 0, 0);
                    Rasternauts.Audio.PlaySoundEffect(GameAudio.MenuEffect.Select);
                    _ButtonInput = true;
                }
            }

            // Update Gui
            _Gui.Update(gameTime.ElapsedGameTime.Milliseconds, Game.IsActive);

            // Gui Events
            GuiEvent guievent = _Gui.PollEvent();
            // Drains the queue. Each event goes to the current screen, or to EventHandler here
            // when there is none, and is handed back with Return before the next is polled.
            while (guievent != null)
            {
                if (_Gui.CurrentScreen != null) _Gui.CurrentScreen.EventHandler(guievent, Game);
                else EventHandler(guievent);
                
                guievent.Return();
                guievent = _Gui.PollEvent();
            }

            // // // 
            // Check to see if we should lock Cursor Controls
            
            if (Cursor.Gadget != null)
            {
                // Builds the flags for MainMenuScreen.SetControls; only a Menu gadget sets any.
                // Example: 3 visible items with the cursor on index 1, whose item HasValue, gives
                // (true, true, false, false). If the index is out of range or the item has no
                // value, scrollModeHandle is set instead when the menu allows select. With no
                // gadget the call is (false, false, false, true).
                bool multipleSelections = false;
                bool itemSelectable = false;
                
                bool mouseMode = false;
                bool scrollModeHandle = false;

                // Check for multiple selections

                Menu menu = Cursor.Gadget as Menu;

                if (menu != null)
                {
                    int index = Cursor.Index;
                    multipleSelections = (menu.CountVisibleItems() > 1);

                    if (index >= 0 && index < menu.Items && menu.Item[index].HasValue) itemSelectable = true;
                    else if (menu.AllowSelect) scrollModeHandle = true;
                }

                MainMenuScreen.SetControls(multipleSelections, itemSelectable, scrollModeHandle, mouseMode);
            }
            else MainMenuScreen.SetControls(false, false, false, true);

            // // // 
            // Update Save Icon

            if (!_SaveIcon.Hidden)
            {
                // The timer moves by the frame time in the current direction, and alpha follows it
                // linearly. Example: from 500 at 16 ms a frame it climbs to 1012 and flips to
                // falling with alpha 255, then falls below 0 and flips back with alpha 0. At 500,
                // alpha is 500 × 255 / 1000 = 127.
                _SaveIconTimer += gameTime.ElapsedGameTime.Milliseconds * _SaveIconDirection;

                byte alpha;

                if (_SaveIconTimer < 0)                 { _SaveIconDirection = 1; alpha = (byte)(0); }
                else if (_SaveIconTimer > SaveIconTime) { _SaveIconDirection = -1; alpha = (byte)(255); }
                else                                    { alpha = (byte)(_SaveIconTimer * 255.0f / (float)SaveIconTime); }

                // All four channels get the same value, so colour and opacity scale together.
                _SaveIcon.Color = new Color(alpha, alpha, alpha, alpha);
            }

            // // // 
            // Update Error Display

            if (_ErrorTimer > 0)
            {
                _ErrorTimer -= gameTime.ElapsedGameTime.Milliseconds;

                // Closes on the frame the timer crosses zero; the timer then stays at or below 0
                // until the next ShowErrorMessage.
                if (_ErrorTimer <= 0)
                    _Gui.CloseDialog(_ErrorDialog);
            }

            // Mouse and Button Handling

            if (_Gui.MouseMode) MainMenuScreen.SetControlIconType(false);
            else if (_Pad != null && _Pad.HasInput)      MainMenuScreen.SetControlIconType(_Pad.HasInputType(CalranixPad.InputType.Joypad));

            // // // 

            base.Update(gameTime);
        }

        /// <summary>
        /// Handles events only when no screen is current; a "Back Out" click is turned into a
        /// BackScreen event.
        /// </summary>
        public void EventHandler(GuiEvent guiEvent)
        {
            switch (guiEvent.SourceName)
            {
                case "Back Out":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseSelect: _Gui.PostEvent(EventType.BackScreen, null, 0, 0, 0); break;
                    }

                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            _Gui.Render();
            
            base.Draw(gameTime);
        }

        /// <summary>
        /// Hands the GUI the given device and reapplies the fixed 1280×720 layout.
        /// </summary>
        public void RefreshResolution(GraphicsDevice graphicsDevice)
        {
            _Gui.SetGraphicsDevice(graphicsDevice);
            _Gui.SetResolution(ResX, ResY);
        }

        /// <summary>
        /// Both this and BackScreen refresh the screen-name label after changing screens.
        /// </summary>
        public void SetScreen(Screen screen)
        {
            _Gui.SetScreen(screen);
            UpdateScreenName();
        }

        public void BackScreen()
        {
            _Gui.BackScreen();
            UpdateScreenName();
        }

        /// <summary>
        /// Leaves the current screen and the label untouched.
        /// </summary>
        public void ClearHistory()
        {
            _Gui.ClearScreenHistory();
        }

        /// <summary>
        /// With no current screen, the label keeps the previous name.
        /// </summary>
        private void UpdateScreenName()
        {
            if (_Gui.CurrentScreen != null) _ScreenName.Text = _Gui.CurrentScreen.Name;
        }

        /// <summary>
        /// The fade restarts at half strength only when the icon was hidden; calling again while it
        /// shows keeps the pulse running without a jump.
        /// </summary>
        public void ShowStorageAccess()
        {
            if (_SaveIcon.Hidden)
            {
                _SaveIconTimer = SaveIconTime / 2;
                _SaveIconDirection = 1;
            }

            _Gui.OpenDialog(StorageAccessDialog);
            _SaveIcon.Hidden = false;
        }

        public void HideStorageAccess()
        {
            _Gui.CloseDialog(StorageAccessDialog);
            _SaveIcon.Hidden = true;
        }

        /// <summary>
        /// An unlisted value keeps the previous text. Each call restarts the 3000 ms countdown, so
        /// repeated errors keep the banner open.
        /// </summary>
        public void ShowErrorMessage(GuiErrorMessage message)
        {
            switch (message)
            {
                case GuiErrorMessage.LoadProfileError: _ErrorMessage.Text = ErrorLoadProfile; break;
                case GuiErrorMessage.SaveProfileError: _ErrorMessage.Text = ErrorSaveProfile; break;
                case GuiErrorMessage.DeleteProfileError: _ErrorMessage.Text = ErrorDeleteProfile; break;
                case GuiErrorMessage.CreateProfileError: _ErrorMessage.Text = ErrorCreateProfile; break;
                case GuiErrorMessage.RenameProfileError: _ErrorMessage.Text = ErrorRenameProfile; break;
            }

            _Gui.OpenDialog(_ErrorDialog);
            _ErrorTimer = ErrorDisplayTime;
        }

        public void SetCheatMode(bool cheatMode) { TitleScreen.SetCheatMode(cheatMode); }
    }
}
