/*
 * Builds the options menu screen from shared GUI panels and sends its menu events on to other
 * screens and settings. The constructor registers the screen with the GUI before laying out the
 * panels and the menu, whose items carry MenuOption values as their ids. EventHandler casts an
 * event's data back to MenuOption to choose the action. UpdateMenu refreshes the auto-sign-in
 * toggle from the saved settings, and the toggle writes the setting back whenever it changes.
 */
using System;
using Calranix;
using Calranix.GUI;
using Rasternauts.Engine;

namespace Rasternauts
{
    public class OptionsScreen : Screen
    {
        public enum MenuOption
        {
            Help,
            Difficulty,
            ControlSettings,
            AudioSettings,
            VisualSettings,
            AutoSignIn,
            ClearProfile
        };

        public Menu Menu;

        private TextValueMenuItem _AutoSignIn;

        public OptionsScreen(string name, CalranixGUI gui, bool debugMode) : base(name)
        {
            gui.AddScreen(name, this);            
            Initialise(gui, debugMode);
        }

        private void Initialise(CalranixGUI gui, bool debugMode)
        {
            // PANEL
            Panel pn = new Panel("OptionsMenuPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
            gui.AddPanel(pn);
            // Places the 350-high menu panel so that its bottom edge sits 75 above the bottom of
            // the title-safe area.
            AddPanel(pn, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (pn.Area.Height + 75));
                        
            // TITLE
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            // GAMERTAG
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            //SCREEN NAME
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // OPTIONS MENU
            Menu = new Menu("Menu", 0, 0, 550, 350, 30, pn);
            Menu.MenuFormat = GuiFormat.Right;
            Menu.ValueWidth = 150;
            Menu.AddItem(new MenuItem("How To Play", (int)MenuOption.Help));
            Menu.AddItem(new MenuItem("Difficulty", (int)MenuOption.Difficulty));
            Menu.AddItem(new MenuItem("Control Settings", (int)MenuOption.ControlSettings));
            Menu.AddItem(new MenuItem("Audio Settings", (int)MenuOption.AudioSettings));
            Menu.AddItem(new MenuItem("Visual Settings", (int)MenuOption.VisualSettings));
            _AutoSignIn = new TextValueMenuItem("Auto Sign In", (int)MenuOption.AutoSignIn);
            // Value index 0 is No and 1 is Yes; both UpdateMenu and the change handler rely on
            // this order.
            _AutoSignIn.Values.Add("No");
            _AutoSignIn.Values.Add("Yes");
            Menu.AddItem(_AutoSignIn);
            Menu.AddItem(new MenuItem("Clear Profile", (int)MenuOption.ClearProfile));
            Menu.HideItem((int)MenuOption.ClearProfile, true);

            // CONTROLS
            Panel pnl = gui.GetPanel("Controls");
            // Anchors the controls panel flush to the bottom of the safe area by using its own
            // height.
            AddPanel(pnl, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - pnl.Area.Height);

            // CURSOR
            CursorDefault = Menu;
        }

        public void UpdateMenu(bool fromFrontEnd, bool cheatMode)
        {
            // Refresh the auto-sign-in toggle
            bool autoSignIn = GameIni.Settings.ReadBool("profile.autosignin");
            // A stored true selects value 1, Yes; false selects No.
            _AutoSignIn.SetValue(autoSignIn ? 1 : 0);
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            // The game object passed in must be the Rasternauts instance, or the cast throws.
            Rasternauts rose = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
            //========================
            // OPTIONS MENU 
            //========================
            case "Menu":
                switch (guiEvent.EventType)
                {
                case EventType.MenuItemChanged:
                    // Only the auto-sign-in toggle reacts to value changes; the other items ignore
                    // them.
                    switch ((MenuOption)guiEvent.Data)
                    {
                    case MenuOption.AutoSignIn:
                        // X carries the chosen value index, so any index above 0, meaning Yes,
                        // stores true.
                        GameIni.Settings.WriteValue("profile.autosignin", guiEvent.X > 0);
                        break;
                    }
                    break;
                case EventType.MouseSelect:
                case EventType.Select:
                    switch ((MenuOption)guiEvent.Data)
                    {
                    case MenuOption.Help:
                        rose.Options.ShowHelpScreen();
                        break;

                    case MenuOption.Difficulty:
                        rose.Gui.SetScreen(rose.Gui.DifficultySelect);
                        // The difficulty screen is opened, refreshed with the current difficulty,
                        // and told that this visit is not on the start-game path.
                        rose.Gui.DifficultySelect.RefreshDifficulty(rose.Gui.Cursor, (int)RoseDifficulty.Difficulty);
                        rose.Gui.DifficultySelect.SetStartGamePathway(false);
                        break;

                    case MenuOption.ControlSettings:
                        // The start-game flag is cleared before the screen is shown, and the
                        // joypad labels are refreshed afterwards.
                        rose.Gui.ControlSettings.SetStartGamePathway(false);
                        rose.Gui.SetScreen(rose.Gui.ControlSettings);
                        rose.Gui.JoypadSettings.UpdateControlLabels();
                        break;

                    case MenuOption.AudioSettings:
                        rose.Gui.SetScreen(rose.Gui.AudioSettings);
                        break;

                    case MenuOption.VisualSettings:
                        rose.Gui.SetScreen(rose.Gui.VisualSettings);
                        break;

                    case MenuOption.ClearProfile:
                        rose.Options.StartClearProfile();                        
                        break;
                    }
                    break;
                }
                break;

            //========================
            // SCREEN 
            //========================
            default:
                // Back
                if (guiEvent.EventType == EventType.BackScreen)
                    rose.Options.GoBack();
                break;
            }
            
            // Every event, whether handled above or not, is also passed on to the base screen
            // handler.
            base.EventHandler(guiEvent, game);
        }
    }
}
