using System;

namespace Calranix.Speech {
  /// <summary>
  /// Effects for Speech
  /// </summary>
  [Flags]
  public enum SpeechInfo {
    /// <summary>
    /// Normal speech display
    /// </summary>
    Normal = 0,
    /// <summary>
    /// Speech is spoken slowly
    /// </summary>
    Slow = 1,
    /// <summary>
    /// Speech is spoken quickly
    /// </summary>
    Fast = 2,
    /// <summary>
    /// Speech cannot be progressed until the action input is pressed
    /// </summary>
    Input = 4
  }
}
