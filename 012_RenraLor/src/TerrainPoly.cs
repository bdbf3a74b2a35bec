/*
 * Builds collision terrain from a closed polygon whose edges become TerrainSurface segments, with
 * a grid over the polygon's bound that narrows which edges a query tests. The constructor builds
 * the surfaces, then the bound, then the grid, because BuildGrid reads both. Each Collision
 * overload asks the grid for nearby surfaces, tests each one through TerrainSurface, and merges
 * the per-edge results into one contact point or one correcting offset. Each tested surface is
 * flagged IsProcessed, and grid results skip surfaces already flagged.
 */
using System;
using System.Collections.Generic;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    public class TerrainPoly : TerrainObject
    {
        Bound _Bound = Bound.Zero;

        public override Bound Bound { get { return _Bound; } }
        public int Vertices { get { return _Vertices.Length; } }
        public PolyVertex[] Verts { get { return _Vertices; } }
        public int Surfaces { get { return _Surfaces.Count; } }

        internal override TerrainType Type { get { return TerrainType.Poly; } }
        public override bool IsFloorOnly { get { return Floor; } }
        
        // Vertices
        PolyVertex[] _Vertices;
        List<TerrainSurface> _Surfaces;

        PolyGrid _Grid;

        public TerrainPoly(PolyVertex[] vertices, bool floorOnly)
        {
            Floor = floorOnly;
            _Vertices = vertices;
            // The higher value lets solid polygons win over floor-only ones when floor hits tie on
            // height in CompareFloor.
            Priority = floorOnly ? 2 : 4;

            BuildSurfaces();
            CalculateBounds();
            BuildGrid();
        }

        /// <summary>
        /// Edge v runs from vertex v to the next one, and the last edge closes back to vertex 0.
        /// </summary>
        private void BuildSurfaces()
        {
            _Surfaces = new List<TerrainSurface>();

            for (int v = 0; v < Vertices; v++)
            {
                int next = v + 1;

                if (next == Vertices)
                    next = 0;

                Angle surfaceAngle = (Angle)(Math.Atan2(_Vertices[next].Y - _Vertices[v].Y,
                    _Vertices[next].X - _Vertices[v].X));

                // Floor-only polygons keep only edges that run towards increasing X. For vertices
                // (0,0), (10,0), (10,10), (0,10) only the first edge, the side along Y = 0,
                // survives, so the winding decides which edges are floors.
                if (Floor && !(Math.Abs(surfaceAngle) < Math.PI / 2))
                {
                    continue;
                }

                TerrainSurface surface = new TerrainSurface(_Vertices[v], _Vertices[next], Floor);
                _Surfaces.Add(surface);

                // Each kept edge is told which sensors to ignore. The comparisons with Angle.Right
                // and Angle.Left pick one wall sensor or both, and the comparisons with Angle.Down
                // add the floor sensor, the ceiling sensor, or both.
                SensorType ignoreSensors = SensorType.None;

                if (surfaceAngle.Degrees < Angle.Right)
                    ignoreSensors = SensorType.LeftWall;
                else if (surfaceAngle > Angle.Right && surfaceAngle != Angle.Left)
                    ignoreSensors = SensorType.RightWall;
                else if (surfaceAngle == Angle.Right || surfaceAngle == Angle.Left)
                    ignoreSensors = SensorType.Wall;

                if (Math.Abs(surfaceAngle) > Angle.Down)
                    ignoreSensors |= SensorType.Floor;
                else if (Math.Abs(surfaceAngle) < Angle.Down)
                    ignoreSensors |= SensorType.Ceiling;
                else ignoreSensors |= (SensorType.Floor | SensorType.Ceiling);

                surface.SetIgnoredSensors(ignoreSensors);
            }
        }

        /// <summary>
        /// Starts as a zero-size bound at the first vertex and widens to contain each later vertex.
        /// With no vertices it stays Bound.Zero.
        /// </summary>
        private void CalculateBounds()
        {
            bool first = true;

            for (int g = 0; g < _Vertices.Length; g++)
            {
                if (first)
                {
                    _Bound = new Bound(_Vertices[g].X, _Vertices[g].Y, 0, 0);
                    first = false;
                }
                else
                    _Bound = Bound.Container(_Bound, _Vertices[g]);
            }
        }

        private void BuildGrid()
        {
            _Grid = PolyGrid.CreateGrid(Bound, _Surfaces);
        }

        /// <summary>
        /// With quickTest the loop ends after the first edge that hits. Otherwise every candidate
        /// edge is tested.
        /// </summary>
        internal override SurfaceCollision Collision(Sensor sensor, Vector2 initialBase, bool quickTest, out Vector2 collisionPoint, out Angle angle)
        {
            SurfaceCollision collision = SurfaceCollision.False;
            collisionPoint = Vector2.Zero;
            angle = Angle.Zero;

            bool first = true;
            float distance = 0;

            System.Collections.Generic.List<TerrainSurface> surfaces;
            bool gridQuery;

            if (_Grid != null)
            {
                // The sensor line's bound and the polygon's location pick candidate edges. Without
                // a grid, all surfaces are tested.
                surfaces = _Grid.GetNearbySurfaces(sensor.Line.Bound, Bound.Location);
                gridQuery = true;
            }
            else
            {
                surfaces = _Surfaces;
                gridQuery = false;
            }

            bool stop = false;
            for(int i = 0; !stop && i < surfaces.Count; i++)
            {
                TerrainSurface surface = surfaces[i];

                if (gridQuery && surface.IsProcessed)
                    continue;

                Vector2 resultCollision;
                Angle resultAngle;

                SurfaceCollision resultSurfaceCollision = surface.Collision(sensor, initialBase, quickTest, out resultCollision, out resultAngle);
                surface.IsProcessed = true;

                if (resultSurfaceCollision == SurfaceCollision.False)
                    continue;
                                
                collision = resultSurfaceCollision;

                #region Collision Point

                // The first hit sets the point and angle. Later hits replace only the axis the
                // sensor measures: floor keeps the smallest Y, ceiling the largest Y, the left
                // wall the largest X, the right wall the smallest X, and a custom sensor the
                // smallest LengthYSquared. The returned kind comes from the last edge that hit,
                // which is not always the one whose point was kept.
                if (first)
                {
                    collisionPoint = resultCollision;
                    angle = resultAngle;
                    first = false;

                    if (sensor.Type == SensorType.Custom)
                    {
                        distance = sensor.Line.LengthYSquared(resultCollision.X);                        
                    }
                }
                else
                {
                    switch (sensor.Type)
                    {
                        case SensorType.Floor: if (resultCollision.Y < collisionPoint.Y) { collisionPoint.Y = resultCollision.Y; angle = resultAngle; } break;
                        case SensorType.LeftWall: if (resultCollision.X > collisionPoint.X) { collisionPoint.X = resultCollision.X; angle = resultAngle; } break;
                        case SensorType.RightWall: if (resultCollision.X < collisionPoint.X) { collisionPoint.X = resultCollision.X; angle = resultAngle; } break;
                        case SensorType.Ceiling: if (resultCollision.Y > collisionPoint.Y) { collisionPoint.Y = resultCollision.Y; angle = resultAngle; } break;
                        case SensorType.Custom:
                            float curDistance = sensor.Line.LengthYSquared(resultCollision.X);
                            if (curDistance < distance) { collisionPoint = resultCollision; angle = resultAngle; distance = curDistance; } break;
                    }
                }

                #endregion

                if (quickTest) stop = true;
            }

            return collision;
        }

        /// <summary>
        /// Merges per-edge push-out offsets axis by axis. Each axis keeps its largest-magnitude fix
        /// until two edges push it in opposite directions; that axis is then zeroed and frozen, so
        /// fix.X of 3 followed by -2 leaves 0. The angle and kind come from the last edge that
        /// enlarged a fix.
        /// </summary>
        internal override SurfaceCollision Collision(BoundingArea boundingArea, Bound bound, Vector2 initialBase, out Angle collisionAngle, out Vector2 fix)
        {
            SurfaceCollision collision = SurfaceCollision.False;
            collisionAngle = Angle.Zero;
            fix = default(Vector2);

            System.Collections.Generic.List<TerrainSurface> surfaces;
            bool gridQuery;

            if (_Grid != null)
            {
                surfaces = _Grid.GetNearbySurfaces(bound, Bound.Location);
                gridQuery = true;
            }
            else
            {
                surfaces = _Surfaces;
                gridQuery = false;
            }

            bool fixHorizontal = true;
            bool fixVertical = true;
            bool setHorizontal = false;
            bool setVertical = false;

            foreach (TerrainSurface surface in surfaces)
            {
                // Once both axes are frozen no edge can change the result, so the remaining grid
                // edges are skipped without being flagged.
                if (gridQuery && (surface.IsProcessed || (!fixHorizontal && !fixVertical)))
                    continue;

                Angle resultCollisionAngle;
                Vector2 resultFix;

                SurfaceCollision resultCollision = surface.Collision(boundingArea, bound, initialBase, out resultCollisionAngle, out resultFix);
                surface.IsProcessed = true;

                if (resultCollision == SurfaceCollision.False)
                    continue;

                bool resultFixed = false;

                if (fixHorizontal)
                {
                    // setHorizontal is only set after fix.X becomes non-zero, so the sign
                    // comparison has a real sign to compare against.
                    if (setHorizontal && resultFix.X != 0 && Math.Sign(resultFix.X) != Math.Sign(fix.X))
                    {
                        fixHorizontal = false;
                        fix.X = 0;
                    }
                    else if ((Math.Abs(resultFix.X) > Math.Abs(fix.X)))
                    {
                        fix.X = resultFix.X;
                        resultFixed = true;
                        setHorizontal = true;
                    }
                }

                if (fixVertical)
                {
                    if (setVertical && resultFix.Y != 0 && Math.Sign(resultFix.Y) != Math.Sign(fix.Y))
                    {
                        fixVertical = false;
                        fix.Y = 0;
                    }
                    else if ((Math.Abs(resultFix.Y) > Math.Abs(fix.Y)))
                    {
                        fix.Y = resultFix.Y;
                        resultFixed = true;
                        setVertical = true;
                    }
                }

                if (resultFixed)
                {
                    collisionAngle = resultCollisionAngle;
                    collision = resultCollision;
                }
            }

            return collision;
        }
    }
}
