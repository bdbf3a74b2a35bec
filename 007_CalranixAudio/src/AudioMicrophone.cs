using System.Linq;

using Microsoft.Xna.Framework;

namespace Calranix.Audio
{
    /// <summary>
    /// Listener used for distance fading and panning. Every distance field holds a squared value,
    /// so it can be compared directly against squared distances without taking a square root.
    /// </summary>
    public class AudioMicrophone
    {
        #region Properties

        public Vector2 Position;

        /// <summary>
        /// Distance at which standard volume sounds are at full volume.
        /// </summary>
        internal float _StandardDist;
        /// <summary>
        /// Distance at which standard volume sounds are at zero volume.
        /// </summary>
        internal float _StandardDropOff;
        /// <summary>
        /// Distance at which quiet sounds are at full volume.
        /// </summary>
        internal float _QuietDist;
        /// <summary>
        /// Distance at which quiet sounds are at zero volume.
        /// </summary>
        internal float _QuietDropOff;

        /// <summary>
        /// Distance at which sounds are panned 0 to their maximum
        /// </summary>
        internal float _PanDist;
        /// <summary>
        /// Distance at which sounds are panned to their maximum
        /// </summary>
        internal float _PanDropOff;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new AudioMicrophone with the specified distance at which audio effects will be at full volume.
        /// </summary>
        /// <param name="position">Position of the microphone.</param>
        /// <param name="standardDistance">The distance at which sounds will be at full volume.</param>
        public AudioMicrophone(Vector2 position, float standardDistance)
        {
            Position = position;
            // With standardDistance 100, standard sounds are full up to 100 and silent from 200.
            // Quiet sounds are full up to 10 and silent from 20. Pan thresholds are 50 and 100.
            SetStandardDistance(standardDistance, standardDistance * 2.0f);
            SetQuietDistance(standardDistance * 0.1f, standardDistance * 0.2f);
            SetPanDistance(standardDistance * 0.5f, standardDistance * 1.0f);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set the distances at which standard sounds are at either full volume or 0 volume.
        /// </summary>
        /// <param name="full">Distance from the microphone that sounds are full volume.</param>
        /// <param name="dropOff">Distance from the microphone where the sound becomes 0 volume.</param>
        public void SetStandardDistance(float full, float dropOff)
        {
            // Squared once here so each update can compare against DistanceSquared. For example,
            // full 100 and dropOff 200 are stored as 10000 and 40000.
            _StandardDist = full * full;
            _StandardDropOff = dropOff * dropOff;
        }

        /// <summary>
        /// Set the distances at which quiet sounds are at either full or zero volume.
        /// </summary>
        /// <param name="full">Distance from the microphone that sounds are full volume.</param>
        /// <param name="dropOff">Distance from the microphone where the sound becomes 0 volume.</param>
        public void SetQuietDistance(float full, float dropOff)
        {
            _QuietDist = full * full;
            _QuietDropOff = dropOff * dropOff;
        }

        /// <summary>
        /// Set the distances at which the pan changes from 0 to it's maximum
        /// </summary>
        /// <param name="full">Distance from the microphone where pan is 0.</param>
        /// <param name="dropOff">Distance at which the pan is it's maximum</param>
        public void SetPanDistance(float full, float dropOff)
        {
            _PanDist = full * full;
            _PanDropOff = dropOff * dropOff;
        }
        #endregion

        /// <summary>
        /// Returns the stored squared pair. Any type other than Quiet, including Loud, gets the
        /// standard pair.
        /// </summary>
        internal void GetDistances(VolumeType volumeType, out float full, out float dropOff)
        {
            // Does not recalculate or square the distances.

            switch (volumeType)
            {
                case VolumeType.Quiet:
                    full = _QuietDist;
                    dropOff = _QuietDropOff;
                    break;
                default:
                    full = _StandardDist;
                    dropOff = _StandardDropOff;
                    break;
            }
        }
    }
}
