/*
 * Keeps the named images, fonts and colour schemes, the cursor skins and the mouse pointer skins
 * that gadgets draw with, along with the shared skin graphic. Adding under an existing name
 * replaces the old entry. Font and colour scheme lookups fall back to the "Default" entry. A
 * "Default" colour scheme is registered in the constructor, but no default font is, so GetFont can
 * return null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public class GuiSkin
	{
		const string Default = "Default";

		Dictionary<string, Texture2D>		 _Images = new Dictionary<string, Texture2D>();
		Dictionary<string, SpriteFont>		 _Fonts = new Dictionary<string, SpriteFont>();
		Dictionary<string, GuiColorScheme>	 _Colours = new Dictionary<string, GuiColorScheme>();

		/// <summary>
		/// Indexed by cursor number, so the first skin added is drawn for the first cursor, and so
		/// on.
		/// </summary>
		List<GuiCursorSkin>					 _Cursors = new List<GuiCursorSkin>();
		/// <summary>
		/// One slot per mouse cursor style value from 0 to 2.
		/// </summary>
		GuiMouseCursorSkin[]				 _MouseCursors = new GuiMouseCursorSkin[3];

		public GuiSkinGraphic			Graphics;

		public int Images
		{
			get
			{ 
				return _Images.Count; 
			}
		}

		public int Fonts
		{
			get
			{
				return _Fonts.Count;
			}
		}

		public int Colours
		{
			get
			{
				return _Colours.Count;
			}
		}

		public int Cursors
		{
			get
			{
				return _Cursors.Count;
			}
		}

		public GuiSkin(Texture2D skinTexture, int top, int bottom, int left, int right)
		{
			Graphics = new GuiSkinGraphic(skinTexture, top, bottom, left, right);
			AddColorScheme(Default, new GuiColorScheme());
		}


		public void AddImage(string name, Texture2D image)
		{
			_Images.Remove(name);
			_Images.Add(name, image);
		}


		public Texture2D GetImage(string name)
		{
			// Unlike fonts and colour schemes, there is no default here; an unknown name throws
			// KeyNotFoundException.
			return _Images[name];
		}


		public void AddColorScheme(string name, GuiColorScheme scheme)
		{
			_Colours.Remove(name);
			_Colours.Add(name, scheme);
		}


		public GuiColorScheme GetColorScheme(string name)
		{
			if (name == null)
				name = Default;

			GuiColorScheme scheme;
			_Colours.TryGetValue(name, out scheme);
			// The fallback recurses at most once. If "Default" is missing too, the result is null.
			if (scheme == null && name != Default)
				scheme = GetColorScheme(Default);

			return scheme;
		}


		public void AddFont(string name, SpriteFont font)
		{
			_Fonts.Remove(name);
			_Fonts.Add(name, font);
		}


		public SpriteFont GetFont(string name)
		{
			if (name == null)
				name = Default;

			SpriteFont font;
			_Fonts.TryGetValue(name, out font);
			if (font == null && name != Default)
				font = GetFont(Default);

			return font;
		}


		public void AddCursorSkin(GuiCursorSkin cursorSkin)
		{
			_Cursors.Add(cursorSkin);
		}


		public void SetMouseCursorSkin(MouseCursorStyle style, GuiMouseCursorSkin skin)
		{
			int index = (int)style;
			// Styles outside the three slots are ignored silently.
			if (index >= 0 && index < _MouseCursors.Length)
			{
				_MouseCursors[index] = skin;
			}
		}

	
		internal void RenderCursor(CalranixGUI gui, int cursorID, Rectangle displayArea)
		{
			// Cursor numbers without a registered skin draw nothing.
			if (cursorID < Cursors && _Cursors[cursorID] != null)
				_Cursors[cursorID].Render(gui, displayArea);
		}


		internal void RenderMouseCursor(CalranixGUI gui, MouseCursorStyle cursor, Vector2 position)
		{
			gui.BeginSprites(BlendState.AlphaBlend, SamplerState.PointClamp);

			int index = (int)cursor;
			// An unset or out-of-range style falls back to slot 0; if slot 0 is empty too, no
			// pointer is drawn.
			if (index < 0 || index >= _MouseCursors.Length || _MouseCursors[index] == null)
			{
				index = 0;
			}
			if (_MouseCursors[index] != null)
			{
				_MouseCursors[index].Render(gui, position);
			}
		}
	}
}
