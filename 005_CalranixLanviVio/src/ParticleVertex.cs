using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Content;
using AllaLin;
using Calranix.Pool;

namespace Calranix.LanviVio
{
    // Stores the data used to render a particle as when used a vertex to be
    // passed to the GPU. This is a copy of ParticleVertex in
    // ParticleSystemSample, plus an extra random color value.
    // Particle size/angle added on, position/velocity/time used as public members
    struct ParticleVertex
    {
        /// <summary>
        /// 4 bytes corner, 12 position, 12 velocity, 4 colour, 4 random colour, then 3 floats of 4
        /// bytes: 48 bytes in total. This must match the element offsets below.
        /// </summary>
        public const int SizeInBytes = 2 * 2 + 3 * 4 + 3 * 4 + 4 + 4 + 4 + 4 + 4;
        public Short2 Corner;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Color;
        public Color Random;
        public float Time;
        public float Angle;
        public float Size;

        // Describe the layout of this vertex structure.
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(short) * 2, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3 + sizeof(float) * 3, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 1, VertexElementFormat.Color, VertexElementUsage.Color, 1),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 1 + sizeof(float) * 1, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 1 + sizeof(float) * 2, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(sizeof(short) * 2 + sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 1 + sizeof(float) * 3, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 2)
        );
    }
}
