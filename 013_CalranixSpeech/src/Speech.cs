using System.Collections.Generic;

using Calranix.Pad;
using Calranix.GUI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.Speech {
  /// <summary>
  /// Main speech system, handles updating scripts and drawing them using the set CalranixPad and BubbleDisplay
  /// </summary>
  public class Speech {
    /// <summary>
    /// The image resource used to get the Speech notation image
    /// </summary>
    public const string ArrowImage = "SPEECH";
    /// <summary>
    /// The image resource used to get the Notify notation image
    /// </summary>
    public const string NotifyImage = "SPEECH NOTIFY";
    /// <summary>
    /// Color scheme used when drawing the bubble
    /// </summary>
    public const string BubbleColorScheme = "SPEECH";
    /// <summary>
    /// Graphical text font
    /// </summary>
    public const string SpeechFont = "SPEECH";
    // Current number of speech object created
    public int ActiveSpeech { get { return _ActiveSpeech.Count; } }
    // Current number of active scripts
    public int Scripts { get { return _Scripts.Count; } }

    // Display object
    private BubbleDisplay _Display;
    // Speech Scripts
    private Dictionary<int, SpeechScript> _Scripts;
    private List<SpeechObject> _ActiveSpeech = new List<SpeechObject>();
    /// <summary>
    /// Base minimum time to show
    /// </summary>
    public float MinDisplayTime = SpeechObject.MinTime;
    /// <summary>
    /// Base maximum time to show
    /// </summary>
    public float MaxDisplayTime = SpeechObject.MaxTime;
    /// <summary>
    /// Scaling speed factor
    /// </summary>
    public SpeechInfo Speed;
    /// <summary>
    /// Where the focus of the speech bubble should be positioned
    /// </summary>
    public Vector2 FocusPosition = Vector2.Zero;
    /// <summary>
    /// Calranix pad that handles input
    /// </summary>
    public CalranixPad Pad;

    // Create speech with display
    public Speech(BubbleDisplay display) {
      _Display = display;
      _Scripts = new Dictionary<int, SpeechScript>();
    }

    #region Script Handling
    /// <summary>
    /// Load the scripts
    /// </summary>
    public void SetScript(int id, SpeechScript script) {
      // Replaces any script already stored under the same id.
      _Scripts[id] = script;
    }
    /// <summary>
    /// Remove a script
    /// </summary>
    public void RemoveScript(int id) {
      // An unknown id is ignored.
      if (_Scripts.ContainsKey(id))
        _Scripts.Remove(id);
    }
    /// <summary>
    /// Clear all the scripts
    /// </summary>
    public void ClearScripts() {
      _Scripts.Clear();
    }
    #endregion

    #region System Simulation
    /// <summary>
    /// Display some speech in the system
    /// </summary>
    /// <param name="scriptId">Script associated with the speech</param>
    /// <param name="id">Id of the speech</param>
    /// <param name="characterId">Id of the associated character</param>
    /// <param name="info">Effects associated with the speech</param>
    /// <param name="position">In world position of the speech bubble</param>
    /// <returns>Speech object being display, null if not displaying</returns>
    public SpeechObject Talk(int scriptId, int id, int characterId, SpeechInfo info, Vector2 position) {
      SpeechObject speech = null;
      // Get the script
      SpeechScript script = null;
      // A missing script id leaves script null, and Talk then returns null.
      _Scripts.TryGetValue(scriptId, out script);
      if (script != null) {
        // Find the speech
        var data = script.GetSpeech(id, characterId);
        if (data != null) {
          // Get a speech object from the pool and store
          speech = SpeechObject.Get(data, info, _Display);
          // The time depends on the info that Get stored, so it must be computed after Get.
          speech.CalculateTime(this);
          speech.Position = position;
          _ActiveSpeech.Add(speech);
        }
      }
      return speech;
    }

    /// <summary>
    /// Immediately clear all speech
    /// </summary>
    public void Clear() {
      foreach (SpeechObject speech in _ActiveSpeech) {
        speech.Return();
      }
      _ActiveSpeech.Clear();
      // Clears every child of the display, not only the bubbles held in this list.
      _Display.ClearChildren();
    }

    /// <summary>
    /// Update the speech system
    /// </summary>
    /// <param name="time">Time since last update in seconds</param>
    public void Update(float time) {
      // Get if we have a pad and if a button has been pressed
      bool action;
      // With no pad every update counts as a press, so input speech advances on each update.
      if (Pad != null)
        action = Pad.Button[0].Hit;
      else
        action = true;
      // Go through all of the objects
      for (int i = 0; i < ActiveSpeech; ) {
        // The count is reread on every pass because removals shrink the list; i only moves on for
        // entries that are kept.
        var speech = _ActiveSpeech[i];
        if (speech.InUse) {
          // Update all of the speech still active
          if (speech.Active)
            speech.Update(time, action, this);
          i++;
        }
        else {
          // Clear away all the speech finished
          _Display.RemoveChild(speech.Bubble);
          speech.Return();
          _ActiveSpeech.RemoveAt(i);
        }
      }
      // Always update all the bubbles positions
      DisplayBubbles();
    }
    #endregion

    /// <summary>
    /// Update calls this after removals, so only remaining bubbles are placed.
    /// </summary>
    internal void DisplayBubbles() {
      foreach (SpeechObject speech in _ActiveSpeech) {
        speech.Bubble.UpdatePosition(_Display, FocusPosition, speech.Position);
      }
    }

    /// <summary>
    /// Whether to actually show the speech
    /// </summary>
    /// <param name="hide">True to not show</param>
    public void HideSpeech(bool hide) {
      _Display.Hidden = hide;
    }
  }
}
