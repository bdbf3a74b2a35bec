#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Calranix.Pool;
#endregion

namespace RenraLor
{
	/// <summary>A configureable event type detailing crossing of platform boundaries</summary>
	/// <see cref="PlatformBoundary"/>
	public class BoundaryEvent : IPoolable
	{
		#region Memebers

		/// <summary>The object that had the event happen to</summary>
		public PlatformObject Object;

		/// <summary>The boundary that was crossed</summary>
		public PlatformBoundary Boundary;

		/// <summary>The distance that was crossed past the boundary</summary>
		public float Distance;

		#endregion

		#region IPoolable Members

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
		public BoundaryEvent()
		{
		}

		#endregion

		#region Setup

		/// <summary>Prepares an object</summary>
		private void Setup(PlatformObject obj, PlatformBoundary boundary, float distance)
		{
			Object = obj;
			Boundary = boundary;
			Distance = distance;
		}

		#endregion

		#region Pooling

		/// <summary>A pool of objects</summary>
		private static Pool<BoundaryEvent> _Pool = new Pool<BoundaryEvent>(30, false, true, true);

		/// <summary>Gets an object from the pool</summary>
		/// <returns>Pool object, returns 'null' if no object is available</returns>
		public static BoundaryEvent Get(PlatformObject obj, PlatformBoundary boundary, float distance)
		{
			// The pool may be empty and give null; Setup runs only on a real event, so fields of a
			// returned event stay from its last use until it is handed out again.
			BoundaryEvent t = _Pool.Get();
			if (t != null)
			{
				t.Setup(obj, boundary, distance);
			}

			return t;
		}

		/// <summary>Returns an object to the pool</summary>
		public void Return()
		{
			// Fields are not cleared on return, so a returned event still holds its object until
			// reused.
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
