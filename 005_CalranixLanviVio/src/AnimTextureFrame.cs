using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A single frame of an animated texture: a source rectangle with a handle and any number of alternate handles.
    /// </summary>
    public class AnimTextureFrame
    {
        /// <summary>
        /// The source rectangle of the frame.
        /// </summary>
        public Rectangle Rectangle;

        /// <summary>
        /// The handle of the frame.
        /// </summary>
        public Vector2 Handle = Vector2.Zero;

        /// <summary>
        /// The alternate handles of the frame.
        /// </summary>
        public List<Vector2> AltHandles = new List<Vector2>(0);

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTextureFrame"/> class.
        /// </summary>
        public AnimTextureFrame()
            : this(new Rectangle())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTextureFrame"/> class.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public AnimTextureFrame(int x, int y, int width, int height)
        {
            Rectangle = new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimTextureFrame"/> class.
        /// </summary>
        /// <param name="rect">The source rectangle.</param>
        public AnimTextureFrame(Rectangle rect)
        {
            Rectangle = rect;
        }

        /// <summary>
        /// Adds an alternate handle to the frame.
        /// </summary>
        /// <param name="handle">The handle.</param>
        public void AddAltHandle(Vector2 handle)
        {
            AltHandles.Add(handle);
        }

        /// <summary>
        /// Saves the <see cref="AnimTextureFrame"/> to the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        internal void Save(BinaryWriter stream)
        {
            // Write order must match Load field for field.
            stream.Write(Rectangle.X);
            stream.Write(Rectangle.Y);
            stream.Write(Rectangle.Width);
            stream.Write(Rectangle.Height);
            stream.Write(Handle.X);
            stream.Write(Handle.Y);

            //write number of alternate handles
            stream.Write(AltHandles.Count);
            //for each alternate handle
            for (int i = 0; i < AltHandles.Count; i++)
            {
                stream.Write(AltHandles[i].X);
                stream.Write(AltHandles[i].Y);
            }
        }

        /// <summary>
        /// Loads a <see cref="AnimTextureFrame"/> from the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The <see cref="AnimTextureFrame"/>.</returns>
        internal static AnimTextureFrame Load(BinaryReader stream)
        {
            AnimTextureFrame result = new AnimTextureFrame();
            result.Rectangle.X = stream.ReadInt32();
            result.Rectangle.Y = stream.ReadInt32();
            result.Rectangle.Width = stream.ReadInt32();
            result.Rectangle.Height = stream.ReadInt32();
            result.Handle.X = stream.ReadSingle();
            result.Handle.Y = stream.ReadSingle();

            //read the number of alternate handles
            int handleCount = stream.ReadInt32();
            // A negative count from a corrupt file throws here.
            result.AltHandles.Capacity = handleCount;
            //for each alternate handle
            for (int i = 0; i < handleCount; i++)
            {
                float x = stream.ReadSingle();
                float y = stream.ReadSingle();
                result.AddAltHandle(new Vector2(x, y));
            }

            return result;
        }
    }

    /// <summary>
    /// A keyed collection of composite animations. The key for the collection is ID
    /// </summary>
    public class CompositeAnimationCollection : System.Collections.ObjectModel.KeyedCollection<int, CompositeAnimation>
    {
        /// <summary>
        /// Gets the key for the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The key</returns>
        protected override int GetKeyForItem(CompositeAnimation item)
        {
            return item.ID;
        }

        /// <summary>
        /// Gets the specified animation.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The animation</returns>
        public CompositeAnimation Get(int key)
        {
            // Returns null for an unknown key instead of the indexer's exception.
            if (this.Contains(key))
            {
                return this[key];
            }
            return null;
        }

        /// <summary>
        /// Changes the animation's key.
        /// </summary>
        /// <param name="item">The animation.</param>
        /// <param name="key">The new key.</param>
        /// <returns>Whether or not the change was successful</returns>
        public bool ChangeKey(CompositeAnimation item, int key)
        {
            bool success = false;
            if (!this.Contains(key))
            {
                // The collection's key is changed before the ID so the lookup stays consistent.
                this.ChangeItemKey(item, key);
                item.ID = key;
                success = true;
            }
            return success;
        }
    }
}
