/*
 * A settings screen where the player picks one of eleven actions and then presses a key to rebind
 * it, with a menu row that restores the default keys. Choosing a row marks it as waiting and hands
 * input off through Options; the captured key then comes back through RedefineControl. Every
 * change goes through SetControl, which keeps the key array and the row text in step. Leaving the
 * screen passes the array to Options, and Save and Load write it as a count followed by key codes.
 */
using System.IO;
using Calranix.GUI;
using Calranix;
using Microsoft.Xna.Framework.Input;

namespace Rasternauts
{
    public class KeyboardSettings : Screen
    {
        #region Enums

        /// <summary>
        /// Values double as the menu item ids and as menu row indexes, because the rows are added
        /// in this order.
        /// </summary>
        public enum MenuOption
        {
            Up,
            Down,
            Left,
            Right,
            Jump,
            Shoot,
            Run,
            Aim,
            Door,
            Speech,
            Scene,
            Reset
        };

        #endregion

        #region Constants

        private const string WaitingForInput = "Press New Key...";
        /// <summary>
        /// Every MenuOption except Reset has a key.
        /// </summary>
        private const int NumberOfControls = 11;

        #endregion

        #region Class variables

        MenuOption _ControlToRedefine;

        /// <summary>
        /// Indexed by (int)MenuOption; the same array instance is returned by Load and Reset and
        /// passed to Options.
        /// </summary>
        Keys[] _KeyboardControls = new Keys[NumberOfControls];

        #endregion

        #region Buttons

        public Menu Menu;

        #endregion

        #region Constructor & Initialise

        /// <summary>
        /// Reset must come after Initialise because SetControl writes into the menu rows.
        /// </summary>
        public KeyboardSettings(string name, CalranixGUI gui)
            : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
            Reset();
        }

        private void Initialise(CalranixGUI gui)
        {
            // Main panel
            Panel mainPanel = new Panel("KeyboardSettingsPanel", gui.TitleSafeArea.Width, 475, GuiSkinDisplay.Both, null);
            gui.AddPanel(mainPanel);
            // Sits 75 pixels above the bottom of the title-safe area, leaving room for the panels
            // placed at the bottom.
            AddPanel(mainPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (mainPanel.Area.Height + 75));
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            // Menu
            Menu = new Menu("Menu", 0, 0, 650, 475, 30, mainPanel);
            Menu.MenuFormat = GuiFormat.Centre;
            Menu.ValueWidth = 275;

            TextValueMenuItem up = new TextValueMenuItem("Up", (int)MenuOption.Up);
            // Each row gets one empty value slot, which SetControl later overwrites with the key
            // name.
            up.Values.Add("");
            Menu.AddItem(up);

            TextValueMenuItem down = new TextValueMenuItem("Down", (int)MenuOption.Down);
            down.Values.Add("");
            Menu.AddItem(down);

            TextValueMenuItem left = new TextValueMenuItem("Left", (int)MenuOption.Left);
            left.Values.Add("");
            Menu.AddItem(left);

            TextValueMenuItem right = new TextValueMenuItem("Right", (int)MenuOption.Right);
            right.Values.Add("");
            Menu.AddItem(right);

            TextValueMenuItem jump = new TextValueMenuItem("Jump", (int)MenuOption.Jump);
            jump.Values.Add("");
            Menu.AddItem(jump);

            TextValueMenuItem fire = new TextValueMenuItem("Shoot", (int)MenuOption.Shoot);
            fire.Values.Add("");
            Menu.AddItem(fire);

            TextValueMenuItem run = new TextValueMenuItem("Run", (int)MenuOption.Run);
            run.Values.Add("");
            Menu.AddItem(run);

            TextValueMenuItem aim = new TextValueMenuItem("Aim", (int)MenuOption.Aim);
            aim.Values.Add("");
            Menu.AddItem(aim);

            TextValueMenuItem door = new TextValueMenuItem("Use Door", (int)MenuOption.Door);
            door.Values.Add("");
            Menu.AddItem(door);

            TextValueMenuItem speech = new TextValueMenuItem("Advance Speech", (int)MenuOption.Speech);
            speech.Values.Add("");
            Menu.AddItem(speech);

            TextValueMenuItem scene = new TextValueMenuItem("Skip Scene", (int)MenuOption.Scene);
            scene.Values.Add("");
            Menu.AddItem(scene);

            // A plain item rather than a value item; casts to TextValueMenuItem assume it is never
            // passed to SetControl.
            Menu.AddItem(new MenuItem("Reset to Defaults", (int)MenuOption.Reset));

            Panel controls = gui.GetPanel("Controls");
            AddPanel(controls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controls.Area.Height);

            CursorDefault = Menu;
        }

        #endregion

        public void SetValues()
        {
            
        }

        public void GetValues()
        {
   
        }

        /// <summary>
        /// Escape cancels: the old key is still in the array, so writing it back only replaces the
        /// waiting text in that row.
        /// </summary>
        public void RedefineControl(Keys newKey)
        {
            if (newKey == Keys.Escape)
            {
                SetControl(_ControlToRedefine, _KeyboardControls[(int)_ControlToRedefine]);
            }
            else
            {
                SetControl(_ControlToRedefine, newKey);
            }
        }

        private void PrepareRedefineControl(MenuOption option)
        {
            _ControlToRedefine = option;
            // The row index equals the enum value, because the rows were added in enum order.
            TextValueMenuItem control = Menu.Item[(int)_ControlToRedefine] as TextValueMenuItem;
            control.Values[0] = WaitingForInput;
            Menu.ForceRefresh();
        }

        private void SetControl(MenuOption control, Keys key)
        {
            _KeyboardControls[(int)control] = key;
            TextValueMenuItem menuItem = Menu.Item[(int)control] as TextValueMenuItem;
            menuItem.Values[0] = ControlCapture.GetKeyName(key);
            Menu.ForceRefresh();
        }

        /// <summary>
        /// Gives the key names for the door and skip-scene actions, using the same naming as the
        /// menu rows.
        /// </summary>
        public void GetHudControlNames(out string door, out string skip)
        {
            door = ControlCapture.GetKeyName(_KeyboardControls[(int)MenuOption.Door]);
            skip = ControlCapture.GetKeyName(_KeyboardControls[(int)MenuOption.Scene]);
        }

        #region Event Handling

        /// <summary>
        /// Handles the triggering of an event.
        /// </summary>
        /// <param name="guiEvent">The triggered event.</param>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {            
            Rasternauts rasternauts = (Rasternauts)game;          
            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.Select:
                        case EventType.MouseSelect:
                            // Select and MouseSelect both start a redefinition; the chosen
                            // item's id is cast straight back to MenuOption.
                            KeyboardSettings.MenuOption selection = (KeyboardSettings.MenuOption)guiEvent.Data;
                            // Reset rebinds all rows at once; any other row starts a capture.
                            if (selection == MenuOption.Reset)
                            {
                                Reset();
                            }
                            else
                            {
                                PrepareRedefineControl((KeyboardSettings.MenuOption)guiEvent.Data);
                                // Options then supplies the next key press to RedefineControl.
                                rasternauts.Options.RedefineControl(false);
                            }
                            break;
                    }
                    break;
                default:
                    switch (guiEvent.EventType)
                    {
                        // Any source other than the menu that reports BackScreen triggers this, so
                        // the current keys are always handed over before returning.
                        case EventType.BackScreen:
                            rasternauts.Options.SetKeyboardControls(_KeyboardControls);
                            rasternauts.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }
            base.EventHandler(guiEvent, game);
        }

        #endregion

        #region Saving and Loading

        /// <summary>
        /// Format: an int count (always 11) followed by each key as an int in MenuOption order.
        /// </summary>
        public void Save(BinaryWriter stream)
        {
            // Controls
            stream.Write(NumberOfControls);
            foreach (Keys k in _KeyboardControls)
            {
                stream.Write((int)k);
            }
        }

        public Keys[] Load(BinaryReader stream, int majorVersion, int minorVersion)
        {
            // Controls
            if ((majorVersion == 1 && minorVersion >= 4) || majorVersion > 1)
            {
                int size = stream.ReadInt32();
                for (int i = 0; i < size; ++i)
                {
                    Keys k = (Keys)stream.ReadInt32();
                    // Extra saved entries are read and discarded so the stream stays aligned; if
                    // fewer were saved, the remaining keys keep their current values.
                    if (i < NumberOfControls)
                    {
                        SetControl((MenuOption)i, k);
                    }
                }
            }
            else
            {
                Reset();
            }
            
            return _KeyboardControls;
        }

        /// <summary>
        /// Arrows move; Z, X and C jump, shoot and run; LeftShift aims; S uses doors; Space
        /// advances speech; Enter skips scenes.
        /// </summary>
        public Keys[] Reset()
        {
            SetControl(MenuOption.Up, Keys.Up);
            SetControl(MenuOption.Down, Keys.Down);
            SetControl(MenuOption.Left, Keys.Left);
            SetControl(MenuOption.Right, Keys.Right);
            SetControl(MenuOption.Jump, Keys.Z);
            SetControl(MenuOption.Shoot, Keys.X);
            SetControl(MenuOption.Run, Keys.C);
            SetControl(MenuOption.Aim, Keys.LeftShift);
            SetControl(MenuOption.Door, Keys.S);
            SetControl(MenuOption.Speech, Keys.Space);
            SetControl(MenuOption.Scene, Keys.Enter);

            return _KeyboardControls;
             
        }

        #endregion
    }
}
