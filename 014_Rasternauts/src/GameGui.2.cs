using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Calranix;
using Calranix.GUI;
using Calranix.Pad;
using Rasternauts.Action;

namespace Rasternauts
{
  /// <summary>
  /// The heart and soul of the game interface management. This is responsible for managing 
  /// the menus and display their contents.
  /// </summary>
  public partial class GameGui : DrawableGameComponent
  {
    #region    //Member Variables
    public bool ButtonInput { get { return _ButtonInput; } }
    #endregion //Member Variables

    #region    //Public Methods
    /// <summary>
    /// Disable input for the gui (pass throughs).
    /// </summary>
    public void DisableInput()
    {
      // Input stops for the GUI pad only; other pads are unaffected.
      _Pad.Enabled = false;
    }

    /// <summary>
    /// Enable input for the gui.
    /// </summary>
    public void EnableInput()
    {
      _Pad.Enabled = true;
    }

    /// <summary>
    /// Render the gui.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    public override void Draw(GameTime gameTime)
    {
      // The GUI is rendered before the base draw runs.
      _Gui.Render();
      base.Draw(gameTime);
    }

    /// <summary>
    /// Set the screen on the GUI and update the breadcrumb information accordingly.
    /// </summary>
    /// <param name="screen">The new screen.</param>
    public void SetScreen(Screen screen)
    {
      // The breadcrumb name is refreshed after every screen change, whether forward or back.
      _Gui.SetScreen(screen);
      UpdateScreenName();
    }

    /// <summary>
    /// Go back a screen and update the breadcrumb information accordingly.
    /// </summary>
    public void BackScreen()
    {
      _Gui.BackScreen();
      UpdateScreenName();
    }
    
    public void ClearHistory()
    {
      _Gui.ClearScreenHistory();
    }

    /// <summary>
    /// Start the storage animation.
    /// </summary>
    public void ShowStorageAccess()
    {
      // The icon animation restarts only when the icon was hidden; repeated calls leave it
      // running.
      if (_SaveIcon.Hidden)
      {
        _SaveIconTimer = 500;
        _SaveIconDirection = 1;
      }
      _Gui.OpenDialog("StorageAccess");
      _SaveIcon.Hidden = false;
    }

    /// <summary>
    /// Hide the storage dialog.
    /// </summary>
    public void HideStorageAccess()
    {
      // The dialog closes and the icon hides together.
      _Gui.CloseDialog(_Gui.GetPanel("StorageAccess"));
      _SaveIcon.Hidden = true;
    }

    public void SetCheatMode(bool cheatMode)
    {
      TitleScreen.SetCheatMode(cheatMode);
    }
    #endregion //Public Methods
  }
}
