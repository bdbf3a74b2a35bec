using AllaLin;

namespace RenraLor
{
    /// <summary>
    /// A container for climbing mesh
    /// </summary>
    public partial class TerrainClimbingMesh : TerrainRect
    {
        #region Collision
        /// <summary>
        /// Contains code for collision functionality for climbing mesh
        /// </summary>
        internal override TerrainType Type
        {
            // Climbing mesh only blocks from above, and only when it has a floor.
            get { return TerrainType.Mesh; }
        }
        #endregion
        #region Init
        /// <summary>
        /// Contains code for initialization functionality
        /// </summary>
        public TerrainClimbingMesh(Microsoft.Xna.Framework.Vector2 topLeft, Microsoft.Xna.Framework.Vector2 bottomRight, bool hasFloor)
        {
			_Bound = new Bound(topLeft, bottomRight);
			Floor = hasFloor;
			// Mesh gets priority 3, the highest of liquid 0, spikes 1 and mesh 3.
			Priority = 3;
        }
        #endregion
    }
}
