/*
 * A gadget that draws a skinned, tinted rectangle and renders its children inside it. The
 * background colour comes from the Main background of the colour scheme and is faded by both its
 * own and the parent's fade. A centred panel places itself in the middle of the GUI during Refresh
 * and ignores the parent offset when drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public class Panel : Gadget
    {
		public GuiSkinDisplay	SkinDisplay;
		bool					_Centred = false;
		public bool				UseTitleSafeArea = false;

		public bool Centred
		{
			get
			{
				return _Centred;
			}
			set
			{
				_Centred = value;
				_Refresh = true;
			}
		}

		public Panel(string name, int width, int height, GuiSkinDisplay display, Gadget parent = null)
			: base(name, parent)
		{
			_Area = new Rectangle(0, 0, width, height);
			SkinDisplay = display;
			// Only a top-level panel with no parent uses the title-safe area by default.
			UseTitleSafeArea = parent == null;
		}


		public Panel(string name, int width, int height, GuiSkinDisplay display, bool centred, Gadget parent = null)
			: this(name, width, height, display, parent)
		{
			_Centred = centred;
		}


		public Panel(string name, int x, int y, int width, int height, GuiSkinDisplay display, Gadget parent = null)
			: base(name, parent)
		{
			_Area = new Rectangle(x, y, width, height);
			SkinDisplay = display;
			UseTitleSafeArea = parent == null;
		}


		public void SetDimensions(int width, int height)
		{
			_Area.Width = width;
			_Area.Height = height;
			_Refresh = true;
		}


		public override void Render(CalranixGUI gui, int x, int y, float parentFade)
		{
			if (!_Hidden)
			{
				Refresh(gui, x, y);

				Color bgColour = ((GuiColorScheme)_ColorScheme).GetColor(ColorElement.Main, ColorType.Background);
				bgColour = Color.Multiply(bgColour, _FadeValue * parentFade);
				var area = _Area;
				// A centred position is already absolute from Refresh, so only uncentred panels
				// add the parent offset.
				if (!_Centred)
				{
					area.X = area.X + x;
					area.Y = area.Y + y;
				}
				gui.BeginSprites(BlendState, SamplerState);
				gui.Skin.Graphics.Render(gui, area, bgColour, SkinDisplay);

				// Children are positioned relative to the panel's final drawn area.
				RenderChildren(gui, area.X, area.Y, parentFade);
				base.Render(gui, x, y, parentFade);
			}
		}


		protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false)
		{
			if (_Refresh || force)
			{
				if (_Centred)
				{
					// Example: a 1280x720 GUI and a 400x300 panel give a location of (440, 210).
					int xx = (int)(gui.Width / 2f) - _Area.Width / 2;
					int yy = (int)(gui.Height / 2f) - _Area.Height / 2;
					_Area.Location = new Point(xx, yy);
				}

				base.Refresh(gui, x, y, force);
			}
		}		
	}
}
