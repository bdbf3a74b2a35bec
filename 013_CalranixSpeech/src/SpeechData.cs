using System.Collections.Generic;

using Calranix.Strings;
using Calranix.GUI;

using Microsoft.Xna.Framework;

namespace Calranix.Speech {
  // Holds lists of speech lines
  internal class SpeechData {
    // Array of the character and the linked lists
    private Dictionary<int, SpeechLine> _Lines;
    // Default character is the one with the lowest number
    private int _DefaultCharacter = -1;

    // Initialise with a long string of txt with ':' as a split character
    // Each line is for a different character
    internal SpeechData(List<string> lines) {
      _Lines = new Dictionary<int, SpeechLine>();
      List<string> currentLines = new List<string>();
      int currentChar = 0; bool gather = false;
      // A '%' line starts a character block, and lines before any '%' belong to character 0. Load
      // never passes empty lines, so reading l[0] is safe from there.
      foreach (string l in lines) {
        // See if we are looking for a character id
        if (l[0] == '%') {
          // Finish off the current lines
          if (gather || currentLines.Count > 0) {
            // A '%' with no gathered lines just replaces the pending id.
            if (currentLines.Count > 0) {
              // Dictionary.Add throws if the same character id appears twice.
              _Lines.Add(currentChar, new SpeechLine(currentLines));
              // The default is the lowest character id.
              if (_DefaultCharacter == -1 || _DefaultCharacter > currentChar)
                _DefaultCharacter = currentChar;
              // Get our new characters ready
              currentChar = 0; gather = false;
              currentLines.Clear();
            }
          }
          // The number after '%' is the character id, with 0 when it cannot be parsed.
          if (!int.TryParse(l.Substring(1), out currentChar))
            currentChar = 0;
          gather = true;
        }
        else
          currentLines.Add(l);
      }
      // Finish off
      if (currentLines.Count > 0) {
        _Lines.Add(currentChar, new SpeechLine(currentLines));
        if (_DefaultCharacter == -1 || _DefaultCharacter > currentChar)
          _DefaultCharacter = currentChar;
      }
    }

    internal SpeechData(ContentDataTypes.ScriptSpeechData data) {
      _Lines = new Dictionary<int, SpeechLine>(data.Lines.Length);
      foreach (ContentDataTypes.ScriptLineData l in data.Lines) {
        _Lines.Add(l.Character, new SpeechLine(System.Linq.Enumerable.ToList(l.Sentences)));
        if (_DefaultCharacter == -1 || _DefaultCharacter > l.Character)
          _DefaultCharacter = l.Character;
      }
    }

    // Get the speech link list
    internal SpeechLine GetSpeech(int character) {
      // If there is no character then send the default one
      SpeechLine data;
      // An unknown character falls back to the default. With no characters at all, the default
      // stays -1 and this lookup throws KeyNotFoundException.
      if (!_Lines.TryGetValue(character, out data))
        data = _Lines[_DefaultCharacter];
      return data;
    }
  }
}
