using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;

namespace Calranix.LanviVio
{
    /// <summary>
    /// One kind of particle: a ring of ParticleVertex records, oldest first, that are animated from
    /// their ParticleSettings and drawn as textured, coloured quads through the given Effect.
    /// The motion, size and fade that the particle shader worked out per vertex are worked out
    /// here, so a stock BasicEffect can draw them.
    /// </summary>
    public class ParticleEffect
    {
        private Effect _Effect;
        private Texture2D _Texture;
        private ParticleSettings _Settings;

        // The ring holds one slot more than MaxParticles, so a full ring differs from an empty
        // one: live particles run from _FirstActive up to, not including, _FirstFree.
        private ParticleVertex[] _Particles;
        private int _FirstActive;
        private int _FirstFree;

        // Seconds since the ring was last empty; a particle's Time is this at its birth.
        private float _CurrentTime;

        private VertexPositionColorTexture[] _Vertices;
        private DynamicVertexBuffer _VertexBuffer;
        private IndexBuffer _IndexBuffer;

        private Matrix _View = Matrix.Identity;
        private Matrix _Projection = Matrix.Identity;

        public ParticleEffect(Effect effect, Texture2D texture, ParticleSettings settings)
        {
            _Effect = effect;
            _Texture = texture;
            _Settings = settings;
            _Particles = new ParticleVertex[settings.MaxParticles + 1];
        }

        /// <summary>
        /// Creates the buffers on the device: four vertices and six indices per particle.
        /// </summary>
        public void ApplySettings(GraphicsDevice device)
        {
            int maxParticles = _Settings.MaxParticles;
            _Vertices = new VertexPositionColorTexture[maxParticles * 4];
            _VertexBuffer = new DynamicVertexBuffer(device, VertexPositionColorTexture.VertexDeclaration, maxParticles * 4, BufferUsage.WriteOnly);

            // Corners 0 to 3 are top-left, top-right, bottom-right, bottom-left, which gives
            // clockwise triangles on screen.
            short[] indices = new short[maxParticles * 6];
            for (int i = 0; i < maxParticles; i++)
            {
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
            _IndexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            _IndexBuffer.SetData(indices);
        }

        /// <summary>
        /// Position and velocity are in layer pixels (velocity per second); size scales the
        /// texture; angle is the quad's rotation in radians. A full ring drops the particle.
        /// </summary>
        public void AddParticle(Vector2 position, Vector2 velocity, Color color, float size, float angle)
        {
            int nextFree = (_FirstFree + 1) % _Particles.Length;
            if (nextFree == _FirstActive)
                return;

            _Particles[_FirstFree].Position = new Vector3(position, 0f);
            _Particles[_FirstFree].Velocity = new Vector3(velocity, 0f);
            _Particles[_FirstFree].Color = color;
            _Particles[_FirstFree].Random = new Color(RandomNumber.Int(0, 255), RandomNumber.Int(0, 255), RandomNumber.Int(0, 255), RandomNumber.Int(0, 255));
            _Particles[_FirstFree].Time = _CurrentTime;
            _Particles[_FirstFree].Angle = angle;
            _Particles[_FirstFree].Size = size;
            _FirstFree = nextFree;
        }

        /// <summary>
        /// Advances the clock and retires particles older than the Duration. Particles are born in
        /// order, so they retire from the front of the ring.
        /// </summary>
        public void Update(float seconds)
        {
            _CurrentTime += seconds;
            float duration = (float)_Settings.Duration.TotalSeconds;

            while (_FirstActive != _FirstFree && _CurrentTime - _Particles[_FirstActive].Time >= duration)
            {
                _FirstActive = (_FirstActive + 1) % _Particles.Length;
            }

            // Restarting the clock while nothing is alive keeps the times small.
            if (_FirstActive == _FirstFree)
                _CurrentTime = 0f;
        }

        /// <summary>
        /// Particles are drawn in layer-0 pixels, shifted by the camera's top-left pixel and
        /// projected like the camera's other hi-res primitives.
        /// </summary>
        public void SetCamera(Camera camera)
        {
            _View = Matrix.CreateTranslation(-camera.TopLeftPixelCoords.X, -camera.TopLeftPixelCoords.Y, 0f);
            _Projection = camera.HiResProjection.Projection;
        }

        public void Render(GraphicsDevice device)
        {
            int quads = 0;
            float duration = (float)_Settings.Duration.TotalSeconds;

            for (int i = _FirstActive; i != _FirstFree; i = (i + 1) % _Particles.Length)
            {
                ParticleVertex particle = _Particles[i];
                Vector4 random = particle.Random.ToVector4();

                // Randomness makes a particle age faster, so it ends by the Duration at the latest.
                float age = (_CurrentTime - particle.Time) * (1f + random.X * _Settings.DurationRandomness);
                float normalizedAge = age / duration;
                if (normalizedAge >= 1f)
                    continue;

                // The velocity moves linearly to EndVelocity times itself over the Duration;
                // gravity accelerates in pixels per second squared. Scale stretches the distance.
                Vector3 travel = particle.Velocity * (age + (_Settings.EndVelocity - 1f) * age * normalizedAge / 2f);
                travel += _Settings.Gravity * age * age / 2f;
                Vector2 position = new Vector2(particle.Position.X + travel.X * _Settings.Scale.X, particle.Position.Y + travel.Y * _Settings.Scale.Y);

                float startSize = MathHelper.Lerp(_Settings.MinStartSize, _Settings.MaxStartSize, random.Y);
                float endSize = MathHelper.Lerp(_Settings.MinEndSize, _Settings.MaxEndSize, random.Y);
                float size = MathHelper.Lerp(startSize, endSize, normalizedAge) * particle.Size;

                // Alpha starts between MinAlpha and MaxAlpha (0 to 255) and fades to nothing.
                float alpha = MathHelper.Lerp(_Settings.MinAlpha, _Settings.MaxAlpha, random.Z) / 255f * (1f - normalizedAge);
                Color color = particle.Color * alpha;

                float halfWidth = _Texture.Width * size / 2f;
                float halfHeight = _Texture.Height * size / 2f;
                float cos = (float)Math.Cos(particle.Angle);
                float sin = (float)Math.Sin(particle.Angle);
                Vector2 across = new Vector2(cos, sin) * halfWidth;
                Vector2 down = new Vector2(-sin, cos) * halfHeight;

                int v = quads * 4;
                _Vertices[v + 0] = new VertexPositionColorTexture(new Vector3(position - across - down, 0f), color, new Vector2(0f, 0f));
                _Vertices[v + 1] = new VertexPositionColorTexture(new Vector3(position + across - down, 0f), color, new Vector2(1f, 0f));
                _Vertices[v + 2] = new VertexPositionColorTexture(new Vector3(position + across + down, 0f), color, new Vector2(1f, 1f));
                _Vertices[v + 3] = new VertexPositionColorTexture(new Vector3(position - across + down, 0f), color, new Vector2(0f, 1f));
                quads++;
            }

            if (quads == 0)
                return;

            _VertexBuffer.SetData(_Vertices, 0, quads * 4, SetDataOptions.Discard);

            // One Effect is shared by many particle effects, so its state is set on every draw.
            BasicEffect basicEffect = _Effect as BasicEffect;
            if (basicEffect != null)
            {
                basicEffect.World = Matrix.Identity;
                basicEffect.View = _View;
                basicEffect.Projection = _Projection;
                basicEffect.Texture = _Texture;
                basicEffect.TextureEnabled = true;
                basicEffect.VertexColorEnabled = true;
            }

            device.BlendState = _Settings.BlendState;
            device.DepthStencilState = DepthStencilState.None;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            device.SetVertexBuffer(_VertexBuffer);
            device.Indices = _IndexBuffer;

            foreach (EffectPass pass in _Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, quads * 2);
            }
        }

        public void KillParticles()
        {
            _FirstActive = 0;
            _FirstFree = 0;
            _CurrentTime = 0f;
        }
    }
}
