/*
 * An ordered set of panels, each with a screen offset, making up one GUI screen. Panels are
 * updated and rendered in the order they were added, so later panels draw on top. Hit testing goes
 * in reverse, so the topmost panel wins. EventHandler is an empty hook for subclasses.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Calranix.GUI
{
	public class Screen
    {
		public string			Name;
		public Gadget			CursorDefault;
		List<ScreenPanel>		_Panels = new List<ScreenPanel>();
		public bool				AllowMouse = true;

		public int Panels
		{
			get 
			{ 
				return _Panels.Count; 
			}
		}

		public Screen(string name)
		{
			Name = name;
		}


		public void AddPanel(Panel panel, int x, int y)
		{
			// Duplicates are not checked, so the same panel can be added twice.
			_Panels.Add(new ScreenPanel(panel, x, y));
		}


		public void SetPanelPosition(Panel panel, int x, int y)
		{
			// Only the first entry for the panel is moved; a panel not on the screen is ignored.
			for (int i = 0; i < _Panels.Count; ++i)
			{
				if (_Panels[i].Panel == panel)
				{
					_Panels[i].X = x;
					_Panels[i].Y = y;
					break;
				}
			}
		}

		internal void Update(int time)
		{
			foreach (var panel in _Panels)
			{
				panel.Panel.Update(time);
			}
		}

		internal GadgetSelection GetGadgetAtLocation(int x, int y)
		{
			// Traverse panels in reverse order else item hiding under
			// top item becomes selectable
			int size = _Panels.Count;
			// If no panel returns a gadget, the selection from the first-added panel is what comes
			// back.
			var selection = GadgetSelection.None;
			for (int i = size - 1; i >= 0; --i)
			{
				selection = _Panels[i].GetGadgetAtLocation(x, y);
				if (selection.IsGadget)
				{
					break;
				}
			}
			return selection;
		}

		public virtual void Render(CalranixGUI gui, int x, int y)
		{
			foreach (var panel in _Panels)
			{
				panel.Panel.Render(gui, x + panel.X, y + panel.Y, 1f);
			}
		}

		public virtual void EventHandler(GuiEvent guiEvent, object extra)
		{
		}
    }
}
