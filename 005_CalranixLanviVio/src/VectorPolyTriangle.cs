using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A single triangle in a VectorPoly.
    /// </summary>
    class VectorPolyTriangle
    {
        /// <summary>
        /// Null until SetTextureCoordinates is called; rendering then leaves earlier coordinates in
        /// the shared array.
        /// </summary>
        private Vector2[] TextureCoords;

        private Vector2[] Vertices = new Vector2[3];

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorPolyTriangle"/> class.
        /// </summary>
        /// <param name="p1">Vertex 1</param>
        /// <param name="p2">Vertex 2</param>
        /// <param name="p3">Vertex 3</param>
        public VectorPolyTriangle(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            this.Vertices[0] = p1;
            this.Vertices[1] = p2;
            this.Vertices[2] = p3;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorPolyTriangle"/> class.
        /// </summary>
        /// <param name="p1">Vertex 1</param>
        /// <param name="p2">Vertex 2</param>
        /// <param name="p3">Vertex 3</param>
        public VectorPolyTriangle(PolyVertex p1, PolyVertex p2, PolyVertex p3)
        {
            this.Vertices[0] = new Vector2(p1.X, p1.Y);
            this.Vertices[1] = new Vector2(p2.X, p2.Y);
            this.Vertices[2] = new Vector2(p3.X, p3.Y);
        }

        /// <summary>
        /// Sets the texture coordinates of the triangle.
        /// </summary>
        /// <param name="bound">The bound.</param>
        /// <param name="texture">The texture.</param>
        public void SetTextureCoordinates(Bound bound, Texture2D texture)
        {
            this.TextureCoords = new Vector2[3];
            for (int i = 0; i < 3; i++)
            {
                // Coordinates are relative to the bound's corner and scaled by the texture size,
                // so a vertex 16 pixels in on a 32-wide texture gives 0.5.
                this.TextureCoords[i].X = (this.Vertices[i].X - bound.X) / texture.Width;
                this.TextureCoords[i].Y = (this.Vertices[i].Y - bound.Y) / texture.Height;
            }
        }

        /// <summary>
        /// Renders the specified VectorPolyTriangle.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        public void Render(Camera camera, Vector2 position, Color color)
        {
            //call GetRenderVerts to fill the render verts array with information
            this.GetRenderVerts(position, color);

            //draw the primitives
            camera.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, Calranix.LanviVio.VectorPolyTriangle._RenderVerts, 0, 1);
        }

        /// <summary>
        /// Gets the triangle's render verts.
        /// </summary>
        /// <returns>The triangle's render vert array filled in with the triangle's data</returns>
        public VertexPositionColorTexture[] GetRenderVerts(Vector2 position, Color color)
        {
            //add the position to the triangles coordinates and set as vertex positions
            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[0].Position = new Vector3(this.Vertices[0].X + position.X, this.Vertices[0].Y + position.Y, 0);
            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[0].Color = color;

            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[1].Position = new Vector3(this.Vertices[1].X + position.X, this.Vertices[1].Y + position.Y, 0);
            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[1].Color = color;

            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[2].Position = new Vector3(this.Vertices[2].X + position.X, this.Vertices[2].Y + position.Y, 0);
            Calranix.LanviVio.VectorPolyTriangle._RenderVerts[2].Color = color;

            //set texture coordinates if applicable
            if (this.TextureCoords != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    Calranix.LanviVio.VectorPolyTriangle._RenderVerts[i].TextureCoordinate = this.TextureCoords[i];
                }
            }

            // Returns the shared static array, which the next call on any triangle overwrites.
            return Calranix.LanviVio.VectorPolyTriangle._RenderVerts;
        }

        /// <summary>
        /// the render verts used by the render verts function
        /// This is essentially thread-unsafe
        /// </summary>
        private static VertexPositionColorTexture[] _RenderVerts = new VertexPositionColorTexture[3];
    }
}
