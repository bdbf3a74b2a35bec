/*
 * Weapon entry made of Sfx, an array of per-level settings and an optional WeaponMod.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class WeaponData
    {
        public int Sfx;
        public WeaponLevelData[] Levels;
        /// <summary>
        /// An omitted WeaponMod reads as -1, not zero.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int WeaponMod = -1;
    }
}
