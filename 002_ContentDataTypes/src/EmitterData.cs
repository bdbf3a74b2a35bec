/*
 * Emitter settings read from XNA content. Every field is optional, so an entry need only list the
 * values that differ from the defaults here.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class EmitterData
    {
        /// <summary>
        /// These first five fields have no initializer, so each reads as zero when left out.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float SpeedVariance;
        [ContentSerializer(Optional = true)]
        public float AngleRange;
        [ContentSerializer(Optional = true)]
        public float AngleVariance;
        [ContentSerializer(Optional = true)]
        public float MinSpawnDistance;
        [ContentSerializer(Optional = true)]
        public float MaxSpawnDistance;
        /// <summary>
        /// The fields from here on keep their initializers when omitted, for example Lifespan 1000,
        /// Rate 1 and Particles 1.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int Lifespan = 1000;
        [ContentSerializer(Optional = true)]
        public float Rate = 1f;
        [ContentSerializer(Optional = true)]
        public int Particles = 1;
        [ContentSerializer(Optional = true)]
        public float Speed = 5f;
        [ContentSerializer(Optional = true)]
        public bool UseRotation = true;
    }
}
