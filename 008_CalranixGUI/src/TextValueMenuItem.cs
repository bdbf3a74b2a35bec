/*
 * A value menu item whose integer value is an index into a list of strings, with the selected
 * string shown as its value text. The range is fixed at 0 to Count-1, and the setters ignore
 * assignments.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.GUI
{
	public class TextValueMenuItem : ValueMenuItem
	{
		public List<string> Values = new List<string> ();

		public override int MinValue
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public override int MaxValue
		{
			get
			{
				// With an empty list this is -1, and ValueMenuItem.SetValue then clamps every
				// value to 0.
				return Values.Count - 1;
			}
			set
			{
			}
		}

		public TextValueMenuItem(string name, int id) : base(name, id)
		{
		}


		internal override void Refresh(Menu menu, SpriteFont font)
		{
			string value;
			// An index outside the list shows an empty string rather than throwing.
			if (Value >= 0 && Value < Values.Count)
				value = Values[Value];
			else
				value = "";

			_ValueText.Text = value;
			base.Refresh(menu, font);
		}
	}
}
