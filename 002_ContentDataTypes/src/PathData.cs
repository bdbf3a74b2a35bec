/*
 * Describes one path entry read from XNA content, with four required strings followed by optional
 * flags and values.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class PathData
    {
        /// <summary>
        /// Type, Name, Path and Id carry no Optional attribute, so each one must appear in the
        /// content entry.
        /// </summary>
        public string Type;
        public string Name;
        public string Path;
        public string Id;
        [ContentSerializer(Optional = true)]
        public bool ReturnToHub;
        [ContentSerializer(Optional = true)]
        public bool UpdateNauts;
        [ContentSerializer(Optional = true)]
        public bool SkipLevel;
        [ContentSerializer(Optional = true)]
        public bool NoTitle;
        [ContentSerializer(Optional = true)]
        public int Music;
        [ContentSerializer(Optional = true)]
        public int Ambient;
        [ContentSerializer(Optional = true)]
        public string Description;
        /// <summary>
        /// Unlike the other optional flags, Score and NoTrial default to true when omitted.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool Score = true;
        [ContentSerializer(Optional = true)]
        public bool NoTrial = true;
    }
}
