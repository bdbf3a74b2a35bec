using Microsoft.Xna.Framework;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
  /// <summary>
  /// The pause screen is stacked on top of the game screens as a menu with simple 
  /// options to manipulate the game level.
  /// </summary>
  public partial class PauseScreen : Screen
  {
    /// <summary>
    /// Update the menu items which may not be available depending on factors.
    /// </summary>
    /// <param name="allowReturnToHub">true if returning to the hub is enabled.</param>
    /// <param name="allowSkipIntro">true if skipping scenes is allowed.</param>
    public void UpdateMenu(bool allowReturnToHub, bool allowSkipIntro)
    {
      // Menu item indexes are fixed: 1 is skip, 2 is return to hub, 4 is purchase. Changing the
      // menu order breaks these.
      Menu.HideItem(2, !allowReturnToHub);
      Menu.HideItem(1, !allowSkipIntro);
    }

    /// <summary>
    /// Update whether the option to purchases should be hidden.
    /// </summary>
    /// <param name="canPurchase">True if purchases are allowed.</param>
    public void UpdatePurchase(bool canPurchase)
    {
      // Item 4 is the purchase entry; it is hidden when a purchase is not possible.
      Menu.HideItem(4, !canPurchase);
    }
  }
}
