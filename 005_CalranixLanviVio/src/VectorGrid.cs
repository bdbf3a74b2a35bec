/*
 * A uniform spatial grid that stores each vector object in the cells its bound touches, so the
 * visible objects can be gathered from only the cells under the camera. Rebuild empties every cell
 * and re-adds the given objects. GetVisibleObjects collects the contents of the covered cells into
 * one static list shared by all grids and resets each object's Processed flag. An object added to
 * several cells appears once per cell in that list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AllaLin;

namespace Calranix.LanviVio
{
    internal class VectorGrid
    {
        private float _CellWidth;
        private float _CellHeight;
        private List<VectorObject>[][] _Grid;

        internal float CellWidth
        {
            get
            {
                return _CellWidth;
            }
        }

        internal float CellHeight
        {
            get
            {
                return _CellHeight;
            }
        }

        internal int Width
        {
            get
            {
                if (_Grid != null)
                {
                    return _Grid.Length;
                }

                return 0;
            }
        }

        internal int Height
        {
            get
            {
                if (Width > 0)
                {
                    return _Grid[0].Length;
                }

                return 0;
            }
        }

        internal int Cells
        {
            get
            {
                return Width * Height;
            }
        }

        /// <summary>
        /// Cell counts are the map size over the cell size, rounded up, so 1000 by 500 with
        /// 256-pixel cells gives 4 by 2. The grid is allocated only when both cell sizes are
        /// positive and there is more than one cell. Otherwise Width, Height and Cells report 0.
        /// </summary>
        internal VectorGrid(float cellWidth, float cellHeight, float mapWidth, float mapHeight)
        {
            _CellWidth = cellWidth;
            _CellHeight = cellHeight;

            if (cellWidth > 0 && cellHeight > 0)
            {
                int width = (int)Math.Ceiling(mapWidth / cellWidth);
                int height = (int)Math.Ceiling(mapHeight / cellHeight);

                if (width > 1 || height > 1)
                {
                    _Grid = new List<VectorObject>[width][];

                    for (int i = 0; i < width; i++)
                    {
                        _Grid[i] = new List<VectorObject>[height];

                        for (int j = 0; j < height; j++)
                        {
                            _Grid[i][j] = new List<VectorObject>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every cell is emptied before re-adding, so objects missing from the list are dropped
        /// from the grid.
        /// </summary>
        internal void Rebuild(List<VectorObject> objects)
        {
            // Clear Grid
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    _Grid[i][j].Clear();
                }
            }

            // Rebuild Grid
            foreach (VectorObject vectorObject in objects)
            {
                AddObject(vectorObject);
            }
        }

        /// <summary>
        /// Turns the bound into cell indices by truncating division, and the region's Width and
        /// Height are index differences. Right and Bottom therefore name the last covered cell, and
        /// the loops include them. Left 300 and right 700 with 256-pixel cells cover cells 1 and 2.
        /// Each covered cell still gets the object only if IsVisible returns true for that cell's
        /// bound.
        /// </summary>
        internal void AddObject(VectorObject obj)
        {
            Bound objBound = obj.Bound;
            int left = (int)(objBound.Left / _CellWidth);
            int top = (int)(objBound.Top / _CellHeight);
            int cellWidth = (int)(objBound.Right / _CellWidth) - left;
            int cellHeight = (int)(objBound.Bottom / _CellHeight) - top;

            Rectangle region = new Rectangle(left, top, cellWidth, cellHeight);

            // Cap Regions
            if (region.Left < 0)
            {
                region.X = 0;
            }

            if (region.Top < 0)
            {
                region.Y = 0;
            }

            // Clamps the last index to Width - 1 or Height - 1, since the loops below include
            // Right and Bottom.
            if (region.Right >= Width)
            {
                region.Width = Width - 1 - region.X;
            }

            if (region.Bottom >= Height)
            {
                region.Height = Height - 1 - region.Y;
            }

            for (int i = region.Left; i <= region.Right; i++)
            {
                for (int j = region.Top; j <= region.Bottom; j++)
                {
                    Bound cellBound = new Bound(i * _CellWidth, j * _CellHeight, _CellWidth, _CellHeight);

                    if (obj.IsVisible(cellBound))
                    {
                        _Grid[i][j].Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every grid and cleared on each GetVisibleObjects call, so a returned list is
        /// only valid until the next call on any grid.
        /// </summary>
        static List<VectorObject> _VisibleObjects = new List<VectorObject>();

        /// <summary>
        /// The first cell is the floor of minus position over the cell size, and the last is the
        /// ceiling of that plus the camera size in cells. Position -300, cell 256 and camera width
        /// 640 give 1.17, min 1 and max ceil(3.67) = 4, which is then clamped to the grid.
        /// </summary>
        internal List<VectorObject> GetVisibleObjects(Camera camera, Vector2 position)
        {
            float displayTilesX = (camera.Width / _CellWidth);
            float displayTilesY = (camera.Height / _CellHeight);

            Vector2 relativePosition = position * -1;
            float tileX = relativePosition.X / _CellWidth;
            float tileY = relativePosition.Y / _CellHeight;

            int minValueX = (int)Math.Floor(tileX);
            int minValueY = (int)Math.Floor(tileY);
            int maxValueX = (int)Math.Ceiling(tileX + displayTilesX);
            int maxValueY = (int)Math.Ceiling(tileY + displayTilesY);

            // Cap Regions
            if (minValueX < 0)
            {
                minValueX = 0;
            }

            if (minValueY < 0)
            {
                minValueY = 0;
            }

            if (maxValueX >= Width)
            {
                maxValueX = Width - 1;
            }

            if (maxValueY >= Height)
            {
                maxValueY = Height - 1;
            }

            _VisibleObjects.Clear();

            // Add Objects
            for (int i = minValueX; i <= maxValueX; i++)
            {
                for (int j = minValueY; j <= maxValueY; j++)
                {
                    for (int k = 0; k < _Grid[i][j].Count; k++)
                    {
                        // Processed is reset to false on every collected object, including repeats
                        // of the same object from other cells.
                        _Grid[i][j][k].Processed = false;
                        _VisibleObjects.Add(_Grid[i][j][k]);
                    }
                }
            }

            return _VisibleObjects;
        }
    }
}
