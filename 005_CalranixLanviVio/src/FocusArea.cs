/*
 * Tests whether a position lies within side-dependent distance limits of an area. After each call,
 * the point reached, its squared distance and the limits chosen stay in the internal fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using AllaLin;

namespace Calranix.LanviVio
{
    public class FocusArea
    {
        public Bound Area;
        /// <summary>
        /// Per-side limits: X applies when the offset is positive in X, Y when it is negative in X,
        /// Z when it is positive in Y, and W when it is negative in Y.
        /// </summary>
        public Vector4 ActiveDistances;

        internal Vector2 _NearestPoint;
        internal float _DistanceSquared;
        internal Vector2 _ActiveDistance;

        public FocusArea(Bound area)
        {
            Area = area;
        }

        /// <summary>
        /// Each axis limit is the smaller of maxDistance and the matching side's ActiveDistances,
        /// and a zero offset component gives a zero limit. Both axes must fit. An offset (5,-3)
        /// with ActiveDistances (10,2,8,4) and maxDistance (6,6) uses limits (6,4) and is in focus.
        /// </summary>
        public bool InFocus(Vector2 position, Vector2 maxDistance)
        {
            Vector2 targetPosition = Area.GetPointVector(position);

            // Calculate Active Distance
            _ActiveDistance = Vector2.Zero;

            if (targetPosition.X > 0)
            {
                _ActiveDistance.X = ActiveDistances.X;
            }
            else if (targetPosition.X < 0)
            {
                _ActiveDistance.X = ActiveDistances.Y;
            }

            if (targetPosition.Y > 0)
            {
                _ActiveDistance.Y = ActiveDistances.Z;
            }
            else if (targetPosition.Y < 0)
            {
                _ActiveDistance.Y = ActiveDistances.W;
            }

            bool inFocus;

            Vector2 maxFocusDistance = Vector2.Min(maxDistance, _ActiveDistance);

            if (Math.Abs(targetPosition.X) <= maxFocusDistance.X && Math.Abs(targetPosition.Y) <= maxFocusDistance.Y)
            {
                inFocus = true;
            }
            else
            {
                inFocus = false;
            }

            _NearestPoint = position + targetPosition;
            _DistanceSquared = Vector2.DistanceSquared(position, _NearestPoint);

            return inFocus;
        }
    }
}
