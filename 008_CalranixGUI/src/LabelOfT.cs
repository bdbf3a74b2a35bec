/*
 * A label that shows a struct value as text and reformats it only when the value changes. A
 * non-null composite format string is applied with string.Format; otherwise ToString is used.
 */
using Microsoft.Xna.Framework;

namespace Calranix.GUI
{
	public class Label<T> : Label
		where T : struct
	{
		T _Value = default(T);
		string _Format;

		public T Value
		{
			get
			{
				return _Value;
			}
		}

		public string Format
		{
			get
			{
				return _Format;
			}
		}


		public Label(string name, T value, string textFormat, int x, int y, int width, int height, GuiFormat guiFormat, Gadget parent = null)
			: base(name, null, x, y, width, height, guiFormat, parent)
		{
			_Format = textFormat;
			SetValueText(value);
		}


		public Label(string name, T value, string textFormat, string font, int x, int y, int width, int height, GuiFormat guiFormat, Gadget parent = null)
			: base(name, null, font, x, y, width, height, guiFormat, parent)
		{
			_Format = textFormat;
			SetValueText(value);
		}


		public void SetValue(T value)
		{
			// Equal values are skipped, so the text is not rebuilt every frame when the value
			// stays the same.
			if (!value.Equals(_Value))
			{
				SetValueText(value);
			}
		}


		private void SetValueText(T value)
		{
			if (_Format != null)
			{
				Text = string.Format(_Format, value);
			}
			else
			{
				Text = value.ToString();
			}
			_Value = value;
		}
	}
}
