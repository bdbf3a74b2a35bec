/*
 * A settings screen that lets the player bind ten actions to keyboard keys or mouse buttons, plus
 * a row that restores the defaults. The bindings live in an Enum array indexed by MenuOption. Menu
 * rows are added in the same order, so an option's value is also its row index. Choosing a row
 * shows a waiting prompt and asks Options to capture input, and RedefineControl applies what it is
 * given. The array goes to Options on BackScreen, and Save and Load write and read it in a small
 * binary format.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.GUI;
using Calranix.Pad;

namespace Rasternauts
{
    public class MouseSettings : Screen
    {
        public enum MenuOption
        {
            Up,
            Down,
            Left,
            Right,
            Jump,
            Shoot,
            Run,
            Door,
            Speech,
            Scene,
            Reset
        }

        /// <summary>
        /// The row waiting for new input. PrepareRedefineControl sets it and RedefineControl reads
        /// it.
        /// </summary>
        private MenuOption _ControlToRedefine;
        /// <summary>
        /// Indexed by MenuOption value, each entry holds either a Keys or a MouseButton.
        /// NumberOfControls covers every option before Reset, so Up through Scene use indices 0 to
        /// 9.
        /// </summary>
        private Enum[] _MouseControls = new Enum[NumberOfControls];

        private const string WaitingForInput = "Press New Key/Mouse...";

        private const int NumberOfControls = 10;

        public Menu Menu;

        public MouseSettings(string name, CalranixGUI gui)
            : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
            // Reset fills every binding and row text, so the array has no empty entries before
            // Save or GetHudControlNames can run.
            Reset();
        }

        private void Initialise(CalranixGUI gui)
        {
            var settingsPanel = new Panel("MouseSettingsPanel", gui.TitleSafeArea.Width, 475, GuiSkinDisplay.None, null);
            gui.AddPanel(settingsPanel);
            AddPanel(settingsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (settingsPanel.Area.Height+75));

            var gamertagPanel = gui.GetPanel("Gamertag");
            AddPanel(gamertagPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            var screenName = gui.GetPanel("ScreenNamePanel");
            AddPanel(screenName, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            Menu = new Menu("Menu", 0, 0, 650, 475, 30, settingsPanel);
            Menu.MenuFormat = GuiFormat.Centre;
            Menu.ValueWidth = 275;
            // Rows are added in MenuOption order so that Menu.Item[(int)option] is that option's
            // row, which SetControl and PrepareRedefineControl depend on. Each value row starts
            // with one empty value that SetControl overwrites.
            var upItem = new TextValueMenuItem("Up", (int)MenuOption.Up);
            upItem.Values.Add("");
            Menu.AddItem(upItem);
            var downItem = new TextValueMenuItem("Down", (int)MenuOption.Down);
            downItem.Values.Add("");
            Menu.AddItem(downItem);
            var leftItem = new TextValueMenuItem("Left", (int)MenuOption.Left);
            leftItem.Values.Add("");
            Menu.AddItem(leftItem);
            var rightItem = new TextValueMenuItem("Right", (int)MenuOption.Right);
            rightItem.Values.Add("");
            Menu.AddItem(rightItem);
            var jumpItem = new TextValueMenuItem("Jump", (int)MenuOption.Jump);
            jumpItem.Values.Add("");
            Menu.AddItem(jumpItem);
            var shootItem = new TextValueMenuItem("Shoot", (int)MenuOption.Shoot);
            shootItem.Values.Add("");
            Menu.AddItem(shootItem);
            var runItem = new TextValueMenuItem("Run", (int)MenuOption.Run);
            runItem.Values.Add("");
            Menu.AddItem(runItem);
            var doorItem = new TextValueMenuItem("Use Door", (int)MenuOption.Door);
            doorItem.Values.Add("");
            Menu.AddItem(doorItem);
            var speechItem = new TextValueMenuItem("Advance Speech", (int)MenuOption.Speech);
            speechItem.Values.Add("");
            Menu.AddItem(speechItem);
            var sceneItem = new TextValueMenuItem("Skip Scene", (int)MenuOption.Scene);
            sceneItem.Values.Add("");
            Menu.AddItem(sceneItem);
            // The Reset row carries no value. EventHandler treats it as a command, not a binding.
            Menu.AddItem(new MenuItem("Reset to Defaults", (int)MenuOption.Reset));

            var controlsPanel = gui.GetPanel("Controls");
            AddPanel(controlsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsPanel.Area.Height);

            CursorDefault = Menu;
        }

        /// <summary>
        /// Applies input captured for the row chosen earlier. Escape cancels by setting the old
        /// binding again, which also replaces the waiting prompt with the old name, so Escape can
        /// never become a binding.
        /// </summary>
        public void RedefineControl(Enum newControl)
        {
            if (newControl is Keys && (Keys)newControl == Keys.Escape)
            {
                SetControl(_ControlToRedefine, _MouseControls[(int)_ControlToRedefine]);
            }
            else
            {
                SetControl(_ControlToRedefine, newControl);
            }
        }

        /// <summary>
        /// Records the row and shows the waiting prompt in its value until RedefineControl is
        /// called.
        /// </summary>
        private void PrepareRedefineControl(MenuOption option)
        {
            _ControlToRedefine = option;
            var item = (TextValueMenuItem)Menu.Item[(int)_ControlToRedefine];
            item.Values[0] = WaitingForInput;
            Menu.ForceRefresh();
        }

        /// <summary>
        /// The single place a binding changes, so the array and the name shown in the row always
        /// stay in step.
        /// </summary>
        private void SetControl(MenuOption control, Enum key)
        {
            _MouseControls[(int)control] = key;
            var item = (TextValueMenuItem)Menu.Item[(int)control];
            item.Values[0] = ControlCapture.GetControlName(key);
            Menu.ForceRefresh();
        }

        /// <summary>
        /// Returns display names for the door and skip-scene bindings.
        /// </summary>
        public void GetHudControlNames(out string door, out string skip)
        {
            door = ControlCapture.GetControlName(_MouseControls[(int)MenuOption.Door]);
            skip = ControlCapture.GetControlName(_MouseControls[(int)MenuOption.Scene]);
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            var rasternauts = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseSelect:
                        case EventType.Select:
                            // The Reset row restores the defaults at once. Any other row enters
                            // the waiting state, and Options is told to start capturing input.
                            var option = (MenuOption)guiEvent.Data;
                            if (option == MenuOption.Reset)
                            {
                                Reset();
                            }
                            else
                            {
                                PrepareRedefineControl((MenuOption)guiEvent.Data);
                                rasternauts.Options.RedefineControl(true);
                            }
                            break;

                    }
                    break;

                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.BackScreen:
                            // Options receives the bindings only here: the array is handed over
                            // first, then Options returns from the sub-menu.
                            rasternauts.Options.SetMouseControls(_MouseControls);
                            rasternauts.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }

            base.EventHandler(guiEvent, game);
        }

        /// <summary>
        /// The format is a control count, then for each control a bool (true for a mouse button)
        /// followed by its enum value as an int. Any entry that is not a Keys is written as a
        /// MouseButton.
        /// </summary>
        public void Save(BinaryWriter stream)
        {
            stream.Write(NumberOfControls);
            foreach (var control in _MouseControls)
            {
                int controlType;

                if (control is Keys)
                {
                    stream.Write(false);
                    controlType = (int)((Keys)control);
                }
                else
                {
                    stream.Write(true);
                    controlType = (int)((MouseButton)control);
                }

                stream.Write(controlType);
            }
        }

        public Enum[] Load(BinaryReader stream, int majorVersion, int minorVersion)
        {
            // Bindings are read only for saves at version 1.4 or later. A 1.3 save falls back to
            // the defaults, while 1.4 and 2.0 saves are read.
            if ((majorVersion == 1 && minorVersion >= 4) || majorVersion > 1)
            {
                int numberOfControls = stream.ReadInt32();
                // Every stored entry is read so the stream stays aligned, but only the first
                // NumberOfControls are applied. If fewer are stored, the remaining bindings keep
                // their current values.
                for (int i = 0; i < numberOfControls; i++)
                {
                    var isMouse = stream.ReadBoolean();
                    Enum control;
                    if (isMouse)
                    {
                        control = (MouseButton)stream.ReadInt32();
                    }
                    else
                    {
                        control = (Keys)stream.ReadInt32();
                    }

                    if (i < NumberOfControls)
                    {
                        SetControl((MenuOption)i, control);
                    }
                }
            }
            else
            {
                Reset();
            }

            // Returns the live field array, not a copy.
            return _MouseControls;
        }

        /// <summary>
        /// The defaults are W, S, A and D for movement, Space for both jump and speech, left and
        /// middle mouse for shoot and run, E for the door and Enter for skipping a scene. Returns
        /// the live array.
        /// </summary>
        public Enum[] Reset()
        {
            SetControl(MenuOption.Up, Keys.W);
            SetControl(MenuOption.Down, Keys.S);
            SetControl(MenuOption.Left, Keys.A);
            SetControl(MenuOption.Right, Keys.D);
            SetControl(MenuOption.Jump, Keys.Space);
            SetControl(MenuOption.Shoot, MouseButton.Left);
            SetControl(MenuOption.Run, MouseButton.Middle);
            SetControl(MenuOption.Door, Keys.E);
            SetControl(MenuOption.Speech, Keys.Space);
            SetControl(MenuOption.Scene, Keys.Enter);

            return _MouseControls;
        }
    }
}
