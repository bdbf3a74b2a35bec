/*
 * Runs the game's front end as a game state: a timed title sequence, a "press start" wait that
 * picks the active player, the main menu, and a final mode that closes the game. _FrontEndMode
 * decides what Enter sets up and what Update does each frame. UpdateTitle and FindPlayer move it
 * forward through GoToPressStart and GoToMenu, and QuitGame sets Exit before re-entering the
 * state. MenuItem carries the menu cursor across visits: Exit stores the cursor index and Enter
 * puts the cursor back on it. Controller input comes from FrontEndInput; keyboard and mouse input
 * are read directly.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    public class FrontEnd : GameStateComponent
    {
        /// <summary>
        /// True in PressStart, Menu and Exit, because the comparison relies on the declaration
        /// order of Mode.
        /// </summary>
        public bool ReachedPressStart { get { return _FrontEndMode > Mode.Title; } }

        /// <summary>
        /// ReachedPressStart compares these with &gt;, so the order of declaration matters when
        /// adding modes.
        /// </summary>
        private enum Mode { Title, PressStart, Menu, Exit }
        /// <summary>
        /// Steps of the Title mode: PreTitle lasts until FadeLogo is called, PostTitle until
        /// GoToPressStart.
        /// </summary>
        private enum TitleState { PreTitle, PostTitle}

        /// <summary>
        /// Milliseconds counted down by UpdateTitle. At about 16 ms a frame, 1500 lasts roughly 94
        /// frames before the logo fade, and 2000 another 125 before press start.
        /// </summary>
        private const int TitleWaitTime = 1500;
        private const int PressStartWaitTime = 2000;

        private Mode _FrontEndMode;
        private TitleState _TitleState;
        /// <summary>
        /// Milliseconds left in the current title step; reloaded at each step change.
        /// </summary>
        private int _TitleTimer;

        private FrontEndInput _FrontEndInput;

        /// <summary>
        /// Main menu cursor index kept between visits; written by Exit and GoToMenu, read by Enter.
        /// </summary>
        public int MenuItem = 0;

        /// <summary>
        /// Set on entering PressStart so a key already held when the screen appears is ignored;
        /// FindPlayer clears it once no key is down.
        /// </summary>
        private bool _KeyboardFlush;

        public FrontEnd(Game game, int update)
            : base(game, update, false)
        {
            Enabled = false;
            _FrontEndMode = Mode.Title;
            _FrontEndInput = new FrontEndInput();

            _EngineDisplay = EngineDisplay.Dimmed;
        }

        /// <summary>
        /// In Menu mode, code picks how the cursor is restored: 1 keeps MenuItem if that item is
        /// still visible, any other value moves to the first visible item.
        /// </summary>
        public override void Enter(int code)
        {
            Rasternauts.Engine.LoadMenuLevel();
            ((Rasternauts)Game).Audio.PlayAmbient(GameAudio.AmbientTrack.Rainfall);
            Rasternauts.StartGame.Playing = false;
            
            base.Enter(code);
            
            // Cleared on every entry, so the screen set below starts a fresh history.
            Rasternauts.Gui.ClearHistory();

            switch (_FrontEndMode)
            {
                case Mode.Title:
                    // The title sequence starts with the logo and prompt hidden and the music
                    // stopped; UpdateTitle and GoToPressStart reveal them.
                    _FrontEndInput.Reset(false);
                    Rasternauts.Gui.SetScreen(Rasternauts.Gui.TitleScreen);
                    Rasternauts.Gui.TitleScreen.HidePressStart(true);
                    Rasternauts.Gui.TitleScreen.HideLogo(true);
                    _TitleTimer = TitleWaitTime;
                    _TitleState = TitleState.PreTitle;
                    ((Rasternauts)Game).Audio.StopMusic();

                    break;
                case Mode.PressStart:
                    Rasternauts.Gui.SetScreen(Rasternauts.Gui.TitleScreen);
                    _FrontEndInput.Reset(true);
                    Rasternauts.SetCheatMode(false);
                    Rasternauts.Gui.TitleScreen.HidePressStart(false);
                    _KeyboardFlush = true;
                    ((Rasternauts)Game).Audio.PlayMusic(GameAudio.MusicTrack.Title);

                    break;
                case Mode.Menu:
                    ((Rasternauts)Game).Audio.PlayMusic(GameAudio.MusicTrack.Title);
                    Rasternauts.Gui.MainMenuScreen.UpdateMenu(Rasternauts.Path, Rasternauts.DebugMode, Rasternauts.CheatMode);
                    Rasternauts.Gui.SetScreen(Rasternauts.Gui.MainMenuScreen);

                    // A menu item's visibility may have changed.
                    // If it is now hidden and it is the current cursor, force it to the first visible menu item.
                    switch (code)
                    {
                        case 1:

                            if (Rasternauts.Gui.MainMenuScreen.Menu.Item[MenuItem].IsHidden)
                                MenuItem = Rasternauts.Gui.MainMenuScreen.Menu.FirstVisibleIndex();

                            break;

                        default:
                            MenuItem = Rasternauts.Gui.MainMenuScreen.Menu.FirstVisibleIndex();
                            break;
                    }

                    break;
                case Mode.Exit:
                    break;
            }

            // // // 

            Rasternauts.Gui.MainMenuScreen.SetGamertag(GameProfile.IsActive, GameProfile.ShortName);
            // Runs in every mode, so the main menu cursor is placed on MenuItem even while the
            // title screen is showing.
            Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.MainMenuScreen.Menu, MenuItem);
            Rasternauts.Pause(false);
        }

        public override void Exit()
        {
            base.Exit();
            
            // Saved for the next Enter with code 1.
            MenuItem = Rasternauts.Gui.Cursor.Index;
        }

        /// <summary>
        /// Menu mode has no per-frame work here. Exit mode calls ExitGame on each update that
        /// reaches it.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            switch (_FrontEndMode)
            {
                case Mode.Title:
                    UpdateTitle(gameTime.ElapsedGameTime.Milliseconds);
                    break;
                case Mode.PressStart:
                    FindPlayer();
                    break;
                case Mode.Exit:
                    Rasternauts.ExitGame();
                    break;
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Counts the current title step down by time milliseconds; any controller input from
        /// FrontEndInput jumps straight to PressStart. Example: with 20 ms left in PreTitle and a
        /// 33 ms frame, the timer reaches -13, the logo fade starts and PostTitle begins with a
        /// fresh 2000 ms; the 13 ms overshoot is not carried over.
        /// </summary>
        public void UpdateTitle(int time)
        {
            switch (_TitleState)
            {
                case TitleState.PreTitle:
                    _TitleTimer -= time;

                    if (_TitleTimer <= 0)
                    {
                        Rasternauts.Gui.TitleScreen.FadeLogo(true);
                        _TitleState = TitleState.PostTitle;
                        _TitleTimer = PressStartWaitTime;
                    }

                    break;
                case TitleState.PostTitle:
                    _TitleTimer -= time;

                    if (_TitleTimer <= 0)
                    {
                        GoToPressStart();
                    }

                    break;
            }

            // Check for early completion.

            bool cheatMode;
            PlayerIndex index;

            if (_FrontEndInput.PollInput(out index, out cheatMode))
            {
                // Only input that skips the title sequence enables the cheat option on
                // FrontEndInput; the cheat flag returned here goes unused.
                _FrontEndInput.SetAllowCheatMode(true);
                GoToPressStart();
            }
        }

        /// <summary>
        /// Controller input wins. Keyboard and mouse are checked only when no controller reported
        /// input, and they always make player one active. On input, the stored profile is signed in
        /// if auto sign-in is enabled and SelectProfile succeeds; otherwise the profile selection
        /// state is entered with its exit-game option shown.
        /// </summary>
        private void FindPlayer()
        {
            // // // 
            // We're still at the "Press Start" button state so check for input!
            
            PlayerIndex index = 0;
            bool cheatMode = false;

            bool pollInput = false;

            bool pressedKeys = false;
            bool mouseMode = false;

            // First check for any controller inputs.

            if (_FrontEndInput.PollInput(out index, out cheatMode)) pollInput = true;

            // Next check for keyboard and mouse inputs.
            // We want a keyboard input flush here, so if there are no keys pressed, reset the flush flag as well.

            Keys[] pressedKeyArray = Keyboard.GetState().GetPressedKeys();

            if (!pollInput)
            {
                // Example: entering PressStart with Enter still held keeps the flush on. The first
                // frame with no keys down clears it, and the next key press is then accepted.
                if (_KeyboardFlush && pressedKeyArray.Length == 0) _KeyboardFlush = false;
                pressedKeys = (!_KeyboardFlush && pressedKeyArray.Length > 0);
                mouseMode = Rasternauts.Gui.IsMousePressed();

                if (pressedKeys || mouseMode) 
                {
                    index = PlayerIndex.One;
                    pollInput = true;
                }

            }

            // // // 
            
            if (pollInput)
            {
                Rasternauts.SetActivePlayer(index);

                string profile = GameIni.Settings.ReadString("profile.current");
                bool doAutoLogin = GameIni.Settings.ReadBool("profile.autosignin");

                // doAutoLogin ends true only if auto sign-in is enabled and the stored profile was
                // selected.
                if (doAutoLogin) doAutoLogin = GameProfile.SelectProfile(profile);

                if (!doAutoLogin)
                {
                    Rasternauts.Gui.ProfileSelect.SetExitGameOption(true);
                    Rasternauts.SetGameState(GameState.ProfileSelect, 0, false);
                }

                if (doAutoLogin) 
                {
                    GoToMenu(cheatMode);
                    Rasternauts.Load(false);
                }

                // Reached only when a player was found; mouse mode is on when the mouse was
                // pressed during the keyboard-and-mouse check.
                Rasternauts.Gui.SetMouseMode(mouseMode);
            }
        }

        /// <summary>
        /// Moves to Menu with the cursor on item 0. Cheat mode is on if the caller asks for it or
        /// the current profile is a cheat profile.
        /// </summary>
        public void GoToMenu(bool cheatMode)
        {
            Rasternauts.Gui.TitleScreen.HidePressStart(true);
            _FrontEndMode = Mode.Menu;
            Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.MainMenuScreen.Menu, 0);
            Rasternauts.SetCheatMode(cheatMode || GameProfile.IsCheatProfile);
            MenuItem = 0;
        }

        /// <summary>
        /// Stores the start mode before switching to the StartGame state.
        /// </summary>
        public void StartGame(StartGame.GameStartMode startMode)
        {
            Rasternauts.StartGame.SetStartMode(startMode);
            Rasternauts.SetGameState(GameState.StartGame, 0, false);
        }

        public void QuitGame()
        {
            // The front end is entered in its exit mode first, so the save's storage state returns
            // to it and the game closes once the save has run.
            _FrontEndMode = Mode.Exit;
            Rasternauts.SetGameState(GameState.FrontEnd, 0, false);

            Rasternauts.Save();

            GameIni.SaveSettings();
        }

        /// <summary>
        /// Changes mode and shows the prompt and logo only; unlike Enter in PressStart, it neither
        /// resets FrontEndInput nor sets the keyboard flush.
        /// </summary>
        public void GoToPressStart()
        {
            _FrontEndMode = Mode.PressStart;
            ((Rasternauts)Game).Audio.PlayMusic(GameAudio.MusicTrack.Title);
            Rasternauts.Gui.TitleScreen.HidePressStart(false);
            Rasternauts.Gui.TitleScreen.HideLogo(false);
        }

        /// <summary>
        /// Goes back one screen and places the menu cursor on item 6.
        /// </summary>
        public void ReturnFromCredits()
        {
            Rasternauts.Gui.BackScreen();
            Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.MainMenuScreen.Menu, 6);
        }
    }
}
