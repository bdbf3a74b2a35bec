using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	/// <summary>
	/// One line of a Menu: a caption and an ID that is posted as the event data when it is chosen.
	/// </summary>
	public class MenuItem
	{
		protected GuiText	_Text;
		public int			ID;
		public bool			Hidden = false;

		/// <summary>
		/// Cursors (CursorIndex flags) on this item, and whether the mouse is over it.
		/// </summary>
		CursorIndex			_CursorsOn = CursorIndex.None;
		bool				_MouseOver = false;

		public bool IsHidden
		{
			get
			{
				return Hidden;
			}
		}

		public virtual int Value
		{
			get
			{
				return 0;
			}
		}

		public virtual bool HasValue
		{
			get
			{
				return false;
			}
		}

		public MenuItem(string text, int id)
		{
			_Text = new GuiText(text);
			ID = id;
		}

		/// <summary>
		/// A plain item holds no value.
		/// </summary>
		public virtual void SetValue(int value)
		{
		}

		internal void SetCursor(GuiCursor cursor)
		{
			_CursorsOn |= cursor.CursorIndex;
		}

		internal void UnsetCursor(GuiCursor cursor)
		{
			_CursorsOn &= ~cursor.CursorIndex;
		}

		internal void SetMouse()
		{
			_MouseOver = true;
		}

		internal void UnsetMouse()
		{
			_MouseOver = false;
		}

		/// <summary>
		/// Returns true when the item's value changed; a plain item has none to change.
		/// </summary>
		internal virtual bool UpdateCursorNav(CalranixGUI gui, GuiCursor cursor, Gadget gadget)
		{
			return false;
		}

		/// <summary>
		/// A click on the item posts MouseSelect with the item's ID as data and its index as y.
		/// Returns true when the item's value changed.
		/// </summary>
		internal virtual bool UpdateMouseSelect(CalranixGUI gui, GadgetSelection selection)
		{
			gui.PostEvent(EventType.MouseSelect, selection.Gadget, ID, 0, selection.Index);
			return false;
		}

		internal virtual void Render(CalranixGUI gui, Menu menu, Rectangle itemArea, SpriteFont font, GuiColorScheme scheme, float fadeValue)
		{
			_Text.Render(gui, itemArea.X, itemArea.Y, font, GetRenderColor(gui, menu, scheme, fadeValue));
		}

		internal virtual void Refresh(Menu menu, SpriteFont font)
		{
			_Text.Refresh(menu.ItemWidth, menu.ItemHeight, menu.ItemFormat, font);
		}

		/// <summary>
		/// Extra selection data for a click at x within the item; none for a plain item.
		/// </summary>
		internal virtual int GetSelectionDataAtLocation(Menu menu, int x)
		{
			return 0;
		}

		/// <summary>
		/// An item under a cursor pulses towards the Selected colour, one under the mouse towards
		/// Highlighted; otherwise it takes the Item text colour. The result is faded.
		/// </summary>
		protected Color GetRenderColor(CalranixGUI gui, Menu menu, GuiColorScheme scheme, float fade)
		{
			Color color;

			if (_CursorsOn != CursorIndex.None)
				color = menu.GetFadeColour(scheme, ColorElement.Item, ColorElement.Selected);
			else if (_MouseOver)
				color = menu.GetFadeColour(scheme, ColorElement.Item, ColorElement.Highlighted);
			else
				color = scheme.GetColor(ColorElement.Item, ColorType.Text);

			return Color.Multiply(color, fade);
		}
	}
}
