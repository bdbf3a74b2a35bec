using System.Collections.Generic;

using Calranix.Strings;
using Calranix.GUI;

using Microsoft.Xna.Framework;

namespace Calranix.Speech {
  /// <summary>
  /// Class that holds lines of with an animation for a mouth
  /// </summary>
  public class SpeechLine {
    /// <summary>
    /// Different type of mouth sprites that can be used
    /// </summary>
    public enum SpeechAnim {
      /// <summary>
      /// Alternates between Closed, Open and HalfOpen every half a second
      /// </summary>
      Talking,
      /// <summary>
      /// Alternates between Closed, Open and HalfOpen every quarter of a second
      /// </summary>
      Short,
      /// <summary>
      /// No movement, closed mouth
      /// </summary>
      Closed,
      /// <summary>
      /// No movement, open mouth
      /// </summary>
      Open,
      /// <summary>
      /// No movement, half open mouth
      /// </summary>
      HalfOpen
    }

    private const string OpenMouth = "OPEN";
    private const string HalfOpenMouth = "HALF";
    private const string CloseMouth = "CLOSED";
    private const int ShortText = 20;

    // All the text and mouth animations
    internal List<GuiText> Text;
    internal List<SpeechAnim> Animation;
    // The largest bubble size for these lines
    internal int BubbleW, BubbleH;

    // The number of lines
    internal int Lines { get { return Text.Count; } }

    // Create the lines by processing the data
    internal SpeechLine(List<string> lines) {
      Text = new List<GuiText>(lines.Count);
      Animation = new List<SpeechAnim>(lines.Count);
      // We need to identify the biggest bubble size for the set of lines, so no bubble size interpolation takes place
      // The interpolation causes inconsistency with the bubbles when different size bubbles are in view
      int maxW = 0, maxH = 0;
      // Want to process all the lines and get their mouth animations and create GuiText objects
      for (int i = 0; i < lines.Count; i++) {
        var l = lines[i];
        // See the a mouth animation is associated with the text
        // This is separated from the text by ':'
        var split = l.Split(":");
        // The mouth tag sits before the first ':', but only the part after the last ':' is shown,
        // so text with more colons keeps just its final segment.
        if (split.Length > 1) {
          // Add the text line
          var tl = split[split.Length - 1];
          Text.Add(new GuiText(tl));
          switch (split[0].Trim()) {
            case OpenMouth:
              Animation.Add(SpeechAnim.Open); break;
            case HalfOpenMouth:
              Animation.Add(SpeechAnim.HalfOpen); break;
            case CloseMouth:
              Animation.Add(SpeechAnim.Closed); break;
            // An unrecognised tag falls back to length: 20 characters or fewer gives Short,
            // anything longer gives Talking.
            default:
              if (tl.Length <= ShortText)
                Animation.Add(SpeechAnim.Short);
              else
                Animation.Add(SpeechAnim.Talking);
              break;
          }
        } else {
          Text.Add(new GuiText(l));
          if (l.Length <= ShortText)
            Animation.Add(SpeechAnim.Short);
          else
            Animation.Add(SpeechAnim.Talking);
        }

        // Work out the dimensions of the speech bubble
        var size = SpeechBubble.SpriteFont.MeasureString(l);
        // Start from the fixed bubble width minus both borders (300 - 30 = 270). Grow the width by
        // 1.33 until the wrapped text fits a height of 0.33 x width. For text 1500 wide and 20
        // high, a width of 270 allows 89 high but needs 6 lines (120). A width of 359 allows 118
        // high and needs 5 lines (100), which fits.
        int width = SpeechBubble.BubbleWidth - (SpeechBubble.BorderSize * 2);
        int height = 0;
        bool set = false;
        while (!set) {
          // Guess height of the text one line, i.e. width of speech bubble
          height = (int)(width * SpeechBubble.HeightGrowth);
          // How many lines for the text if we use the guessed width
          int lines2 = (int)System.Math.Ceiling(size.X / width);
          // If total height of all the lines is within the guessed bubble dimensions we are done
          if ((lines2 * size.Y) <= height)
            set = true;
          else
            width = (int)(width * SpeechBubble.WidthGrowth);
        }
        // Keep track of the biggest width and height
        maxW = System.Math.Max(width, maxW);
        maxH = System.Math.Max(height, maxH);
      }
      // Set the text bounds for all lines
      // And then get the largest one of those bounds and use that for all lines
      var maxDim = Vector2.Zero;
      // Every line is wrapped to the same maximum box, so all lines of the set share one bubble
      // size.
      foreach (var t in Text) {
        t.Format(maxW, maxH, GuiFormat.Standard | GuiFormat.Multiline, SpeechBubble.SpriteFont);
        var dim = t.GetDimensions(SpeechBubble.SpriteFont);
        maxDim.X = System.Math.Max(dim.X, maxDim.X);
        maxDim.Y = System.Math.Max(dim.Y, maxDim.Y);
      }
      // Position to the text the same for all lines
      foreach (var t in Text)
        t.UpdatePosition((int)maxDim.X, (int)maxDim.Y, GuiFormat.Standard | GuiFormat.Multiline, SpeechBubble.SpriteFont);
      // Store the size of the bubble for drawing
      BubbleW = (int)(maxDim.X + (SpeechBubble.BorderSize * 2));
      // The border is added on both sides; SpeechBubble.SetDimensions receives these values.
      BubbleH = (int)(maxDim.Y + (SpeechBubble.BorderSize * 2));
    }
  }
}
