#region Using Statements
using System;
using System.Collections.Generic;
using Calranix.Pool;
#endregion

namespace RenraLor
{
	/// <summary>Contains object of any type in a plane</summary>
	internal class GridCell : IPoolable
	{
		#region Memebers

		/// <summary>An auto-incremental cell number for debugging reporting purposes</summary>
		internal int cellNo;

		/// <summary>The index of this cell in the collection of cells in it's respective grid</summary>
		internal int Index;

		/// <summary>The objects in this cell</summary>
		internal List<PlatformObject> Objects = new List<PlatformObject>();

		#endregion

		#region IPoolable Member

		bool _InPool;

		public bool InPool
		{
			get { return this._InPool; }
			set { this._InPool = value; }
		}

		bool _BelongsToPool;

		public bool BelongsToPool
		{
			get { return this._BelongsToPool; }
			set { this._BelongsToPool = value; }
		}
		#endregion

		#region Constructor

		/// <summary>Constructor</summary>
		public GridCell()
		{
		}

		#endregion

		#region Pooling

        /// <summary>
        /// Numbers keep rising across pool reuse and are never reset, so a cell's number is not its
        /// Index.
        /// </summary>
        static int _NextCellNo = 0;
		/// <summary>A pool of objects</summary>
		static private Pool<GridCell> _Pool = new Pool<GridCell>(7500, false, true, true);

		/// <summary>Gets an object from the pool</summary>
		/// <returns>Pool object, returns 'null' if no object is available</returns>
		static internal GridCell Get(int index)
		{
			// The pool may be empty, so callers must handle null.
			GridCell t = _Pool.Get();
			if(t != null)
			{
			    t.Objects.Capacity = 10;
			    t.cellNo = GridCell._NextCellNo;
			    t.Index = index;
				GridCell._NextCellNo++;
			}

			return t;
		}

		/// <summary>Returns an object to the pool</summary>
		internal void Return()
		{
			// Objects leaving the cell are marked as in no cell with -1 before the list is
			// cleared.
			foreach(PlatformObject obj in Objects)
				obj.GridCellIndex = -1;
			Objects.Clear();
			// Trimming frees the list's storage while pooled; Get sets the capacity back to 10.
			Objects.TrimExcess();
			_Pool.Return(this);
		}

		/// <summary>Gets pool information</summary>
		/// <returns>PoolMetric</returns>
		public static PoolMetric GetPoolMetrics()
		{
			return _Pool.GetMetrics();
		}
		#endregion
	}
}
