using AllaLin;

namespace RenraLor
{
    /// <summary>
    /// Contains features of collectable and animaing spikes
    /// </summary>
    public partial class TerrainSpikes : TerrainRect
    {
        #region Collision
        /// <summary>
        /// Contains the collision implementation for terrain spikes
        /// </summary>
        internal override TerrainType Type
        {
            get { return TerrainType.Spikes; }
        }
        #endregion
    }
    
    /// <summary>
    /// Contains the implementation for collectable and animating spikes
    /// </summary>
    public partial class TerrainSpikes
    {
        private Angle _Direction;

		/// <summary>
		/// The direction of the spikes
		/// </summary>
        public Angle Direction
        {
            get { return _Direction; }
        }

		/// <summary>
		/// Initialize spikes
		/// </summary>
        public TerrainSpikes(Microsoft.Xna.Framework.Vector2 topLeft, Microsoft.Xna.Framework.Vector2 bottomRight, bool instantDeath, Angle direction)
        {
            _Bound = new Bound(topLeft, bottomRight);
            // Floor holds the instant-death setting, which HitSpikes reads as instantDeath.
            Floor = instantDeath;
            Priority = 1;
            _Direction = direction;
        }

        public override bool IsFloorOnly
        {
            // Spikes act on every object even though their body behaves like a floor.
            get { return false; }  //Spikes have a floor-like body, but they affect all objects
        }
    }
}
