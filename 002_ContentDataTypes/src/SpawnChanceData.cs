/*
 * Holds per-difficulty integer values for one spawn item. Each of the four is optional and reads
 * as zero when omitted.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class SpawnChanceData
    {
        [ContentSerializer(Optional = true)]
        public int Easy;
        [ContentSerializer(Optional = true)]
        public int Normal;
        [ContentSerializer(Optional = true)]
        public int Hard;
        [ContentSerializer(Optional = true)]
        public int Extreme;
    }
}
