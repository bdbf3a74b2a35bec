using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework;

namespace Calranix.Audio
{
    /// <summary>
    /// Owns the playing sounds, the per-category volumes and a timer that measures how long repeats
    /// of an effect have been running.
    /// </summary>
    public class AudioWorld
    {
        #region Properties

        private float[] _CategoryVolume;
        /// <summary>
        /// Array of all current volumes of each audio category.
        /// </summary>
        public float[] CategoryVolume { get { return _CategoryVolume; } }

        private List<AudioSound> _Sounds = new List<AudioSound>();
        /// <summary>
        /// Number of sounds currently playing.
        /// </summary>
        public int Sounds { get { return _Sounds.Count; } }

        /// <summary>
        /// The volume over all sound effects.
        /// </summary>
        public float MasterVolume 
        {
            get { return SoundEffect.MasterVolume; }
            set { SoundEffect.MasterVolume = value; }
        }

        private int _Timer = 0;

        public AudioMicrophone Microphone;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new AudioWorld, setting all category volumes to their defaults.
        /// </summary>
        /// <param name="categories">Number of audio categories.</param>
        public AudioWorld(int categories)
        {
            // Update indexes this array directly with each sound's category, so every category
            // used must be below this count.
            _CategoryVolume = new float[categories];
            for (int i = 0; i < categories; i++)
            {
                _CategoryVolume[i] = 1.0f;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Play a new sound right this instant! (May or may not apply the same cut-off rules as other sounds. See the AudioEffect class.)
        /// </summary>
        /// <param name="sound">AudioEffect to play.
        /// (Create these using AudioEffect.Load(...) during ContentManager LoadContent()).</param>
        /// <param name="category">int representation of the audio category (create using#define for easy reading).</param>
        /// <param name="volume">Float value between 0 and 1 specifying the initial volume of the sound. (Set to 0 if you want to position it)</param>
        /// <param name="position">Position for the purposes of a Z plane attenuation</param>
        /// <param name="volumeType">The volume type of the sound (loud, standard etc defines the drop-off rates from the AudioMicrophone)</param>
        /// <returns>The new sound, or null if it was not played.</returns>
        public AudioSound AddSound(AudioEffect sound, int category, float volume, Microsoft.Xna.Framework.Vector2 position, VolumeType volumeType)
        {
            #region Check current instances of this type

            bool proceed = true;
            AudioSound temp = null;

            // Every tracked instance of the same effect is checked, so one new sound may stop
            // several older ones.
            foreach (AudioSound s in this._Sounds)
            {
                if (s.AudioEffect == sound)
                {
                    // Okay, this sound already exists.

                    // Check to see if we need to abort.
                    int activeTime = this._Timer - s.CreationTime;
                    // A repeat started within NoStartLimit of any existing instance is refused.
                    // Instances already stopped earlier in this loop still count.
                    if (activeTime <= sound.NoStartLimit)
                    {
                        // Don't play, it's already there and too close.
                        proceed = false;
                    }
                    // Time check for cut-off operations. Early == on then, Late == either before or on then StopAt == activeTime
                    else if (sound.CutOffType == AudioCutOffType.Early)
                    {
                        // Cut off early.
                        if (activeTime <= sound.CutOffTime)
                        {
                            s.Stop();
                        }
                    }
                    else if (activeTime >= sound.CutOffTime)
                    {
                        s.Stop();
                    }
                }
            }

            #endregion

            #region Play sound

            if (proceed)
            {
                // Null when the effect has no free instance or the pool yields nothing. Nothing is
                // then tracked and the caller receives null.
                temp = AudioSound.Get(sound, category, volume, position, volumeType, this._Timer);

                if (null != temp)
                    this._Sounds.Add(temp);
            }

            return temp;

            #endregion
        }

        public void Pause()
        {
            foreach (AudioSound s in _Sounds)
                s.Pause();
        }
        public void Resume()
        {
            foreach (AudioSound s in _Sounds)
                s.Resume();
        }

        /// <summary>
        /// Out-of-range categories read as 0, and writes to them are ignored.
        /// </summary>
        public float GetVolume(int category)
        {
            float temp = 0.0f; 

            if (!(category < 0 || category >= _CategoryVolume.Length))
                temp = _CategoryVolume[category];

            return temp;
        }
        public void SetVolume(int category, float volume)
        {
            if (!(category < 0 || category >= _CategoryVolume.Length))
                _CategoryVolume[category] = volume;
        }

        public void Update(int time)
        {
            for (int i = 0; i < Sounds; )
            {
                // The category is used unchecked here, so an out-of-range category throws.
                _Sounds[i].Update(this.Microphone, _CategoryVolume[_Sounds[i].Category]);

                // Removing without advancing i keeps the following element from being skipped.
                if (_Sounds[i].Finished)
                {
                    _Sounds[i].Return();
                    _Sounds.RemoveAt(i);
                }
                else i++;
            }

            // The timer restarts when nothing plays. No sound survives the reset, so creation
            // times stay comparable.
            if (_Sounds.Count == 0)
            {
                _Timer = 0;
            }
            else
            {
                // Time must use the same units as NoStartLimit and CutOffTime, whose default comes
                // from milliseconds.
                _Timer += time;
            }
        }

        #endregion
    }
}
