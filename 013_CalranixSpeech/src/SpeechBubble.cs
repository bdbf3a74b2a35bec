using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Calranix.GUI;
namespace Calranix.Speech {
  /// <summary>
  /// Class for displaying a speech bubble
  /// </summary>
  public class SpeechBubble : Gadget {
    /// <summary>
    /// Normal puts the bubble above the point with the arrow at its lower left. Right mirrors the
    /// arrow to the right edge. Top puts the arrow above the bubble, with the bubble below the
    /// point.
    /// </summary>
    [System.Flags]
    private enum ArrowPosition {
      Normal = 0,
      Right = 1,
      Top = 2
    }

    // Width of the size of the bubble
    internal const int BubbleWidth = 300;
    // Growth between lines
    internal const float HeightGrowth = 0.33f;
    // Border for the text
    internal const int BorderSize = 15;
    // Growth between lines
    internal const float WidthGrowth = 1.33f;
    // Amount the arrow draws over the bubble
    internal const int ArrowOverlap = 3;

    // The text that the user desires to render
    internal GuiText Text;
    // Image for the pointer of the speech
    public Texture2D Arrow;
    // Display flag for the notifier
    internal bool ShowNotifier {
      get {
        return _ShowNotifier;
      }
      set {
        _ShowNotifier = value;
        _Refresh = true;
      }
    }

    // Used to place the arrow
    private int _ArrowX;
    private ArrowPosition _ArrowPosition;
    private bool _ArrowSet;
    private bool _ShowNotifier;

    /// <summary>
    /// Speech font
    /// </summary>
    public static SpriteFont SpriteFont;
    #region Rendering/Updating

    // Create the speech display object with a GUI
    public SpeechBubble() : base("") {
      Font = Speech.SpeechFont;
      SetColorScheme(Speech.BubbleColorScheme);
      _Hidden = true;
      _Refresh = true;
    }

    /// <summary>
    /// Initialise the object when it is taken from the pool and showed to the user
    /// </summary>
    public void Initialise() {
      _Hidden = true;
      _ArrowSet = false;
    }

    // Set the size of the bubbles
    internal void SetDimensions(int w, int h) {
      _Area.Width = w;
      _Area.Height = h;
      _Refresh = true;
    }

    /// <summary>
    /// Renders the Gadget to the CalranixGUI instance, but first updates the bubbles
    /// </summary>
    /// <param name="gui">CalranixGUI instance</param>
    /// <param name="x">Current X location of the Gadget</param>
    /// <param name="y">Current Y location of the Gadget</param>
    /// <param name="parentFade">Fade from the Gadget's parents</param>
    public override void Render(CalranixGUI gui, int x, int y, float parentFade) {
      // Refresh runs before the hidden check, so the size and arrow image are current even before
      // the first placement.
      Refresh(gui, x, y);
      if (_Hidden) return;
      // Get the colors
      var bubbleColor = Color.Multiply(GetColor(ColorElement.Main, ColorType.Background), parentFade * _FadeValue);
      var textColor = Color.Multiply(GetColor(ColorElement.Main, ColorType.Text), parentFade * _FadeValue);
      var font = GetFont();
      Rectangle r = _Area;
      r.X += x; r.Y += y;
      // Render to the GUI
      gui.BeginSprites(BlendState, SamplerState);
      gui.Skin.Graphics.Render(gui, r, bubbleColor, GuiSkinDisplay.Background);
      if (Arrow != null) {
        // Draw the arrow pointing at the character
        float arrowX = r.X, arrowY = r.Y;
        SpriteEffects flip = SpriteEffects.None;
        if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal) {
          flip = SpriteEffects.FlipHorizontally;
          // The arrow is measured from the right edge; _ArrowX already includes the arrow width,
          // so its right side lands at the border.
          arrowX += r.Width - (BorderSize + _ArrowX);
        } else {
          arrowX += BorderSize + _ArrowX;
        }
        if ((_ArrowPosition & ArrowPosition.Top) != ArrowPosition.Normal) {
          flip |= SpriteEffects.FlipVertically;
          // The arrow overlaps the bubble edge by ArrowOverlap (3) pixels.
          arrowY -= Arrow.Height - ArrowOverlap;
        } else {
          arrowY += r.Height - ArrowOverlap;
        }
        gui.SpriteBatch.Draw(Arrow, new Vector2(arrowX, arrowY), null, bubbleColor, 
          0, Vector2.Zero, 1, flip, 0);
      }
      Text.Render(gui, r.X + BorderSize, r.Y + BorderSize, font, textColor);
      if (_ShowNotifier) {
        var image = gui.Skin.GetImage(Speech.NotifyImage);
        if (image != null) {
          // Draw the notifier image
          Vector2 pos = new Vector2(
            r.Right - (BorderSize + image.Width),
            r.Bottom - (BorderSize + image.Height));
          gui.SpriteBatch.Draw(image, pos, Color.White);
        }
      }
      gui.EndSprites();
      // Run through each child item and render if visible
      base.Render(gui, x, y, parentFade);
    }

    // Refresh the bubble
    protected override void Refresh(CalranixGUI gui, int x, int y, bool force = false) {
      if (_Refresh || force) {
        RefreshFont(gui);
        var font = GetFont();
        Arrow = gui.Skin.GetImage(Speech.ArrowImage);
        if (ShowNotifier) {
          var img = gui.Skin.GetImage(Speech.NotifyImage);
          // The notifier is drawn inside the bottom-right border, so the bubble is widened by its
          // width.
          if (img != null)
            _Area.Width += img.Width;
        }
        base.Refresh(gui, x, y, force);
        // Always evaluate arrow direction
        _ArrowSet = false;
      }
    }
    #endregion

    #region Display Update
    // Update the bubble position
    internal void UpdatePosition(BubbleDisplay display, Vector2 focusPosition, Vector2 position) {
      // Skipped while a refresh is pending, since Refresh can still change the width and arrow
      // image; the bubble stays hidden until then.
      if (_Refresh)
        return;

      // The starting side is chosen once per refresh: the arrow goes on the right when the speaker
      // is right of the focus.
      if (!_ArrowSet) {
        _ArrowPosition = ArrowPosition.Normal;
        if (position.X > focusPosition.X)
          _ArrowPosition |= ArrowPosition.Right;
        _ArrowSet = true;
      }

      // Determine where there is space on the side
      _ArrowX = 0;
      int arrowW = 0, arrowH = 0;
      if (Arrow != null) {
        arrowW = Arrow.Width;
        arrowH = Arrow.Height;
      }
      Vector2 pos = position - focusPosition;
      // Screen centre plus the world offset scaled to pixels. For 1280x720, an offset of (2, -1)
      // and 64 per unit, this gives (768, 296).
      pos.X = (display.Resolution.X * .5f) + (pos.X * display.WorldProjection.X);
      pos.Y = (display.Resolution.Y * .5f) + (pos.Y * display.WorldProjection.Y);
      // Inversion Flags, which side of the arrow is free for either arrow placements
      if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal) {
        // Switch sides when there is no room for the border and arrow; decrementing clears Right
        // because that bit is known to be set here.
        if (pos.X - display.Offset.X < (display.Area.Left + BorderSize + arrowW))
          _ArrowPosition--;
      } else {
        if (pos.X + display.Offset.X > (display.Area.Right - (BorderSize + arrowW)))
          _ArrowPosition |= ArrowPosition.Right;
      }
      // Put the arrow on top, with the bubble below the point, when there is no room above for the
      // bubble and arrow.
      if (pos.Y - display.Offset.Y < (display.Area.Top + (arrowH + _Area.Height))) {
        _ArrowPosition |= ArrowPosition.Top;
      } else {
        _ArrowPosition &= ~ArrowPosition.Top;
      }
      // Adjust the offset to place the speech bubble above
      if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal)
        pos.X -= display.Offset.X;
      else
        pos.X += display.Offset.X;

      // Offset pushes the bubble away from the arrow side on both axes.
      if ((_ArrowPosition & ArrowPosition.Top) != ArrowPosition.Normal)
        pos.Y += display.Offset.Y;
      else
        pos.Y -= display.Offset.Y;

      // Peform the drawing position
      if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal)
        _Area.X = (int)pos.X - (_Area.Width - BorderSize);
      else
        _Area.X = (int)pos.X - BorderSize;
      // With Top the bubble starts just below the arrow; otherwise its bottom sits just above it.
      // The -1 overlaps them by one pixel.
      if ((_ArrowPosition & ArrowPosition.Top) != ArrowPosition.Normal)
        _Area.Y = (int)pos.Y + (arrowH - 1);
      else
        _Area.Y = (int)pos.Y - (_Area.Height + arrowH - 1);

      // Clamp and fix the arrows location
      if (_Area.X < display.Area.Left) {
        if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal)
          _ArrowX = display.Area.Left - _Area.X;
        else
          _ArrowX = 0;
        _Area.X = display.Area.Left;
      }
      if (_Area.Right >= display.Area.Right) {
        if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal)
          _ArrowX = 0;
        else
          _ArrowX = _Area.Right - display.Area.Right;
        _Area.X = display.Area.Right - _Area.Width;
      }
      if (_Area.Y < display.Area.Top) {
        if ((_ArrowPosition & ArrowPosition.Top) != ArrowPosition.Normal)
          _Area.Y = display.Area.Top + arrowH;
        else
          _Area.Y = display.Area.Top;
      }
      if (_Area.Top + arrowH >= display.Area.Bottom) {
        _Area.Y = display.Area.Bottom - (_Area.Height + arrowH);
      }
      // Place arrow on the other side if it is to be on the right
      if ((_ArrowPosition & ArrowPosition.Right) != ArrowPosition.Normal)
        _ArrowX += arrowW;

      // Adjust so the bubble is local
      _Area.X -= display.Area.X;
      // The area was worked out in screen space against the display area; this makes it relative
      // to the display.
      _Area.Y -= display.Area.Y;
      // The bubble is shown only once it has a position.
      _Hidden = false;
    }
    #endregion
  }
}
