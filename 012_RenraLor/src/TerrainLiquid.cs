using AllaLin;

namespace RenraLor
{
#if LIQUIDDAMAGE_STRONG // LiquidDamage is declared twice; the build takes LiquidDamage.cs and leaves this copy out.
    /// <summary>
    /// A level of damage to apply over time
    /// </summary>
    public enum LiquidDamage { None, Strong };
#endif

    #region Physics
    /// <summary>
    /// Contains physical and sensor detection features of liquids
    /// </summary>
    public partial class TerrainLiquid
    {
        /// <summary>
        /// Every liquid gets this viscosity from the constructor.
        /// </summary>
        private const float LiquidViscosity = 0.5f;

        /// <summary>
        /// The liquid's viscosity
        /// </summary>
        internal readonly float Viscosity;

		/// <summary>
		/// The level of damage a character takes over time from the liquid's contents
		/// </summary>
        public readonly LiquidDamage Damage;

    }
    #endregion
    #region Collision
    /// <summary>
    /// Contains collision sensor detection features of liquids
    /// </summary>
    public partial class TerrainLiquid
    {
        internal override TerrainType Type
        {
            get { return TerrainType.Liquid; }
        }
    }
    #endregion
    #region Init
    /// <summary>
    /// Contains construction features of liquids
    /// </summary>
    public partial class TerrainLiquid
    {
		/// <summary>
		/// Initialize a new liquid
		/// </summary>
        public TerrainLiquid(Microsoft.Xna.Framework.Vector2 topLeft, Microsoft.Xna.Framework.Vector2 bottomRight, LiquidDamage damage)
        {
            _Bound = new Bound(topLeft, bottomRight);
            Damage = damage;
            Viscosity = LiquidViscosity;
            // Liquids get priority 0, below spikes at 1 and climbing mesh at 3.
            Priority = 0;
            // Only the top edge is shown, which is the liquid surface.
            _Lines = ShowLines.Top;
        }
    }
    #endregion

    public partial class TerrainLiquid : TerrainRect
    {
        /// <summary>
        /// Set the surface of the liquid
        /// </summary>
        /// <param name="surface">The surface</param>
        protected void SetSurface(float surface)
        {
            // Moving the top keeps the bottom in place: top 100, height 50 and a new surface at 90
            // give Y 90, height 60.
            float surfaceChange = surface - _Bound.Top;
            _Bound.Y = surface;
            _Bound.Height = _Bound.Height - surfaceChange;
        }
    }
}
