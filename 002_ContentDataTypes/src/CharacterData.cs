/*
 * Plain field container filled by the XNA content pipeline from one character's content entry.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class CharacterData
    {
        public string Name;
        public string FullName;
        public int Texture;
        public int Weapon;
        public bool Locked;
        public string Job;
        public int Power;
        public int FireRate;
        /// <summary>
        /// AimMode is the only optional field here, and it reads as zero when omitted.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int AimMode;
        public string Id;
        public string Bio;
    }
}
