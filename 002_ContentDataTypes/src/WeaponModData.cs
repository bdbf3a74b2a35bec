/*
 * Modifier values from content. Every field is optional, and omitted ones keep the initializers
 * shown here.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class WeaponModData
    {
        /// <summary>
        /// When left out, the four numeric fields default to 1f and the two strings default to the
        /// text None.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float Speed = 1f;
        [ContentSerializer(Optional = true)]
        public float Damage = 1f;
        [ContentSerializer(Optional = true)]
        public float Length = 1f;
        [ContentSerializer(Optional = true)]
        public float Radius = 1f;
        [ContentSerializer(Optional = true)]
        public string Impact = "None";
        [ContentSerializer(Optional = true)]
        public string Behaviour = "None";
    }
}
