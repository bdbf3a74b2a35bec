/*
 * Base for menu items with a clamped integer value shown as "< value >". The value is changed by
 * left or right cursor input or by clicking the arrows. Any change posts MenuItemChanged with the
 * item ID and the new value. GetSelectionDataAtLocation turns a click position into -1, 0 or +1.
 * UpdateMouseSelect applies that as a step, and an arrow is drawn and clickable only while the
 * value can move that way.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public abstract class ValueMenuItem : MenuItem
	{
		protected int _Value = 0;
		protected GuiText _DecValue;
		protected GuiText _IncValue;
		protected GuiText _ValueText;
		public string Name;

		public override int Value
		{
			get
			{
				return _Value;
			}
		}

		public abstract int MinValue
		{
			get;
			set;
		}

		public abstract int MaxValue
		{
			get;
			set;
		}

		public override bool HasValue
		{
			get
			{
				return true;
			}
		}

		public ValueMenuItem(string name, int id) : base(name, id)
		{
			Name = name;
			_DecValue = new GuiText("<");
			_IncValue = new GuiText(">");
			_ValueText = new GuiText("");
		}

		/// <summary>
		/// Example: Min 0, Max 4 and a value of 7 give 4. If Min is greater than Max, Min wins.
		/// </summary>
		public override void SetValue(int value)
		{
			_Value = Math.Max(MinValue, Math.Min(MaxValue, value));
		}

		internal override bool UpdateCursorNav(CalranixGUI gui, GuiCursor cursor, Gadget gadget)
		{
			var startValue = _Value;

			// Left is tested first, so Left and Right together step down.
			if ((cursor.Direction & CursorDirection.Left) != 0)
			{
				SetValue(_Value - 1);
			}
			else if ((cursor.Direction & CursorDirection.Right) != 0)
			{
				SetValue(_Value + 1);
			}

			var updated = false;
			if (startValue != _Value)
			{
				updated = true;
				gui.PostEvent(EventType.MenuItemChanged, gadget, ID, _Value, 0);
			}

			return updated;
		}

		internal override bool UpdateMouseSelect(CalranixGUI gui, GadgetSelection selection)
		{
			// Data 0 means the click landed outside the arrows, so the base handles it and false
			// is returned.
			if (selection.Data == 0)
			{
				base.UpdateMouseSelect(gui, selection);
			}
			else
			{
				var startValue = _Value;
				SetValue(_Value + selection.Data);
				if (startValue != _Value)
				{
					gui.PostEvent(EventType.MenuItemChanged, selection.Gadget, ID, _Value, 0);
					return true;
				}
			}

			return false;
		}

		internal override void Render(CalranixGUI gui, Menu menu, Microsoft.Xna.Framework.Rectangle itemArea, SpriteFont font, GuiColorScheme scheme, float fadeValue)
		{
			var color = GetRenderColor(gui, menu, scheme, fadeValue);

			_Text.Render(gui, itemArea.X, itemArea.Y, font, color);

			// The value column starts ValueWidth from the right edge; "<" shares its start, and
			// ">" sits ButtonWidth from the right edge.
			int xValue = itemArea.X + (menu.ItemWidth - menu.ValueWidth);
			_ValueText.Render(gui, xValue, itemArea.Y, font, color);

			if (_Value > MinValue)
			{
				_DecValue.Render(gui, xValue, itemArea.Y, font,color);
			}
			if (_Value < MaxValue)
			{
				_IncValue.Render(gui, itemArea.X + (menu.ItemWidth - menu.ButtonWidth), itemArea.Y, font, color);
			}
		}

		internal override void Refresh(Menu menu, SpriteFont font)
		{
			int height = menu.ItemHeight;
			int valueWidth = menu.ButtonWidth;

			var itemFormat = menu.ItemFormat;
			_Text.Refresh(menu.ValueNameWidth, height, itemFormat, font);
			// The name keeps the menu's horizontal alignment, but the arrows and value are centred
			// horizontally in their own boxes.
			itemFormat &= ~(GuiFormat.Left | GuiFormat.Right);

			_IncValue.Refresh(valueWidth, height, itemFormat, font);
			_DecValue.Refresh(valueWidth, height, itemFormat, font);
			_ValueText.Refresh(menu.ValueWidth, height, itemFormat, font);
		}

		/// <summary>
		/// x is relative to the item. Example: ItemWidth 300, ValueWidth 100, ButtonWidth 20 gives
		/// a decrease zone of 200 to 220 and an increase zone of 280 to 300. Increase is checked
		/// last, so it wins where the zones overlap.
		/// </summary>
		internal override int GetSelectionDataAtLocation(Menu menu, int x)
		{
			int data = 0;
			if (_Value > MinValue)
			{
				var start = menu.ItemWidth - menu.ValueWidth;
				if (x >= start && x <= (start + menu.ButtonWidth))
				{
					data = -1;
				}
			}
			if (_Value < MaxValue)
			{
				var start = menu.ItemWidth - menu.ButtonWidth;
				if (x >= start && x <= menu.ItemWidth)
				{
					data = 1;
				}
			}
			return data;
		}
	}
}
