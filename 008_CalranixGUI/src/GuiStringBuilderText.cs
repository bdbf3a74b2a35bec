/*
 * Lays out a single line of StringBuilder text inside a width-by-height box and draws it at that
 * cached offset. UpdatePosition works out the offset from the format flags and font metrics.
 * Render only adds the caller's position, so the layout stays as it was until Refresh is called
 * again.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Calranix.GUI
{
	public class GuiStringBuilderText
	{
		public StringBuilder 	Text;
		Vector2   				_Position;

		public GuiStringBuilderText(string text)
		{
			Text = new StringBuilder(text);
		}

		public GuiStringBuilderText(StringBuilder text)
		{
			// The caller's builder is shared, not copied, so later edits show up in the next
			// render. Alignment, though, still uses the width measured at the last refresh.
			Text = text;
		}


		public void Render(CalranixGUI gui, int x, int y, SpriteFont font, Color color)
		{
			Vector2 offset = new Vector2(x, y);
			gui.SpriteBatch.DrawString(font, Text, _Position + offset, color);
		}


		public void Refresh(int width, int height, GuiFormat format, SpriteFont font)
		{
			UpdatePosition(width, height, format, font);
		}


		/// <summary>
		/// Example, centred: width 200, text 60 wide gives X = 100 - 30 = 70. Height 40 with
		/// LineSpacing 20 gives Y = 20 - 10 = 10. Bottom puts the line's top at height minus one
		/// line spacing. Both values are rounded to whole pixels. The halves of width and height
		/// use integer division, so 101 becomes 50.
		/// </summary>
		public void UpdatePosition(int width, int height, GuiFormat format, SpriteFont font)
		{
			_Position = new Vector2();

			float y = font.LineSpacing;
			float xLocation = width / 2;

			float yLocation;
			if ((format & GuiFormat.Top) != 0)
			{
				yLocation = 0;
			}
			else if ((format & GuiFormat.Bottom) != 0)
			{
				yLocation = height - y;
			}
			else
			{
				yLocation = height / 2 - y / 2;
			}
			int lines = 0;
			_Position.Y = yLocation + (font.LineSpacing * lines);

			if ((format & GuiFormat.Left) != 0)
			{
				_Position.X = 0;
			}
			else if ((format & GuiFormat.Right) != 0)
			{
				_Position.X = width - font.MeasureString(Text).X;
			}
			else
			{
				_Position.X = xLocation - font.MeasureString(Text).X / 2f;
			}

			_Position.X = (float)Math.Round(_Position.X);
			_Position.Y = (float)Math.Round(_Position.Y);			
		}

		/// <summary>
		/// The height is always one line spacing, because the layout treats the text as a single
		/// line.
		/// </summary>
		public Vector2 GetDimensions(SpriteFont font)
		{
			// returns the dimensions of the text in this display area (dependent on font)
			var area = Vector2.Zero;
			area.X = font.MeasureString(Text).X;
			area.Y = font.LineSpacing;
			return area;
		}
	}
}
