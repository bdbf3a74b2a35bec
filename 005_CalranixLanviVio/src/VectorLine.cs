/*
 * Draws one neon segment: its map-relative end points are shifted by the map's render position and
 * drawn with the outline texture and the shaded colour left by the base render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A single neon line between two points relative to its map.
    /// </summary>
    public class VectorLine : VectorObject
    {
        private Vector2 _Start;
        private Vector2 _End;

        /// <summary>
        /// Built from the two end points; IsVisible widens this by the glow before testing overlap.
        /// </summary>
        public override Bound Bound { get { return new Bound(_Start, _End); } }

        public VectorLine(Vector2 start, Vector2 end, float neonWidth)
        {
            _Start = start;
            _End = end;
            NeonWidth = neonWidth;
        }

        internal override void Render(Camera camera, Vector2 position, Color mapColor, VectorMap vectorMap)
        {
            // Must run first, since it leaves the ShadedColor used below.
            base.Render(camera, position, mapColor, vectorMap);

            // The same states as the outline of a VectorPoly.
            SamplerState sampleState = AlphaBlendLines ? SamplerState.PointClamp : SamplerState.LinearClamp;
            BlendState blend = AlphaBlendLines ? BlendState.AlphaBlend : vectorMap.BlendState;
            camera.BeginSprites(blend, sampleState, ProjectionResolution.Hi);
            Neon.DrawLine(LineTextureId, camera.SpriteBatch, _Start + position, _End + position, NeonWidth, ShadedColor, true);
        }
    }
}
