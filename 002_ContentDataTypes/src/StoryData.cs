/*
 * Story entry from content; with no optional fields, each one must be present.
 */
namespace ContentDataTypes
{
    public class StoryData
    {
        public string Name;
        public string Path;
        public int Character;
        public string Description;
        public bool Credits;
        public bool NoTrial;
    }
}
