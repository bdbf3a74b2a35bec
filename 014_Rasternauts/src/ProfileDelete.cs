/*
 * Builds a confirmation screen for deleting a profile. It places a No/Yes menu on its own panel,
 * together with the shared title, gamertag, screen-name and controls panels looked up by name from
 * the GUI. The constructor registers the screen with the GUI before laying it out. EventHandler
 * sends No, and a back event from any other source, to the profile options screen. It hands Yes to
 * the profile select object's delete call, then always passes the event on to the base screen.
 */
using Calranix.GUI;

namespace Rasternauts
{
    public class ProfileDelete : Screen
    {
        public Menu Menu;

        private enum MenuOption
        { 
            No,
            Yes
        }

        public ProfileDelete(string name, CalranixGUI gui) : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            // The main panel is 350 high and the full title-safe width. It is placed at bottom
            // minus (height + 75), so its bottom edge sits 75 above the title-safe bottom.
            Panel mainPanel = new Panel("Profile Delete Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Both, null);
            gui.AddPanel(mainPanel);
            AddPanel(mainPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (mainPanel.Area.Height + 75));

            // These panels are fetched by name, so they must already be registered with the GUI;
            // the gamertag and screen-name panels share one position.
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            Label sure = new Label("", "Are you sure you want to delete this profile?", 0, 250, mainPanel.Area.Width, 30, mainPanel);
            Menu = new Menu("Menu", 0, 0, 400, 350, 30, mainPanel);
            Menu.MenuFormat = GuiFormat.Centre;
            // Item ids are the MenuOption values, which lets EventHandler cast guiEvent.Data back
            // to MenuOption.
            Menu.AddItem(new MenuItem("No", (int)MenuOption.No));
            Menu.AddItem(new MenuItem("Yes", (int)MenuOption.Yes));

            Panel controlsPanel = gui.GetPanel("Controls");
            AddPanel(controlsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsPanel.Area.Height);

            // The cursor starts on the menu when the screen is shown.
            CursorDefault = Menu;
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts rasternauts = (Rasternauts)game;
            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseSelect:
                        case EventType.Select:
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.No:
                                    rasternauts.Gui.SetScreen(rasternauts.Gui.ProfileOptions);
                                    break;
                                case MenuOption.Yes:
                                    rasternauts.ProfileSelect.DeleteProfile();
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (guiEvent.EventType)
                    {
                        // Events from sources other than the menu react only to BackScreen.
                        case EventType.BackScreen:
                            rasternauts.Gui.SetScreen(rasternauts.Gui.ProfileOptions);
                            break;
                    }
                    break;
            }
            base.EventHandler(guiEvent, game);
        }
    }
}
