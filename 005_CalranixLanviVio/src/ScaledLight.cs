/*
 * Draws a texture as a horizontally stretched light. A one-pixel-wide column of the texture is
 * stretched by Scale.X, with a mirrored copy of the texture on its left and a normal copy on its
 * right, both scaled by Scale.Y. Render draws it through the camera's sprite batch, and
 * RenderLight draws it into the light map batch.
 */
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.LanviVio
{
    public class ScaledLight : LanviVioObject
    {
        public AnimTexture Texture;
        public Vector2 Scale = Vector2.One;

        internal override float Width
        {
            get
            {
                if (Texture != null)
                {
                    // Two texture widths at Scale.Y plus the Scale.X stretch of the middle column.
                    // A 16-wide texture with Scale (40, 2) gives 16 * 2 * 2 + 40 = 104.
                    return (Texture.Texture.Width * 2 * Scale.Y) + Scale.X;
                }
                else
                {
                    return 0;
                }
            }
        }

        internal override float Height
        {
            get
            {
                if (Texture != null)
                {
                    return Texture.Texture.Height * Scale.Y;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override Vector2 Handle
        {
            get
            {
                // The handle is at the bottom centre, so Position marks the base midpoint of the
                // light.
                return new Vector2((Width * 0.5f), Height);
            }
        }

        public ScaledLight(AnimTexture texture, Vector2 scale)
        {
            Texture = texture;
            Scale = scale;
        }

        public ScaledLight(AnimTexture texture, Vector2 scale, BlendState blendState, SamplerState samplerState): this(texture, scale)
        {
            _BlendState = blendState;
            _SamplerState = samplerState;       
        }

        internal override void Render(Camera camera, Color color)
        {
            if (Texture != null)
            {
                base.Render(camera, color);

                camera.BeginSprites(_BlendState, _SamplerState, ProjectionResolution.Hi);
                RenderTexture(camera.SpriteBatch);
            }
        }

        internal override void RenderLight(Camera camera, Color color, Vector2 offset)
        {
            if (Texture != null)
            {
                // The offset applies only to the light map pass. It is removed afterwards, so
                // later renders use the unshifted location.
                _RenderLocation += offset;
                RenderTexture(camera.LightMapBatch);
                _RenderLocation -= offset;
            }
        }

        private void RenderTexture(SpriteBatch batch)
        {
            // Starts one scaled texture width right of the render location, where the stretched
            // column begins.
            Vector2 renderLocation = _RenderLocation + new Vector2((Texture.Texture.Width * Scale.Y), 0);

            Rectangle lineRectangle = new Rectangle(0, 0, 1, Texture.Texture.Height);
            batch.Draw(Texture.Texture, renderLocation, lineRectangle, ShadedColor, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

            Rectangle texRectangle = new Rectangle(0, 0, Texture.Texture.Width, Texture.Texture.Height);
            // A negative X scale mirrors this copy so it extends left from renderLocation. The
            // next draw starts Scale.X further right, past the stretched column.
            batch.Draw(Texture.Texture, renderLocation, texRectangle, ShadedColor, 0, Vector2.Zero, new Vector2(-Scale.Y, Scale.Y), SpriteEffects.None, 0);
            batch.Draw(Texture.Texture, renderLocation + new Vector2(Scale.X, 0), texRectangle, ShadedColor, 0, Vector2.Zero, new Vector2(Scale.Y, Scale.Y), SpriteEffects.None, 0);
        }
    }
}
