using AllaLin;
using Calranix.Pool;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	/// <summary>
	/// A pool-based container for terrain collision results from a physics step
	/// </summary>
	public class TerrainCollisionEvent : CollisionEvent
	{
		/// <summary>
		/// Shared by every terrain collision event; Get can return null, so callers must check the
		/// result.
		/// </summary>
		private static Pool<TerrainCollisionEvent> _Pool = new Pool<TerrainCollisionEvent>(100, false, true, true);

        /// <summary>
        /// The surface normal at the collision on the wall
        /// </summary>
		public Vector2 Normal;

		/// <summary>
		/// The object's velocity prior to the physics step
		/// </summary>
		public Vector2 Velocity;

        /// <summary>
        /// The translation applied to the collided object
        /// </summary>
        public Vector2 Projection;

		/// <summary>
		/// If the object collides with a wall
		/// </summary>
		public bool IsWall { get { return _Wall != null; } }

		/// <summary>
		/// If the object collides with a ceiling
		/// </summary>
		public bool IsCeiling { get { return _Ceiling != null; } }

		/// <summary>
		/// If the object collides with a floor
		/// </summary>
		public bool IsFloor { get { return _Floor != null; } }


		/// <summary>
		/// The terrain the object collides with on the side
		/// </summary>
		public TerrainObject Wall { get { return _Wall; } }
        private TerrainObject _Wall;

		/// <summary>
		/// The terrain the object collides with on the top
		/// </summary>
		public TerrainObject Ceiling { get { return _Ceiling; } }
        private TerrainObject _Ceiling;

		/// <summary>
		/// The terrain the object collides with on the bottom
		/// </summary>
		public TerrainObject Floor { get { return _Floor; } }
        private TerrainObject _Floor;

		/// <summary>
		/// Construct a new terrain collision event
		/// </summary>
		public TerrainCollisionEvent() { }

		/// <summary>
		/// Every field is overwritten on each reuse, so a pooled event carries nothing over from
		/// its previous use.
		/// </summary>
		private void Setup(PlatformObject obj, Vector2 projection, TerrainObject wall, TerrainObject ceiling, TerrainObject floor, Vector2 normal, Vector2 initialVelocity)
		{
			_Object = obj;
			Projection = projection;
			_Wall = wall;
			_Ceiling = ceiling;
			_Floor = floor;
			Normal = normal;
			Velocity = initialVelocity;
		}

		/// <summary>
		/// Get a new terrain collision event
		/// </summary>
		public static TerrainCollisionEvent Get(PlatformObject obj, Vector2 projection, TerrainObject wall, TerrainObject ceiling, TerrainObject floor, Vector2 normal, Vector2 initialVelocity)
		{
			// The result is null when the pool yields nothing, and Setup is skipped in that case.
			TerrainCollisionEvent result = _Pool.Get();
			if (result != null) result.Setup(obj, projection, wall, ceiling, floor, normal, initialVelocity);
			return result;
		}

		/// <summary>
		/// Return this terrain collision event to the pool
		/// </summary>
		public override void Return()
		{
			// References to the object and terrain stay held until the next Setup, and the event
			// must not be used after returning it.
			_Pool.Return(this);
		}

        /// <summary>
        /// Get the performance metrics of the pool
        /// </summary>
        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        #region DirtyCode
        /// <summary>
        /// Detemine whether this collision event involves spikes
        /// </summary>
        public bool HitSpikes(out bool instantDeath)
        {
            // Later checks overwrite the result, so when several surfaces are spikes the floor
            // test decides, then the ceiling, then the wall.
            bool result = false;
            instantDeath = false;

            if (_Wall is TerrainSpikes)
            {
                TerrainSpikes spikes = _Wall as TerrainSpikes;
                // Side spikes count only when their direction equals the projection angle exactly,
                // with no tolerance.
                result = spikes.Direction == Projection.Angle();
                // Instant death comes from the spikes' Floor flag, which the spikes constructor
                // sets from its instantDeath argument.
                instantDeath = spikes.Floor;
            }

            if (_Ceiling is TerrainSpikes)
            {
                TerrainSpikes spikes = _Ceiling as TerrainSpikes;
                result = spikes.Direction == Angle.Down;
                instantDeath = instantDeath || spikes.Floor;
            }

            if (_Floor is TerrainSpikes)
            {
                TerrainSpikes spikes = _Floor as TerrainSpikes;
                result = spikes.Direction == Angle.Up;
                instantDeath = instantDeath || spikes.Floor;
            }

            return result;
        }
        #endregion
	}
}
