using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    /// <summary>
    /// A bounding area for object collision
    /// </summary>
    public class BoundingLine : BoundingArea
    {
        private float _Radius;
        private float _Length;
        private Line _Line;
        private float _HalfWidth;
        private float _HalfHeight;

        public override float Radius
        {
            get { return _Radius; }
            set { _Radius = value; }
        }

        /// <summary>
        /// The length of the line excluding spheroid ends
        /// </summary>
        public float Length
        {
            get { return _Length; }
            set
            {
                _Length = value;
                // Rebuilding with zero velocity resets any velocity-based line to a plain
                // horizontal line of the new length.
                CalculateLine(Vector2.Zero);
            }
        }

        internal override float HalfWidth
        {
            get { return _HalfWidth; }
        }

        internal override float HalfHeight
        {
            get { return _HalfHeight; }
        }

        internal Line Line
        {
            get { return _Line; }
        }

        /// <summary>
        /// Construct a new line bounding object
        /// </summary>
        public BoundingLine(float radius)
            : this(radius * 2f, radius)
        { }

        /// <summary>
        /// Construct a new line bounding object
        /// </summary>
        public BoundingLine(float length, float radius)
        {
            _Length = length;
            _Radius = radius;
            CalculateLine(Vector2.Zero);
        }

        internal override Bound Bound(Vector2 position)
        {
            Vector2 centre = Centre(position);
            return new Bound(centre.X - _HalfWidth, centre.Y - _HalfHeight, _HalfWidth * 2f, _HalfHeight * 2f);
        }

		/// <summary>
		/// Calculate the line left or right using this bounding area centred on 0,0 at the head of the velocity vector
		/// </summary>
		public void CalculateLine(Vector2 velocity)
        {
            // The line lies along the velocity direction, is centred on the origin, and then its
            // start is pulled back by the velocity so it sweeps the movement.
            Line leftLine = new Line(_Length, velocity.Angle());
            leftLine.SetCentre(Vector2.Zero);
            leftLine.Start = leftLine.Start - velocity;

            // Half-extents come from the swept line only; the radius is not added to them.
            _HalfHeight = leftLine.Height * .5f;
            _HalfWidth = leftLine.Width * .5f;

            _Line = leftLine;
        }
    }
}
