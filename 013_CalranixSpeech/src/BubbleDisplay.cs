using Microsoft.Xna.Framework;

using Calranix.GUI;
namespace Calranix.Speech {
  /// <summary>
  /// Special GUI Panel class that calculates the location of the speech bubble based on 3D projections
  /// </summary>
  public class BubbleDisplay : Panel {
    /// <summary>
    /// Amount of pixels to shift the bubbles by from projection
    /// </summary>
    public Vector2 Offset = Vector2.Zero;
    internal Vector2 WorldProjection;
    internal Vector2 Resolution;

    /// <summary>
    /// Create a new display
    /// </summary>
    /// <param name="resolution">Resolution of the screen</param>
    /// <param name="titleSafeArea">Title safe area on the screen</param>
    /// <param name="parent">Parent gadget</param>
    public BubbleDisplay(string name, Vector2 resolution, Rectangle titleSafeArea, Gadget parent = null) : base(name, 0, 0, GuiSkinDisplay.None, parent){
      Resolution = resolution;
      // The title safe area becomes this panel's area, and bubbles are clamped inside it.
      _Area = titleSafeArea;
      // With One, world offsets map directly to pixels until SetWorldProjection is called.
      WorldProjection = Vector2.One;
    }
    /// <summary>
    /// Set the scale factors associated with a 3D projection
    /// </summary>
    /// <param name="camW">Width of the camera</param>
    /// <param name="camH">Height of the camera</param>
    /// <param name="worldProjX">Scale factor of X</param>
    /// <param name="worldProjY">Scale factor of Y</param>
    public void SetWorldProjection(float camW, float camH, float worldProjX, float worldProjY) {
      // Gives pixels per world unit on each axis. A screen 1280 wide, a camera 20 wide and a
      // factor of 1 give 64 pixels per unit.
      WorldProjection = new Vector2(Resolution.X / camW * worldProjX, Resolution.Y / camH * worldProjY);
    }
  }
}
