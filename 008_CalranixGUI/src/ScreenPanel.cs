/*
 * Holds a panel's offset on a screen and converts screen coordinates to panel-local ones before
 * hit testing. Example: offset (100,50) and point (130,70) test at (30,20).
 */
namespace Calranix.GUI
{
	class ScreenPanel
	{
		internal Panel 		Panel;
		internal int		X;
		internal int 		Y;

		public ScreenPanel(Panel panel, int x, int y)
		{
			Panel = panel;
			X = x;
			Y = y;
		}

		public GadgetSelection GetGadgetAtLocation(int x, int y)
		{
			x -= X;
			y -= Y;
			return Panel.GetGadgetAtLocation(x, y);
		}
	}
}
