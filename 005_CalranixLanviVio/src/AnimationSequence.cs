/*
 * An ordered list of timed frames with an ID and a finish mode, advanced by elapsed time through
 * UpdateFrame, which walks the frames via NextFrame and reports an AnimationProgress. Callers keep
 * the current frame index and the leftover time themselves and pass them by reference. A frame
 * index of -1 means the sequence has ended. Texture-frame edits are passed on to each frame. Save
 * and Load serialize the ID, finish mode, count and frames in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using System.IO;

namespace Calranix.LanviVio
{
    public class AnimationSequence
    {
        public int ID;
        public List<AnimationFrame> Frames = new List<AnimationFrame>();
        public AnimationProgress Finish;

        public int FrameCount
        {
            get
            {
                return Frames.Count;
            }
        }

        /// <summary>
        /// Total duration is the sum of each frame's Time, so an empty sequence gives 0.
        /// </summary>
        public int SequenceTime
        {
            get
            {
                int sequenceTime = 0;

                foreach (AnimationFrame frame in Frames)
                {
                    sequenceTime += frame.Time;
                }

                return sequenceTime;
            }
        }

        public AnimationSequence(int id, AnimationProgress finish)
        {
            ID = id;
            Finish = finish;
        }

        public void SwapFrames(int firstIndex, int secondIndex)
        {
            AnimationFrame firstFrame = Frames[firstIndex];
            Frames[firstIndex] = Frames[secondIndex];
            Frames[secondIndex] = firstFrame;
        }

        /// <summary>
        /// Consumes frameTime one frame at a time: while the current frame's Time fits in the
        /// remaining time, that Time is subtracted and the index advances. With times 100,100, Loop
        /// finish, frame 0 and frameTime 250, the time falls to 150 then 50, the index wraps to 0,
        /// and the call returns Loop with frame 0 and frameTime 50.
        /// </summary>
        internal AnimationProgress UpdateFrame(ref int frame, ref int frameTime)
        {
            AnimationProgress progress;

            // An ended sequence (-1) with Exit finish keeps reporting Exit. Every other case
            // starts as Play and may be replaced by what NextFrame returns.
            if (frame == -1 && Finish == AnimationProgress.Exit)
            {
                progress = AnimationProgress.Exit;
            }
            else
            {
                progress = AnimationProgress.Play;
            }


            // An ended or out-of-range index is left unchanged, with no advancing.
            if (frame >= 0 && frame < Frames.Count)
            {
                // The loop also stops once NextFrame sets the index to -1 for a Play or Exit
                // finish.
                while (frame > -1 && Frames[frame].Time <= frameTime)
                {
                    frameTime = (frameTime - Frames[frame].Time);
                    progress = NextFrame(ref frame);

                    // With Stop the index stays on the last frame. If that frame's Time is zero or
                    // less, the loop condition would keep holding, so the loop breaks here.
                    if (progress == AnimationProgress.Stop && Frames[frame].Time <= 0)
                    {
                        break;
                    }
                }
            }

            return progress;
        }

        /// <summary>
        /// Advances one frame. At the end it applies Finish: Stop stays on the last frame, Play and
        /// Exit set -1, and Loop wraps to 0. In that case Finish itself is returned; otherwise the
        /// result is Play.
        /// </summary>
        private AnimationProgress NextFrame(ref int frame)
        {
            AnimationProgress progress = AnimationProgress.Play;

            frame++;

            if (frame == Frames.Count)
            {
                switch (Finish)
                {
                    case AnimationProgress.Stop:
                        frame--;
                        break;
                    case AnimationProgress.Play:
                    case AnimationProgress.Exit:
                        frame = -1;
                        break;
                    case AnimationProgress.Loop:
                        frame = 0;
                        break;
                }

                progress = Finish;
            }

            return progress;
        }

        /// <summary>
        /// Returns null for an ended sequence (-1). Otherwise the frame chooses a display frame for
        /// the orientation.
        /// </summary>
        internal AnimationDisplayFrame DisplayFrame(int frame, Angle orientation)
        {
            AnimationDisplayFrame displayFrame;

            if (frame > -1)
            {
                displayFrame = Frames[frame].GetDisplayFrame(orientation);
            }
            else
            {
                displayFrame = null;
            }

            return displayFrame;
        }

        internal object FrameExtra(int frame)
        {
            return Frames[frame].Extra;
        }

        /// <summary>
        /// Adds the Times of all frames before frame to timeRemaining. Frames 100,200 with frame 2
        /// and timeRemaining 30 give 330.
        /// </summary>
        internal int GetTotalTime(int timeRemaining, int frame)
        {
            int totalTime = timeRemaining;

            for (int i = 0; i < frame; i++)
            {
                totalTime += Frames[i].Time;
            }

            return totalTime;
        }

        internal void DeleteTextureFrame(int frame)
        {
            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].DeleteTextureFrame(frame);
            }
        }

        internal void ShiftTextureFrames(int index, int shift)
        {
            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].ShiftTextureFrames(index, shift);
            }
        }

        internal void SwapTextureFrames(int firstIndex, int secondIndex)
        {
            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].SwapTextureFrames(firstIndex, secondIndex);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} Frame(s), {2}", ID, FrameCount, Finish);
        }

        /// <summary>
        /// Layout: ID, finish mode as an int, frame count, then each frame. Load reads the same
        /// order.
        /// </summary>
        internal void Save(BinaryWriter stream)
        {
            stream.Write(ID);
            stream.Write((int)Finish);

            stream.Write(FrameCount);

            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].Save(stream);
            }
        }

        internal static AnimationSequence Load(BinaryReader stream)
        {
            int id = stream.ReadInt32();
            AnimationProgress finish = (AnimationProgress)stream.ReadInt32();
            AnimationSequence sequence = new AnimationSequence(id, finish);

            int frames = stream.ReadInt32();
            sequence.Frames.Capacity = frames;

            for (int i = 0; i < frames; i++)
            {
                sequence.Frames.Add(AnimationFrame.Load(stream));
            }

            return sequence;
        }
    }
}
