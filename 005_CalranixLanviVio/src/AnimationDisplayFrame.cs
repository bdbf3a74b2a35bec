/*
 * Holds one texture frame index plus a sprite flip setting, keeps that index pointing at the same
 * texture frame when frames are deleted, shifted or swapped, and writes and reads itself as two
 * 32-bit integers.
 */
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Calranix.LanviVio
{
    public class AnimationDisplayFrame
    {
        public int Frame;
        public SpriteEffects SpriteEffects;

        public AnimationDisplayFrame(int frame)
        {
            Frame = frame;
        }

        public AnimationDisplayFrame(int frame, SpriteEffects spriteEffects): this(frame)
        {
            SpriteEffects = spriteEffects;
        }

        /// <summary>
        /// Deleting the referenced frame resets it to 0. References past the deleted frame move
        /// down by one, so deleting 2 turns 5 into 4 and leaves 1 unchanged.
        /// </summary>
        internal void DeleteTextureFrame(int frame)
        {
            if (Frame == frame)
            {
                Frame = 0;
            }
            else if (Frame > frame)
            {
                Frame--;
            }
        }

        /// <summary>
        /// Every index at or after index moves by shift, which may be negative. Earlier indices
        /// stay put.
        /// </summary>
        internal void ShiftTextureFrames(int index, int shift)
        {
            if (Frame >= index)
            {
                Frame += shift;
            }
        }

        internal void SwapTextureFrames(int firstIndex, int secondIndex)
        {
            if (Frame == firstIndex)
            {
                Frame = secondIndex;
            }
            else if (Frame == secondIndex)
            {
                Frame = firstIndex;
            }
        }

        public override string ToString()
        {
            return string.Format("Frame {0}, Flip: {1}", Frame, SpriteEffects);
        }

        /// <summary>
        /// The write order must match Load: the frame first, then the flip flags as an int.
        /// </summary>
        internal void Save(BinaryWriter stream)
        {
            stream.Write(Frame);
            stream.Write((int)SpriteEffects);
        }

        internal static AnimationDisplayFrame Load(BinaryReader stream)
        {
            int frame = stream.ReadInt32();
            SpriteEffects spriteEffects = (SpriteEffects)stream.ReadInt32();

            return new AnimationDisplayFrame(frame, spriteEffects);
        }
    }
}
