/*
 * Describes an axis-aligned rectangle by float top-left X, Y and size, with the edge, centre and
 * location helpers built on those four fields. Every constructor normalises the rectangle so the
 * size is non-negative and X, Y is the smaller corner. Beyond containment and clamping of points
 * and combining bounds, it works out push-out vectors for overlapping boxes and circles. Those
 * vectors choose the shorter way out, and the circle case uses the helpers AngleAToB and
 * CreateMagnitude. The edges are inclusive, so touching rectangles count as overlapping.
 */
using System;
using Microsoft.Xna.Framework;

namespace AllaLin
{
	public struct Bound
	{
		public float X, Y, Width, Height;

		public float Left
		{
			get { return X; }
		}

		public float Right
		{
			get { return X + Width; }
		}

		public float Top
		{
			get { return Y; }
		}

		public float Bottom
		{
			get { return Y + Height; }
		}

		public Vector2 Location
		{
			get { return new Vector2(X, Y); }
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		public Vector2 Centre
		{
			get { return new Vector2((Left + Right) / 2, (Top + Bottom) / 2); }
		}

		public static Bound Zero
		{
			get { return new Bound(0, 0, 0, 0); }
		}

		public Bound(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
			Normalise();
		}

		public Bound(Vector2 position, float width, float height)
		{
			X = position.X;
			Y = position.Y;
			Width = width;
			Height = height;
			Normalise();
		}

		public Bound(Vector2 topLeft, Vector2 bottomRight)
		{
			X = topLeft.X;
			Y = topLeft.Y;
			Width = (bottomRight.X - topLeft.X);
			Height = (bottomRight.Y - topLeft.Y);
			Normalise();
		}
		public static Bound CreateCentred(Vector2 position, float width, float height)
		{
			float x = position.X - width / 2;
			float y = position.Y - height / 2;
			return new Bound(x, y, width, height);
		}
		void Normalise()
		{
			// Left and Right are read before Width is made positive, so a negative width of -4 at
			// X = 10 gives X = 6 and width 4.
			X = Math.Min(Left, Right);
			Y = Math.Min(Top, Bottom);
			Width = Math.Abs(Width);
			Height = Math.Abs(Height);
		}

		public void Inflate(float inflation)
		{
			Inflate(inflation, inflation);
		}

		/// <summary>
		/// Grows the rectangle by the given amount on each side, so the size changes by twice the
		/// amount; Normalise is not run again.
		/// </summary>
		public void Inflate(float horizontalAmount, float verticalAmount)
		{
			X -= horizontalAmount;
			Y -= verticalAmount;
			Width += horizontalAmount * 2;
			Height += verticalAmount * 2;
		}

		/// <summary>
		/// Returns the smallest rectangle holding both bounds, built from the minimum left and top
		/// and the maximum right and bottom.
		/// </summary>
		public static Bound Container(Bound bound1, Bound bound2)
		{
			Bound output = Zero;

			output.X = Math.Min(bound1.Left, bound2.Left);
			output.Y = Math.Min(bound1.Top, bound2.Top);

			float right = Math.Max(bound1.Right, bound2.Right);
			float bottom = Math.Max(bound1.Bottom, bound2.Bottom);

			output.Width = right - output.X;
			output.Height = bottom - output.Y;

			return output;
		}

		public static Bound Container(Bound bound, Vector2 point)
		{
			Bound output = bound;

			//X
			if(point.X < bound.X)
			{
				// Extends the left edge to the point while keeping the right edge fixed: for X =
				// 0, width 10 and point X = -3 the result is X = -3, width 13.
				output.Width = bound.Width + (bound.X - point.X);
				output.X = point.X;
			}
			else
			{
				if(point.X > bound.Right)
				{
					output.Width = bound.Width + (point.X - bound.Right);
				}
			}

			//Y
			if(point.Y < bound.Y)
			{
				output.Height = bound.Height + (bound.Y - point.Y);
				output.Y = point.Y;
			}
			else
			{
				if(point.Y > bound.Bottom)
				{
					output.Height = bound.Height + (point.Y - bound.Bottom);
				}
			}

			return output;
		}

		public bool Overlap(Bound bound)
		{
			// The tests are strict, so rectangles sharing only an edge or a corner still overlap.
			return !(Right < bound.Left || Left > bound.Right || Bottom < bound.Top || Top > bound.Bottom);
		}

		public bool OverlapProjection(Bound bound, out Vector2 project)
		{
			project = new Vector2();
			bool overlaps = Overlap(bound);
			if(overlaps)
			{
				Vector2 centre = Centre;
				Vector2 ocentre = bound.Centre;
				// Each axis takes the depth to push the other bound out on the side its centre
				// lies: for this (0,0,10,10) and other (8,2,4,4) X gives 10 - 8 = 2 and Y gives 0
				// - 6 = -6.
				if(ocentre.X < centre.X) project.X = X - bound.Right;
				else project.X = Right - bound.X;
				if(ocentre.Y < centre.Y) project.Y = Y - bound.Bottom;
				else project.Y = Bottom - bound.Y;
				// Only the smaller push is kept, so the example above yields (2, 0), which moves
				// the other bound to touch the right edge; on a tie X wins.
				if(Math.Abs(project.X) <= Math.Abs(project.Y)) project.Y = 0;
				else project.X = 0;
			}
			return overlaps;
		}

		public bool OverlapCircleProjection(Vector2 position, float radius, out Vector2 project)
		{
			project = new Vector2();
			// The circle is first tested by its bounding square, a cheaper check that can pass
			// when the circle itself misses.
			Bound circleBound = new Bound(position.X - radius, position.Y - radius, radius * 2, radius * 2);
			bool overlaps = Overlap(circleBound);
			if(overlaps)
			{
				int overlapX, overlapY;

				//Get overlap direction
				if(position.X <= X)
				{
					overlapX = -1;
				}
				else
				{
					if(position.X >= Right)
					{
						overlapX = 1;
					}
					else
					{
						overlapX = 0;
					}
				}
				if(position.Y <= Y)
				{
					overlapY = -1;
				}
				else
				{
					if(position.Y >= Bottom)
					{
						overlapY = 1;
					}
					else
					{
						overlapY = 0;
					}
				}

				// The centre lies inside the rectangle on both axes, so the push is worked out as
				// for two boxes, using the circle's square.
				if(overlapX == 0 && overlapY == 0)
				{
					//Mingle
					Vector2 centre = Centre;
					if(position.X < centre.X) project.X = X - circleBound.Right;
					else project.X = Right - circleBound.X;
					if(position.Y < centre.Y) project.Y = Y - circleBound.Bottom;
					else project.Y = Bottom - circleBound.Y;
					if(Math.Abs(project.X) <= Math.Abs(project.Y)) project.Y = 0;
					else project.X = 0;
				}
				else
				{
					//Find clossest point
					Vector2 clossestPoint = new Vector2();
					if(overlapX == 0) clossestPoint.X = position.X;
					else
					{
						if(overlapX == -1) clossestPoint.X = X;
						else clossestPoint.X = Right;
					}
					if(overlapY == 0) clossestPoint.Y = position.Y;
					else
					{
						if(overlapY == -1) clossestPoint.Y = Y;
						else clossestPoint.Y = Bottom;
					}

					float distanceSquared = Vector2.DistanceSquared(clossestPoint, position);
					// The push runs from the nearest box point toward the centre, with length
					// radius minus distance: box (0,0,10,10) and circle (12,5) radius 3 give
					// closest (10,5), distance 2, push length 1.
					if(distanceSquared < radius * radius) project = VectorExtensions.CreateMagnitude((float)(radius - Math.Sqrt(distanceSquared)), VectorExtensions.AngleAToB(clossestPoint, position));
					else overlaps = false;
				}
			}
			return overlaps;
		}

		public bool Contains(Vector2 point)
		{
			return !(Right < point.X || Left > point.X || Bottom < point.Y || Top > point.Y);
		}

		public bool ContainsExclusive(Vector2 point)
		{
			return !(Right <= point.X || Left >= point.X || Bottom <= point.Y || Top >= point.Y);
		}

		public Vector2 GetPointVector(Vector2 point)
		{
			Vector2 output = Vector2.Zero;
			// Gives the offset from the point to the nearest edge on each axis, zero on an axis
			// where the point is within range.
			if(point.X < Left) output.X = (Left - point.X);
			else
			{
				if(point.X > Right) output.X = (Right - point.X);
			}
			if(point.Y < Top) output.Y = (Top - point.Y);
			else
			{
				if(point.Y > Bottom) output.Y = (Bottom - point.Y);
			}
			return output;
		}

		public Vector2 LimitPoint(Vector2 point)
		{
			if(point.X < Left) point.X = Left;
			else
			{
				if(point.X > Right) point.X = Right;
			}
			if(point.Y < Top) point.Y = Top;
			else
			{
				if(point.Y > Bottom) point.Y = Bottom;
			}
			return point;
		}


		public static bool operator ==(Bound b1, Bound b2)
		{
			return b1.X == b2.X && b1.Y == b2.Y && b1.Width == b2.Width && b1.Height == b2.Height;
		}

		public static bool operator !=(Bound b1, Bound b2)
		{
			return !(b1 == b2);
		}

		public override bool Equals(object obj)
		{
			return obj is Bound && this == (Bound)obj;
		}

		public override int GetHashCode()
		{
			return (int)X;
		}

		public static Bound operator +(Bound b1, Bound b2)
		{
			return Container(b1, b2);
		}

		public static Bound operator +(Bound b1, Vector2 point)
		{
			b1 = Container(b1, point);
			return b1;
		}

		/// <summary>
		/// Scales position and size together, as for a change of units; the result is not
		/// normalised.
		/// </summary>
		public static Bound operator *(Bound b1, Vector2 scale)
		{
			Bound output = Zero;
			output.X = b1.X * scale.X;
			output.Y = b1.Y * scale.Y;
			output.Width = b1.Width * scale.X;
			output.Height = b1.Height * scale.Y;
			return output;
		}

		public static Bound operator *(Bound b1, float scale)
		{
			return b1 * new Vector2(scale);
		}
	}
}
