/*
 * Settings for one weapon level, read from content. Spread, Spacing and Tokens are optional, and
 * all the rest are required.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class WeaponLevelData
    {
        public int Bullets;
        public int Limit;
        public int Rate;
        public float Damage;
        public int Speed;
        public float Length;
        public float Radius;
        /// <summary>
        /// Omitted optional fields here read as zero.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Spread;
        [ContentSerializer(Optional = true)]
        public float Spacing;
        public string Colour;
        [ContentSerializer(Optional = true)]
        public int Tokens;
    }
}
