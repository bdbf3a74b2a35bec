using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Calranix.LanviVio
{
    /// <summary>
    /// Class for animated textures.
    /// An animated texture is a source texture from which through specified animations various different frames are drawn in sequence producing a smooth animation.
    /// </summary>
    public class AnimTexture
    {
        /// <summary>
        /// Texture of the animated texture
        /// </summary>
        public Texture2D Texture;

        /// <summary>
        /// Gets the number of frames
        /// </summary>
        public int FrameCount { get { return Frames.Count; } }
        /// <summary>
        /// Gets the number of animations
        /// </summary>
        public int AnimationCount { get { return Animations.Count; } }
        /// <summary>
        /// Gets the number of sprites.
        /// </summary>
        public int SpriteCount { get { return Sprites.Count; } }

        /// <summary>
        /// Whether or not to handle flipping by flipping the handle.
        /// Flipping the handle is useful when using alternate handles for attaching animated texture objects together.
        /// </summary>
        public bool HandleFlipping = true;

        /// <summary>
        /// Frame indices are list positions, so every insert, delete or swap here must be mirrored
        /// into each sprite's default frame and sequences, or their references drift.
        /// </summary>
        public List<AnimTextureFrame> Frames = new List<AnimTextureFrame>(0);
        /// <summary>
        /// Keyed by CompositeAnimation.ID; duplicate IDs are refused by AddAnimation rather than
        /// thrown.
        /// </summary>
        public CompositeAnimationCollection Animations = new CompositeAnimationCollection();
        /// <summary>
        /// Sprite indices are referenced by composite animations, so reordering this list must go
        /// through InsertSprite, DeleteSprite or SwapSprites.
        /// </summary>
        public List<AnimTextureSprite> Sprites = new List<AnimTextureSprite>(0);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTexture"/> class.
        /// </summary>
        /// <param name="texture">The source texture</param>
        public AnimTexture(Texture2D texture)
        {
            Texture = texture;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTexture"/> class.
        /// Creates an animated texture by dividing the source into tiled areas of the specified size as its frames.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="tileW">Width of each tile</param>
        /// <param name="tileH">Height of each tile</param>
        /// <param name="vertical">Whether or not to divide the texture vertically.</param>
        public AnimTexture(Texture2D texture, int tileW, int tileH, bool vertical = false)
            : this(texture)
        {
            // Integer division drops any partial tile at the right or bottom edge; a 100x64
            // texture with 32x32 tiles gives pitch 3, length 2, six frames.
            int pitch = texture.Width / tileW;
            int length = texture.Height / tileH;
            int framecount = pitch * length;
            Frames.Capacity = framecount;

            // A tile larger than the texture gives zero frames, and a zero tile size throws on the
            // division above.
            for (int i = 0; i < framecount; i++)
            {
                Rectangle rect = new Rectangle(0, 0, tileW, tileH);
                if (vertical)
                {
                    // Column-major order: with length 2, frame 3 is at column 1, row 1.
                    rect.Location = new Point((i / length) * tileW, (i % length) * tileH);
                }
                else
                {
                    // Row-major order: with pitch 3, frame 4 is at (32, 32) for 32x32 tiles.
                    rect.Location = new Point((i % pitch) * tileW, (i / pitch) * tileH);
                }
                Frames.Add(new AnimTextureFrame(rect));
            }
        }

        /// <summary>
        /// Clears all frames and sprites from the animated texture.
        /// </summary>
        public void Clear()
        {
            Frames.Clear();
            ClearSprites();
        }

        /// <summary>
        /// Adds a frame to the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public void AddFrame(AnimTextureFrame frame)
        {
            Frames.Add(frame);
        }

        /// <summary>
        /// Deletes a frame from the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="frame">The frame ID.</param>
        public void DeleteFrame(int frame)
        {
            // The frame is removed before sprites are updated, so indices above it shift down by
            // one to match the list.
            Frames.RemoveAt(frame);

            //remove references to this frame in sprite sequences
            for (int i = 0; i < SpriteCount; i++)
            {
                Sprites[i].DeleteTextureFrame(frame);
            }
        }

        /// <summary>
        /// Inserts a frame to the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="frame">The frame.</param>
        public void InsertFrame(int index, AnimTextureFrame frame)
        {
            Frames.Insert(index, frame);

            //shift frame IDs up to make way
            for (int i = 0; i < SpriteCount; i++)
            {
                // Frames at or after the insertion index move up by one, matching their new list
                // positions.
                Sprites[i].ShiftTextureFrames(index, 1);
            }
        }

        /// <summary>
        /// Swaps a frame in the <see cref="AnimTexture"/> with another frame.
        /// </summary>
        /// <param name="firstIndex">The first item's index.</param>
        /// <param name="secondIndex">The second item's index.</param>
        public void SwapFrames(int firstIndex, int secondIndex)
        {
            var temp = Frames[firstIndex];
            Frames[firstIndex] = Frames[secondIndex];
            Frames[secondIndex] = temp;

            for (int i = 0; i < SpriteCount; i++)
            {
                // Only references are swapped here; the frame objects were already exchanged
                // above.
                Sprites[i].SwapTextureFrames(firstIndex, secondIndex);
            }
        }

        /// <summary>
        /// Sets the specified handles to all frames.
        /// </summary>
        /// <param name="x">The x handle.</param>
        /// <param name="y">The y handle.</param>
        public void SetAllHandles(float x, float y)
        {
            for (int i = 0; i < FrameCount; i++)
            {
                Frames[i].Handle = new Vector2(x, y);
            }
        }

        /// <summary>
        /// Gets the source rectangle of the specified frame.
        /// </summary>
        /// <param name="frame">The frame index.</param>
        /// <returns>The source rectangle</returns>
        public Rectangle FrameRectangle(int frame)
        {
            // Out-of-range indices return an empty rectangle instead of throwing, so callers can
            // pass -1 for no frame.
            if (frame >= 0 && frame < FrameCount)
            {
                return Frames[frame].Rectangle;
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Gets the handle of the specified frame.
        /// </summary>
        /// <param name="frame">The frame index.</param>
        /// <returns>The handle</returns>
        public Vector2 FrameHandle(int frame)
        {
            if (frame >= 0 && frame < FrameCount)
            {
                return Frames[frame].Handle;
            }
            else
            {
                return Vector2.Zero;
            }
        }
        
        /// <summary>
        /// Draws the specified animation frame at the specified location.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="position">The position at which to draw, this overrides the handle of the animation frame.</param>
        /// <param name="frame">The frame.</param>
        public void Draw(SpriteBatch batch, Vector2 position, int frame)
        {
            Draw(batch, position, frame, Color.White, 0f, Vector2.One, SpriteEffects.None);
        }

        /// <summary>
        /// Draws the specified frame.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="position">The position.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="color">The color.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="flip">The sprite flip.</param>
        public void Draw(SpriteBatch batch, Vector2 position, int frame, Color color, float rotation, Vector2 scale, SpriteEffects flip)
        {
            // An invalid frame draws nothing rather than the whole texture.
            if (frame >= 0 && frame < FrameCount)
            {
                Vector2 handle = Frames[frame].Handle;
                Rectangle rect = Frames[frame].Rectangle;
                if (HandleFlipping)
                {
                    if ((flip & SpriteEffects.FlipHorizontally) != 0)
                    {
                        // Mirroring the handle keeps the flipped frame anchored at the same visual
                        // point; a handle at x 10 in a 32-wide frame becomes 22.
                        handle.X = rect.Width - handle.X;
                    }
                    if ((flip & SpriteEffects.FlipVertically) != 0)
                    {
                        handle.Y = rect.Height - handle.Y;
                    }
                }
                batch.Draw(this.Texture, position, rect, color, rotation,
                    handle, scale, flip, 0f);
            }
        }

        /// <summary>
        /// Draws the texture without any animation frame.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="scale">The scale.</param>
        public void DrawTexture(SpriteBatch batch, Vector2 position, Color color, float rotation, Vector2 scale)
        {
            // A null source rectangle draws the whole texture, with origin at its top-left corner.
            batch.Draw(Texture, position, null, color, rotation, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Clears the sprites and animations from the <see cref="AnimTexture"/>.
        /// </summary>
        public void ClearSprites()
        {
            Sprites.Clear();
            // Animations are cleared with sprites because composite animations refer to sprites by
            // index.
            Animations.Clear();
        }

        /// <summary>
        /// Adds a sprite to the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="sprite">The sprite.</param>
        public void AddSprite(AnimTextureSprite sprite)
        {
            Sprites.Add(sprite);
        }

        /// <summary>
        /// Inserts a sprite to the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="sprite">The sprite.</param>
        public void InsertSprite(int index, AnimTextureSprite sprite)
        {
            Sprites.Insert(index, sprite);

            //shift references to this sprite in animation sequences anchors up by 1
            foreach (CompositeAnimation anim in Animations)
            {
                // Anchors at or after the insertion index move up to follow the shifted sprites.
                anim.ShiftTextureSprites(index, 1);
            }
        }

        /// <summary>
        /// Deletes a sprite from the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="sprite">The sprite.</param>
        public void DeleteSprite(int sprite)
        {
            Sprites.RemoveAt(sprite);

            //remove references to this sprite in animation sequences anchors
            foreach (CompositeAnimation anim in Animations)
            {
                anim.DeleteTextureSprite(sprite);
            }
        }

        /// <summary>
        /// Swaps a sprite in the <see cref="AnimTexture"/> with another sprite.
        /// </summary>
        /// <param name="firstIndex">The first item's index.</param>
        /// <param name="secondIndex">The second item's index.</param>
        public void SwapSprites(int firstIndex, int secondIndex)
        {
            var temp = Sprites[firstIndex];
            Sprites[firstIndex] = Sprites[secondIndex];
            Sprites[secondIndex] = temp;

            foreach (CompositeAnimation anim in Animations)
            {
                anim.SwapTextureSprites(firstIndex, secondIndex);
            }
        }

        /// <summary>
        /// Adds an animation to the <see cref="AnimTexture"/>.
        /// </summary>
        /// <param name="anim">The animation.</param>
        /// <returns>Whether or not the adding was successful.</returns>
        public bool AddAnimation(CompositeAnimation anim)
        {
            // An existing ID leaves the collection unchanged and returns false.
            if (!Animations.Contains(anim.ID))
            {
                Animations.Add(anim);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the specified animation keyed composite animation.
        /// </summary>
        /// <param name="animID">The animation ID.</param>
        /// <returns>The animation</returns>
        public CompositeAnimation GetAnimation(int animID)
        {
            return Animations.Get(animID);
        }

        /// <summary>
        /// Gets the specified animation from the specified sprite.
        /// </summary>
        /// <param name="sprite">The sprite index.</param>
        /// <param name="animID">The animation ID.</param>
        /// <returns>The animation</returns>
        public AnimationSequence GetAnimation(int sprite, int animID)
        {
            // Out-of-range sprite indices yield null rather than throwing.
            if (sprite < 0 || sprite >= SpriteCount) { return null; }
            return Sprites[sprite].GetAnimation(animID);
        }

        /// <summary>
        /// Saves the <see cref="AnimTexture"/> to the specified filename.
        /// This does not save the texture itself, only the frames, sprites and animations.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void Save(string filename)
        {
            // Layout: frame count and frames, sprite count and sprites, animation count and
            // animations; Load reads in exactly this order.
            BinaryWriter stream = null;
            try
            {
                //open a new stream and open a binary writer on it
                stream = new BinaryWriter(new FileStream(filename, FileMode.Create));
                
                //write the number of frames
                stream.Write(FrameCount);
                //for each frame
                for (int i = 0; i < FrameCount; i++)
                {
                    //write the frame
                    Frames[i].Save(stream);
                }

                //write number of sprites
                stream.Write(SpriteCount);
                for (int i = 0; i < SpriteCount; i++)
                {
                    Sprites[i].Save(stream);
                }

                //write number of animations
                stream.Write(AnimationCount);
                //for each animation
                foreach (CompositeAnimation anim in Animations)
                {
                    anim.Save(stream);
                }
            }
            finally
            {
                //close the stream
                if (stream != null) { stream.Close(); }
            }
        }

        /// <summary>
        /// Loads the AnimTexture from an AnimTexture.Save file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="texture">The texture.</param>
        /// <returns>The loaded AnimTexture</returns>
        public static AnimTexture Load(string filename, Texture2D texture)
        {
            Stream stream = null;
            AnimTexture animTexture = null;
            try
            {
                //open a new stream and load from it
                stream = new FileStream(filename, FileMode.Open);
                // The reader in the inner Load closes this stream too, so the close below runs on
                // an already closed stream.
                animTexture = Load(stream, texture);
            }
            finally
            {
                //close the stream
                if (stream != null) { stream.Close(); }
            }

            return animTexture;
        }

        /// <summary>
        /// Loads the AnimTexture from an AnimTexture.Save stream.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="texture">The texture.</param>
        /// <returns>The loaded AnimTexture</returns>
        public static AnimTexture Load(Stream fileStream, Texture2D texture)
        {
            AnimTexture animTexture = null;
            BinaryReader stream = null;
            try
            {
                //open a binary reader on the stream
                stream = new BinaryReader(fileStream);

                //create a new animated texture
                animTexture = new AnimTexture(texture);

                //read the number of frames
                int frameCount = stream.ReadInt32();
                // A negative or corrupt count throws here before any frame is read.
                animTexture.Frames.Capacity = frameCount;
                //for each frame
                for (int i = 0; i < frameCount; i++)
                {
                    //read the frame data and add it to the list
                    animTexture.AddFrame(AnimTextureFrame.Load(stream));
                }

                //read number of sprites
                int spriteCount = stream.ReadInt32();
                animTexture.Sprites.Capacity = spriteCount;
                //for each sprite
                for (int i = 0; i < spriteCount; i++)
                {
                    //read the sprite data and add it to the list
                    animTexture.AddSprite(AnimTextureSprite.Load(stream));
                }

                //read the number of animations
                int animCount = stream.ReadInt32();
                //for each animation
                for (int i = 0; i < animCount; i++)
                {
                    //read the animation data and add it to the list
                    animTexture.AddAnimation(CompositeAnimation.Load(stream));
                }
            }
            finally
            {
                //close the stream
                if (stream != null) { stream.Close(); }
            }

            // Composite animations with a duplicate ID are silently dropped by AddAnimation.
            return animTexture;
        }
    }
}
