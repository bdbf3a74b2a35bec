/*
 * Draws one string inside a gadget's area and lays it out again only when the text or format has
 * changed, or when forced. The Text and TextFormat setters mark _Refresh. Render first calls
 * Refresh, which lays the text out to the area's width and height, then draws it with a faded text
 * colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	/// <summary>
	/// Label showing a string, laid out by GuiText within its area; Label&lt;T&gt; and Label&lt;T,U&gt;
	/// build the string from values.
	/// </summary>
	public class Label : Gadget
	{
		protected GuiText _Text;
		GuiFormat _TextFormat = GuiFormat.Standard;
		ColorElement _ColorElement = ColorElement.Main;

		public string Text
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

		/// <summary>
		/// Changing the colour element does not set _Refresh, because the colour is looked up on
		/// every Render and is not part of the layout.
		/// </summary>
		public ColorElement ColorElement
		{
			get
			{
				return _ColorElement;
			}
			set
			{
				_ColorElement = value;
			}
		}

		public Label(string name, string text, int x, int y, int width, int height, Gadget parent = null)
			: base(name, parent)
		{
			_Area = new Rectangle(x, y, width, height);
			_Text = new GuiText(text);
		}

		public Label(string name, string text, int x, int y, int width, int height, GuiFormat format, Gadget parent = null) :
			this(name, text, x, y, width, height, parent)
		{
			_TextFormat = format;
		}

		/// <summary>
		/// The font overloads chain to the matching constructor without a font and only then set
		/// _Font.
		/// </summary>
		public Label(string name, string text, string font, int x, int y, int width, int height, Gadget parent = null) :
			this(name, text, x, y, width, height, parent)
		{
			_Font = font;
		}

		public Label(string name, string text, string font, int x, int y, int width, int height, GuiFormat format, Gadget parent = null) :
			this(name, text, x, y, width, height, format, parent)
		{
			_Font = font;
		}


		public override void Render(CalranixGUI gui, int x, int y, float parentFade)
		{
			if (_Hidden == false)
			{
				Refresh(gui, x, y);

				// The text colour is scaled by both the parent's fade and the label's own, so 0.5
				// and 0.5 give a quarter-strength colour.
				Color color = Color.Multiply(GetColor(_ColorElement, ColorType.Text), parentFade * _FadeValue);

				gui.BeginSprites(BlendState, SamplerState);
				_Text.Render(gui, x + _Area.X, y + _Area.Y, GetFont(), color);
			}
			// base.Render runs even when the label is hidden.
			base.Render(gui, x, y, parentFade);
		}


		protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false)
		{
			if (_Refresh || force)
			{
				base.Refresh(gui, x, y, force);

				// The font is refreshed before the text layout because the layout is measured with
				// GetFont().
				RefreshFont(gui);
				_Text.Refresh(_Area.Width, _Area.Height, _TextFormat, GetFont());
			}
		}
	}
}
