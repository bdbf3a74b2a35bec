using System;
using Microsoft.Xna.Framework;

namespace AllaLin
{
	// A corner of a polygon; Line says which of its lines (to the next corner, from the last) are hidden.
	// A class, so that snapping the corners of an array in a foreach changes them.
	public class PolyVertex
	{
		public float X, Y;
		public PolyHideLine Line;

		public PolyVertex(float x, float y, PolyHideLine line)
		{
			X = x;
			Y = y;
			Line = line;
		}

		public void SnapToPixels()
		{
			X = (float)Math.Round(X);
			Y = (float)Math.Round(Y);
		}

		public static implicit operator Vector2(PolyVertex vertex)
		{
			return new Vector2(vertex.X, vertex.Y);
		}
	}
}
