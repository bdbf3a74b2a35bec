/*
 * A named spawn set from content. All of its fields are required, and SpawnItems holds its
 * SpawnItemData entries.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class SpawnData
    {
        public string Name;
        public int Rate;
        public int SpawnTime;
        public int MaxSpawns;
        public bool SpawnPause;
        public bool AdjustTiming;
        public SpawnItemData[] SpawnItems;
    }
}
