/*
 * Describes how one selection cursor image is drawn relative to a gadget's cursor area. Format
 * flags pick the anchor on each axis, fixed offsets are added, and Handle is used as the texture
 * origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public class GuiCursorSkin
	{
		public Texture2D 		Cursor;
		public Color 			Color = Color.White;
		public Vector2			Handle = Vector2.Zero;
		public GuiFormat		CursorFormat = GuiFormat.Centre;
		public int				CursorOffsetX = 0;
		public int				CursorOffsetY = 0;

		public GuiCursorSkin()
		{
		}


		public void SetCursor(Texture2D texture, Vector2 handle)
		{
			Cursor = texture;
			Handle = handle;
		}

		public void SetCursorOffset(GuiFormat format, int x, int y)
		{
			CursorFormat = format;
			CursorOffsetX = x;
			CursorOffsetY = y;
		}

		/// <summary>
		/// Left is tested before Right and Top before Bottom, so if both flags are set the first
		/// one wins. With neither flag set, the axis is centred. Example: area X=100, Width=50,
		/// Right, offset -4 gives x=146. Nothing is drawn without a texture, and the sprite batch
		/// is not begun here.
		/// </summary>
		internal void Render(CalranixGUI gui, Rectangle displayArea)
		{
			if (Cursor != null)
			{
				int x;
				int y;

				if ((CursorFormat & GuiFormat.Left) == GuiFormat.Left)
				{
					x = displayArea.X + CursorOffsetX;
				}
				else if ((CursorFormat & GuiFormat.Right) == GuiFormat.Right)
				{
					x = displayArea.X + displayArea.Width + CursorOffsetX;
				}
				else
				{
					x = displayArea.X + displayArea.Width / 2 + CursorOffsetX;
				}
				if ((CursorFormat & GuiFormat.Top) == GuiFormat.Top)
				{
					y = displayArea.Y + CursorOffsetY;
				}
				else if ((CursorFormat & GuiFormat.Bottom) == GuiFormat.Bottom)
				{ 
					y = displayArea.Y + displayArea.Height + CursorOffsetY;
				}
				else
				{
					y = displayArea.Y + displayArea.Height / 2 + CursorOffsetY;
				}
				gui.SpriteBatch.Draw(Cursor, new Vector2(x, y), null, Color, 0f, Handle, Vector2.One, SpriteEffects.None, 0f);
			}
		}
	}
}
