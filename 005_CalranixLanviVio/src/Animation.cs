/*
 * Plays an AnimationSequence by adding elapsed time, scaled by Speed, and letting the sequence
 * move the current frame and report progress. Assigning Sequence resets frame and time.
 * SetTotalTime seeks by restarting and replaying the given time through Update.
 */
using System;
using Microsoft.Xna.Framework;

using AllaLin;
using Calranix.LanviVio;

namespace Calranix.LanviVio
{
    class Animation
    {
        internal int Frame = 0;
        private int _Time = 0;
        private AnimationProgress _Progress = AnimationProgress.Stop;
        internal float Speed = 1.0f;

        internal int FrameTime { get { return _Time; } }
        private AnimationSequence _Sequence;
        /// <summary>
        /// Setting a sequence always restarts at frame 0 and time 0; the constructor assigns the
        /// field directly instead.
        /// </summary>
        internal AnimationSequence Sequence 
        { 
            get { return _Sequence; } 
            set
            {
                _Sequence = value;
                Restart();
            }
        }
    
        internal AnimationProgress Progress { get { return _Progress; } }
        internal object Extra { get { return _Sequence.FrameExtra(Frame); } }

        internal Animation(AnimationSequence sequence)
        {
            _Sequence = sequence;
        }

        internal void Restart()
        {
            Frame = 0;
            _Time = 0;
        }

        internal AnimationDisplayFrame DisplayFrame(Angle orientation)
        {
            return _Sequence.DisplayFrame(Frame, orientation);
        }

        internal AnimationProgress Update(int timeElapsed)
        {
            // Elapsed time is scaled before it is added: 20 ms at Speed 0.5 adds
            // Float.Round(10.0).
            _Time += Float.Round(timeElapsed * Speed);
            // Frame and _Time are passed by reference so the sequence itself can change both.
            _Progress = _Sequence.UpdateFrame(ref Frame, ref _Time);
            return _Progress;
        }

        internal int GetTotalTime()
        {
            int time = 0;
            if (_Sequence != null)
            {
                time = _Sequence.GetTotalTime(_Time, Frame);
            }
            return time;
        }

        /// <summary>
        /// Because the time is replayed through Update, Speed applies: SetTotalTime(100) at Speed 2
        /// advances 200 ms.
        /// </summary>
        internal void SetTotalTime(int time)
        {
            Restart();
            Update(time);
        }
    }
}
