/*
 * Describes one timed step of an animation: its duration in milliseconds, an offset, and a list of
 * display frames picked by orientation. Texture-frame edits are forwarded to every display frame.
 * Save and Load write and read the same field order for binary storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AllaLin;
using Microsoft.Xna.Framework;

namespace Calranix.LanviVio
{
    public class AnimationFrame
    {
        public int Time; // In milliseconds
        public int FrameCount { get { return Frames.Count; } }
        public Vector2 Offset = Vector2.Zero;
        /// <summary>
        /// Holds the display frames that GetDisplayFrame chooses between by orientation.
        /// </summary>
        public List<AnimationDisplayFrame> Frames = new List<AnimationDisplayFrame>();
        public object Extra; // For custom functionality

        public AnimationFrame(int time) { Time = time; }
        public AnimationFrame(int time, Vector2 offset) : this(time) { Offset = offset; }
        
        public void ClearDisplayFrames() { Frames.Clear(); }
        public void AddDisplayFrame(AnimationDisplayFrame displayFrame) { Frames.Add(displayFrame); }
        public void SwapDisplayFrames(int firstIndex, int secondIndex)
        {
            AnimationDisplayFrame temp = Frames[firstIndex];
            Frames[firstIndex] = Frames[secondIndex];
            Frames[secondIndex] = temp;
        }

        /// <summary>
        /// Angle.CentredSector turns the orientation into an index among Frames.Count entries, and
        /// that entry is returned.
        /// </summary>
        public AnimationDisplayFrame GetDisplayFrame(Angle orientation)
        {
            int sector = Angle.CentredSector(orientation, Frames.Count);
            return Frames[sector];
        }

        /// <summary>
        /// Applies the texture-frame removal to every display frame in this step;
        /// ShiftTextureFrames and SwapTextureFrames forward their edits the same way.
        /// </summary>
        internal void DeleteTextureFrame(int frame)
        {
            for (int i = 0; i < FrameCount; ++i)
            {
                Frames[i].DeleteTextureFrame(frame);
            }
        }

        internal void ShiftTextureFrames(int index, int shift)
        {
            for (int i = 0; i < FrameCount; ++i)
            {
                Frames[i].ShiftTextureFrames(index, shift);
            }
        }

        internal void SwapTextureFrames(int firstIndex, int secondIndex)
        {
            for (int i = 0; i < FrameCount; ++i)
            {
                Frames[i].SwapTextureFrames(firstIndex, secondIndex);
            }
        }

        public override string ToString()
        {
            // Gives for example "100 ms", or "100 ms: " followed by the first display frame's text
            // when any exist.
            string frameInfo = string.Format("{0} ms", Time);
            if (FrameCount > 0)
                frameInfo = string.Format("{0}: {1}", frameInfo, Frames[0]);
            return frameInfo;
        }

        /// <summary>
        /// Layout is Time, Offset.X, Offset.Y, the display frame count, then each display frame;
        /// Load must read in exactly this order.
        /// </summary>
        internal void Save(BinaryWriter stream)
        {
            stream.Write(Time);
            stream.Write(Offset.X);
            stream.Write(Offset.Y);
            stream.Write(FrameCount);
            for (int i = 0; i < FrameCount; ++i)
            {
                Frames[i].Save(stream);
            }
        }

        internal static AnimationFrame Load(BinaryReader stream)
        {
            int time = stream.ReadInt32();
            float offsetX = stream.ReadSingle();
            float offsetY = stream.ReadSingle();
            AnimationFrame frame = new AnimationFrame(time, new Vector2(offsetX, offsetY));
            int frameCount = stream.ReadInt32();
            // The stored count sizes the list before the display frames are read.
            frame.Frames.Capacity = frameCount;
            for (int i = 0; i < frameCount; ++i)
            {
                frame.AddDisplayFrame(AnimationDisplayFrame.Load(stream));
            }
            return frame;
        }
    }
}
