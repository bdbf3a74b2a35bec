using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// Base of the glowing shapes held by a VectorMap. Shapes keep coordinates relative to the
    /// map, and the map passes its render position and shaded colour down to them.
    /// </summary>
    public abstract class VectorObject : LanviVioObject
    {
        public float NeonWidth;

        /// <summary>
        /// Index into Neon.Textures for the outline.
        /// </summary>
        public int LineTextureId;

        /// <summary>
        /// Lines draw alpha blended and point sampled instead of with the map's additive blend.
        /// </summary>
        public bool AlphaBlendLines;

        /// <summary>
        /// Set once the shape has been handled in a render pass, so a shape found in several grid
        /// cells draws once.
        /// </summary>
        internal bool Processed;

        public abstract Bound Bound { get; }

        internal override float Width { get { return Bound.Width; } }
        internal override float Height { get { return Bound.Height; } }

        /// <summary>
        /// Leaves the shape's colour, shaded by the map colour, flash and ambience, in ShadedColor.
        /// </summary>
        internal virtual void Render(Camera camera, Vector2 position, Color mapColor, VectorMap map)
        {
            base.Render(camera, mapColor);
        }

        /// <summary>
        /// The bound is widened by the glow radius times the line width, so a shape whose glow
        /// reaches the area counts as visible.
        /// </summary>
        internal virtual bool IsVisible(Bound visibleBound)
        {
            visibleBound.Inflate(Neon.GetRadius(LineTextureId) * NeonWidth);
            return Bound.Overlap(visibleBound);
        }
    }
}
