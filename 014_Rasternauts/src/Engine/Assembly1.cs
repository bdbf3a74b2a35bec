/*
 * Holds a loaded level's areas, checkpoints, flags and scripts and rebuilds them from a
 * BMaxStream. Around it sit the front-end pieces: best-time records per path item, start-press and
 * button-sequence detection on four gamepads, save file names, a timed profiler dump, and two
 * option screens for the HUD position and the control settings. RoseLevel.Load reads a level in
 * one fixed order and hands each section to the element type's own Load, including
 * RoseCheckpoint.Load, so the level file layout is set by this chain of reads. After loading, the
 * level's index-based methods check bounds and report failure as false or null instead of
 * throwing. The two screens keep each menu item's position equal to its MenuOption value, read and
 * write values by that index, and forward changes to the game's Options object before passing
 * every event on to the base Screen handler.
 */
namespace Rasternauts.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using System.IO;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Audio;




    class RoseLevel
    {
        internal readonly string Name;
        /// <summary>
        /// Only SetCurrentCheckpoint range-checks this value, and Reset and Clear leave it as it
        /// is.
        /// </summary>
        internal int CurrentCheckpoint;
        public readonly bool UseTargets;

        /// <summary>
        /// These four lists are filled only by Load, in stream order, and every index taken by the
        /// methods below is a position in one of them.
        /// </summary>
        private List<RoseArea> _Areas = new List<RoseArea>();
        private List<RoseCheckpoint> _Checkpoints = new List<RoseCheckpoint>();
        private List<RoseFlag> _Flags = new List<RoseFlag>();
        private List<RoseScript> _Scripts = new List<RoseScript>();


        internal RoseLevel(string name, bool useTargets = false)
        {
            Name = name;
            UseTargets = useTargets;
        }


        /// <summary>
        /// Unlike the other getters, this one lets the list indexer do the bounds check and turns
        /// its ArgumentOutOfRangeException into null, so both -1 and Count give null.
        /// </summary>
        internal RoseArea GetArea(int index)
        {
            try
            {
                return _Areas[index];
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// With 3 areas, ResetArea(3) or ResetArea(-1) returns false and resets nothing.
        /// </summary>
        internal bool ResetArea(int area)
        {
            bool ret = false;

            if (area >= 0 && area < _Areas.Count)
            {
                _Areas[area].Reset();
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// The range is checked against the checkpoint list, so with 4 checkpoints only 0 to 3 are
        /// accepted, and any other value leaves CurrentCheckpoint unchanged.
        /// </summary>
        internal bool SetCurrentCheckpoint(int checkpoint)
        {
            bool ret = false;

            if (checkpoint >= 0 && checkpoint < _Checkpoints.Count)
            {
                CurrentCheckpoint = checkpoint;
                ret = true;
            }

            return ret;
        }

        internal RoseCheckpoint GetCheckpoint(int index)
        {
            RoseCheckpoint checkpoint;

            if (index >= 0 && index < _Checkpoints.Count)
            {
                checkpoint = _Checkpoints[index];
            }
            else
            {
                checkpoint = null;
            }

            return checkpoint;
        }

        internal bool HasCheckpoint(int checkpoint)
        {
            return (checkpoint >= 0 && checkpoint < _Checkpoints.Count);
        }

        /// <summary>
        /// Only the flag index is range-checked here; flagBit and on are handed to the flag as
        /// given.
        /// </summary>
        internal bool SetFlag(int flag, int flagBit, bool on)
        {
            bool ret;

            if (flag >= 0 && flag < _Flags.Count)
            {
                _Flags[flag].Set(flagBit, on);
                ret = true;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        internal bool ResetFlag(int flag)
        {
            bool ret;

            if (flag >= 0 && flag < _Flags.Count)
            {
                _Flags[flag].Reset();
                ret = true;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other flag methods this one returns nothing, so an out-of-range index is
        /// ignored without any sign.
        /// </summary>
        internal void SetFlagDefault(int flag, int newDefault)
        {
            if (flag >= 0 && flag < _Flags.Count)
            {
                _Flags[flag].SetDefault(newDefault);
            }
        }

        /// <summary>
        /// Runs UpdateTargets on one flag when asked, whereas Update below runs each flag's Update
        /// on every call.
        /// </summary>
        internal bool UpdateFlag(int flag, RoseEngine engine)
        {
            bool ret;

            if (flag >= 0 && flag < _Flags.Count)
            {
                _Flags[flag].UpdateTargets(engine);
                ret = true;
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Hands the same pad to every area in list order.
        /// </summary>
        internal void UpdateControlTilemaps(RosePad pad)
        {
            foreach (RoseArea area in _Areas)
                area.UpdateControlTilemaps(pad);
        }

        internal RoseScript GetScript(int index)
        {
            RoseScript script;

            if (index >= 0 && index < _Scripts.Count)
            {
                script = _Scripts[index];
            }
            else
            {
                script = null;
            }

            return script;
        }

        /// <summary>
        /// Each flag gets the engine and is updated in list order; areas, checkpoints and scripts
        /// are not touched here.
        /// </summary>
        internal void Update(int time, RoseEngine engine)
        {
            for (int i = 0; i < _Flags.Count; ++i)
            {
                _Flags[i].Update(engine);
            }
        }

        /// <summary>
        /// Areas are reset before flags, and checkpoints and CurrentCheckpoint are left as they
        /// are, so the current checkpoint survives a Reset.
        /// </summary>
        internal void Reset()
        {
            for (int i = 0; i < _Areas.Count; ++i)
            {
                _Areas[i].Reset();
            }

            for (int i = 0; i < _Flags.Count; ++i)
            {
                _Flags[i].Reset();
            }
        }

        /// <summary>
        /// Returns 0 for a level loaded with UseTargets false, whatever its areas hold; otherwise
        /// it sums each area's count, so areas with 3, 0 and 5 targets give 8.
        /// </summary>
        internal int CountTargets()
        {
            int total = 0;

            if (UseTargets)
            {
                for (int a = 0; a < _Areas.Count; ++a)
                {
                    total += _Areas[a].CountTargets();
                }
            }

            return total;
        }

        /// <summary>
        /// Reads the name and the UseTargets flag, then four sections, each an int count followed
        /// by that many records: areas, checkpoints, flags, scripts. The order is fixed because
        /// each element's Load consumes its own bytes from the same stream, so the next section
        /// starts where the last element stopped.
        /// </summary>
        internal static RoseLevel Load(Calranix.BMaxStream.BMaxStream stream)
        {
            string name = stream.ReadString();
            bool useTargets = stream.ReadBool();

            RoseLevel level = new RoseLevel(name, useTargets);

            int totalAreas = stream.ReadInt();
            // Setting Capacity to the count avoids regrowth while adding; a negative count makes
            // the Capacity setter throw.
            level._Areas.Capacity = totalAreas;

            for (int i = 0; i < totalAreas; ++i)
            {
                level._Areas.Add(RoseArea.Load(stream));
            }

            int totalCheckpoints = stream.ReadInt();
            level._Checkpoints.Capacity = totalCheckpoints;

            for (int j = 0; j < totalCheckpoints; ++j)
            {
                level._Checkpoints.Add(RoseCheckpoint.Load(stream));
            }

            int totalFlags = stream.ReadInt();
            level._Flags.Capacity = totalFlags;

            for (int j = 0; j < totalFlags; ++j)
            {
                level._Flags.Add(RoseFlag.Load(stream));
            }

            int totalScripts = stream.ReadInt();
            level._Scripts.Capacity = totalScripts;

            for (int j = 0; j < totalScripts; ++j)
            {
                level._Scripts.Add(RoseScript.Load(stream));
            }

            return level;
        }


        /// <summary>
        /// A playerCharacter of 0 skips the update entirely; any other value is passed to every
        /// area.
        /// </summary>
        public void UpdateNauts(int playerCharacter)
        {
            if (playerCharacter != 0)
            {
                foreach (RoseArea a in _Areas)
                {
                    a.UpdateNauts(playerCharacter);
                }
            }
        }

        /// <summary>
        /// Clears only the areas; flags, checkpoints and scripts are left unchanged.
        /// </summary>
        public void Clear()
        {
            foreach (RoseArea a in _Areas)
            {
                a.Clear();
            }
        }
    }
}
namespace Rasternauts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;


    using Calranix;
    using Calranix.GUI;

    using global::Rasternauts.Engine;

    /// <summary>
    /// Best result for one path item: a time and the difficulty it was set on, where a Time of 0
    /// means nothing has been recorded yet.
    /// </summary>
    public class PathItemScore
    {
        public int Time;
        public DifficultyLevel MinDifficulty;

        public bool ScoreRecorded
        {
            get { return Time > 0; }
        }

        public PathItemScore()
        {
            Time = 0;
            MinDifficulty = DifficultyLevel.Normal;
        }

        /// <summary>
        /// A new result is accepted when no time is stored, when its difficulty has a greater enum
        /// value (even if slower), or when the difficulty is the same and the time lower; a lesser
        /// difficulty never replaces a stored one. With 90 stored at Normal, 120 at a greater level
        /// is kept, and after that 80 at Normal is refused. Returns whether the score changed.
        /// </summary>
        public bool SetScore(int time, DifficultyLevel minDifficulty)
        {
            bool set = false;

            // A time of 0 is stored here when nothing was recorded, but ScoreRecorded stays false,
            // so the next call is also accepted.
            if (Time == 0)
            {
                set = true;
            }
            else if (minDifficulty > MinDifficulty)
            {
                set = true;
            }
            else if (minDifficulty == MinDifficulty && time < Time)
            {
                set = true;
            }

            if (set)
            {
                Time = time;
                MinDifficulty = minDifficulty;
            }

            return set;
        }

        /// <summary>
        /// Writes Time and then the difficulty as two 32-bit ints; Load reads them back in the same
        /// order, so the two methods must change together.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Time);
            writer.Write((int)MinDifficulty);
        }

        public static PathItemScore Load(BinaryReader reader)
        {
            PathItemScore score = new PathItemScore();
            score.Time = reader.ReadInt32();
            score.MinDifficulty = (DifficultyLevel)reader.ReadInt32();
            return score;
        }
    }

    /// <summary>
    /// Watches four gamepads for a start press and, when allowed, for a button sequence that starts
    /// the game in cheat mode.
    /// </summary>
    public class FrontEndInput
    {
        /// <summary>
        /// The sequence to enter, eleven presses long; _CheatModeIndex points at the entry expected
        /// next.
        /// </summary>
        private Buttons[] _CheatModeButtons = new Buttons[]
        {
            Buttons.DPadUp,
            Buttons.DPadUp,
            Buttons.DPadDown,
            Buttons.DPadDown,
            Buttons.DPadLeft,
            Buttons.DPadRight,
            Buttons.DPadLeft,
            Buttons.DPadRight,
            Buttons.B,
            Buttons.A,
            Buttons.Start
        };

        /// <summary>
        /// A fresh press of any of these, other than the entry expected next, sends the sequence
        /// back to its first entry.
        /// </summary>
        private Buttons[] _CheatModeCancelButtons = new Buttons[]
        {
            Buttons.A,
            Buttons.B,
            Buttons.X,
            Buttons.Y,
            Buttons.DPadUp,
            Buttons.DPadDown,
            Buttons.DPadLeft,
            Buttons.DPadRight
        };

        /// <summary>
        /// Last seen state for each pad, indexed by PlayerIndex value; a new array holds default
        /// states with no buttons down, so a button already held at the first poll counts as a
        /// fresh press.
        /// </summary>
        private GamePadState[] _PreviousPadState;

        /// <summary>
        /// Shared by all four pads, so presses on different pads all feed the same progress.
        /// </summary>
        private int _CheatModeIndex;
        private bool _AllowCheatMode;

        public FrontEndInput()
        {
            _PreviousPadState = new GamePadState[4];
            _CheatModeIndex = 0;
        }


        /// <summary>
        /// Forgets previous pad states and sequence progress, and sets whether the sequence is
        /// accepted at all.
        /// </summary>
        public void Reset(bool allowCheats)
        {
            _PreviousPadState = new GamePadState[4];
            _CheatModeIndex = 0;
            _AllowCheatMode = allowCheats;
        }

        public void SetAllowCheatMode(bool allowCheats)
        {
            _AllowCheatMode = allowCheats;
        }


        /// <summary>
        /// Checks pads One to Four in order and stops at the first pad that starts the game,
        /// returning true with that pad in startPlayer; cheatMode is true only when the last entry
        /// of the sequence was just pressed. Every button test compares against the stored previous
        /// state, so only the frame in which a button goes down counts.
        /// </summary>
        public bool PollInput(out PlayerIndex startPlayer, out bool cheatMode)
        {
            bool start = false;
            startPlayer = PlayerIndex.One;
            cheatMode = false;

            for (int player = 0; player <= 3; ++player)
            {
                GamePadState pad = GamePad.GetState((PlayerIndex)player);
                GamePadState prePad = _PreviousPadState[player];

                // Read for each pad from the shared index, so every pad is compared with the same
                // expected button.
                Buttons nextCheatKey = _CheatModeButtons[_CheatModeIndex];

                if (pad.IsConnected)
                {
                    // This test comes before the start test, so when the expected entry is A or
                    // Start, pressing it advances the sequence instead of starting the game; after
                    // the eight D-pad entries and B, an A press moves the index to 10, the final
                    // Start entry.
                    if (_AllowCheatMode && pad.IsButtonDown(nextCheatKey) && prePad.IsButtonUp(nextCheatKey))
                    {
                        // Next key of the code has been pressed - move to the next one

                        _CheatModeIndex++;

                        if (_CheatModeIndex >= _CheatModeButtons.Length)
                        {
                            // End of code, cheat mode activated

                            cheatMode = true;
                            start = true;
                            startPlayer = (PlayerIndex)player;
                            break;
                        }
                    }
                    else if ((pad.IsButtonDown(Buttons.Start) && prePad.IsButtonUp(Buttons.Start)) ||
                        (pad.IsButtonDown(Buttons.A) && prePad.IsButtonUp(Buttons.A)))
                    {
                        start = true;
                        startPlayer = (PlayerIndex)player;
                        // The state is stored before the break, because the break skips the shared
                        // store at the end of the loop body.
                        _PreviousPadState[player] = pad;
                        break;
                    }
                    else if (_AllowCheatMode)
                    {
                        // Reached only by a pad that pressed neither the expected entry nor a
                        // fresh Start or A.
                        foreach (Buttons cancelButton in _CheatModeCancelButtons)
                        {
                            if (cancelButton != nextCheatKey && pad.IsButtonDown(cancelButton) &&
                                prePad.IsButtonUp(cancelButton))
                            {
                                // One stray press puts progress back at the first entry; the break
                                // ends the scan after that first match.
                                _CheatModeIndex = 0;
                                break;
                            }
                        }
                    }

                    // Disconnected pads never reach this line, so their stored state stays as it
                    // was.
                    _PreviousPadState[player] = pad;
                }
            }

            return start;
        }
    }

    /// <summary>
    /// Pairs an in-memory save with the kind of file it belongs to; that kind picks the file name.
    /// </summary>
    public class SaveData
    {
        public enum FileType
        {
            Progress,
            Profile,
            Options
        }

        const string ProfileFilename = "Saved Characters.sav";
        const string ProgressFilename = "Saved Progress.sav";
        const string OptionsFilename = "Options.sav";

        public MemoryStream Stream { get; set; }
        public FileType Type { get; set; }

        public SaveData(MemoryStream stream, FileType fileType)
        {
            this.Stream = stream;
            this.Type = fileType;
        }

        public string GetFileName()
        {
            return GetFilename(Type);
        }

        /// <summary>
        /// Maps each of the three FileType members to its fixed name; any other value gives an
        /// empty string.
        /// </summary>
        public static string GetFilename(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Progress:
                    return ProgressFilename;
                case FileType.Profile:
                    return ProfileFilename;
                case FileType.Options:
                    return OptionsFilename;
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Once the game time since the last dump reaches five seconds, has each registered Profiler
    /// print its trace over that span.
    /// </summary>
    public class ProfilerComponent : GameComponent
    {
        double _TotalTime = 0;

        /// <summary>
        /// The order argument sets UpdateOrder, which places this component among the game's other
        /// components.
        /// </summary>
        public ProfilerComponent(Game game, int order) : base(game)
        {
            UpdateOrder = order;
        }


        /// <summary>
        /// Elapsed time is added on each update, and the total is passed to PrintTrace and then
        /// reset to 0 instead of being reduced by 5, so each dump covers the actual span; 4.99 s
        /// plus a 0.02 s frame prints with 5.01 and starts again from 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            _TotalTime += gameTime.ElapsedGameTime.TotalSeconds;

            if (_TotalTime >= 5.0)
            {
                foreach (Profiler profiler in Profiler._Profilers)
                {
                    profiler.PrintTrace(_TotalTime);
                }
                _TotalTime = 0;
            }

            base.Update(gameTime);
        }
    }

    public class HudPositionScreen : Screen
    {
        public Menu Menu;

        public HudPositionScreen(string name, CalranixGUI gui) : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }


        /// <summary>
        /// The main panel is 350 high and placed with its bottom 75 above the safe area's bottom,
        /// so its top is at Bottom - 425. The shared gamertag and screen-name panels both go 60
        /// above the bottom and the HUD panel at the top. Every panel fetched by name must already
        /// be registered with gui.
        /// </summary>
        private void Initialise(CalranixGUI gui)
        {
            Panel panel = new Panel("HudPositionPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Both);
            gui.AddPanel(panel);
            // Add the main panel to the GUI
            AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panel.Area.Height + 75));

            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("Hud Panel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            // Initialise main menu
            Menu = new Menu("Menu", 0, 0, 600, 350, 30, panel);
            Menu.MenuFormat = GuiFormat.Bottom;
            Menu.ValueWidth = 150;

            // Items are added in MenuOption order, so each item's index in Menu.Item equals its
            // option value, which SetValues, GetValues and the event handler depend on. Each
            // offset ranges from -10 to 10.
            Menu.AddItem(new IntValueMenuItem("Horizontal Position", (int)MenuOption.Horizontal, -10, 10));
            Menu.AddItem(new IntValueMenuItem("Vertical Position", (int)MenuOption.Vertical, -10, 10));
            Menu.AddItem(new IntValueMenuItem("Stretch", (int)MenuOption.Stretch, -10, 10));
            Menu.AddItem(new MenuItem("Reset to Defaults", (int)MenuOption.Default));

            Panel navigate = gui.GetPanel("Controls");
            AddPanel(navigate, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - navigate.Area.Height);

            CursorDefault = Menu;
        }

        /// <summary>
        /// Writes all three items by their option index, and ForceRefresh is called only after all
        /// three are set.
        /// </summary>
        public void SetValues(int x, int y, int stretch)
        {
            Menu.Item[(int)MenuOption.Horizontal].SetValue(x);
            Menu.Item[(int)MenuOption.Vertical].SetValue(y);
            Menu.Item[(int)MenuOption.Stretch].SetValue(stretch);
            Menu.ForceRefresh();
        }

        public void GetValues(out int x, out int y, out int stretch)
        {
            x = Menu.Item[(int)MenuOption.Horizontal].Value;
            y = Menu.Item[(int)MenuOption.Vertical].Value;
            stretch = Menu.Item[(int)MenuOption.Stretch].Value;
        }


        /// <summary>
        /// Events from the menu are told apart by source name, and any other source reacts only to
        /// BackScreen. Every event is then also passed to the base handler.
        /// </summary>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts main = (Rasternauts)game;
            string source = guiEvent.SourceName;

            #region Menu
            if (source != null && source == "Menu")
            {
                switch (guiEvent.EventType)
                {
                        #region Cursor Moved
                    case EventType.CursorMove:
                        break;
                        #endregion
                        #region Value Changed
                    case EventType.MenuItemChanged:
                        switch ((MenuOption)guiEvent.Data)
                        {
                            case MenuOption.Horizontal:
                            case MenuOption.Vertical:
                            case MenuOption.Stretch:
                                // All three current values are sent together whichever item
                                // changed, so Options gets a full set on each change.
                                main.Options.SetHudPosition(
                                    Menu.Item[(int)MenuOption.Horizontal].Value,
                                    Menu.Item[(int)MenuOption.Vertical].Value,
                                    Menu.Item[(int)MenuOption.Stretch].Value);
                                break;
                        }
                        break;
                        #endregion
                        #region Selection Made
                    case EventType.Select:
                    case EventType.MouseSelect:
                        MenuOption option = (MenuOption)guiEvent.Data;
                        switch (option)
                        {
                            case MenuOption.Default:
                                // The HUD screen is moved directly here, because SetValues alone
                                // is not shown to reach the options through a MenuItemChanged event.
                                SetValues(0, 0, 0);
                                main.Gui.HudScreen.AdjustPosition(0, 0, 0);
                                break;
                        }
                        break;
                        #endregion
                }
            }
            #endregion
            #region Control Settings
            else
            {
                switch (guiEvent.EventType)
                {
                    case EventType.BackScreen:
                        // Back from this screen goes to the options menu, since the HUD screen has
                        // no start-game path.
                        main.Options.ReturnFromSubMenu();
                        break;
                }
            }
            #endregion

            base.EventHandler(guiEvent, game);
        }


        private enum MenuOption
        {
            Horizontal,
            Vertical,
            Stretch,
            Default
        }
    }


    public class ControlSettings : Screen
    {
        public enum MenuOption
        {
            StartGame,
            ControlMethod,
            Momentum,
            ChangeControls
        }

        public Menu Menu;
        /// <summary>
        /// Static textures shared by every instance; LoadContent must run before any
        /// ControlSettings is built, because Initialise reads their sizes.
        /// </summary>
        private static Texture2D _KeyboardTexture;
        private static Texture2D _MouseTexture;
        private Panel JoypadDisplay;
        private Panel KeyboardDisplay;
        private Panel MouseDisplay;

        /// <summary>
        /// True when the screen is reached while starting a game; it keeps Play Game visible and
        /// sends Back to the previous start step.
        /// </summary>
        private bool _StartGamePathway;


        public ControlSettings(string name, CalranixGUI gui) : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }


        /// <summary>
        /// The main panel is 475 high with its bottom 75 above the safe area's bottom. The three
        /// help panels share the top-left position, and UpdateControlImage decides which of them
        /// shows.
        /// </summary>
        private void Initialise(CalranixGUI gui)
        {
            Panel panel = new Panel("ControlSettingsPanel", gui.TitleSafeArea.Width, 475, GuiSkinDisplay.Both);
            gui.AddPanel(panel);
            // Add the main panel to the GUI
            AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panel.Area.Height + 75));

            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // Initialise main menu
            Menu = new Menu("Menu", 0, 0, 750, 475, 30, panel);
            Menu.MenuFormat = GuiFormat.Bottom;
            Menu.ValueWidth = 375;

            Menu.AddItem(new MenuItem("Play Game", (int)MenuOption.StartGame));

            TextValueMenuItem controls = new TextValueMenuItem("Control Method", (int)MenuOption.ControlMethod);
            // These are indices 0, 1 and 2; SetValues, GetValues and the ChangeControls branch
            // cast between this index and RosePad.ControlMethod, so this order has to follow that
            // enum's values.
            controls.Values.Add("Keyboard + Mouse");
            controls.Values.Add("Keyboard");
            controls.Values.Add("Joypad");
            controls.SetValue(0);
            Menu.AddItem(controls);

            TextValueMenuItem momentumItem = new TextValueMenuItem("Player Movement", (int)MenuOption.Momentum);
            // Index 0 is written and read as low momentum and index 1 as high.
            momentumItem.Values.Add("Gripped");
            momentumItem.Values.Add("Slippery");
            momentumItem.SetValue(0);
            Menu.AddItem(momentumItem);

            Menu.AddItem(new MenuItem("Define Controls", (int)MenuOption.ChangeControls));

            Panel navigate = gui.GetPanel("Controls");
            AddPanel(navigate, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - navigate.Area.Height);

            // Setup joypad help panel
            JoypadDisplay = gui.GetPanel("JoypadHelpPanel");

            AddPanel(JoypadDisplay, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            // Setup keyboard panel
            KeyboardDisplay = new Panel("KeyboardDisplayPanel", 0, 0, gui.TitleSafeArea.Width, _KeyboardTexture.Height, GuiSkinDisplay.Both, null);
            // The keyboard image is centred horizontally: x = panel width / 2 - texture width / 2,
            // so a 1000-wide panel and a 600-wide texture give x = 200.
            new Image("", _KeyboardTexture, (KeyboardDisplay.Area.Width / 2) - (_KeyboardTexture.Width / 2), 0, KeyboardDisplay);
            gui.AddPanel(KeyboardDisplay);
            AddPanel(KeyboardDisplay, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            // Setup mouse panel
            MouseDisplay = new Panel("MouseDisplayPanel", 0, 0, gui.TitleSafeArea.Width, _KeyboardTexture.Height, GuiSkinDisplay.Both, null);
            new Image("", _KeyboardTexture, 0, 0, MouseDisplay);
            new Image("", _MouseTexture, MouseDisplay.Area.Width - _MouseTexture.Width, MouseDisplay.Area.Height - _MouseTexture.Height, MouseDisplay);
            gui.AddPanel(MouseDisplay);
            AddPanel(MouseDisplay, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            CursorDefault = Menu;
        }


        public static void LoadContent(ContentManager content, string path)
        {
            _KeyboardTexture = content.Load<Texture2D>(path + "Controls/Keyboard");
            _MouseTexture = content.Load<Texture2D>(path + "Controls/Mouse");
        }

        /// <summary>
        /// High momentum is written as item value 1 and low as 0, and the control method as its
        /// enum value.
        /// </summary>
        public void SetValues(RosePad.ControlMethod controls, bool useHighMomentum)
        {
            Menu.Item[(int)MenuOption.ControlMethod].SetValue((int)controls);
            Menu.Item[(int)MenuOption.Momentum].SetValue(useHighMomentum ? 1 : 0);
        }

        public void GetValues(out RosePad.ControlMethod controls, out bool useHighMomentum)
        {
            controls = (RosePad.ControlMethod)Menu.Item[(int)MenuOption.ControlMethod].Value;
            useHighMomentum = Menu.Item[(int)MenuOption.Momentum].Value > 0;
        }

        /// <summary>
        /// HideItem receives !startGame, so Play Game is visible only on the start-game path.
        /// </summary>
        public void SetStartGamePathway(bool startGame)
        {
            _StartGamePathway = startGame;
            Menu.HideItem((int)MenuOption.StartGame,!startGame);
        }

        /// <summary>
        /// Each panel is shown only for its own method, so any other value hides all three.
        /// </summary>
        public void UpdateControlImage(RosePad.ControlMethod controls)
        {
            JoypadDisplay.Hidden = !(controls == RosePad.ControlMethod.Joypad);
            KeyboardDisplay.Hidden = !(controls == RosePad.ControlMethod.Keyboard);
            MouseDisplay.Hidden = !(controls == RosePad.ControlMethod.Mouse);
        }


        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts main = (Rasternauts)game;
            string source = guiEvent.SourceName;

            #region Menu
            if (source != null && source == "Menu")
            {
                switch (guiEvent.EventType)
                {
                        #region Cursor Moved
                    case EventType.CursorMove:
                        break;
                        #endregion
                        #region Value Changed
                    case EventType.MenuItemChanged:
                        MenuOption option = (MenuOption)guiEvent.Data;
                        switch (option)
                        {
                            case MenuOption.ControlMethod:
                                // guiEvent.X carries the newly chosen value index, while
                                // guiEvent.Data carries the item's MenuOption.
                                main.Options.SetControlMethod((RosePad.ControlMethod)guiEvent.X);
                                break;
                            case MenuOption.Momentum:
                                main.Options.SetMomentum(guiEvent.X > 0);
                                break;
                        }
                        break;
                        #endregion
                        #region Selection Made
                    case EventType.Select:
                    case EventType.MouseSelect:
                        switch ((MenuOption)guiEvent.Data)
                        {
                            case MenuOption.StartGame:
                                main.StartGame.DoNextStep();
                                break;
                            case MenuOption.ChangeControls:
                                // Picks the settings screen from the menu's current Control Method
                                // value, not from Options.
                                switch ((RosePad.ControlMethod)Menu.Item[(int)MenuOption.ControlMethod].Value)
                                {
                                    case RosePad.ControlMethod.Mouse:
                                        main.Gui.SetScreen(main.Gui.MouseSettings);
                                        break;
                                    case RosePad.ControlMethod.Keyboard:
                                        main.Gui.SetScreen(main.Gui.KeyboardSettings);
                                        break;
                                    case RosePad.ControlMethod.Joypad:
                                        main.Gui.SetScreen(main.Gui.JoypadSettings);
                                        break;
                                }
                                break;
                        }
                        break;
                        #endregion
                }
            }
            #endregion
            #region Control Settings
            else
            {
                switch (guiEvent.EventType)
                {
                    case EventType.BackScreen:
                        // Back returns to the previous start step on the start-game path, and
                        // otherwise to the options menu.
                        if (_StartGamePathway)
                            main.StartGame.DoPreviousStep();
                        else
                            main.Options.ReturnFromSubMenu();
                        break;
                }
            }
            #endregion

            base.EventHandler(guiEvent, game);
        }
    }
}
namespace Rasternauts.Engine
{
    using System;
    using Microsoft.Xna.Framework;
    using Calranix.BMaxStream;


    /// <summary>
    /// Spawn location, two script indices and a hide flag for one checkpoint, filled from the level
    /// stream.
    /// </summary>
    internal class RoseCheckpoint
    {
        /// <summary>
        /// Load does not read this, so it starts false for every loaded checkpoint.
        /// </summary>
        internal bool State;
        private int _SpawnArea;
        private int _SpawnPoint;
        /// <summary>
        /// Both script indices are -1 until Load overwrites them with the values read from the
        /// stream.
        /// </summary>
        private int _SetScript = -1;
        private int _ReloadScript = -1;
        private bool _HidePlayer;

        internal int SpawnArea
        {
            get { return _SpawnArea; }
        }

        internal int SpawnPoint
        {
            get { return _SpawnPoint; }
        }

        internal int SetScript
        {
            get { return _SetScript; }
        }

        internal int ReloadScript
        {
            get { return _ReloadScript; }
        }

        internal bool HidePlayer
        {
            get { return _HidePlayer; }
        }


        internal RoseCheckpoint()
        {
        }

        
        /// <summary>
        /// Reads five values in a fixed order: spawn area, spawn point, set script, reload script
        /// and the hide flag. RoseLevel.Load calls this once per checkpoint, and its next read
        /// starts right after these five.
        /// </summary>
        internal static RoseCheckpoint Load(BMaxStream stream)
        {
            RoseCheckpoint checkpoint = new RoseCheckpoint();

            checkpoint._SpawnArea = stream.ReadInt();
            checkpoint._SpawnPoint = stream.ReadInt();
            checkpoint._SetScript = stream.ReadInt();
            checkpoint._ReloadScript = stream.ReadInt();
            checkpoint._HidePlayer = stream.ReadBool();

            return checkpoint;
        }
    }
}
