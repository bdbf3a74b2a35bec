/*
 * Holds the texture, tint and hot-spot handle for one mouse pointer style. It draws the texture at
 * the pointer position with the handle as origin, so the handle point sits exactly under the
 * pointer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public class GuiMouseCursorSkin 
	{
		public Texture2D 		Cursor;
		public Color	 		Color = Color.White;
		public Vector2			Handle = Vector2.Zero;

		public GuiMouseCursorSkin(Texture2D texture, Vector2 handle)
		{
			Cursor = texture;
			Handle = handle;
		}

		public GuiMouseCursorSkin(Texture2D texture) : this(texture, Vector2.Zero)
		{
		}

		public void SetCursor(Texture2D texture, Vector2 handle)
		{
			Cursor = texture;
			Handle = handle;
		}

		internal void Render(CalranixGUI gui, Vector2 position)
		{
			if (Cursor != null)
			{
				// The sprite batch is restarted with linear sampling before drawing; this call
				// comes after the point-clamp begin in GuiSkin.RenderMouseCursor.
				gui.BeginSprites(BlendState.AlphaBlend, SamplerState.LinearClamp);
				gui.SpriteBatch.Draw(Cursor, position, null, Color, 0f, Handle, Vector2.One, SpriteEffects.None, 0f);
			}
		}
	}
}
