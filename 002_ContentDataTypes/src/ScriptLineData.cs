/*
 * One script line, with an optional Character value (zero if omitted) and a required Sentences
 * array.
 */
using Microsoft.Xna.Framework.Content;

namespace ContentDataTypes
{
    public class ScriptLineData
    {
        [ContentSerializer(Optional = true)]
        public int Character;
        public string[] Sentences;
    }
}
