/*
 * Sorts terrain objects into a grid of equal cells, so that an object's bound is only tested
 * against terrain in the cells it covers. The constructor sizes the grid from the terrain size. It
 * leaves the grid null when the cell size is not positive or there would be just one cell; Width
 * and Height are then zero, AddObject adds nothing and NearbyObjects returns an empty list.
 * Rebuild and AddObject place objects by their own bound, while NearbyObjects first shifts the
 * query bound by the terrain's location, so object bounds are expected relative to the terrain's
 * top-left.
 */
using System.Collections.Generic;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    /// <summary>
    /// Consolidates and partitions terrain into a grid structure to facilitate fast collision detection
    /// </summary>
    internal class TerrainGrid
    {
        /// <summary>
        /// Both lists are reused between calls; the list NearbyObjects returns is overwritten by
        /// its next call.
        /// </summary>
        private List<TerrainObject> _ProvisionalNearbyTerrain = new List<TerrainObject>();
        private List<TerrainObject> _NearbyTerrain = new List<TerrainObject>();
        private float _CellWidth;
        private float _CellHeight;
        /// <summary>
        /// Indexed [column][row]; an object overlapping several cells is stored in each of them.
        /// </summary>
        private List<TerrainObject>[][] _Grid;

        internal float CellWidth
        {
            get { return _CellWidth; }
        }

        internal float CellHeight
        {
            get { return _CellHeight; }
        }

        internal int Width
        {
            get
            {
                if (_Grid != null)
                    return _Grid.Length;
                return 0;
            }
        }

        internal int Height
        {
            get
            {
                if (Width > 0)
                    return _Grid[0].Length;
                return 0;
            }
        }

        internal int Cells
        {
            get { return Width * Height; }
        }

        internal TerrainGrid(float cellWidth, float cellHeight, float terrainWidth, float terrainHeight)
        {
            _CellWidth = cellWidth;
            _CellHeight = cellHeight;

            if (cellWidth > 0f && cellHeight > 0f)
            {
                // Example: 64 by 64 cells over a 300 by 100 terrain give ceil(300/64)=5 columns
                // and ceil(100/64)=2 rows, while a 50 by 60 terrain gives a single cell and no
                // grid.
                int gridWidth = (int)System.Math.Ceiling(terrainWidth / cellWidth);
                int gridHeight = (int)System.Math.Ceiling(terrainHeight / cellHeight);

                if (gridWidth > 1 || gridHeight > 1)  //Only split terrain up to accelerate collision if the grid size (i.e. size of the terrain) is larger than the cell size
                {
                    _Grid = new List<TerrainObject>[gridWidth][];
                    for (int c = 0; c < gridWidth; c++)
                    {
                        _Grid[c] = new List<TerrainObject>[gridHeight];
                        for (int r = 0; r < gridHeight; r++)
                            _Grid[c][r] = new List<TerrainObject>();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every cell list with a new one, then re-adds each object; the grid keeps the
        /// dimensions set by the constructor.
        /// </summary>
        internal void Rebuild(List<TerrainObject> objects)
        {
            //Empty the cells
            for (int c = 0; c < Width; c++)
                for (int r = 0; r < Height; r++)
                    _Grid[c][r] = new List<TerrainObject>();

            //Repopulate the cells
            foreach (TerrainObject obj in objects)
                AddObject(obj);
        }

        /// <summary>
        /// Example: with 64 by 64 cells, a bound at (100,10) of size 50 by 20 gives candidate
        /// columns 1 to 2 and row 0. Each candidate cell is then checked with Overlap, and only
        /// cells the bound actually overlaps receive the object.
        /// </summary>
        internal void AddObject(TerrainObject obj)
        {
            Bound bound = obj.Bound;
            int columnStart = (int)(bound.X / _CellWidth);
            int rowStart = (int)(bound.Y / _CellHeight);
            int columnEnd = (int)(bound.Right / _CellWidth);
            int rowEnd = (int)(bound.Bottom / _CellHeight);
            
            if (columnStart < 0)
                columnStart = 0;
            if (rowStart < 0)
                rowStart = 0;
            if (columnEnd >= Width)
                columnEnd = Width - 1;
            if (rowEnd >= Height)
                rowEnd = Height - 1;

            for (int c = columnStart; c <= columnEnd; c++)
                for (int r = rowStart; r <= rowEnd; r++)
                {
                    Bound cell = new Bound(c * _CellWidth, r * _CellHeight, _CellWidth, _CellHeight);
                    if (obj.Bound.Overlap(cell))
                        _Grid[c][r].Add(obj);
                }
        }

        internal List<TerrainObject> NearbyObjects(Bound terrainBound, Bound objectBound, List<TerrainObject> objects)
        {
            _NearbyTerrain.Clear();
            _ProvisionalNearbyTerrain.Clear();

            //Adjust screen projection to account for positioning within world space
            objectBound.Location -= terrainBound.Location;
            
            int columnStart = (int)(objectBound.Left / _CellWidth);
            if (columnStart < 0)
                columnStart = 0;
            int columnEnd = (int)(objectBound.Right / _CellWidth);
            if (columnEnd >= Width)
                columnEnd = Width - 1;

            int rowStart = (int)(objectBound.Top / _CellHeight);
            if (rowStart < 0)
                rowStart = 0;
            int rowEnd = (int)(objectBound.Bottom / _CellHeight);
            if (rowEnd >= Height)
                rowEnd = Height - 1;

            // Every flag in the covered cells is reset before any is set in the loop below. Doing
            // both in one pass would let a later cell reset an object that was already added, so
            // it would be added twice.
            for (int c = columnStart; c <= columnEnd; c++)
                for (int r = rowStart; r <= rowEnd; r++)
                    for (int o = 0; o < _Grid[c][r].Count; o++)
                    {
                        _Grid[c][r][o].Processed = false;
                        _ProvisionalNearbyTerrain.Add(_Grid[c][r][o]);
                    }

            for (int o = 0; o < _ProvisionalNearbyTerrain.Count; o++)
            {
                // A candidate is kept only if its own bound overlaps the shifted query bound. The
                // first copy sets Processed, so copies from other cells are skipped, and the
                // returned objects are left with Processed set.
                if (!_ProvisionalNearbyTerrain[o].Processed && _ProvisionalNearbyTerrain[o].Bound.Overlap(objectBound))
                {
                    _ProvisionalNearbyTerrain[o].Processed = true;  //Ensure no duplicate terrain
                    _NearbyTerrain.Add(_ProvisionalNearbyTerrain[o]);
                }
            }

            return _NearbyTerrain;
        }
    }
}
