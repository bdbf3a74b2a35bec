/*
 * Draws a set of vector shapes (lines, polygons and rectangles) as one object with additive
 * blending. Shapes are kept in a list. When the grid has more than one cell, they are also
 * registered in a VectorGrid, which Render asks for the objects visible to the camera; otherwise
 * every shape is a candidate. Candidates are sorted, tested against the camera bound moved into
 * the map's own coordinates, and rendered at RenderPosition.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;

namespace Calranix.LanviVio
{
    public class VectorMap : LanviVioObject
    {
        private Vector2 _Handle = Vector2.Zero;
        
        public Vector2 Dimensions;

        private List<VectorObject> _Objects = new List<VectorObject>();
        /// <summary>
        /// AddObject and Render use the grid only when it reports more than one cell.
        /// </summary>
        private VectorGrid _Grid;

        internal override float Width{ get { return Dimensions.X; } }
        internal override float Height{ get { return Dimensions.Y; } }
        public int Objects { get { return _Objects.Count; } }

        /// <summary>
        /// Zero cell sizes are passed to the grid; Render uses the grid only if it reports more
        /// than one cell.
        /// </summary>
        public VectorMap(float width, float height)
        {
            Dimensions = new Vector2(width, height);
            _Grid = new VectorGrid(0.0f, 0.0f, width, height);
        }

        public VectorMap(float width, float height, float gridCellWidth, float gridCellHeight)
        {
            Dimensions = new Vector2(width, height);
            _Grid = new VectorGrid(gridCellWidth, gridCellHeight, width, height);
        }

        /// <summary>
        /// Refills the grid from the current object list, bringing it back in line with the list
        /// after removals.
        /// </summary>
        public void RebuildGrid()
        {
            _Grid.Rebuild(_Objects);
        }

        private void AddObject(VectorObject obj)
        {
            _Objects.Add(obj);
            if (_Grid.Cells > 1)
            {
                _Grid.AddObject(obj);
            }
        }

        public VectorLine AddLine(Vector2 start, Vector2 end, float neonWidth)
        {
            VectorLine line = new VectorLine(start, end, neonWidth);
            AddObject(line);
            return line;
        }

        public VectorLine AddLine(Vector2 start, Vector2 end, float neonWidth, Color color)
        {
            VectorLine line = AddLine(start, end, neonWidth);
            line.Color = color;
            return line;
        }

        public VectorPoly AddPoly(PolyVertex[] vertices, float neonWidth, bool filled = true, float gapWidth = 1.0f)
        {
            VectorPoly poly = new VectorPoly(vertices, neonWidth, filled, gapWidth);
            AddObject(poly);
            return poly;
        }

        public VectorPoly AddPoly(PolyVertex[] vertices, float neonWidth, Color color, bool filled = true, float gapWidth = 1.0f)
        {
            VectorPoly poly = AddPoly(vertices, neonWidth, filled, gapWidth);
            poly.Color = color;
            return poly;
        }

        public VectorRect AddRectangle(Vector2 position, float width, float height, float neonWidth, bool filled = true, float gapWidth = 1.0f)
        {
            VectorRect rectangle = new VectorRect(position, width, height, neonWidth, filled, gapWidth);
            AddObject(rectangle);
            return rectangle;
        }

        public VectorRect AddRectangle(Vector2 position, float width, float height, float neonWidth, Color color, bool filled = true, float gapWidth = 1.0f)
        {
            VectorRect rectangle = AddRectangle(position, width, height, neonWidth, filled, gapWidth);
            rectangle.Color = color;
            return rectangle;
        }

        public override Vector2 Handle
        {
            get { return _Handle; }
            set { _Handle = value; }
        }

        /// <summary>
        /// Removes the shape from the list only; any grid entry stays until RebuildGrid is called.
        /// </summary>
        public void RemoveObject(VectorObject obj)
        {
            _Objects.Remove(obj);
        }

        /// <summary>
        /// The grid is rebuilt from the now empty list, so it keeps no entries for removed shapes.
        /// </summary>
        public void ClearObjects()
        {
            _Objects.Clear();
            _Grid.Rebuild(_Objects);
        }

        /// <summary>
        /// Fixed to additive blending and LinearClamp sampling; assignments to either property are
        /// ignored.
        /// </summary>
        public override BlendState BlendState { get { return BlendState.Additive; } set { } }
        public override SamplerState SamplerState { get { return SamplerState.LinearClamp; } set { } }
        /// <summary>
        /// Static and reused by every map's Render, so it holds only the candidates from the most
        /// recent call.
        /// </summary>
        private static List<VectorObject> _RenderObjects = new List<VectorObject>();

        internal override void Render(Camera camera, Color color)
        {
            base.Render(camera, color);
            _RenderObjects.Clear();

            bool processedFlags = false;
            if (_Grid.Cells > 1)
            {
                // The grid's result replaces the shared list instead of being copied into it.
                _RenderObjects = _Grid.GetVisibleObjects(camera, RenderPosition);
                processedFlags = true;
            }
            else
            {
                foreach (var obj in _Objects)
                {
                    _RenderObjects.Add(obj);
                }
            }

            // Sorting uses VectorObject's own comparison, which sets the drawing order.
            _RenderObjects.Sort();

            Bound cameraBound = camera.Bound;
            // Shifting the camera bound by RenderPosition lets IsVisible test shapes in map-local
            // coordinates.
            cameraBound.Location -= RenderPosition;
            foreach (VectorObject obj in _RenderObjects)
            {
                // Each shape reached is marked Processed; only on the grid path does an existing
                // mark cause the shape to be skipped.
                if (!processedFlags || !obj.Processed)
                {
                    obj.Processed = true;
                    if (obj.IsVisible(cameraBound))
                    {
                        obj.Render(camera, RenderPosition, ShadedColor, this);
                    } 
                }
            }
        }
    }
}
