using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for "Level Complete" screen
    /// </summary>
    public partial class LevelCompleteScreen: Screen
    {
        /// <summary>
        /// Change between showing the level complete display and
        /// the game complete display
        /// </summary>
        /// <param name="level">true = level complete, false = game complete</param>
        public void DisplayComplete(bool level)
        {
            // Only the level-complete part is toggled here; no game-complete element is changed in
            // this method.
            _LevelComplete.Hidden = !level;
        }
    }
}
