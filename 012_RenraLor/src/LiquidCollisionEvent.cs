using AllaLin;
using Calranix.Pool;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	/// <summary>
	/// A container for liquid collision results from a physics step
	/// </summary>
	public class LiquidCollisionEvent : CollisionEvent
	{
		/// <summary>
		/// Shared by all liquid events; Get returns null when the pool yields nothing.
		/// </summary>
		private static Pool<LiquidCollisionEvent> _Pool = new Pool<LiquidCollisionEvent>(30, false, true, true);

		/// <summary>
		/// The height of the liquid surface as a y-coordinate
		/// </summary>
		public Vector2 Surface;

		/// <summary>
		/// The liquid object with which the object collided
		/// </summary>
		public TerrainLiquid Liquid;

		/// <summary>
		/// The object's level of submersion before the physics step processed collision
		/// </summary>
		public LiquidSubmersion InitialSubmersion;

		/// <summary>
		/// The object's level of submersion after the physics step processed collision
		/// </summary>
		public LiquidSubmersion Submersion;

		/// <summary>
		/// If the object crossed the boundary between air and liquid this frame
		/// </summary>
        public bool BrokeSurface
        {
            get
            {
                // True on entering or leaving: going from None to any depth, or from any depth
                // back to None.
                return (Submersion != LiquidSubmersion.None && InitialSubmersion == LiquidSubmersion.None) ||
					(Submersion == LiquidSubmersion.None && InitialSubmersion != LiquidSubmersion.None);
            }
        }

		/// <summary>
		/// Determine whether the liquid will use the old generation normal movement style to advance the object
		/// </summary>
        public bool UseVelocityFix
        {
			get
			{
				// This only applies to objects flagged for normal liquid movement.
				if ((_Object.CollisionSupport & CollisionSupport.NormalLiquidMovement) != 0)
				{
					// In the liquid, the fix applies unless the object was already fully
					// submerged; out of it, only when it has just left the liquid.
					if (Submersion >= LiquidSubmersion.Bottom)
						return InitialSubmersion <= LiquidSubmersion.Partial;
					if (Submersion <= LiquidSubmersion.Partial)
						return InitialSubmersion >= LiquidSubmersion.Bottom;
				}
				return false;
			}
        }

		/// <summary>
		/// Construct a new LiquidCollisionEvent
		/// </summary>
		public LiquidCollisionEvent() { }

		private void Setup(PlatformObject obj, TerrainLiquid liquid, Vector2 surface, LiquidSubmersion initialSubmersion, LiquidSubmersion submersion)
		{
			_Object = obj;
			Liquid = liquid;
			Surface = surface;
			Submersion = submersion;
			InitialSubmersion = initialSubmersion;
		}

		/// <summary>
		/// Get a new LiquidCollisionEvent
		/// </summary>
		public static LiquidCollisionEvent Get(PlatformObject obj, TerrainLiquid liquid, Vector2 surface, LiquidSubmersion initialSubmersion, LiquidSubmersion submersion)
		{
			LiquidCollisionEvent result = _Pool.Get();
			if (result != null) result.Setup(obj, liquid, surface, initialSubmersion, submersion);
			return result;
		}

		/// <summary>
		/// Return this LiquidCollisionEvent to the pool
		/// </summary>
		public override void Return()
		{
			// The liquid reference is cleared on return, but the object reference is kept until
			// the next Setup.
			Liquid = null;
			_Pool.Return(this);
		}

        /// <summary>
        /// Get the performance metrics of the pool
        /// </summary>
        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }
	}
}
