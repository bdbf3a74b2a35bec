using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;
using AllaLin;
using Calranix.LanviVio;

namespace Rasternauts
{
  /// <summary>
  /// The screen which contains the settings for the front end resolution.
  /// </summary>
  public class ResolutionSettingsScreen : Screen
  {
    /// <summary>
    /// Update the controls on the screen to reflect the settable properties.
    /// </summary>
    public void SetValues()
    {
    }

    /// <summary>
    /// Retrieve the set values from the controls on the screen.
    /// </summary>
    public void GetValues()
    {
    }
  }
}
