using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for the main menu screen
    /// </summary>
    public partial class MainMenuScreen: Screen
    {
        /// <summary>
        /// Update the visibility for the menu items
        /// </summary>
        /// <param name="path">the game path for this player</param>
        /// <param name="debugMode">whether debug mode is enabled</param>
        /// <param name="cheatMode">whether cheat mode is enabled</param>
        public void UpdateMenu(GamePath path, bool debugMode, bool cheatMode)
        {
            // Item 0 is shown only while the path has a game in progress.
            Menu.HideItem(0, !path.InProgress);
            // Item 2 hides only when all four are false: nothing in progress, no story complete,
            // and neither debug nor cheat mode, so any one of them reveals it.
            Menu.HideItem(2, !path.InProgress &&
                        !path.AnyStoryComplete && !debugMode && !cheatMode);
        }

        /// <summary>
        /// Update the visibility of the menu item
        /// </summary>
        /// <param name="canPurchase">whether the player is in trial mode 
        /// and can make a purchase</param>
        public void UpdatePurchase(bool canPurchase)
        {
            // Item 4 is shown only when a purchase is possible.
            Menu.HideItem(4, !canPurchase);
        }

        /// <summary>
        /// Change the controls displayed at the bottom to indicate the controls
        /// active on this screen
        /// </summary>
        /// <param name="moveCursor">can move cursor between items</param>
        /// <param name="adjustValue">can change values of items</param>
        /// <param name="selectItem">can select an item</param>
        /// <param name="backScreen">can back out of screen</param>
        public void SetControls(bool moveCursor, bool adjustValue, 
                                bool selectItem, bool backScreen)
        {
            // Each flag shows its control hint when true; the four are set independently, so any
            // mix can appear.
            _MoveCursorControl.Hidden = !moveCursor;
            _AdjustControl.Hidden = !adjustValue;
            _SelectItemControl.Hidden = !selectItem;
            _BackOutControl.Hidden = !backScreen;
        }
    }
}
