/*
 * Provides string helpers for splitting on a whole separator string and turning hex text into an
 * XNA Color.
 */
using Microsoft.Xna.Framework;

namespace Calranix.Strings {
	using System;
	using System.Globalization;

	public static class StringExtensions {

		public static string[] Split(this string text, string separator) {
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		/// Only supports hex with length of 6 or 8.
		public static Color ToColor(this string hex) {
			var num = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			var c = Color.White;
			// Eight digits put alpha in the top byte (80FF0000 gives A=128, R=255), six digits
			// keep white's opaque alpha, and other lengths return plain white.
			if (hex.Length == 8) {
				c.A = (byte) (num >> 24);
				c.R = (byte) (num >> 16);
				c.G = (byte) (num >> 8);
				c.B = (byte) num;
			} else if (hex.Length == 6) {
				c.R = (byte) (num >> 16);
				c.G = (byte) (num >> 8);
				c.B = (byte) num;
			}
			return c;
		}
	}
}
