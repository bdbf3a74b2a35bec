using Calranix.GUI;

namespace Rasternauts
{
	/// <summary>
	/// The GUI screen for announcing the complete status of the level
	/// </summary>
	public partial class LevelCompleteScreen : Screen
	{
		private Label _LevelComplete;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		/// <param name="gui"></param>
		public LevelCompleteScreen(string name, CalranixGUI gui, bool debugMode) : base(name)
		{
			gui.AddScreen(name, this);
			// This screen ignores the mouse.
			AllowMouse = false;
			Initialise(gui, debugMode);
		}

		/// <summary>
		/// Initialise the complete screen
		/// </summary>
		/// <param name="gui"></param>
		private void Initialise(CalranixGUI gui, bool debugMode)
		{
			int height = 200;
			Panel panel = new Panel("Complete", gui.TitleSafeArea.Width, height, 0, null);
			gui.AddPanel(panel);
			AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top + 120);

			// The label fills the whole 200-high panel and starts hidden until
			// DisplayComplete(true).
			_LevelComplete = new Label("Level Complete", "LEVEL COMPLETE", 0, 0, panel.Area.Width, panel.Area.Height, GuiFormat.Centre, panel);
			_LevelComplete.Hidden = true;

			if (debugMode)
			{
                // The metrics panel only appears in debug mode, right-aligned at the very top of
                // the screen.
                Panel metrics = gui.GetPanel("Metrics");
				AddPanel(metrics, gui.TitleSafeArea.Right - metrics.Area.Width, 0);
			}
		}

		public void DisplayComplete(bool level)
		{
			_LevelComplete.Hidden = !level;
		}

	}
}
