using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// Options screen for choosing the gamepad layout. It keeps the menu and the controller help
    /// labels in step, and passes every change straight to the game options.
    /// </summary>
    public class JoypadSettings : Screen
    {
        // Enums

		/// <summary>
		/// Menu option types.
		/// </summary>
		private enum MenuOption
		{
			/// <summary>
			/// The left joystick movement and aim option.
			/// </summary>
			LeftStick,

			/// <summary>
			/// The face buttons option.
			/// </summary>
			FaceButtons,

			/// <summary>
			/// The shoulder buttons option.
			/// </summary>
			ShoulderButtons,

			/// <summary>
			/// The vibration feedback option.
			/// </summary>
			Rumble,
		}


		// Properties

		/// <summary>
		/// The GUI menu of options.
		/// </summary>
        public Menu Menu;


		// Fields

        private Label[] _XControl;

        private Label[] _BControl;

        private Label[] _LeftStickControl;

        private Label[] _LBControl;

        private Label[] _RBControl;

        private Image _PlayerLight;

        private static Texture2D _Controller;

        private static Texture2D[] _ControllerLight;


		// Constructors

		/// <summary>
		/// Constructs the Joypad Settings screen.
		/// </summary>
		/// <param name="name">The screen name.</param>
        /// <param name="gui">The GUI screen.</param>
        public JoypadSettings(string name, CalranixGUI gui)
            : base(name)
        {
            // The screen is registered before its panels are built, so it is already known to the
            // GUI while Initialise adds them.
            gui.AddScreen(name, this);
            Initialise(gui);
        }


		// Methods

        private void Initialise(CalranixGUI gui)
        {
            // Setup
            Panel basePanel = new Panel("Joypad Settings Panel",
                gui.TitleSafeArea.Width, 475, GuiSkinDisplay.NoSkin, null);
            gui.AddPanel(basePanel);

            // The menu panel sits 75 pixels above the bottom of the title-safe area, which leaves
            // room for the 60-pixel gamertag and screen name strip below it.
            AddPanel(basePanel, gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - (basePanel.Area.Height + 75));

            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - 60);

            // Menu
            Menu = new Menu("Menu", 0, 0, 650, 475, 30, basePanel);
            Menu.MenuFormat = GuiFormat.Centre;
            Menu.ValueWidth = 275;

            TextValueMenuItem leftStick = new
                TextValueMenuItem("Left Stick", (int)MenuOption.LeftStick);
            // The order of the value strings must match the RosePad.LeftStickControl values,
            // because the selected index is cast straight to that enum in EventHandler.
            leftStick.Values.Add("Movement");
            leftStick.Values.Add("Aiming");
            leftStick.SetValue((int)RosePad.LeftStickControl.Movement);
            Menu.AddItem(leftStick);

            TextValueMenuItem buttons = new
                TextValueMenuItem("Face Buttons", (int)MenuOption.FaceButtons);
            // The order must match RosePad.FaceButtonSystem, and also the order of the _XControl
            // and _BControl label arrays.
            buttons.Values.Add("X Fires");
            buttons.Values.Add("X Runs");
            buttons.Values.Add("Combined");
            buttons.SetValue((int)RosePad.FaceButtonSystem.XToShoot);
            Menu.AddItem(buttons);

            TextValueMenuItem shoulder = new TextValueMenuItem("Shoulder Buttons",
                (int)MenuOption.ShoulderButtons);
            // The order must match RosePad.ShoulderButtonSystem, which the switch in
            // UpdateControlLabels tests.
            shoulder.Values.Add("Both Aim");
            shoulder.Values.Add("Right Runs");
            shoulder.Values.Add("Left Runs");
            shoulder.SetValue((int)RosePad.ShoulderButtonSystem.TwinAiming);
            Menu.AddItem(shoulder);

            TextValueMenuItem vibration = new TextValueMenuItem("Vibration",
                (int)MenuOption.Rumble);
            vibration.Values.Add("Off");
            vibration.Values.Add("On");
            // Index 1 is "On", so vibration starts enabled until SetValues is called.
            vibration.SetValue(1);
            Menu.AddItem(vibration);

            Panel controlsPanel = gui.GetPanel("Controls");
            AddPanel(controlsPanel, gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - controlsPanel.Area.Height);

            // Help
            Panel controllerPanel = new Panel("JoypadHelpPanel",
                0, 0, basePanel.Area.Width, _Controller.Height,
                GuiSkinDisplay.NoSkin, null);
            gui.AddPanel(controllerPanel);

            AddPanel(controllerPanel, gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Top);

            new Image("", _Controller, 196, 0, controllerPanel); // image
            _PlayerLight = new Image("", _ControllerLight[0], 487, 120,
                controllerPanel);

            new Label("", "Move", "Help", 0, 216, 185, 30, GuiFormat.Right,
                controllerPanel); // movement
            new Label("", "Enter Door", "Help", 840, 84, 185, 30,
                GuiFormat.Left, controllerPanel); // door
            new Label("", "Jump", "Help", 840, 150, 185, 30,
                GuiFormat.Left, controllerPanel);// jump
            new Label("", "Pause", "Help", 840, 216, 185, 30,
                GuiFormat.Left, controllerPanel);// pause

            // The three labels of each face-button group share one position, and only the label
            // whose index equals the selected face-button value stays visible.
            _XControl = new Label[3];
            _XControl[0] = new Label("", "Fire", "Help", 840, 183, 185, 30,
                GuiFormat.Left, controllerPanel); // fire
            _XControl[1] = new Label("", "Run", "Help", 840, 183, 185, 30,
                GuiFormat.Left, controllerPanel); // run
            _XControl[2] = new Label("", "Fire/Run", "Help", 840, 183, 185, 30,
                GuiFormat.Left, controllerPanel); // fire/run

            _BControl = new Label[3];
            _BControl[0] = new Label("", "Run", "Help", 840, 117, 185, 30,
                GuiFormat.Left, controllerPanel); // run
            _BControl[1] = new Label("", "Fire", "Help", 840, 117, 185, 30,
                GuiFormat.Left, controllerPanel); // fire
            _BControl[2] = new Label("", "Fire/Run", "Help", 840, 117, 185, 30,
                GuiFormat.Left, controllerPanel); // fire/run

            // The two labels share one slot. Index 0 matches "Movement" and index 1 matches
            // "Aiming".
            _LeftStickControl = new Label[2];
            _LeftStickControl[0] = new Label("", "Move", "Help", 0, 150, 185, 30,
                GuiFormat.Right, controllerPanel); // left stick move
            _LeftStickControl[1] = new Label("", "Aim", "Help", 0, 150, 185, 30,
                GuiFormat.Right, controllerPanel); // left stick aim

            // Index 0 of each shoulder array is the "Aim" label and index 1 is the "Run" label.
            // The switch in UpdateControlLabels relies on this layout.
            _LBControl = new Label[2];
            _LBControl[0] = new Label("", "Aim", "Help", 0, 51, 185, 30,
                GuiFormat.Right, controllerPanel); // LB for aiming
            _LBControl[1] = new Label("", "Run", "Help", 0, 51, 185, 30,
                GuiFormat.Right, controllerPanel); // LB for running

            _RBControl = new Label[2];
            _RBControl[0] = new Label("", "Aim", "Help", 840, 51, 185, 30,
                GuiFormat.Left, controllerPanel); // RB for aiming
            _RBControl[1] = new Label("", "Run", "Help", 840, 51, 185, 30,
                GuiFormat.Left, controllerPanel); // RB for running

            CursorDefault = Menu;
        }

		/// <summary>
		/// Loads graphics for the Joypad Settings screen.
		/// </summary>
		/// <param name="content">The content manager.</param>
		/// <param name="path">The path to the GUI content.</param>
        public static void LoadContent(ContentManager content, string path)
        {
            // This is static, so it is loaded once and shared by every instance. It must run
            // before the constructor.
            _Controller = content.Load<Texture2D>(path + "Controls/Pad");

            // There is one texture per XNA PlayerIndex, from One to Four, so UpdatePlayerLight can
            // index by (int)player.
            _ControllerLight = new Texture2D[4];
            _ControllerLight[0] = content.Load<Texture2D>(path + "Controls/Controller1");
            _ControllerLight[1] = content.Load<Texture2D>(path + "Controls/Controller2");
            _ControllerLight[2] = content.Load<Texture2D>(path + "Controls/Controller3");
            _ControllerLight[3] = content.Load<Texture2D>(path + "Controls/Controller4");
        }

		/// <summary>
		/// Sets the joypad control options.
		/// </summary>
		/// <param name="leftStick">Left stick control option.</param>
		/// <param name="faceButtons">The face button control option.</param>
		/// <param name="shoulderButtons">The shoulder button control option.</param>
		/// <param name="rumble">Vibration feedback option.</param>
		public void SetValues(int leftStick, int faceButtons,
            int shoulderButtons, bool rumble)
        {
            Menu.Item[(int)MenuOption.LeftStick].SetValue(leftStick);
            Menu.Item[(int)MenuOption.FaceButtons].SetValue(faceButtons);
            Menu.Item[(int)MenuOption.ShoulderButtons].SetValue(shoulderButtons);

            // The menu stores vibration as an index, with 0 for "Off" and 1 for "On".
            Menu.Item[(int)MenuOption.Rumble].SetValue(rumble ? 1 : 0);

            // Setting the menu values by code does not update the help labels, so they are
            // refreshed here.
            UpdateControlLabels();
        }

		/// <summary>
		/// Gets the joypad control options.
		/// </summary>
		/// <param name="leftStick">Receives the left stick control option.</param>
		/// <param name="faceButtons">Receives the face button control option.</param>
		/// <param name="shoulderButtons">Receives the shoulder button control option.</param>
		/// <param name="rumble">Receives the vibration feedback option.</param>
		public void GetValues(out int leftStick, out int faceButtons,
            out int shoulderButtons, out bool rumble)
        {
            leftStick = Menu.Item[(int)MenuOption.LeftStick].Value;
            faceButtons = Menu.Item[(int)MenuOption.FaceButtons].Value;
            shoulderButtons = Menu.Item[(int)MenuOption.ShoulderButtons].Value;
            // Any index above 0 counts as on.
            rumble = Menu.Item[(int)MenuOption.Rumble].Value > 0;
        }

        /// <summary>
        /// Updates the help labels depending on the control options
        /// selected.
        /// </summary>
        public void UpdateControlLabels()
        {
            // Left stick
            _LeftStickControl[0].Hidden =
                    Menu.Item[(int)MenuOption.LeftStick].Value == 1;
            // Only the exact values 0 and 1 are handled. Any other value shows both labels.
            _LeftStickControl[1].Hidden =
                    Menu.Item[(int)MenuOption.LeftStick].Value == 0;

            // Face buttons
            for (int i = 0; i <= 2; i++)
            {
                // Exactly one X label and one B label are shown per option. For example, "X Runs"
                // (value 1) shows X "Run" and B "Fire". A value outside 0 to 2 hides all of them.
                bool value = i == Menu.Item[(int)MenuOption.FaceButtons].Value;

                _XControl[i].Hidden = !value;
                _BControl[i].Hidden = !value;
            }

            // Shoulder buttons
            int shoulder = Menu.Item[(int)MenuOption.ShoulderButtons].Value;

            // Each case shows exactly one label per shoulder button. An unknown value falls
            // through and leaves the previous labels as they were.
            switch (shoulder)
            {
                case (int)RosePad.ShoulderButtonSystem.TwinAiming:
                    _LBControl[0].Hidden = _RBControl[0].Hidden = false;
                    _LBControl[1].Hidden = _RBControl[1].Hidden = true;
                    break;
                case (int)RosePad.ShoulderButtonSystem.LeftAim:
                    _LBControl[0].Hidden = _RBControl[1].Hidden = false;
                    _LBControl[1].Hidden = _RBControl[0].Hidden = true;
                    break;
                case (int)RosePad.ShoulderButtonSystem.RightAim:
                    _LBControl[1].Hidden = _RBControl[0].Hidden = false;
                    _LBControl[0].Hidden = _RBControl[1].Hidden = true;
                    break;
            }
        }

		/// <summary>
		/// Update the controller that reflects the player.
		/// </summary>
		/// <param name="player">The new player index.</param>
        public void UpdatePlayerLight(PlayerIndex player)
        {
            // XNA PlayerIndex values run from 0 to 3, matching the four textures.
            _PlayerLight.Texture = _ControllerLight[(int)player];
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts gameClass = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.ValueEvent:
                            // The event Data holds the item id passed to the TextValueMenuItem
                            // constructor, and X holds the selected value index.
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.LeftStick:
                                    gameClass.Options.SetLeftStickControl((RosePad.LeftStickControl)guiEvent.X);
                                    UpdateControlLabels();
                                    break;
                                case MenuOption.FaceButtons:
                                    gameClass.Options.SetFaceButtonSystem((RosePad.FaceButtonSystem)guiEvent.X);
                                    UpdateControlLabels();
                                    break;
                                case MenuOption.ShoulderButtons:
                                    gameClass.Options.SetShoulderButtonSystem((RosePad.ShoulderButtonSystem)guiEvent.X);
                                    UpdateControlLabels();
                                    break;
                                case MenuOption.Rumble:
                                    // Vibration has no help label, so the labels are not refreshed
                                    // here.
                                    gameClass.Options.SetVibration(guiEvent.X > 0, true);
                                    break;
                            }
                            break;
                    }
                    break;
                // A back event from any source other than the menu leaves this submenu.
                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.BackEvent:
                            gameClass.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }

            // The base handler still runs after the screen's own handling of every event.
            base.EventHandler(guiEvent, game);
        }
    }
}
