using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for the options screen
    /// </summary>
    public class OptionsScreen: Screen
    {
        /// <summary>
        /// Update whether options can be changed, based on 
        /// how the user got into the screen
        /// </summary>
        /// <param name="fromFrontEnd">whether the user is in front-end or in-game</param>
        /// <param name="cheatMode">whether cheat mode is active</param>
        public void UpdateMenu(bool fromFrontEnd, bool cheatMode)
        {
            // Item 4 stays hidden when the screen is opened in-game, and also whenever cheat mode
            // is on, even from the front end.
            Menu.HideItem(4, !fromFrontEnd || cheatMode);
        }
    }
}
