/*
 * Chooses which of two sensor hits, one from each side of an object, to act on, and the offset
 * along one axis that moves the object back out of the terrain. A response with null Terrain means
 * no hit, and each method returns an empty response with a zero fix when nothing applies.
 */
using System;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{   
    internal struct SensorResponse
    {
        internal TerrainObject Terrain;
        internal Angle Angle;
        internal Vector2 CollisionPoint;

        /// <summary>
        /// fix.X runs from the chosen hit to the outer edge of that side's sensor line: a left hit
        /// at X 100 against a Left of 96 gives 4. Hits on two different terrains give an empty
        /// response. On the same terrain the smaller push wins, and a tie goes to the left.
        /// </summary>
        internal static SensorResponse CompareWall(SensorResponse left, SensorResponse right, Sensor[] sensors, out Vector2 fix)
        {
            SensorResponse response = new SensorResponse();
            fix = Vector2.Zero;

            if (left.Terrain != null && right.Terrain == null)
            {
                fix.X = left.CollisionPoint.X - sensors[0].Line.Left;
                response = left;
            }
            else if (right.Terrain != null && left.Terrain == null)
            {
                fix.X = right.CollisionPoint.X - sensors[1].Line.Right;
                response = right;
            }
            else if (left.Terrain != null && left.Terrain == right.Terrain)
            {
                float leftFix = left.CollisionPoint.X - sensors[0].Line.Left;
                float rightFix = right.CollisionPoint.X - sensors[1].Line.Right;

                if (Math.Abs(leftFix) <= Math.Abs(rightFix))
                {
                    fix.X = leftFix;
                    response = left;
                }
                else
                {
                    fix.X = rightFix;
                    response = right;
                }
            }

            return response;
        }

        /// <summary>
        /// With both hits the lower one (larger Y) wins. The fix is measured from the top of the
        /// first sensor's line whichever side was chosen.
        /// </summary>
        internal static SensorResponse CompareCeiling(SensorResponse left, SensorResponse right, Sensor[] sensors, out Vector2 fix)
        {
            SensorResponse response = new SensorResponse();
            fix = Vector2.Zero;

            if (left.Terrain != null && right.Terrain != null)
            {
                if (left.CollisionPoint.Y >= right.CollisionPoint.Y)
                    response = left;
                else
                    response = right;
            }
            else if (left.Terrain != null) response = left;
            else if (right.Terrain != null) response = right;

            if (response.Terrain != null)
                fix.Y = response.CollisionPoint.Y - sensors[0].Line.Top;

            return response;
        }

        /// <summary>
        /// The higher hit (smaller Y) wins, with ties going to the higher Priority and then to the
        /// left. The hit is kept only when grip is set or the base has sunk below it, so base 205
        /// and hit 200 give fix.Y of -5. Otherwise Terrain is cleared while the point and angle
        /// remain.
        /// </summary>
        internal static SensorResponse CompareFloor(SensorResponse left, SensorResponse right, Sensor[] sensors, bool grip, out Vector2 fix)
        {
            SensorResponse response = new SensorResponse();
            fix = Vector2.Zero;

            if (left.Terrain != null && right.Terrain != null)
            {
                if (left.CollisionPoint.Y < right.CollisionPoint.Y)
                    response = left;
                else if (left.CollisionPoint.Y > right.CollisionPoint.Y)
                    response = right;
                else if (left.Terrain.Priority >= right.Terrain.Priority)
                    response = left;
                else
                    response = right;
            }
            else if (left.Terrain != null) response = left;
            else if (right.Terrain != null) response = right;

            if (response.Terrain != null && (grip || sensors[0].ObjectBase > response.CollisionPoint.Y))
                fix.Y = response.CollisionPoint.Y - sensors[0].ObjectBase;
            else
                response.Terrain = null;

            return response;
        }
    }
}
