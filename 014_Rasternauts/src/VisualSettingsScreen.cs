using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// The visual settings screen (for graphical features of the game)
    /// </summary>
    public class VisualSettingsScreen : Screen
    {
        //Enums
        public enum MenuOption
        {
            /// <summary>
            /// Menu.Item is indexed by these values in SetValues and GetValues, so the enum order
            /// must match the order the items are added below.
            /// </summary>
            Resolution,
            HudPosition,
            SpeechSpeed,
            Quality,
            LevelLighting,
            BackgroundDetail,
            Metrics
        }

        //Fragments
        private Menu Menu;

        /// <summary>
        /// Create a new visual settings screen
        /// </summary>
        /// <param name="name">Screen identifier</param>
        public VisualSettingsScreen(string name, CalranixGUI gui, bool debugMode) : base(name)
        {
            //Register screen with GUI
            gui.AddScreen(name, this);

            //Initialise screen
            Initialise(gui, debugMode);
        }

        /// <summary>
        /// Initialise the screen
        /// </summary>
        private void Initialise(CalranixGUI gui, bool debugMode)
        {
            //Menu
            Panel panelMenu = new Panel("Visual Settings Panel", gui.TitleSafeArea.Width, 350);
            gui.AddPanel(panelMenu);
            AddPanel(panelMenu, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panelMenu.Area.Height + 75));
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            Menu = new Menu("Menu", 0, 0, 700, 350, 30, panelMenu);
            Menu.MenuFormat = GuiFormat.HCenter | GuiFormat.VCenter;
            // 250 of the 700-wide menu is given to the value column.
            Menu.ValueWidth = 250;
            Menu.AddItem(new MenuItem("Display Resolution", (int)MenuOption.Resolution));
            Menu.AddItem(new MenuItem("Adjust Hud Position", (int)MenuOption.HudPosition));
            TextValueMenuItem menuSpeechSpeed = new TextValueMenuItem("Speech Speed", (int)MenuOption.SpeechSpeed);
            menuSpeechSpeed.Values.Add("Slow");
            menuSpeechSpeed.Values.Add("Quick");
            // Quick is the default until SetValues supplies the real speed.
            menuSpeechSpeed.SetValue(1);
            Menu.AddItem(menuSpeechSpeed);
            TextValueMenuItem menuQuality = new TextValueMenuItem("Graphics Quality", (int)MenuOption.Quality);
            menuQuality.Values.Add("Low");
            menuQuality.Values.Add("High");
            // The stored flag is inverted: lowquality true selects index 0, "Low".
            menuQuality.SetValue(GameIni.Settings.ReadBool("display.lowquality") ? 0 : 1);
            Menu.AddItem(menuQuality);
            TextValueMenuItem menuLight = new TextValueMenuItem("Lighting Quality", (int)MenuOption.LevelLighting);
            menuLight.Values.Add("Low");
            menuLight.Values.Add("High");
            bool value = GameIni.Settings.ReadBool("display.maxlighting");
            // The maxlighting flag maps true to index 1, "High".
            menuLight.SetValue(value ? 1 : 0);
            Menu.AddItem(menuLight);
            TextValueMenuItem menuBackground = new TextValueMenuItem("Background Detail", (int)MenuOption.BackgroundDetail);
            menuBackground.Values.Add("Lowest");
            menuBackground.Values.Add("Low");
            menuBackground.Values.Add("Medium");
            // Index 0 is Lowest and 3 is High; the stored detail level runs the other way, so it
            // is converted with 3 - value.
            menuBackground.Values.Add("High");
            Menu.AddItem(menuBackground);
            // Background detail and graphics quality are hidden but still added, keeping every
            // later item at its enum index.
            Menu.HideItem((int)MenuOption.BackgroundDetail, true);
            Menu.HideItem((int)MenuOption.Quality, true);
            TextValueMenuItem menuMetrics = new TextValueMenuItem("Metrics", (int)MenuOption.Metrics);
            menuMetrics.Values.Add("Off");
            menuMetrics.Values.Add("On");
            menuMetrics.SetValue(0);
            Menu.AddItem(menuMetrics);
            // Metrics only shows in debug mode and always starts Off.
            Menu.HideItem((int)MenuOption.Metrics, !debugMode);

            //Footer controls
            Panel panelControls = gui.GetPanel("Controls");
            AddPanel(panelControls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - panelControls.Area.Height);

            //Set menu as default
            CursorDefault = Menu;
        }

        /// <summary>
        /// Update the visual settings screen with the visual settings
        /// </summary>
        /// <param name="speech">Speech speed</param>
        /// <param name="backgroundDetail">Background detail level</param>
        public void SetValues(int speech, int backgroundDetail)
        {
            Menu.Item[(int)MenuOption.SpeechSpeed].SetValue(speech);
            // A stored detail of 0 selects High (index 3), and 3 selects Lowest (index 0). The
            // value must be in 0 to 3 to land on an item.
            Menu.Item[(int)MenuOption.BackgroundDetail].SetValue(3 - backgroundDetail);
            // The values change without any user input, so the menu is refreshed to show them.
            Menu.ForceRefresh();
        }

        /// <summary>
        /// Get the visual settings values
        /// </summary>
        /// <param name="lighting">Lighting effects</param>
        public void GetValues(out int lighting, out int speech, out int backgroundDetail)
        {
            // The lighting value is the item index: 0 for Low, 1 for High.
            lighting = Menu.Item[(int)MenuOption.LevelLighting].Value;
            speech = Menu.Item[(int)MenuOption.SpeechSpeed].Value;
            // This applies the same 3 - index inversion as SetValues, so a round trip gives back
            // the same detail level.
            backgroundDetail = 3 - Menu.Item[(int)MenuOption.BackgroundDetail].Value;
        }

        /// <summary>
        /// Handle gui events
        /// </summary>
        /// <param name="guiEvent">GUI event</param>
        /// <param name="game">Game</param>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts currentGame = (Rasternauts)game;

            //Check source
            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.Activate:
                        case EventType.MenuSelect:
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.HudPosition:
                                    currentGame.Options.ShowHudPositionScreen();
                                    break;

                                case MenuOption.Resolution:
                                    currentGame.Options.ShowResolutionScreen();
                                    break;
                            }
                            break;

                        case EventType.ValueChanged:
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.SpeechSpeed:
                                    // X carries the new item index; any index above 0 means Quick.
                                    currentGame.Options.SetSpeechSpeed(guiEvent.X > 0);
                                    break;

                                case MenuOption.BackgroundDetail:
                                    // The index is converted back to a detail level, so index 3
                                    // (High) sends 0.
                                    currentGame.Options.SetBackgroundDetail(3 - guiEvent.X);
                                    break;

                                case MenuOption.Quality:
                                    // Index 0 is "Low", so this passes true when low quality is
                                    // selected.
                                    currentGame.Options.SetGraphicsQuality(guiEvent.X == 0);
                                    break;

                                case MenuOption.LevelLighting:
                                    currentGame.Options.SetLightingQuality(guiEvent.X > 0);
                                    break;

                                case MenuOption.Metrics:
                                    // Only index 1 ("On") turns the metrics display on.
                                    currentGame.SetMetricsDisplay(guiEvent.X == 1);
                                    break;
                            }
                            break;
                    }
                    break;

                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.Cancel:
                            // Cancel from any source other than the menu returns to the parent
                            // options menu.
                            currentGame.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }

            base.EventHandler(guiEvent, game);
        }
    }
}
