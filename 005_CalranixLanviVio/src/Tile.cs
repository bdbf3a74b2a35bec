using Microsoft.Xna.Framework.Graphics;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A single tile referring to an animated texture frame.
    /// </summary>
    class Tile
    {
        /// <summary>
        /// The frame of the tile, negative for none.
        /// </summary>
        internal int Frame;

        /// <summary>
        /// The flip of the tile.
        /// </summary>
        internal SpriteEffects Flip;

        /// <summary>
        /// Gets whether or not the tile is displayed.
        /// </summary>
        internal bool Display { get { return Frame >= 0; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tile"/> class.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <param name="flip">The flip.</param>
        internal Tile(int frame, SpriteEffects flip = SpriteEffects.None)
        {
            // A negative frame hides the tile.
            Frame = frame;
            Flip = flip;
        }
    }
}
