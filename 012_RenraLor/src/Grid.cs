/*
 * Keeps platform objects in a two-level grid over a world bound so that collision queries only
 * visit cells near a point. Slot 0 of each per-level array describes the coarse level and slot 1
 * the fine level, and both levels share one flat cell array with the fine cells placed after the
 * Cells[0] coarse ones. Add files an object under the cell that holds its centre. Objects flagged
 * AlwaysTest bypass the cells and are returned by every query on their layer. Refresh files a
 * moved object again, and SetBound or UpdateDimensions rebuild the cells and file their contents
 * again.
 */
using System;
using System.Collections.Generic;
using Calranix;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    internal class Grid
    {
        internal const int NoIndex = -1;

        /// <summary>
        /// Cell index is x + y * CellsWide[g] + g * Cells[0]: with Cells[0] = 60 and CellsWide[1] =
        /// 40, fine cell (3, 2) sits at 3 + 80 + 60 = 143. Entries are null from Clear until the
        /// next UpdateDimensions, so Add and GetNearObjects need the cells filled first.
        /// </summary>
        private GridCell[] _Grid;

        internal readonly int[] CellSize;
        internal readonly int[] CellsWide;
        internal readonly int[] CellsHigh;
        internal readonly int[] Cells;

        internal int Objects { get { return _ObjectCount; } }
        private int _ObjectCount = 0;

        private bool _GridCreated = false;
        private AllaLin.Bound _Bound;

        private List<PlatformObject> _NearbyObjects = new List<PlatformObject>();
        private List<PlatformObject> _AlwaysTestObjects = new List<PlatformObject>();

        internal Grid(int largeCellSize, int smallCellSize, Bound worldBound)
        {
            CellsWide = new int[2];
            CellsHigh = new int[2];
            CellSize = new int[] { largeCellSize, smallCellSize };
            Cells = new int[2];

            _Grid = new GridCell[0];
            _Bound = worldBound;
            
            UpdateDimensions();
        }

        internal void SetBound(Bound bound)
        {
            _Bound = bound;
            UpdateDimensions();
        }

        internal void UpdateDimensions()
        {
            for (int g = 0; g < 2; g++)
            {
                CellsWide[g] = (int)Math.Ceiling(_Bound.Width / CellSize[g]);
                CellsHigh[g] = (int)Math.Ceiling(_Bound.Height / CellSize[g]);
                Cells[g] = CellsWide[g] * CellsHigh[g];
            }

            int size = Cells[0] + Cells[1];
            // Every cell is replaced by a freshly pooled one, so objects added before a resize are
            // gathered from the old cells first and filed again into the new ones afterwards.
            List<PlatformObject> existing = new List<PlatformObject>();
            if (_GridCreated)
            {
                foreach (GridCell cell in _Grid)
                    existing.AddRange(cell.Objects);
                Clear();
            }
            Array.Resize<GridCell>(ref _Grid, size);
            for (int g = 0; g < size; g++)
            {
                _Grid[g] = GridCell.Get(g);
            }
            
            _GridCreated = true;

            foreach (PlatformObject obj in existing)
            {
                // Reset so that an object whose centre now falls outside the new bound does not
                // keep an index into the old layout.
                obj.GridCellIndex = NoIndex;
                Add(obj);
            }
        }

        /// <summary>
        /// Coordinates are measured from the bound's top-left corner and are written even for
        /// positions outside it, in which case the method returns false.
        /// </summary>
        private bool GetCellCoords(int grid, Vector2 worldPosition, out int x, out int y)
        {
            worldPosition -= new Vector2(_Bound.X, _Bound.Y);

            x = (int)Math.Floor(worldPosition.X / CellSize[grid]);
            y = (int)Math.Floor(worldPosition.Y / CellSize[grid]);

            if (x < 0 || x >= CellsWide[grid] || y < 0 || y >= CellsHigh[grid])
            {
                return false;
            }

            return true;
        }

        internal void Add(PlatformObject obj)
        {
            int x;
            int y;
            int index;
            int g;

            if (obj != null && obj.BoundingArea != null)
            {
                if (obj.AlwaysTest)
                {
                    _AlwaysTestObjects.Add(obj);
                }
                else
                {
                    // An object only goes to the coarse level when it is strictly larger than a
                    // fine cell, so one exactly a fine cell wide stays fine.
                    if (obj.Bound.Width > CellSize[1] || obj.Bound.Height > CellSize[1])
                        g = 0;
                    else
                        g = 1;

                    // A centre outside the bound leaves the object unfiled and uncounted. Add does
                    // not check for an earlier filing, so Refresh removes the object before adding
                    // it again.
                    if (GetCellCoords(g, obj.Bound.Centre, out x, out y))
                    {
                        index = x + y * CellsWide[g] + g * Cells[0];
                        _Grid[index].Objects.Add(obj);
                        obj.GridCellIndex = index;
                        _ObjectCount++;
                    }
                }
            }
        }

        internal void Remove(PlatformObject obj)
        {
            GridCell cell;
            int index;

            if (obj != null)
            {
                if (obj.AlwaysTest)
                {
                    _AlwaysTestObjects.Remove(obj);
                }
                else
                {
                    // Objects that never got a cell keep NoIndex and leave the count unchanged.
                    if (obj.GridCellIndex != NoIndex)
                    {
                        cell = _Grid[obj.GridCellIndex];
                        index = cell.Objects.IndexOf(obj);

                        if (index > -1)
                            cell.Objects.RemoveAt(index);

                        obj.GridCellIndex = NoIndex;
                        _ObjectCount--;
                    }
                }
            }
        }

        /// <summary>
        /// obj must not be null. AlwaysTest objects are skipped because their list membership does
        /// not depend on position.
        /// </summary>
        internal void Refresh(PlatformObject obj)
        {
            if (!obj.AlwaysTest)
            {
                Remove(obj);
                Add(obj);
            }
        }

        /// <summary>
        /// Returns cells to their pool and zeroes the count. The AlwaysTest list and each object's
        /// GridCellIndex are left as they are.
        /// </summary>
        internal void Clear()
        {
            if (_GridCreated)
            {
                foreach (GridCell cell in _Grid)
                {
                    cell.Return();
                }

                Array.Clear(_Grid, 0, _Grid.Length);
            }

            _GridCreated = false;
            _ObjectCount = 0;
        }

        /// <summary>
        /// The same list instance is cleared and returned on every call, so a caller must finish
        /// with it before the next query.
        /// </summary>
        internal List<PlatformObject> GetNearObjects(Vector2 position, int layer, Vector2 size)
        {
            _NearbyObjects.Clear();
            int x2;
            int y2;
            int gridIndex2;
            int sizeX;
            int sizeY;
            int startX;
            int startY;
            int width;
            int height;
            GridCell cell;

            for (int g = 0; g < 2; g++)
            {
                // The in-bounds result is ignored, so clamping handles positions outside the
                // bound. Such a position leaves start past end and no cell is visited: x2 = -5
                // with sizeX 1 gives startX 0 and width -4.
                GetCellCoords(g, position, out x2, out y2);
                // The block reaches ceil(size / cell size) cells on each side: with cells of 64
                // and size (100, 40), cell (5, 3) searches x 3..7 and y 2..4.
                sizeX = (int)Math.Ceiling(size.X / CellSize[g]);
                sizeY = (int)Math.Ceiling(size.Y / CellSize[g]);
                startX = x2 - sizeX;
                startY = y2 - sizeY;
                width = startX + sizeX * 2;
                height = startY + sizeY * 2;

                if (startX < 0) startX = 0;
                if (startY < 0) startY = 0;
                if (width >= CellsWide[g]) width = CellsWide[g] - 1;
                if (height >= CellsHigh[g]) height = CellsHigh[g] - 1;

                for (int x = startX; x <= width; x++)
                {
                    for (int y = startY; y <= height; y++)
                    {
                        gridIndex2 = x + y * CellsWide[g] + g * Cells[0];
                        cell = _Grid[gridIndex2];

                        foreach (PlatformObject obj in cell.Objects)
                        {
                            if (layer == obj.Layer)
                                _NearbyObjects.Add(obj);
                        }
                    }
                }
            }

            foreach (PlatformObject obj in _AlwaysTestObjects)
            {
                if (layer == obj.Layer)
                    _NearbyObjects.Add(obj);
            }

            return _NearbyObjects;
        }

        /// <summary>
        /// For a line area the query is sized by the line's bound at the centre, inflated by its
        /// radius. Returns null without a bounding area, and the object itself is in the result
        /// when it is filed on that layer.
        /// </summary>
        internal List<PlatformObject> GetNearObjects(PlatformObject obj)
        {
            if (obj.BoundingArea != null)
            {
                Bound bound;
                Vector2 center = obj.Bound.Centre;

                if (obj.BoundingArea is BoundingLine)
                {
                    BoundingLine line = (BoundingLine)obj.BoundingArea;
                    bound = line.Bound(center);
                    bound.Inflate(line.Radius);
                }
                else
                    bound = obj.Bound;

                Vector2 boundSize = new Vector2(bound.Width, bound.Height);
                return GetNearObjects(center, obj.Layer, boundSize);
            }

            return null;
        }
    }
}
