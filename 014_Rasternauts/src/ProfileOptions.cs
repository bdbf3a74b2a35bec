/*
 * Shows the options for a chosen profile as a centred menu of Load, Rename and Delete. Menu
 * selections are turned into calls on the game's profile-select logic or into a screen change.
 * Panels shared through the GUI, such as the title and the controls bar, are placed on this screen
 * alongside its own menu panel.
 */
using Calranix.GUI;

namespace Rasternauts
{
	public class ProfileOptions : Screen
	{
		public Menu Menu;

		public ProfileOptions(string name, CalranixGUI gui) : base(name)
		{
			gui.AddScreen(name, this);

			Initialise(gui);
		}

		/// <summary>
		/// Construct the Profile Options Screen
		/// </summary>
		/// <param name="gui"></param>
		private void Initialise(CalranixGUI gui)
		{	
			Panel menuPanel = new Panel("Profile Options Panel", gui.TitleSafeArea.Width, 350, 0, null);
			gui.AddPanel(menuPanel);
			// Leaves 75 pixels between the 350-high menu panel and the bottom of the safe area.
			AddPanel(menuPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (menuPanel.Area.Height + 75));

			AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

			// This panel and the next one are both placed at the same spot, 60 pixels above the
			// safe-area bottom.
			AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
			AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

			Menu = new Menu("Menu", 0, 0, 400, 350, 30, menuPanel);
			Menu.MenuFormat = GuiFormat.Centre;

			// Each item's id is the int value of its MenuOption, which EventHandler casts back
			// from guiEvent.Data, so the enum and these items must stay in step.
			Menu.AddItem(new MenuItem("Load", (int)MenuOption.Load));
			Menu.AddItem(new MenuItem("Rename", (int)MenuOption.Rename));
			Menu.AddItem(new MenuItem("Delete", (int)MenuOption.Delete));

			Panel panel = gui.GetPanel("Controls");
			AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - panel.Area.Height);

			CursorDefault = Menu;
		}

		enum MenuOption
		{
			Load,
			Rename,
			Delete
		}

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
							switch ((MenuOption)guiEvent.Data)
							{
								case MenuOption.Load: rasternauts.ProfileSelect.SetProfile(); break;
								case MenuOption.Rename: rasternauts.ProfileSelect.EnterProfileName(false); break;
								case MenuOption.Delete: rasternauts.Gui.SetScreen(rasternauts.Gui.ProfileDelete); break;
							}
							break;
					}
					break;

				default:
					// Any source other than the menu that raises BackScreen returns to the profile
					// select screen.
					if (guiEvent.EventType == EventType.BackScreen)
					{
						rasternauts.Gui.SetScreen(rasternauts.Gui.ProfileSelect);
					}
					break;
			}
			// The base handler runs after every event, whether or not it was handled above.
			base.EventHandler(guiEvent, game);
		}
	}
}
