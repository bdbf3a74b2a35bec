using System;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    /// <summary>
    /// Defines the bound for objects in the engine
    /// </summary>
    public class BoundingRect : BoundingArea
    {
        private float _HalfX;
        private float _HalfY;

        /// <summary>
        /// Radius is the smaller half-extent, so a 40x20 rectangle reports 10; assignments are
        /// ignored.
        /// </summary>
        public override float Radius
        {
            get { return Math.Min(_HalfX, _HalfY); }
            set { /*Not implemented!*/ }
        }

        internal override float HalfWidth
        {
            get { return _HalfX; }
        }

        internal override float HalfHeight
        {
            get { return _HalfY; }
        }

		/// <summary>
		/// Construct a new bounding rectangle using the supplied dimensions
		/// </summary>
        public BoundingRect(float width, float height)
        {
            // Only half-extents are stored; a width of 30 keeps 15 and Bound doubles it back.
            _HalfX = width / 2f;
            _HalfY = height / 2f;
        }

		/// <summary>
		/// Construct a new bounding rectangle using the supplied dimensions and automatic handle definition
		/// </summary>
		/// <param name="width">The full width of the rectangle</param>
		/// <param name="height">The full height of the rectangle</param>
		/// <param name="handle">The automatic handle definition</param>
        public BoundingRect(float width, float height, BoundingAutoHandle handle)
            : this(width, height)
        {
            // Top and Bottom are checked in order, so if both flags are set Bottom wins; Right
            // likewise wins over Left.
            if ((handle & BoundingAutoHandle.Top) != 0)
                Handle.Y = height * -0.5f;
            if ((handle & BoundingAutoHandle.Bottom) != 0)
                Handle.Y = height * 0.5f;
            if ((handle & BoundingAutoHandle.Left) != 0)
                Handle.X = width * -0.5f;
            if ((handle & BoundingAutoHandle.Right) != 0)
                Handle.X = width * 0.5f;
        }

        /// <summary>
        /// The returned bound is the full rectangle around the handle-adjusted centre, e.g. centre
        /// (100,50) with halves 15,10 gives X 85, Y 40, 30x20.
        /// </summary>
        internal override Bound Bound(Vector2 position)
        {
            Vector2 centre = Centre(position);
            return new Bound(centre.X - _HalfX, centre.Y - _HalfY, _HalfX * 2f, _HalfY * 2f);
        }

		/// <summary>
		/// Set the dimensions for this bounding rectangle
		/// </summary>
        public void SetDimensions(float width, float height)
        {
            // The handle is not recalculated, so a handle set from an auto-handle keeps the old
            // dimensions.
            _HalfX = width / 2f;
            _HalfY = height / 2f;
        }
    }
}
