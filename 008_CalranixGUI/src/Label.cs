/*
 * A label whose text is built from two value-type values, either through a composite format string
 * or by joining their ToString results. The base label is created with no text, and each
 * constructor then sets the text from the starting values. SetValues rebuilds the text only when a
 * value has changed.
 */
using System;
using System.Collections.Generic;

namespace Calranix.GUI
{
    public class Label<T, U> : Label
        where T : struct
        where U : struct
    {
        private string _Format;
        public string Format
        {
            get
            {
                return _Format;
            }
        }
        private T _Value1 = default(T);
        private U _Value2 = default(U);

        public Label(string name, T value1, U value2, string textFormat, int x, int y, int width, int height,
            GuiFormat guiFormat, Gadget parent = null)
            : base(name, null, x, y, width, height, guiFormat, parent)
        {
            _Format = textFormat;
            SetValueText(value1, value2);
        }

        public Label(string name, T value1, U value2, string textFormat, string font, int x, int y, int width, int height,
            GuiFormat guiFormat, Gadget parent = null)
            : base(name, null, font, x, y, width, height, guiFormat, parent)
        {
            _Format = textFormat;
            SetValueText(value1, value2);
        }

        public void SetValues(T value1, U value2)
        {
            // Default equality for each type decides whether a value changed; equal values leave
            // Text untouched.
            if (EqualityComparer<T>.Default.Equals(value1, _Value1) == false ||
                EqualityComparer<U>.Default.Equals(value2, _Value2) == false)
                SetValueText(value1, value2);
        }

        private void SetValueText(T value1, U value2)
        {
            // With the format "{0}/{1}", 3 and 10 give "3/10"; with no format, they give "310".
            if (_Format != null)
            {
                Text = String.Format(_Format, value1, value2);
            }
            else
                Text = value1.ToString() + value2.ToString();

            // Cached for the change check in SetValues.
            _Value1 = value1;
            _Value2 = value2;
        }
    }
}
