namespace Calranix.Audio
{
    /// <summary>
    /// Selects which microphone distance pair applies. Loud skips attenuation and panning.
    /// </summary>
    public enum VolumeType
    {
        /// <summary>
        /// Volume drops off in a standard way.
        /// </summary>
        Standard = 0,
        /// <summary>
        /// Volume drops off almost immediately.
        /// </summary>
        Quiet = 1,
        /// <summary>
        /// Volume does not drop off.
        /// </summary>
        Loud = 2,
    }
}
