using System;
using Microsoft.Xna.Framework;

namespace AllaLin
{
	// A line segment from Start to End. A struct with open fields, so a copy can be moved without
	// changing the line it came from.
	public struct Line
	{
		public Vector2 Start, End;

		public float Left
		{
			get { return Math.Min(Start.X, End.X); }
		}

		public float Right
		{
			get { return Math.Max(Start.X, End.X); }
		}

		public float Top
		{
			get { return Math.Min(Start.Y, End.Y); }
		}

		public float Bottom
		{
			get { return Math.Max(Start.Y, End.Y); }
		}

		public float Width
		{
			get { return Right - Left; }
		}

		public float Height
		{
			get { return Bottom - Top; }
		}

		public Bound Bound
		{
			get { return new Bound(Left, Top, Width, Height); }
		}

		public Line(Vector2 start, Vector2 end)
		{
			Start = start;
			End = end;
		}

		public Line(float x1, float y1, float x2, float y2)
		{
			Start = new Vector2(x1, y1);
			End = new Vector2(x2, y2);
		}

		// A line of the given length from the origin along the angle.
		public Line(float length, Angle angle)
		{
			Start = Vector2.Zero;
			End = VectorExtensions.CreateMagnitude(length, angle);
		}

		public void SetCentre(Vector2 centre)
		{
			Vector2 offset = centre - (Start + End) / 2;
			Start += offset;
			End += offset;
		}

		public static Line operator +(Line line, Vector2 offset)
		{
			return new Line(line.Start + offset, line.End + offset);
		}

		/// <summary>
		/// The point at x on the endless line through Start and End. A vertical line has no single
		/// point there, so Y comes out as infinity or NaN, and range tests on it fail.
		/// </summary>
		public Vector2 PointY(float x)
		{
			float along = (x - Start.X) / (End.X - Start.X);
			return new Vector2(x, Start.Y + (End.Y - Start.Y) * along);
		}

		/// <summary>
		/// The point at y on the endless line; X is infinity or NaN for a horizontal line.
		/// </summary>
		public Vector2 PointX(float y)
		{
			float along = (y - Start.Y) / (End.Y - Start.Y);
			return new Vector2(Start.X + (End.X - Start.X) * along, y);
		}

		/// <summary>
		/// The squared distance from Start to the point at x. For a vertical line x names no point,
		/// so this is NaN or infinity, and comparisons with it are false.
		/// </summary>
		public float LengthYSquared(float x)
		{
			return Vector2.DistanceSquared(Start, PointY(x));
		}

		/// <summary>
		/// True when any part of the line touches or lies inside the bound.
		/// </summary>
		public bool InsideBound(Bound bound)
		{
			float enter, exit;
			int edge;
			return Clip(bound, out enter, out exit, out edge);
		}

		/// <summary>
		/// Where the line, going from Start to End, first enters the bound. The crossed edge's
		/// coordinate is set exactly, so the point can be compared with that edge. A line starting
		/// inside gives Start.
		/// </summary>
		public bool BoundIntersection(Bound bound, out Vector2 point)
		{
			float enter, exit;
			int edge;
			point = Vector2.Zero;
			if(!Clip(bound, out enter, out exit, out edge)) return false;

			point = Start + (End - Start) * enter;
			switch(edge)
			{
				case 0: point.X = bound.Left; break;
				case 1: point.X = bound.Right; break;
				case 2: point.Y = bound.Top; break;
				case 3: point.Y = bound.Bottom; break;
			}
			return true;
		}

		/// <summary>
		/// Liang-Barsky clipping of the line against the bound: enter and exit are the parts of the
		/// way from Start to End where it is inside, and edge is the side it enters by (0 left,
		/// 1 right, 2 top, 3 bottom, -1 when Start is inside).
		/// </summary>
		bool Clip(Bound bound, out float enter, out float exit, out int edge)
		{
			Vector2 direction = End - Start;
			enter = 0;
			exit = 1;
			edge = -1;
			return ClipEdge(-direction.X, Start.X - bound.Left, 0, ref enter, ref exit, ref edge)
				&& ClipEdge(direction.X, bound.Right - Start.X, 1, ref enter, ref exit, ref edge)
				&& ClipEdge(-direction.Y, Start.Y - bound.Top, 2, ref enter, ref exit, ref edge)
				&& ClipEdge(direction.Y, bound.Bottom - Start.Y, 3, ref enter, ref exit, ref edge)
				&& enter <= exit;
		}

		// toward is how fast the line heads out past the edge, room how far inside it Start is.
		static bool ClipEdge(float toward, float room, int index, ref float enter, ref float exit, ref int edge)
		{
			// Parallel to this edge: outside it means no contact at all.
			if(toward == 0) return room >= 0;

			float at = room / toward;
			if(toward < 0)
			{
				if(at > enter)
				{
					enter = at;
					edge = index;
				}
			}
			else
			{
				if(at < exit) exit = at;
			}
			return true;
		}

		/// <summary>
		/// Where two segments cross. Lines on the same endless line that share some part are
		/// Coincident, with point at the start of the shared part along line1; parallel lines
		/// apart, or lines that would only cross beyond an end, give False.
		/// </summary>
		public static LineIntersection SegmentIntersection(Line line1, Line line2, out Vector2 point)
		{
			Vector2 r = line1.End - line1.Start;
			Vector2 s = line2.End - line2.Start;
			Vector2 between = line2.Start - line1.Start;
			float denominator = Cross(r, s);
			point = Vector2.Zero;

			if(denominator == 0)
			{
				if(Cross(between, r) != 0 || Cross(between, s) != 0) return LineIntersection.False;

				// On one endless line: compare the two as spans along the longer direction.
				Vector2 d = r.LengthSquared() >= s.LengthSquared() ? r : s;
				float length = d.LengthSquared();
				if(length == 0)
				{
					if(between != Vector2.Zero) return LineIntersection.False;
					point = line1.Start;
					return LineIntersection.Coincident;
				}
				float end1 = Vector2.Dot(r, d) / length;
				float start2 = Vector2.Dot(between, d) / length;
				float end2 = start2 + Vector2.Dot(s, d) / length;
				float low = Math.Max(Math.Min(0, end1), Math.Min(start2, end2));
				float high = Math.Min(Math.Max(0, end1), Math.Max(start2, end2));
				if(low > high) return LineIntersection.False;

				point = line1.Start + d * low;
				return LineIntersection.Coincident;
			}

			float along1 = Cross(between, s) / denominator;
			float along2 = Cross(between, r) / denominator;
			if(along1 < 0 || along1 > 1 || along2 < 0 || along2 > 1) return LineIntersection.False;

			point = line1.Start + r * along1;
			return LineIntersection.True;
		}

		/// <summary>
		/// True when the nearest point of the segment is within radius of the centre.
		/// </summary>
		public static bool CircleIntersection(Line line, Vector2 centre, float radius)
		{
			return Vector2.DistanceSquared(line.ClosestPoint(centre), centre) <= radius * radius;
		}

		/// <summary>
		/// The point of the segment nearest to the given point.
		/// </summary>
		public Vector2 ClosestPoint(Vector2 point)
		{
			Vector2 direction = End - Start;
			float length = direction.LengthSquared();
			float along = length == 0 ? 0 : MathHelper.Clamp(Vector2.Dot(point - Start, direction) / length, 0, 1);
			return Start + direction * along;
		}

		static float Cross(Vector2 a, Vector2 b)
		{
			return a.X * b.Y - a.Y * b.X;
		}
	}
}
