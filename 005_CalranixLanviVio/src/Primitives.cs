/*
 * Fills a shared static four-vertex array with the corners of a screen quad and draws it as a
 * two-triangle strip through GraphicsDevice.DrawUserPrimitives. DrawRect fills colour-only
 * vertices and applies the first pass of the given BasicEffect with texturing off.
 * DrawTexturedQuad also sets texture coordinates but applies no effect, so it draws with whatever
 * effect and texture the caller has already set on the device. Each call overwrites the same
 * arrays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.LanviVio
{
    class Primitives
    {
        public static void DrawRect(BasicEffect basicEffect, GraphicsDevice graphicsDevice, Vector2 position, float width, float height, Color color)
        {
            // Corners go top-left, top-right, bottom-left, bottom-right so the strip's triangles
            // (0,1,2) and (1,2,3) cover the rectangle; swapping the last two would draw a bowtie.
            _RenderVerts[0].Position = new Vector3(position.X, position.Y, 0);
            _RenderVerts[0].Color = color;
            _RenderVerts[1].Position = new Vector3(position.X + width, position.Y, 0);
            _RenderVerts[1].Color = color;
            _RenderVerts[2].Position = new Vector3(position.X, position.Y + height, 0);
            _RenderVerts[2].Color = color;
            _RenderVerts[3].Position = new Vector3(position.X + width, position.Y + height, 0);
            _RenderVerts[3].Color = color;

            // Texturing is turned off before the pass is applied so the effect uses vertex colours
            // alone; the setting only reaches the device on Apply.
            basicEffect.TextureEnabled = false;
            basicEffect.CurrentTechnique.Passes[0].Apply();

            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _RenderVerts, 0, 2);
        }

        public static void DrawTexturedQuad(GraphicsDevice graphicsDevice, Vector2 position, float width, float height, Color color, Texture2D texture)
        {
            //calculate vertex texture coordinates
            float textureWidth;
            float textureHeight;
            if (texture != null)
            {
                // The texture's pixel size is used so the texture keeps its native scale instead
                // of stretching, e.g. a 64-wide quad over a 32-wide texture gives U from 0 to 2.
                textureWidth = texture.Width;
                textureHeight = texture.Height;
            }
            else
            {
                // Without a texture the coordinates run from 0 to 1 across the quad.
                textureWidth = width;
                textureHeight = height;
            }
            
            //define positions
            _TextureRenderVerts[0].Position = new Vector3(position.X, position.Y, 0);
            _TextureRenderVerts[0].Color = color;
            _TextureRenderVerts[1].Position = new Vector3(position.X + width, position.Y, 0);
            _TextureRenderVerts[1].Color = color;
            _TextureRenderVerts[2].Position = new Vector3(position.X, position.Y + height, 0);
            _TextureRenderVerts[2].Color = color;
            _TextureRenderVerts[3].Position = new Vector3(position.X + width, position.Y + height, 0);
            _TextureRenderVerts[3].Color = color;

            //define texture coordinates
            _TextureRenderVerts[0].TextureCoordinate = new Vector2(0f, 0f);
            _TextureRenderVerts[1].TextureCoordinate = new Vector2(width / textureWidth, 0f);
            _TextureRenderVerts[2].TextureCoordinate = new Vector2(0f, height / textureHeight);
            _TextureRenderVerts[3].TextureCoordinate = new Vector2(width / textureWidth, height / textureHeight);

            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _TextureRenderVerts, 0, 2);
        }

        /// <summary>
        /// the textured render verts used by DrawTexturedQuad
        /// </summary>
        private static VertexPositionColorTexture[] _TextureRenderVerts = new VertexPositionColorTexture[4];

        /// <summary>
        /// the render verts used by DrawRect
        /// </summary>
        private static VertexPositionColor[] _RenderVerts = new VertexPositionColor[4];
    }
}
