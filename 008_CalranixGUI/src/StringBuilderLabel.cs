/*
 * A gadget that draws a single StringBuilder-backed text line in its area, using its colour scheme
 * and font. Changes to the text or format mark it for refresh. Refresh first runs the base
 * refresh, then resolves the font, then re-lays out the text for the area's size. Render draws at
 * the parent position plus the area offset, faded by both its own and the parent's fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace Calranix.GUI
{
	public class StringBuilderLabel : Gadget
	{
		protected GuiStringBuilderText _Text;
		GuiFormat _TextFormat = GuiFormat.Standard;
		ColorElement _ColorElement = ColorElement.Main;

		/// <summary>
		/// Replacing the builder triggers a re-layout; editing the returned builder in place does
		/// not, so alignment keeps the old measured width.
		/// </summary>
		public StringBuilder Text
		{
			get
			{
				return _Text.Text;
			}
			set
			{
				_Text.Text = value;
				_Refresh = true;
			}
		}

		public GuiFormat TextFormat
		{
			get
			{
				return _TextFormat;
			}
			set
			{
				_TextFormat = value;
				_Refresh = true;
			}
		}

		public ColorElement ColorElement
		{
			get
			{
				return _ColorElement;
			}
			// No refresh is needed, because the colour is looked up on every render.
			set
			{
				_ColorElement = value;
			}
		}
	
		public StringBuilderLabel(string name, string mainText, int x, int y, int width, int height, Gadget parent = null)
			: base(name, parent)
		{
			_Area = new Rectangle(x, y, width, height);
			_Text = new GuiStringBuilderText(mainText);
		}

		public StringBuilderLabel(string name, string text, int x, int y, int width, int height, GuiFormat format, Gadget parent = null) : 
			this(name, text, x, y, width, height, parent)
		{
			_TextFormat = format;
		}

		public StringBuilderLabel(string name, string text, string font, int x, int y, int width, int height, Gadget parent = null) : 
			this(name, text, x, y, width, height, parent)
		{
			_Font = font;
		}

		public StringBuilderLabel(string name, string text, string font, int x, int y, int width, int height, GuiFormat format, Gadget parent = null) :
			this(name, text, x, y, width, height, format, parent)
		{
			_Font = font;
		}


		public override void Render(CalranixGUI gui, int x, int y, float parentFade)
		{
			if (_Hidden == false)
			{
				Refresh(gui, x, y);

				Color color = GetColor(_ColorElement, ColorType.Text);
				color = Color.Multiply(color, parentFade * _FadeValue);
				SpriteFont font = GetFont();

				gui.BeginSprites(BlendState, SamplerState);
				_Text.Render(gui, x + _Area.X, y + _Area.Y, font, color);
			}
			// The base render runs even when the label is hidden.
			base.Render(gui, x, y, parentFade);
		}


		protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false)
		{
			if (_Refresh || force)
			{
				base.Refresh(gui, x, y, force);

				RefreshFont(gui);
				_Text.Refresh(_Area.Width, _Area.Height, _TextFormat, GetFont());
			}
		}
	}
}
