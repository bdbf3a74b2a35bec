using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Audio;

namespace Calranix.Audio
{
    /// <summary>
    /// One pooled playing sound. It borrows an instance from its AudioEffect and hands it back once
    /// playback stops.
    /// </summary>
    public class AudioSound : Calranix.Pool.IPoolable
    { 
        #region Properties

        private const float MinAudibleVolume = 0.01f;
        private const int PoolSize = 250;
        
        /// <summary>
        /// The AudioEffect associated with this sound.
        /// </summary>
        public AudioEffect AudioEffect { get { return _AudioEffect; } }
        private AudioEffect _AudioEffect;

        /// <summary>
        /// The associated XNA SoundEffectInstance... where the sound happens.
        /// </summary>
        private SoundEffectInstance _Sound;

        /// <summary>
        /// The state of the associated SoundEffectInstance:
        /// 0 == Playing
        /// 1 == Paused
        /// 2 == Stopped
        /// </summary>
        public SoundState State { get { return _Sound.State; } }

        /// <summary>
        /// The state of the associated SoundEffectInstance.
        /// If true, it has prematurely stopped or finished naturally.
        /// </summary>
        public bool Stopped { get { return _Sound.State == SoundState.Stopped;  } }

        /// <summary>
        /// Audio Category the sound is classified as (int definition)
        /// </summary>
        public int Category;

        /// <summary>
        /// Where in the world the sound takes place.
        /// Leave blank (Vector2.Zero) to ignore Microphone volume attenuation.
        /// </summary>
        public Vector2 Position = Vector2.Zero;

        /// <summary>
        /// Visual/Displayed volume of the sound.
        /// Between 0 and 1.
        /// </summary>
        public float Volume;

        /// <summary>
        /// Volume class of the sound (defines attenuation drop off behavious)
        /// </summary>
        public VolumeType VolumeType;

        /// <summary>
        /// If true, the sound is paused in the world.
        /// </summary>
        private bool _Paused;

        /// <summary>
        /// World timer value at creation.
        /// </summary>
        private int _CreationTime;
        internal int CreationTime { get { return _CreationTime; } }

        /// <summary>
        /// If true, the sound has played to completion (or is prematurely finished).
        /// Tells the AudioWorld to remove this sound from its list and return it to the pool.
        /// </summary>
        public bool Finished = false;

        public bool InPool { get; set; }

        public bool BelongsToPool { get; set; }
        #endregion

        #region Constructors

        public AudioSound()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialise runs first so flags left from the previous pooled use are cleared.
        /// </summary>
        private void Setup(AudioEffect effect, int category, float volume, Vector2 position, VolumeType volumeType, int creationTime)
        {
            Initialise();

            Category = category;
            Volume = volume;
            Position = position;
            this.VolumeType = volumeType;
            this._AudioEffect = effect;
            _CreationTime = creationTime;

            this._Sound = this._AudioEffect.GetInstance();
            // Pitch is drawn within plus or minus PitchRange; 0 keeps the natural pitch.
            this._Sound.Pitch = AllaLin.RandomNumber.Float(-effect.PitchRange, effect.PitchRange);

            SetupPlayback();
        }

        internal static AudioSound Get(AudioEffect effect, int category, float volume, Vector2 position, VolumeType volumeType, int creationTime)
        {
            AudioSound temp = null;

            // Checked before taking from the pool, so a pooled object is not taken only to find no
            // free instance.
            if (effect.AvailableInstances > 0)
            {
                temp = _Pool.Get();

                if (null != temp)
                    temp.Setup(effect, category, volume, position, volumeType, creationTime);
            }
            return temp;
        }

        /// <summary>
        /// Drops references before pooling. Remove must have run first, or the instance never goes
        /// back to the effect.
        /// </summary>
        internal void Return()
        {
            _AudioEffect = null;
            _Sound = null;
            _Pool.Return(this);
        }

        private void Initialise()
        {
            VolumeType = VolumeType.Standard;
            _Paused = false;
            Finished = false;
        }

        internal void Update(AudioMicrophone mic, float categoryVolume)
        {
            // Paused sounds are skipped entirely, so a stopped instance is not noticed until it is
            // resumed.
            if (!_Paused)
            {
                // Calculate the volume reduction situation (if any)

                float vol = Volume * categoryVolume;
                float pan = 0.0f;

                // Loud sounds, or a missing microphone, keep the sound's volume times the category
                // volume with centre pan.
                if (VolumeType != VolumeType.Loud
                    && null != mic)
                {
                    float full;
                    float dropOff;

                    mic.GetDistances(VolumeType, out full, out dropOff);
                    float dist = Vector2.DistanceSquared(mic.Position, Position);

                    // Linear over squared distance. With full 10000, dropOff 40000 and dist 25000,
                    // 0.5 is taken off vol.
                    if (dist >= dropOff)
                        vol = 0.0f;
                    else if (dist > full)
                        vol -= (dist - full) / (dropOff - full);

                    // Anything below 0.01, including negative results of the subtraction, becomes
                    // silence.
                    if (vol < MinAudibleVolume)
                        vol = 0.0f;

                    // Panning based off X axis only, squared like the microphone's pan distances.

                    float x = Position.X - mic.Position.X;
                    dist = x * x;

                    if (dist >= mic._PanDropOff)
                        pan = 1.0f;
                    else if (dist > mic._PanDist)
                        pan = (dist - mic._PanDist) / (mic._PanDropOff - mic._PanDist);

                    // Sounds left of the microphone get a negative pan.
                    if (x < 0.0f)
                        pan *= -1.0f;
                }

                _Sound.Pan = pan;
                _Sound.Volume = vol;

                // Checked after applying settings, so a stop from Stop() or from the clip ending
                // is caught on the next unpaused update.
                if (_Sound.State == SoundState.Stopped)
                    this.Remove();
            }
        }

        private void SetupPlayback()
        {
            // Starts silent so nothing is heard at full volume before the first Update sets the
            // attenuated level.
            _Sound.Volume = 0.0f;
            _Sound.Play();
            _Paused = false;
        }

        #endregion

        #region Internal World Methods

        internal void Pause()
        {
            _Paused = true;
            if (null != _Sound) _Sound.Pause();
        }
        internal void Resume()
        {
            _Paused = false;
            if (null != _Sound) _Sound.Resume();
        }

        /// <summary>
        /// Only stops the instance; removal follows in the next Update.
        /// </summary>
        internal void Stop()
        {
            if (null != _Sound)
            {
                _Sound.Stop();
            }
        }

        /// <summary>
        /// Used by AudioWorld to detect when a sound is stopped and ready to be removed
        /// </summary>
        internal void Remove()
        {
            // Sound finished playback, return the sound to the usable pool
            if (null != _Sound) _AudioEffect.ReturnInstance(_Sound);

            // Signals AudioWorld to drop this sound from its list and return it to the pool.
            this.Finished = true;
        }

        #endregion

        private static Calranix.Pool.Pool<AudioSound> _Pool = new Pool.Pool<AudioSound>(PoolSize, true, true, false);
        public static Calranix.Pool.PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }
    }
}
