/*
 * Particle settings loaded from XNA content. Every field is optional, so any omitted one keeps the
 * value it is initialised with here.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class ParticleData
    {
        /// <summary>
        /// DurationRandomness, GravityX and GravityY have no initializer, so omitting them yields
        /// 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float DurationRandomness;
        [ContentSerializer(Optional = true)]
        public float GravityX;
        [ContentSerializer(Optional = true)]
        public float GravityY;
        [ContentSerializer(Optional = true)]
        public int MaxParticles = 100;
        [ContentSerializer(Optional = true)]
        public float Duration = 1f;
        [ContentSerializer(Optional = true)]
        public float EndVelocity = 1f;
        /// <summary>
        /// If both alpha bounds are omitted, the range is 20 to 255.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float MinAlpha = 20f;
        [ContentSerializer(Optional = true)]
        public float MaxAlpha = 255f;
        /// <summary>
        /// Each size pair defaults to 1 and 1, so an entry that sets neither bound gets equal
        /// minimum and maximum values.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float MinStartSize = 1f;
        [ContentSerializer(Optional = true)]
        public float MaxStartSize = 1f;
        [ContentSerializer(Optional = true)]
        public float MinEndSize = 1f;
        [ContentSerializer(Optional = true)]
        public float MaxEndSize = 1f;
        /// <summary>
        /// Both scale axes default to 1 when left out.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float ScaleX = 1f;
        [ContentSerializer(Optional = true)]
        public float ScaleY = 1f;
    }
}
