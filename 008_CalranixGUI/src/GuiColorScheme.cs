/*
 * Stores a background and a text colour for each colour element and resolves unset ones by falling
 * back through related elements. Slots start as Transparent, which means unset, so a colour set to
 * Transparent is read back as unset. Main is filled with white background and black text at
 * construction, so lookups that reach Main normally end there. GetColor recurses until it finds a
 * set slot or reaches Main.
 */
using Microsoft.Xna.Framework;

namespace Calranix.GUI
{
	public class GuiColorScheme
	{
		const int		Elements = 6;
		Color[][]		_Colors;

		public GuiColorScheme()
		{
			// One row per element index and one slot per ColorType, with the cast enum values used
			// directly as indexes.
			_Colors = new Color[Elements][];	
			for (var i = 0; i < Elements; ++i)
			{
				_Colors[i] = new Color[2] { Color.Transparent, Color.Transparent };
			}

			SetElement(ColorElement.Main, ColorType.Background, Color.White);
			SetElement(ColorElement.Main, ColorType.Text, Color.Black);
		}

		public void SetElement(ColorElement element, ColorType type, Color color)
		{
			_Colors[(int)element][(int)type] = color;
		}

		public void SetElement(ColorElement element, Color backgroundColor, Color textColor)
		{
			SetElement(element, ColorType.Background, backgroundColor);
			SetElement(element, ColorType.Text, textColor);
		}

		public void ClearElement(ColorElement element, ColorType type)
		{
			_Colors[(int)element][(int)type] = Color.Transparent;
		}


		public void ClearElement(ColorElement element)
		{
			ClearElement(element, ColorType.Background);
			ClearElement(element, ColorType.Text);
		}

		/// <summary>
		/// Unset Cursor colours come from Main with background and text swapped. Unset Highlighted
		/// and Selected colours come from Item, also swapped. Other elements use the same type on
		/// Main. Main itself defaults to white or black. Example: an unset Selected background
		/// reads Item text; if that is unset too, it reads Main text, which is black by default.
		/// </summary>
		public Color GetColor(ColorElement element, ColorType type)
		{
			Color color = Color.White;
			if (_Colors[(int)element][(int)type] != Color.Transparent)
			{
				color = _Colors[(int)element][(int)type];
			}
			else if (element != ColorElement.Main)
			{
				bool primary = false;
				switch (element)
				{
					case ColorElement.Cursor:
						element = ColorElement.Main;
						primary = true;
						break;

					case ColorElement.Highlighted:
					case ColorElement.Selected:
						element = ColorElement.Item;
						primary = true;
						break;

					default:
						element = ColorElement.Main;
						break;
				}
				if (primary)
				{
					if (type == ColorType.Background)
					{
						type = ColorType.Text;
					}
					else
					{
						type = ColorType.Background;
					}
				}
				color = GetColor(element, type);
			}
			else
			{
				if (type == ColorType.Background)
				{
					color = Color.White;
				}
				else
				{
					color = Color.Black;
				}
			}
			return color;
		}
	}
}
