using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Calranix.Audio
{
    /// <summary>
    /// Defines the manner in which an AudioEffect will be cut-off / prematurely silenced.
    /// </summary>
    public enum AudioCutOffType
    {
        /// <summary>
        /// The sound will be cut off if time since its conception is less than AudioEffect.CutOffTime.
        /// </summary>
        Early = 0,

        /// <summary>
        /// The sound will be cut off if time since its conception is greater than AudioEffect.CutOffTime.
        /// </summary>
        Late = 1,
    }

    /// <summary>
    /// Defines a 'standard' AudioEffect. Holds pitch and instance settings.
    /// </summary>
    public class AudioEffect
    {
        #region Properties

        /// <summary>
        /// Fraction of the clip's duration used as the cut-off time when none is given.
        /// </summary>
        private const float DefaultCutoff = 0.2f;

        private readonly SoundEffect _SoundEffect;
        /// <summary>
        /// Queue of available SoundEffectInstances for this particular audio file.
        /// </summary>
        private Queue<SoundEffectInstance> _Instances;

        public int AvailableInstances { get { return _Instances.Count; } }

        // Values should not be edited outside of this class.
        public readonly int NoStartLimit = 0;
        public readonly int CutOffTime = 0;
        public readonly AudioCutOffType CutOffType;
        internal readonly float PitchRange;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates every instance up front, so instances caps how many copies can play at once.
        /// With zero, the effect never plays.
        /// </summary>
        private AudioEffect(SoundEffect effect, int instances, float pitchRange, int noStartLimit, AudioCutOffType cutOff, int cutOffTime)
        {
            _SoundEffect = effect;
            _Instances = new Queue<SoundEffectInstance>(instances);
            PitchRange = pitchRange;

            for (int i = 0; i < instances; i++)
            {
                _Instances.Enqueue(_SoundEffect.CreateInstance());
            }

            this.NoStartLimit = noStartLimit;
            this.CutOffType = cutOff;

            // A negative cutOffTime, the Load default, means 20% of the clip length. For example,
            // a 1500 ms clip cuts at 300.
            if (cutOffTime < 0)
            {
                CutOffTime = (int)(this._SoundEffect.Duration.TotalMilliseconds * DefaultCutoff);
            }
            else
            {
                CutOffTime = cutOffTime;
            }
        }

        public static AudioEffect Load(ContentManager content, string assetName, int instances, float pitchRange = 0.0f, int noStartLimit = 0, 
            AudioCutOffType cutOff = AudioCutOffType.Early, int cutOffTime = -1)
        {
            SoundEffect effect = content.Load<SoundEffect>(assetName);
            return new AudioEffect(effect, instances, pitchRange, noStartLimit, cutOff, cutOffTime);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns null when empty; AudioSound.Get checks AvailableInstances first.
        /// </summary>
        internal SoundEffectInstance GetInstance()
        {
            if (_Instances.Count > 0) return _Instances.Dequeue();
            else return null;
        }

        /// <summary>
        /// Not checked for duplicates, so each instance must be returned only once.
        /// </summary>
        internal void ReturnInstance(SoundEffectInstance instance)
        {
            _Instances.Enqueue(instance);
        }

        #endregion
    }
}
