using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ContentDataTypes;


namespace Calranix.LanviVio
{
    public class ParticleSettings
    {
        /// <summary>
        /// Maximum number of particles which will exist at any given time.
        /// </summary>
        public int MaxParticles = 100;
        
        /// <summary>
        /// Length of time each particle will last.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1f);

        /// <summary>
        /// When emitting a new particle, randomize the Duration by
        /// up to this percentage (either longer or shorter).
        /// </summary>
        public float DurationRandomness = 0f;

        /// <summary>
        /// Constant acceleration which will affect particles.
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// The speed at which to scale particle velocity
        /// </summary>
        public float EndVelocity = 1f;

        /// <summary>
        /// Minimum alpha value (at the beginning of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MinAlpha = 20f;

        /// <summary>
        /// Maximum alpha value (at the beginning of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MaxAlpha = 255f;

        /// <summary>
        /// Minimum size (at the beginning of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MinStartSize = 1f;

        /// <summary>
        /// Maximum size (at the beginning of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MaxStartSize = 1f;

        /// <summary>
        /// Minimum size (at the end of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MinEndSize = 1f;

        /// <summary>
        /// Maximum size (at the end of its lifetime) which can be assigned to a particle.
        /// </summary>
        public float MaxEndSize = 1f;

        /// <summary>
        /// The scale for handling aspects of the particle effect
        /// Use this field for scaling bigger distances than what could be set in a GUI,
        /// such as for large terrains with a pixel size scaled >1
        /// </summary>
        public Vector2 Scale = Vector2.One;

        /// <summary>
        /// The blend state used in the particle effect
        /// </summary>
        public BlendState BlendState = BlendState.Additive;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleSettings"/> class.
        /// </summary>
        public ParticleSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleSettings"/> class
        /// from a ParticleData structure.
        /// </summary>
        /// <param name="data">The data.</param>
        public ParticleSettings(ParticleData data)
        {
            // Seconds in the data become a TimeSpan; gravity has no Z component from data.
            this.MaxParticles = data.MaxParticles;
            this.Duration = TimeSpan.FromSeconds(data.Duration);
            this.DurationRandomness = data.DurationRandomness;
            this.Gravity = new Vector3(data.GravityX, data.GravityY, 0);
            this.EndVelocity = data.EndVelocity;
            this.MinAlpha = data.MinAlpha;
            this.MaxAlpha = data.MaxAlpha;
            this.MinStartSize = data.MinStartSize;
            this.MaxStartSize = data.MaxStartSize;
            this.MinEndSize = data.MinEndSize;
            this.MaxEndSize = data.MaxEndSize;
            // Scale is per axis, unlike the single values above.
            this.Scale = new Vector2(data.ScaleX, data.ScaleY);
        }
    }
}
