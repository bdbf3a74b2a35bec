/* Audio Settings Screen
 */

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// Screen for the sound-effects and music volume menu; it registers itself with the GUI under
    /// its own name before building its panels.
    /// </summary>
    public class AudioSettingsScreen : Screen
    {
        /// <summary>
        /// SFX is 0 and Music is 1, the same order the two items are added to the menu, so
        /// SetValues and GetValues can use Item[0] and Item[1] and EventHandler can cast
        /// guiEvent.Data to this enum.
        /// </summary>
        public enum MenuOption { SFX, Music }

        private Menu Menu;

        public AudioSettingsScreen(string name, CalranixGUI gui) :
            base(name)
        {
            gui.AddScreen(name, this);
            this.Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            this.AddPanel(gui.GetPanel("Title"),
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            Panel options = new Panel("Audio Settings Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
            gui.AddPanel(options);

            // The options panel's bottom edge sits 75 above the title-safe bottom, so its top is
            // Bottom - (350 + 75).
            this.AddPanel(options,
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (options.Area.Height + 75));

            this.AddPanel(gui.GetPanel("Gamertag"),
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // The gamertag panel and the screen-name panel are placed at the same spot, 60 above
            // the title-safe bottom.
            this.AddPanel(gui.GetPanel("ScreenNamePanel"),
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // Menu
            //
            this.Menu = new Menu("Menu", 0, 0, 600, 350, 30, options);
            // The menu lives inside the options panel, so its 0,0 origin is the panel's corner,
            // not the screen's.
            this.Menu.MenuFormat = GuiFormat.Centre;
            this.Menu.ValueWidth = 150;

            // Index 0 is the sound-effects volume and index 1 is the music volume; both range from
            // 0 to 10.
            this.Menu.AddItem(new IntValueMenuItem("Sound Effects Volume", 0, 0, 10, 10));
            this.Menu.AddItem(new IntValueMenuItem("Music Volume", 1, 0, 10, 10));

            Panel p = gui.GetPanel("Controls");
            this.AddPanel(p, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - p.Area.Height);

            // The cursor starts on the menu when this screen opens.
            this.CursorDefault = this.Menu;
        }

        #region GUI Interface
        /// <summary>
        /// Both values are written before ForceRefresh so the menu redraws once with the new
        /// numbers.
        /// </summary>
        public void SetValues(int sfx, int music)
        {
            this.Menu.Item[0].SetValue(sfx);
            this.Menu.Item[1].SetValue(music);
            this.Menu.ForceRefresh();
        }

        public void GetValues(out int sfx, out int music)
        {
            sfx = this.Menu.Item[0].Value;
            music = this.Menu.Item[1].Value;
        }

        #endregion

        /// <summary>
        /// A change on the menu sends the item's new value, carried in guiEvent.X, to the game's
        /// options; a BackScreen event from any other source returns to the parent menu.
        /// </summary>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts rasternauts = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                case "Menu":
                    {
                        switch (guiEvent.EventType)
                        {
                            case EventType.MenuItemChanged:
                                {
                                    // Data values other than 0 or 1 match no case and are ignored.
                                    switch ((MenuOption)guiEvent.Data)
                                    {											
                                        case MenuOption.SFX:
                                            rasternauts.Options.SetSFXVolume(guiEvent.X);
                                            break;

                                        case MenuOption.Music:
                                            rasternauts.Options.SetMusicVolume(guiEvent.X);
                                            break;						
                                    }
                                }
                                break;
                        }
                    }
                    break;

                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.BackScreen:
                            rasternauts.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }
            // The base handler runs for every event, including the ones handled above.
            base.EventHandler(guiEvent, game);
        }
    }
}
