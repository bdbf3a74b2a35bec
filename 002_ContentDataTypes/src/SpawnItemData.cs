/*
 * One spawn entry, with required Type, Subtype and Chances, and an optional Preset that defaults
 * to zero.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class SpawnItemData
    {
        public string Type;
        public string Subtype;
        [ContentSerializer(Optional = true)]
        public int Preset;
        public SpawnChanceData Chances;
    }
}
