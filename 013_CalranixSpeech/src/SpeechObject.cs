using Calranix.Pool;
using Calranix.GUI;

using Microsoft.Xna.Framework;

namespace Calranix.Speech {
  /// <summary>
  /// Pool object that holds onto all the speech data, timing and the speech bubble
  /// </summary>
  public class SpeechObject : IPoolable {
    // Changes the base time if the speech line is longer than this
    private const int SpeechLengthWithMaxTime = 100;
    // Times to read input and slow and fast
    internal const float MinTime = 2f, MaxTime = 5f;
    private const float InputTime = 2f, SlowSpeed = 2f, FastSpeed = 0.5f;
    // Size of the pool
    private const int PoolSize = 5;
    /// <summary>
    /// Get the current text line of the involved speech
    /// </summary>
    public GuiText CurrentText { get { return _SpeechData.Text[_DataLine]; } }
    // Get if this object is in the pool
    public bool InPool { get; set; }
    // Get if this object belongs to a pool
    public bool BelongsToPool { get; set; }
    /// <summary>
    /// Get the current animaation of the outstanding speech
    /// </summary>
    public SpeechLine.SpeechAnim CurrentAnimation { get { return _SpeechData.Animation[_DataLine]; } }
    /// <summary>
    /// Get if we moved to a new line of speech
    /// </summary>
    public bool NewLine { get { return _NewLine; } }

    // Validity of this object
    public bool Active = true;
    // Is this object in a pool
    private bool _InPool = true;
    // Current conversation
    private SpeechLine _SpeechData;
    // Current line
    private int _DataLine;
    // Remaining time until the next line
    private float _Time;
    // Speed and other effects
    private SpeechInfo _SpeechInfo;
    // If we are using this object
    public bool InUse = false;
    // If we reached a new line of speech
    private bool _NewLine = false;
    /// <summary>
    /// The location of the speech object in the world
    /// </summary>
    public Vector2 Position = Vector2.Zero;
    // Display object
    internal SpeechBubble Bubble;

    // Constructor
    public SpeechObject() {
      Bubble = new SpeechBubble();
    }

    // Initialise the speech object
    private void Setup(SpeechLine data, SpeechInfo info, Gadget display) {
      _SpeechData = data;
      _SpeechInfo = info;
      // Setup the speech bubble
      Bubble.SetDimensions(data.BubbleW, data.BubbleH);
      // The notifier is shown only for speech that waits on input.
      Bubble.ShowNotifier = (info & SpeechInfo.Input) != SpeechInfo.Normal;
      Bubble.Text = CurrentText;
      // The bubble is attached only when the display is a Panel.
      if (display is Panel)
        display.AddChild(Bubble);
      _NewLine = true;
    }

    /// <summary>
    /// Get the speech object from the pool
    /// </summary>
    public static SpeechObject Get(SpeechLine data, SpeechInfo info, Gadget display) {
      SpeechObject obj;
      obj = _Pool.Get();
      // When the pool gives no object, null is returned without any setup.
      if (obj != null) {
        // Initialise must run before Setup, because it resets the line index that CurrentText
        // reads.
        obj.Initialise();
        obj.Setup(data, info, display);
      }
      return obj;
    }

    /// <summary>
    /// Return the speech object to the pool
    /// </summary>
    public void Return() {
      // This guard stops the same object from being returned to the pool twice.
      if (!_InPool) {
        _Pool.Return(this);
        _InPool = true;
      }
      Active = false;
      InUse = false;
    }

    /// <summary>
    /// Get metrics on the pool associated with speech objects
    /// </summary>
    public static PoolMetric GetPoolMetrics() {
      return _Pool.GetMetrics();
    }
    #region Private/Internal

    // Initialise for take from pool
    private void Initialise() {
      Active = true;
      _DataLine = 0;
      Position = Vector2.Zero;
      Bubble.Initialise();
      _InPool = false;
    }

    // Calculate the time for the display of this object
    internal void CalculateTime(Speech speechSystem) {
      // Speech waiting for input uses a fixed time
      if ((_SpeechInfo & SpeechInfo.Input) != SpeechInfo.Normal) {
        // Input speech skips scaling and clamping, because its time never decides when it
        // advances.
        _Time = InputTime;
        return;
      }

      // A line of the maximum speech length takes the maximum time to display
      _Time = MaxTime * (_SpeechData.Text[_DataLine].Text.Length / (float)SpeechLengthWithMaxTime);
      // The system speed and the per-speech flags both apply, so Slow and Fast flags set together
      // cancel out (x2 x0.5).
      switch (speechSystem.Speed) {
        case SpeechInfo.Slow:
          _Time *= SlowSpeed; break;
        case SpeechInfo.Fast:
          _Time *= FastSpeed; break;
      }
      // Change time depending on effects
      if ((_SpeechInfo & SpeechInfo.Slow) != SpeechInfo.Normal)
        _Time *= SlowSpeed;
      if ((_SpeechInfo & SpeechInfo.Fast) != SpeechInfo.Normal)
        _Time *= FastSpeed;
      // Limit to the min and max times
      _Time = System.Math.Max(_Time, speechSystem.MinDisplayTime);
      // Max is applied last, so if MinDisplayTime exceeds MaxDisplayTime the maximum wins.
      _Time = System.Math.Min(_Time, speechSystem.MaxDisplayTime);
    }

    // Update the object
    internal void Update(float time, bool inputHit, Speech speechSystem) {
      bool inputMode = (_SpeechInfo & SpeechInfo.Input) != SpeechInfo.Normal;
      // NewLine stays true only for the update that advanced the line.
      _NewLine = false;

      if (_Time > 0f) {
        _Time -= time;
      }
      // If we finished displaying this text then draw the next one
      if (_Time <= 0f || inputMode) {
        // In input mode the timer is ignored and the line advances only on inputHit.
        if (!inputMode || inputHit) {
          _DataLine++;
          _NewLine = true;
          // If we finished displaying these texts then make this object invalid
          if (_DataLine >= _SpeechData.Lines)
            Active = false;
          else {
            // Just update the properties of the bubble
            if (Bubble != null) {
              Bubble.Text = CurrentText;
              CalculateTime(speechSystem);
            }
          }
        }
      }
    }

    /// <summary>
    /// Cancel any speech object currently displayed
    /// </summary>
    public void Cancel() {
      Active = false;
    }

    // Pool
    private static Pool<SpeechObject> _Pool = new Pool<SpeechObject>(PoolSize, false, true, true);
    #endregion
  }
}
