/*
 * Loops one sound effect, either by restarting a single instance once it stops or by alternating
 * two instances of the same effect that overlap at each loop point. Play starts the first instance
 * and sets a loop target. Update, fed elapsed time, advances a shared timer, and when the timer
 * reaches the target it swaps the two instances, cross-fading them over FadeTime when fade looping
 * is on. SetVolume and the fade steps both go through SetFadeVolumes, which works out each
 * instance's volume from the stored master volume and the timer.
 */
using AllaLin;
using Microsoft.Xna.Framework.Audio;

namespace Rasternauts
{
    /// <summary>
    /// Plays an ambient sound effect, in a loop.
    /// </summary>
    internal class Ambient
    {
        /// <summary>
        /// Length of a cross-fade, in the units of the time passed to Update; the fade ratio is the
        /// timer divided by this.
        /// </summary>
        private const int FadeTime = 1000;

        private GameAudio.AmbientTrack _Track;
        private int _LoopTime;
        private int _LoopVariance;
        private float _PitchVariance;
        /// <summary>
        /// _Instance is the track heard or fading in, and _SecondInstance is the other copy, which
        /// is null unless dualTrack is set; the two references swap at every loop point.
        /// </summary>
        private SoundEffectInstance _Instance;
        private SoundEffectInstance _SecondInstance;
        private bool _Fading;
        private int _Timer;
        private int _LoopTarget;
        private float _Volume;
        private bool _Paused;

        internal GameAudio.AmbientTrack Track
        {
            get { return this._Track; }
        }

        private bool _FadeLoop = true;

        public Ambient(GameAudio.AmbientTrack track, SoundEffect effect, int loopTime, int loopVariance = 0, float pitchVariance = 0.0f, bool dualTrack = true, bool fadeLoop = true)
        {
            _Track = track;
            _Instance = effect.CreateInstance();
            _LoopTime = loopTime;
            _LoopVariance = loopVariance;
            _PitchVariance = pitchVariance;

            _FadeLoop = fadeLoop;

            if (dualTrack)
                _SecondInstance = effect.CreateInstance();
        }

        internal void Play(float volume)
        {
            // Only the starting instance gets a random pitch here; the copy it later swaps with
            // keeps the pitch it already had.
            _Instance.Pitch = RandomNumber.Float(-_PitchVariance, _PitchVariance);

            this.SetVolume(volume);

            _Instance.Play();
            this.SetLoopTarget();

            if (_SecondInstance != null)
                _SecondInstance.Stop();

            this._Paused = false;
        }

        internal void Stop()
        {
            _Instance.Stop();
            if (_SecondInstance != null)
                _SecondInstance.Stop();
            this._Fading = false;

            this._Paused = false;
        }

        internal void Pause(bool pause)
        {
            if( pause)
            {
                _Instance.Pause();
                
                // Only a playing second copy is paused, and on resume only a paused one is
                // resumed, so a stopped copy is never restarted by this.
                if (_SecondInstance != null && _SecondInstance.State == SoundState.Playing)
                    _SecondInstance.Pause();

                this._Paused = true;
            }
            else
            {
                _Instance.Resume();

                if (_SecondInstance != null && _SecondInstance.State == SoundState.Paused)
                    _SecondInstance.Resume();

                this._Paused = false;
            }
        }

        internal void SetVolume(float volume)
        {
            this._Volume = volume;
            this.SetFadeVolumes();
        }

        internal void Update(int time)
        {
            // While paused the timer does not advance, so loop points and fades carry on from
            // where they stopped.
            if (this._Paused)
                return;

            if (this._Fading)
            {
                this._Timer += time;

                if (this._Timer < FadeTime)
                {
                    this.SetFadeVolumes();
                }
                else
                {
                    this._Fading = false;
                    this.SetLoopTarget();
                    this._Timer += FadeTime;
                    this.SetFadeVolumes();
                }
            }
            else
            {
                this._Timer += time;

                if (this._Timer >= this._LoopTarget)
                {
                    if (_SecondInstance != null)
                    {
                        // start fading, if not already doing so
                        if (_FadeLoop)
                        {
                            _Fading = true;
                            // Carries any overshoot into the fade: with a target of 5000 and the
                            // timer at 5040, the fade begins 40 units in.
                            this._Timer -= this._LoopTarget;
                        }
                        else
                            this.SetLoopTarget();

                        // The swap makes the old track the second copy and starts the other copy
                        // silent; SetFadeVolumes then raises it by the timer ratio, or sets it
                        // straight to full volume without fade looping, so the two overlap.
                        SoundEffectInstance inst = _SecondInstance;
                        _SecondInstance = _Instance;
                        _Instance = inst;

                        _Instance.Volume = 0;
                        _Instance.Play();

                        this.SetFadeVolumes();
                    }
                    else
                    {
                        // restart audio once it has stopped:
                        if (_Instance.State == SoundState.Stopped)
                        {
                            _Instance.Play();
                            this.SetLoopTarget();
                        }
                    }
                }
            }
        }

        private void SetLoopTarget()
        {
            // With loopTime 5000 and loopVariance 500 the target lands near 4500 to 5500; under
            // cross-fade looping the timer restarts at FadeTime, so the fade span counts toward
            // the next target.
            _LoopTarget = _LoopTime + RandomNumber.Int(-_LoopVariance, _LoopVariance);
            if (_SecondInstance != null && _FadeLoop)
                this._Timer = FadeTime;
            else
                this._Timer = 0;
        }

        private void SetFadeVolumes()
        {
            // "_Timer" is relative to the start point of our FADE-OUT track
            if (_Fading && _FadeLoop)
            {
                // Example: a timer of 250 gives a distance of 0.25, so the incoming track plays at
                // a quarter of the volume and the outgoing one at three quarters.
                float distance = (float)this._Timer / FadeTime;
                this._Instance.Volume = distance * this._Volume;
                this._SecondInstance.Volume = (1.0f - distance) * this._Volume;
            }
            else
            {
                this._Instance.Volume = this._Volume;
                if (_SecondInstance != null)
                    this._SecondInstance.Volume = this._Volume;
            }
        }
    }
}
