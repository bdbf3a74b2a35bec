using System;
using Microsoft.Xna.Framework;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A four-vertex VectorPoly whose corners run top-left, top-right, bottom-right, bottom-left.
    /// </summary>
    public class VectorRect : VectorPoly
    {
        // The same array the poly holds, so moving these corners moves the poly.
        private PolyVertex[] _Corners;

        public VectorRect(Vector2 position, float width, float height, float neonWidth, bool filled, float gapWidth)
            : this(CreateCorners(new Bound(position, width, height)), neonWidth, filled, gapWidth)
        {
        }

        private VectorRect(PolyVertex[] corners, float neonWidth, bool filled, float gapWidth)
            : base(corners, neonWidth, filled, gapWidth)
        {
            _Corners = corners;
        }

        private static PolyVertex[] CreateCorners(Bound bound)
        {
            return new PolyVertex[]
            {
                new PolyVertex(bound.Left, bound.Top, PolyHideLine.None),
                new PolyVertex(bound.Right, bound.Top, PolyHideLine.None),
                new PolyVertex(bound.Right, bound.Bottom, PolyHideLine.None),
                new PolyVertex(bound.Left, bound.Bottom, PolyHideLine.None),
            };
        }

        public void SetLineVisibility(bool top, bool bottom, bool left, bool right)
        {
            SetRectangleLines(top, bottom, left, right);
        }

        /// <summary>
        /// Moves the corners onto the bound; which lines show is kept.
        /// </summary>
        public void SetDimensions(Bound bound)
        {
            _Corners[0].X = bound.Left;
            _Corners[0].Y = bound.Top;
            _Corners[1].X = bound.Right;
            _Corners[1].Y = bound.Top;
            _Corners[2].X = bound.Right;
            _Corners[2].Y = bound.Bottom;
            _Corners[3].X = bound.Left;
            _Corners[3].Y = bound.Bottom;
            BuildPoly();
        }
    }
}
