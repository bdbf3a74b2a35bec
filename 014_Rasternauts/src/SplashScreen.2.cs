using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using Calranix.LanviVio;

namespace Rasternauts
{
  /// <summary>
  /// This is the screen that displays first when the game launches.
  /// </summary>
  public partial class SplashScreen : Screen
  {
    /// <summary>
    /// Determine whether the logo image is fading.
    /// </summary>
    public bool IsLogoFading { get { return _Splash.IsFading(); } }
    /// <summary>
    /// Determine whether the loading image is fading.
    /// </summary>
    public bool IsLoadingFading { get { return _Loading.IsFading(); } }
    /// <summary>
    /// Stop any fades happening on the gadget, and set their hidden condition.
    /// </summary>
    /// <param name="hidden">true if the splash should be hidden.</param>
    public void CancelFade(bool hidden)
    {
      // Both fades are stopped before the hidden flag is set, so a running fade cannot change the
      // visibility afterwards.
      _Splash.CancelFade();
      _Loading.CancelFade();
      _Splash.Hidden = hidden;
      _Loading.Hidden = hidden;
    }
  }
}
