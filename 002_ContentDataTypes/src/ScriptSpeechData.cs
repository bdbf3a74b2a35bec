/*
 * Groups a speech's lines as ScriptLineData entries, kept in the order they appear in content.
 */
namespace ContentDataTypes
{
    public class ScriptSpeechData
    {
        public ScriptLineData[] Lines;
    }
}
