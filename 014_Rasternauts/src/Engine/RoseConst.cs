namespace Rasternauts.Engine
{
    /// <summary>
    /// Constants shared by the engine's particle setup.
    /// </summary>
    static class RoseConst
    {
        /// <summary>
        /// Index into RoseParticle's effect list, in the order LoadContent adds them.
        /// </summary>
        internal enum EffectType
        {
            Vector = 0
        }
    }

    /// <summary>
    /// Draw depths and layers for RoseObject.SetPosition(position, z, layer), on the scale of
    /// RoseObject's Z_ constants (a lower z draws in front).
    /// </summary>
    static class ZBuffer
    {
        internal const int GameObjects = 0;                 // Z_Object
        internal const int GameObjectsPhysicalBottom = -3;  // Z_Switch
        internal const int GameObjectsPhysicalTop = -20;    // Z_Character
        internal const int Null = 0;                        // no layer
    }
}
