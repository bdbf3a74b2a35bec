using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using AllaLin;
using Calranix.LanviVio;

namespace Rasternauts
{
  /// <summary>
  /// The screen which stands at the main menu at all times.
  /// </summary>
  public partial class TitleScreen : Screen
  {
    public void HidePressStart(bool hide)
    {
      // True hides the prompt and false shows it.
      _PressStart.Hidden = hide;
    }

    public void HideLogo(bool hide)
    {
      _LargeLogo.Hidden = hide;
    }
  }
}
