using System.Collections.Generic;
using System.IO;

using Calranix.Strings;

namespace Calranix.Speech {
  /// <summary>
  /// Loadable speech script that is then given to the Speech system for display
  /// </summary>
  public class SpeechScript {
    /// <summary>
    /// Empty script for manual inputting
    /// </summary>
    internal SpeechScript(int size = 0) {
      _Speech = new List<SpeechData>(size);
    }

    public SpeechScript(ContentDataTypes.ScriptSpeechData[] data) {
      _Speech = new List<SpeechData>(data.Length);
      foreach (var d in data)
        _Speech.Add(new SpeechData(d));
    }

    /// <summary>
    /// Add a speech onto the script
    /// </summary>
    internal void AddSpeech(SpeechData data) {
      _Speech.Add(data);
    }

    /// <summary>
    /// Clear all speech from the script
    /// </summary>
    internal void Clear() {
      _Speech.Clear();
    }

    /// <summary>
    /// Position in the list is the id
    /// </summary>
    private List<SpeechData> _Speech;

    // Get the speech line data linked to the id and the character
    internal SpeechLine GetSpeech(int id, int character) {
      // Ids are positions in load order; an out-of-range id gives null.
      if (id >= 0 && id < _Speech.Count) {
        return _Speech[id].GetSpeech(character);
      }
      else
        return null;
    }

    /// <summary>
    /// Load speech from a data stream
    /// </summary>
    /// <param name="stream">Data Stream associated with the data</param>
    public static SpeechScript Load(StreamReader stream) {
      SpeechScript script = new SpeechScript();
      List<string> currentData = new List<string>(10);
      string line = null;
      // Loop through all the lines of the script
      while ((line = stream.ReadLine()) != null) {
        // Lines are trimmed, so whitespace-only lines count as blank and indented '#' lines count
        // as comments. A block made only of comments adds no entry.
        line = line.Trim();
        // A blank line ends a block. Repeated blank lines add nothing, so ids count only non-empty
        // blocks.
        if (line == "") {
          // A blank line means we are finished with the current information
          if (currentData.Count > 0) {
            script.AddSpeech(new SpeechData(currentData));
            currentData.Clear();
          }
        }
        else {
          // Check if we actually have some information
          if (line[0] != '#')
            currentData.Add(line);
        }
      }
      // If at the end we still have data, create a resource
      if (currentData.Count > 0) {
        script.AddSpeech(new SpeechData(currentData));
      }
      return script;
    }
  }
}
