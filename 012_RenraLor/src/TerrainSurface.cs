/*
 * Handles one line segment of terrain and answers two queries: where a sensor line crosses it, and
 * how far a box must move to leave it. Its angle, taken from its left end to its right end,
 * together with the floor-only flag decides whether it acts as a one-way platform. Such a platform
 * counts only floor contacts made from above. SetIgnoredSensors narrows which sides of the segment
 * can collide.
 */
using System;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    public class TerrainSurface : TerrainObject
    {
        Line _Line;
        public override Angle Angle { get { return _Angle; } }
        Angle _Angle;
        bool _IsFloor;

        SensorType _IgnoreSensors = SensorType.None;

        public Line Line { get { return _Line; } }
        public override Bound Bound { get { return new Bound(Line.Start, Line.End); } }

        internal override TerrainType Type { get { return TerrainType.Surface; } }
        public override bool IsFloorOnly { get { return Floor; } }

        /// <summary>
        /// Set by TerrainPoly after testing this surface; its grid queries skip surfaces already
        /// flagged.
        /// </summary>
        internal bool IsProcessed = false;

        public TerrainSurface(Vector2 start, Vector2 end, bool floorOnly = false)
        {
            _Line = new Line(start, end);
            RefreshAngle();
            Floor = floorOnly;

            Priority = floorOnly ? 2 : 4;
        }

        /// <summary>
        /// Endpoints are ordered by X, or by Y for a vertical line, so the angle does not depend on
        /// which way the segment was given. The line counts as walkable floor within 60 degrees of
        /// level.
        /// </summary>
        private void RefreshAngle()
        {
            Vector2 left = Vector2.Zero;
            Vector2 right = Vector2.Zero;

            if (Line.Start.X < Line.End.X ||
                (Line.Start.X == Line.End.X && Line.Start.Y <= Line.End.Y))
            {
                left = Line.Start;
                right = Line.End;
            }
            else
            {
                left = Line.End;
                right = Line.Start;
            }

            _Angle = (VectorExtensions.AngleAToB(left, right));
            _IsFloor = Math.Abs(_Angle.Degrees) <= 60;
        }

        internal override SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
        {
            // Ignore - (sensor & ignoredtype) | (sensor == notcustom & floor & sensor != floor)
            SurfaceCollision collision = SurfaceCollision.False;
            collisionPoint = Vector2.Zero;
            angle = Angle.Zero;

            if ((sensor.Type & _IgnoreSensors) != 0 ||
                (sensor.Type != SensorType.Custom && Floor && sensor.Type != SensorType.Floor))
                return collision;

            collision = (SurfaceCollision)Line.SegmentIntersection(sensor.Line, _Line, out collisionPoint);

            // A floor sensor that misses a walkable floor-only line gets a second test against a
            // level segment at the line's Top. It starts at the left end for a positive angle or
            // the right end for a negative one, and its length is twice how far the sensor edge
            // sits beyond initialBase.X. For example, sensor Left 90 with base X 100 gives a
            // segment from Left to Left - 20.
            if (collision == SurfaceCollision.False && Floor && _IsFloor && sensor.Type == SensorType.Floor)
            {
                Line tempLine = default(Line);
                bool wallSafety = false;

                if (_Angle > 0 && sensor.Line.Left < initialBase.X)
                {
                    tempLine = new Line(_Line.Left, _Line.Top, _Line.Left + (sensor.Line.Left - initialBase.X) * 2, _Line.Top);
                    wallSafety = true;
                }
                else if (_Angle < 0 && sensor.Line.Right > initialBase.X)
                {
                    tempLine = new Line(_Line.Right, _Line.Top, _Line.Right + (sensor.Line.Right - initialBase.X) * 2, _Line.Top);
                    wallSafety = true;
                }

                if (wallSafety)
                {
                    collision = (SurfaceCollision)Line.SegmentIntersection(sensor.Line, tempLine, out collisionPoint);
                }
            }

            if (collision != SurfaceCollision.False)
            {
                angle = _Angle;

                if (Floor && _IsFloor) // Could place any surface low enough before the character so that it would enter via the surface, so I need to test only the floor
                {
                    // The hit only counts if the base started at or above the line at its own X,
                    // or at or above the hit point; otherwise the result becomes False.
                    Vector2 surfacePoint = _Line.PointY(initialBase.X);

                    if (initialBase.Y <= surfacePoint.Y || initialBase.Y <= collisionPoint.Y)
                    {
                        collision = SurfaceCollision.FloorOnly;
                    }
                    else
                        collision = SurfaceCollision.False;
                }
            }

            return collision;
        }

        /// <summary>
        /// Projects the box centre onto the line horizontally and vertically, and only projections
        /// that fall within the segment's bound can push. A floor push lifts the box bottom to the
        /// line, so line Y 100 and Bottom 105 give fix.Y of -5, and it blocks a ceiling push in the
        /// same call. Floor-only lines push only as floors, and the ignored sensors can mask each
        /// side.
        /// </summary>
        internal override SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
        {
            collisionAngle = Angle.Zero;
            fix = default(Vector2);

            SurfaceCollision collision = SurfaceCollision.False;
            Bound surfaceBound = Line.Bound;
            bool collided = false;

            if (!surfaceBound.Overlap(bound))
                return collision;

            Vector2 center = bound.Centre;
            Vector2 intersectPoint = new Vector2(
                Line.PointX(center.Y).X, Line.PointY(center.X).Y); // Perpendicular to surface

            bool horizontal = (intersectPoint.X >= surfaceBound.X && intersectPoint.X <= surfaceBound.Right);
            bool vertical = (intersectPoint.Y >= surfaceBound.Y && intersectPoint.Y <= surfaceBound.Bottom);

            // Dont perform floor collision on a floor surface if the character's base is below it - else it sticks to it
            if (!Floor || initialBase.Y <= intersectPoint.Y)
            {
                // Floor is inverted Y
                if (vertical &&
                    bound.Bottom >= intersectPoint.Y && center.Y <= intersectPoint.Y &&
                    (_IgnoreSensors & SensorType.Floor) == 0)
                {
                    fix.Y = intersectPoint.Y - bound.Bottom;
                    collided = true;
                    vertical = false;
                }
            }

            if (!Floor)
            {
                if (vertical &&
                    bound.Y <= intersectPoint.Y && center.Y >= intersectPoint.Y &&
                    (_IgnoreSensors & SensorType.Ceiling) == 0)
                {
                    // The ceiling push moves the box top down to the line, so fix.Y is zero or
                    // positive.
                    fix.Y = intersectPoint.Y - bound.Y;
                    collided = true;
                }

                if (horizontal &&
                    bound.X <= intersectPoint.X && center.X >= intersectPoint.X &&
                    (_IgnoreSensors & SensorType.LeftWall) == 0)
                {
                    // The left-wall fix is positive and moves the box right; setting horizontal
                    // false stops the negative right-wall fix below from replacing it.
                    fix.X = intersectPoint.X - bound.X;
                    collided = true;
                    horizontal = false;
                }

                if (horizontal &&
                    bound.Right >= intersectPoint.X && center.X <= intersectPoint.X &&
                    (_IgnoreSensors & SensorType.RightWall) == 0)
                {
                    fix.X = intersectPoint.X - bound.Right;
                    collided = true;
                }
            }

            if (collided)
            {
                if (Floor)
                    collision = SurfaceCollision.FloorOnly;
                else
                    collision = SurfaceCollision.True;

                collisionAngle = _Angle;
            }

            return collision;
        }


        /// <summary>
        /// Replaces the whole mask. A surface built on its own ignores nothing until this is
        /// called.
        /// </summary>
        internal void SetIgnoredSensors(SensorType ignore)
        {
            this._IgnoreSensors = ignore;
        }
    }
}
