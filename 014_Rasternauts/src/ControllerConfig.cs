using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for the controller configuration screen
    /// </summary>
    public partial class ControllerConfig: Screen
    {
        /// <summary>
        /// Change whether the controller config would take place in
        /// the start game pathway.
        /// </summary>
        /// <param name="startGame">part of start game pathway?</param>
        public void SetStartGamePathway(bool startGame)
        {
            // The flag is stored as well as shaping the menu, so other code on this screen can
            // read which pathway is active.
            _StartGamePathway = startGame;
            // Item 0 appears only within the start game pathway.
            Menu.HideItem(0, !startGame);
        }
    }
}
