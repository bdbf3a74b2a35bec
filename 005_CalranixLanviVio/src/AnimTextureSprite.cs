using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace Calranix.LanviVio
{
    /// <summary>
    /// Class for animated texture grouping of animation sequences.
    /// Inside each animated texture can be any number of AnimTextureSprites,
    /// each of which can hold any number of animation sequences.
    /// This allows any number of animated sprites to be constructed into the same animated texture.
    /// </summary>
    public class AnimTextureSprite
    {
        /// <summary>
        /// Gets the default frame
        /// </summary>
        public int DefaultFrame;

        /// <summary>
        /// Gets the animation sprite position.
        /// </summary>
        public Vector2 Position = Vector2.Zero;

        /// <summary>
        /// Gets the number of animations.
        /// </summary>
        public int AnimationCount { get { return Animations.Count; } }

        /// <summary>
        /// Gets the animations of the animated texture.
        /// </summary>
        public AnimationCollection Animations = new AnimationCollection();
        
        /// <summary>
        /// Gets the animated sprite to use as an anchor.
        /// </summary>
        public int AnchorSprite = -1;
        
        /// <summary>
        /// Gets the alt handle of that point on the anchored sprite.
        /// </summary>
        public int AnchorAltHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTextureSprite"/> class.
        /// </summary>
        public AnimTextureSprite()
        {

        }

        #region manageanimations
        
        /// <summary>
        /// Should not be called externally. Frame handling is handled by AnimTexture.
        /// </summary>
        /// <param name="frame">The frame.</param>
        internal void DeleteTextureFrame(int frame)
        {
            // A deleted default frame falls back to frame 0; later frames move down one to keep
            // pointing at the same frame.
            if (DefaultFrame == frame)
            {
                DefaultFrame = 0;
            }
            else if (DefaultFrame > frame)
            {
                DefaultFrame--;
            }

            foreach (AnimationSequence anim in Animations)
            {
                anim.DeleteTextureFrame(frame);
            }
        }

        /// <summary>
        /// Should not be called externally. Frame handling is handled by AnimTexture.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="shift">The shift.</param>
        internal void ShiftTextureFrames(int index, int shift)
        {
            // At or after the index, matching AnimTexture.InsertFrame shifting frames up.
            if (DefaultFrame >= index)
            {
                DefaultFrame += shift;
            }
            foreach (AnimationSequence anim in Animations)
            {
                anim.ShiftTextureFrames(index, shift);
            }
        }

        /// <summary>
        /// Should not be called externally. Frame handling is handled by AnimTexture.
        /// </summary>
        /// <param name="firstIndex">The first index.</param>
        /// <param name="secondIndex">The second index.</param>
        internal void SwapTextureFrames(int firstIndex, int secondIndex)
        {
            // The else branch prevents swapping back when both indices are equal.
            if (DefaultFrame == firstIndex)
            {
                DefaultFrame = secondIndex;
            }
            else if (DefaultFrame == secondIndex)
            {
                DefaultFrame = firstIndex;
            }

            foreach (AnimationSequence anim in Animations)
            {
                anim.SwapTextureFrames(firstIndex, secondIndex);
            }
        }
        
        /// <summary>
        /// Adds an animation to the animated texture.
        /// IMPORTANT: Animations do NOT refer to their own animated textures,
        /// instead they refer to a sprite index. The Find methods of animated textures take this into consideration.
        /// </summary>
        /// <param name="sequence">The animation sequence.</param>
        /// <returns>Whether or not the addition was successful.</returns>
        public bool AddAnimation(AnimationSequence sequence)
        {
            bool success = false;
            // Duplicate IDs are rejected and return false.
            if (!Animations.Contains(sequence.ID))
            {
                Animations.Add(sequence);
                success = true;
            }
            return success;    
        }
        
        /// <summary>
        /// Deletes the specified animation from the animated texture.
        /// </summary>
        /// <param name="animID">The animation ID.</param>
        public void DeleteAnimation(int animID)
        {
            if (Animations.Contains(animID))
            {
                Animations.Remove(animID);
            }     
        }
        
        /// <summary>
        /// Gets the specified animation.
        /// </summary>
        /// <param name="animID">The animation ID.</param>
        /// <returns>The animation</returns>
        public AnimationSequence GetAnimation(int animID)
        {
            return Animations.Get(animID);
        }
        
        #endregion

        #region save/load

        /// <summary>
        /// Saves the <see cref="AnimTextureSprite"/> to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        internal void Save(BinaryWriter stream)
        {
            // Field order must match Load exactly.
            stream.Write(Position.X);
            stream.Write(Position.Y);
            stream.Write(DefaultFrame);
            stream.Write(AnchorSprite);
            stream.Write(AnchorAltHandle);

            //write number of animations
            stream.Write(AnimationCount);
            //for each animation
            foreach (AnimationSequence sequence in Animations)
            {
                //write it
                sequence.Save(stream);
            }
        }

        /// <summary>
        /// Loads a <see cref="AnimTextureSprite"/> from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The <see cref="AnimTextureSprite"/>.</returns>
        internal static AnimTextureSprite Load(BinaryReader stream)
        {
            AnimTextureSprite result = new AnimTextureSprite();
            result.Position.X = stream.ReadSingle();
            result.Position.Y = stream.ReadSingle();
            result.DefaultFrame = stream.ReadInt32();
            result.AnchorSprite = stream.ReadInt32();
            result.AnchorAltHandle = stream.ReadInt32();

            //read the number of animations
            int animCount = stream.ReadInt32();
            //for each animation
            for (int i = 0; i < animCount; i++)
            {
                //read it and add it
                result.Animations.Add(AnimationSequence.Load(stream));
            }

            return result;
        }

        #endregion
    }
}
