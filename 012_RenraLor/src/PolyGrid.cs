/*
 * Splits a polygon's terrain surfaces into a grid of equal cells, so that collision tests only
 * look at surfaces near a query bound. CreateGrid picks the cell size from the average surface
 * bound and builds the grid, or returns null when partitioning would not help. The constructor
 * then puts each surface into every cell its line bound covers, through AddSurface. GetBoundCells
 * turns a world-space bound into an inclusive range of cell indices relative to the polygon's
 * offset, and GetNearbySurfaces collects the surfaces of those cells into one list.
 */
using System.Collections.Generic;
using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
    /// <summary>
    /// Used to implement a quadtree/grid combined partition of a polydrawable defined by bitmap.
    /// </summary>
    /// <remarks>Each grid cell contains a list of nearby surfaces to check for collision.  This maintains high performance for larger images when test for collision are many</remarks>
    internal class PolyGrid
    {
		/// <summary>
		/// Cells are never smaller than this on either axis, even when the surfaces average
		/// smaller.
		/// </summary>
		private const int MinCellSize = 3;
		/// <summary>
		/// A polygon needs more than this many surfaces, so at least six, before CreateGrid
		/// partitions it.
		/// </summary>
		private const int MinSurfaces = 5;

        /// <summary>
        /// Shared by every PolyGrid and cleared on each GetNearbySurfaces call, so a returned list
        /// is only valid until the next call on any grid.
        /// </summary>
        private static List<TerrainSurface> _NearbySurfaces = new List<TerrainSurface>(10);

        /// <summary>
        /// Indexed [column][row]; a surface whose bound spans several cells is stored in each of
        /// them.
        /// </summary>
        private List<TerrainSurface>[][] _Grid;
        private int _CellWidth;
        private int _CellHeight;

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

        internal bool Empty
        {
            get { return _Grid == null; }
        }

        internal PolyGrid(int width, int height, int cellWidth, int cellHeight, Microsoft.Xna.Framework.Vector2 polyOffset, List<TerrainSurface> surfaces)
        {
            _CellWidth = cellWidth;
            _CellHeight = cellHeight;
            _Grid = new List<TerrainSurface>[width][];
            for (int c = 0; c < width; c++)
            {
                _Grid[c] = new List<TerrainSurface>[height];
                for (int r = 0; r < height; r++)
                    _Grid[c][r] = new List<TerrainSurface>();
            }
            for (int s = 0; s < surfaces.Count; s++)
                AddSurface(surfaces[s], polyOffset);
        }

		/// <summary>
		/// Example: eight surfaces averaging 12 by 8 over a 100 by 40 polygon give 12 by 8 cells,
		/// and a grid of ceil(100/12)=9 columns by ceil(40/8)=5 rows. A null result means the
		/// polygon is not partitioned.
		/// </summary>
		internal static PolyGrid CreateGrid(Bound polyBound, List<TerrainSurface> surfaces)
		{
			PolyGrid result = null;

			if (surfaces.Count > MinSurfaces)
			{
				float averageSurfaceWidth = 0f;
				float averageSurfaceHeight = 0f;
				for (int s = 0; s < surfaces.Count; s++)
				{
					averageSurfaceWidth += surfaces[s].Bound.Width;
					averageSurfaceHeight += surfaces[s].Bound.Height;
				}
				averageSurfaceHeight /= surfaces.Count;
				averageSurfaceWidth /= surfaces.Count;

				int gridCellWidth = System.Math.Max(Float.Round(averageSurfaceWidth), MinCellSize);
				int gridCellHeight = System.Math.Max(Float.Round(averageSurfaceHeight), MinCellSize);

				int gridWidth = (int)System.Math.Ceiling(polyBound.Width / gridCellWidth);
				int gridHeight = (int)System.Math.Ceiling(polyBound.Height / gridCellHeight);

				if (gridWidth > 1 || gridHeight > 1)
					result = new PolyGrid(gridWidth, gridHeight, gridCellWidth, gridCellHeight, polyBound.Location, surfaces);  //Partition only if there's more than one column or row
			}
			return result;
		}

        /// <summary>
        /// The returned Rectangle holds a start cell and a span, so Right and Bottom are the last
        /// cell indices and callers loop up to them inclusively. Example: with 12 by 8 cells and
        /// offset (100,50), a bound at (130,60) of size 20 by 10 gives columns 2 to 4 and rows 1 to
        /// 2.
        /// </summary>
        internal Rectangle GetBoundCells(Bound bound, Vector2 polyOffset)
        {
            bound.X -= polyOffset.X;
            bound.Y -= polyOffset.Y;

            int leftCell = (int)(bound.Left / _CellWidth);
            int topCell = (int)(bound.Top / _CellHeight);
            int rightCell = (int)(bound.Right / _CellWidth) - leftCell;  //Width boundaries in the grid
            int bottomCell = (int)(bound.Bottom / _CellHeight) - topCell;  //Height boundaries in the grid

            Rectangle boundCells = new Rectangle(leftCell, topCell, rightCell, bottomCell);

            if (boundCells.Left < 0)
                boundCells.X = 0;
            if (boundCells.Top < 0)
                boundCells.Y = 0;
            // Shrinks the span so that Right and Bottom stop at the last column and row index.
            if (boundCells.Right >= Width)
                boundCells.Width = Width - 1 - boundCells.X;
            if (boundCells.Bottom >= Height)
                boundCells.Height = Height - 1 - boundCells.Y;

            return boundCells;
        }

        internal void AddSurface(TerrainSurface surface, Vector2 polyOffset)
        {
            Rectangle boundCells = GetBoundCells(surface.Line.Bound, polyOffset);

            for (int c = boundCells.Left; c <= boundCells.Right; c++)
                for (int r = boundCells.Top; r <= boundCells.Bottom; r++)
                    _Grid[c][r].Add(surface);
        }

        internal List<TerrainSurface> GetNearbySurfaces(Bound bound, Vector2 polyOffset)
        {
            _NearbySurfaces.Clear();
            
            Rectangle boundCells = GetBoundCells(bound, polyOffset);

            for (int c = boundCells.Left; c <= boundCells.Right; c++)
                for (int r = boundCells.Top; r <= boundCells.Bottom; r++)
                    for (int s = 0; s < _Grid[c][r].Count; s++)
                    {
                        _NearbySurfaces.Add(_Grid[c][r][s]);
                        // A surface stored in several cells is added once per cell, so IsProcessed
                        // is reset here and the caller can mark surfaces it has already handled.
                        _Grid[c][r][s].IsProcessed = false;
                    }

            return _NearbySurfaces;
        }
    }
}
