using AllaLin;
using Calranix.Pool;

namespace RenraLor
{
	/// <summary>
	/// A pool-based container for collision results from a physics step
	/// </summary>
	public abstract class CollisionEvent : IPoolable
	{
        /// <summary>
        /// The collided object
        /// </summary>
		protected PlatformObject _Object;

		/// <summary>
		/// The collided object
		/// </summary>
		public PlatformObject Object { get { return _Object; } }

		/// <summary>
		/// Return the object to its pool
		/// </summary>
		public abstract void Return();
		/// <summary>
		/// Pool bookkeeping flags, set and read by the pool rather than by this class.
		/// </summary>
		public bool InPool { get; set; }
		public bool BelongsToPool { get; set; }
	}
}
