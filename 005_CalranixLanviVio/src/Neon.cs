using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using Microsoft.Xna.Framework.Content;

namespace Calranix.LanviVio
{
    /// <summary>
    /// Textures must be assigned before any call here, or the length checks throw.
    /// </summary>
    class Neon
    {
        public static Texture2D[] Textures;

        /// <summary>
        /// Gets the raduis of the specified paticle.
        /// </summary>
        /// <param name="textureId">The texture ID.</param>
        /// <returns>The radius</returns>
        internal static float GetRadius(int textureId)
        {
            if (textureId < 0 || textureId >= Neon.Textures.Length) { return 0f; }
            // The radius is half the texture width.
            return Neon.Textures[textureId].Width * 0.5f;
        }

        /// <summary>
        /// Draws the specified neon line
        /// </summary>
        /// <param name="textureId">The texture ID.</param>
        /// <param name="batch">The batch.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="width">The width.</param>
        /// <param name="color">The color.</param>
        /// <param name="ends">Whether or not to draw the ends.</param>
        internal static void DrawLine(int textureId, SpriteBatch batch, Vector2 start, Vector2 end, float width, Color color, bool ends = true)
        {
            // The angle is taken from the start towards the end point, in radians.
            Angle angle = (Angle)Math.Atan2(end.Y - start.Y, end.X - start.X);
            Neon.DrawLine(textureId, batch, start, end, width, angle, color, ends);
        }

        /// <summary>
        /// Draws the specified neon line.
        /// </summary>
        /// <param name="textureId">The texture ID.</param>
        /// <param name="batch">The sprite batch.</param>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="width">The line's width.</param>
        /// <param name="angle">The line's angle.</param>
        /// <param name="color">The line's color.</param>
        /// <param name="ends">Whether or not to draw its ends.</param>
        internal static void DrawLine(int textureId, SpriteBatch batch, Vector2 start, Vector2 end, float width, Angle angle, Color color, bool ends = true)
        {
            Texture2D texture = null;
            if (textureId >= 0 && textureId < Neon.Textures.Length)
            {
                texture = Neon.Textures[textureId];
            }

            //draw lines
            if (texture != null)
            {
                int hWidth = texture.Width / 2;
                // Samples a two-pixel-wide strip at the texture's centre for the stretched body of
                // the line.
                Rectangle rect = new Rectangle(hWidth - 1, 0, 2, texture.Height);
                Vector2 handle = new Vector2(0, texture.Height / 2);
                float length = Vector2.Distance(start, end);
                // A 2-pixel strip scaled by length/2 spans exactly the distance between the
                // points; width scales the strip's height.
                batch.Draw(texture, start, rect, color, (float)angle, handle, new Vector2(length / 2, width), SpriteEffects.None, 0f);
                if (ends)
                {
                    // The right half of the texture, past the centre strip, forms the rounded cap.
                    Rectangle rect2 = new Rectangle(hWidth + 1, 0, hWidth - 1, texture.Height);
                    // A negative X scale mirrors the cap so it points backwards from the start.
                    batch.Draw(texture, start, rect2, color, (float)angle, handle, new Vector2(width * -1, width), SpriteEffects.None, 0f);
                    batch.Draw(texture, end, rect2, color, (float)angle, handle, width, SpriteEffects.None, 0f);
                }
            }
        }
    }
}
