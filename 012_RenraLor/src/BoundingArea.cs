/*
 * Defines the abstract collision shape that sits at a platform position, and the static overlap
 * tests between pairs of shapes. TestIntersection picks a pair test from the runtime types of both
 * areas. When it calls a test written for the opposite argument order, it swaps the arguments and
 * negates the projection, so the result stays in terms of area1. Pairs with no branch, such as
 * line against line, return false with a zero projection.
 */
using Microsoft.Xna.Framework;
using AllaLin;
using System;

namespace RenraLor
{
	/// <summary>
	/// A broad bounding area that acts as a collision solid on the platform when placed at the platform base.
	/// </summary>
	/// <remarks>
	/// This class defines platform to terrain collision. Radius or circle boundings use terrain sensors for floor, wall and ceiling collision,
	/// and bounding rect collision for platform to object collision (non-terrain). Liquid and spikes collision is also performed by sensors, and RectA bounding boxes.
	/// </remarks>
	public abstract class BoundingArea
	{
		/// <summary>
		/// Extra distance added along every non-zero projection in TestIntersection, so the
		/// separated shapes end slightly apart rather than exactly touching.
		/// </summary>
		public const float ProjectionFix = 0.001f;

		protected Vector2 Handle = Vector2.Zero;
		
		public abstract float Radius { get; set; }

		internal abstract float HalfWidth { get; }

		internal abstract float HalfHeight { get; }

		internal abstract Bound Bound(Vector2 position);

		/// <summary>
		/// Handle is the offset from the shape's centre to the position passed in, so subtracting
		/// it recovers the centre; Base and Top then step HalfHeight either way from that centre.
		/// </summary>
		internal Vector2 Centre(Vector2 position) { return position - Handle; }

		internal Vector2 Base(Vector2 position) { return Centre(position) + new Vector2(0, HalfHeight); }

		internal Vector2 Top(Vector2 position) { return Centre(position) - new Vector2(0, HalfHeight); }

		internal static bool TestIntersection(BoundingArea area1, BoundingArea area2, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			projection = Vector2.Zero;
			bool overlap = false;

			#region Circle vs
			if (area1 is BoundingCircle)
			{
				if (area2 is BoundingCircle) overlap = TestCircleToCircle((BoundingCircle)area1, (BoundingCircle)area2, pos1, pos2, out projection);
				else if (area2 is BoundingRect) overlap = TestCircleToRect((BoundingCircle)area1, (BoundingRect)area2, pos1, pos2, out projection);
				else if (area2 is BoundingLine)
				{
					overlap = TestLineToCircle((BoundingLine)area2, (BoundingCircle)area1, pos2, pos1, out projection);
					projection = Vector2.Negate(projection);
				}
			}
			#endregion

			#region Rect vs
			else if (area1 is BoundingRect)
			{
				if (area2 is BoundingCircle)
				{
					overlap = TestCircleToRect((BoundingCircle)area2, (BoundingRect)area1, pos2, pos1, out projection);
					projection = Vector2.Negate(projection);
				}
				else if (area2 is BoundingRect) overlap = TestRectToRect((BoundingRect)area1, (BoundingRect)area2, pos1, pos2, out projection);
				else if (area2 is BoundingLine)
				{
					overlap = TestLineToRect((BoundingLine)area2, (BoundingRect)area1, pos2, pos1, out projection);
					projection = Vector2.Negate(projection);
				}
			}
			#endregion

			#region Line vs
			else if (area1 is BoundingLine)
			{
				if (area2 is BoundingCircle) overlap = TestLineToCircle((BoundingLine)area1, (BoundingCircle)area2, pos1, pos2, out projection);
				else if (area2 is BoundingRect) overlap = TestLineToRect((BoundingLine)area1, (BoundingRect)area2, pos1, pos2, out projection);
			}
			#endregion

			// Example: a projection of (3, 0) becomes (3.001, 0). A zero projection is left
			// unchanged, since it has no direction to extend along.
			if (projection != Vector2.Zero) projection += VectorExtensions.CreateMagnitude(ProjectionFix, projection.Angle());

			return overlap;
		}

		private static BoundingCircle _TestCircle = new BoundingCircle(0);
		private static BoundingRect _TestRect = new BoundingRect(0, 0);

		internal static bool TestCircleToCircle(BoundingCircle circle1, BoundingCircle circle2, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			bool overlap = false;
			projection = Vector2.Zero;

			// The radii are summed and compared as squares, so the square root is taken only once
			// the circles are known to overlap. Example: radii 2 and 3 with centres 4 apart give
			// 16 < 25, and a push of 5 - 4 = 1 pointing from circle2's centre toward circle1's.
			float direct = circle1.Radius + circle2.Radius;
			float directSqr = direct * direct;
			Vector2 cent1 = circle1.Centre(pos1);
			Vector2 cent2 = circle2.Centre(pos2);
			float distanceSqr = Vector2.DistanceSquared(cent1, cent2);

			if (distanceSqr < directSqr)
			{
				overlap = true;
				projection = VectorExtensions.CreateMagnitude((float)(direct - System.Math.Sqrt(distanceSqr)), VectorExtensions.AngleAToB(cent2, cent1));
			}

			return overlap;
		}

		internal static bool TestRectToRect(BoundingRect rect1, BoundingRect rect2, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			Bound bound = rect1.Bound(pos1);
			return rect2.Bound(pos2).OverlapProjection(bound, out projection);
		}

		internal static bool TestCircleToRect(BoundingCircle circle, BoundingRect rect, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			return rect.Bound(pos2).OverlapCircleProjection(circle.Centre(pos1), circle.Radius, out projection);
		}

		internal static bool TestLineToCircle(BoundingLine line, BoundingCircle circle, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			projection = Vector2.Zero;

			// Test boundings first.
			Bound lineBound = line.Bound(pos1);
			// The line is treated as a capsule: its radius grows the circle, first for this cheap
			// bound check and then for the exact intersection test.
			Bound circleBound = circle.Bound(pos2);
			circleBound.Inflate(line.Radius);

			bool overlap = lineBound.Overlap(circleBound);

			if (overlap)
			{
				// Test for circle to line intersection
				Line sensorLine = line.Line + pos1;
				// The push points from the circle's centre toward the line's position pos1, not
				// toward the closest point on the line.
				Vector2 centre = circle.Centre(pos2);
				overlap = Line.CircleIntersection(sensorLine, centre, circle.Radius + line.Radius);
				// The push is how far the line's nearest point lies inside the circle grown by the
				// line's radius.
				if (overlap)
					projection = VectorExtensions.CreateMagnitude(circle.Radius + line.Radius - Vector2.Distance(sensorLine.ClosestPoint(centre), centre), VectorExtensions.AngleAToB(centre, pos1));
			}

			return overlap;
		}

		internal static bool TestLineToRect(BoundingLine line, BoundingRect rect, Vector2 pos1, Vector2 pos2, out Vector2 projection)
		{
			projection = Vector2.Zero;

			// Test boundings intersect first
			Bound rectBound = rect.Bound(pos2);
			// The rect is grown by the line's radius, so a thick line counts as touching before
			// its centre line reaches the rect itself.
			rectBound.Inflate(line.Radius);

			Line lineBound = line.Line + pos1;
			bool overlap = lineBound.InsideBound(rectBound);

			if (overlap)
			{
				// Test for minimum ranged line-to-rect projection
				float projX, projY;

				// Each axis pushes toward the side of the rect that the line's End lies on, and
				// the smaller push wins, with ties going to X. Example: an inflated rect spanning
				// x 0 to 10 and a line from x 8 to 12 ending at 12 give projX = 10 - 8 = 2; if
				// |projY| is 5, the result is (2, 0).
				if (lineBound.End.X < rectBound.Centre.X) projX = rectBound.Left - lineBound.Right;
				else projX = rectBound.Right - lineBound.Left;

				if (lineBound.End.Y < rectBound.Centre.Y) projY = rectBound.Top - lineBound.Bottom;
				else projY = rectBound.Bottom - lineBound.Top;

				if (Math.Abs(projX) <= Math.Abs(projY)) projection = new Vector2(projX, 0);
				else projection = new Vector2(0, projY);
			}

			return overlap;
		}
	}
}
