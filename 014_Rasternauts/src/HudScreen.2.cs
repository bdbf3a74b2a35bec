using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for showing items on the HUD
    /// </summary>
    public partial class HudScreen: Screen
    {
        /// <summary>
        /// Display all the items on the HUD, or restore the original
        /// settings of the items
        /// </summary>
        /// <param name="display">display all items?</param>
        public void DisplayAllItems(bool display)
        {
            // Showing forces all four panels visible without touching the saved flags, so a later
            // call with false can put back each panel's own state.
            if (display)
            {
                TargetPanel.Hidden = false;
                TimePanel.Hidden = false;
                PowerUp.Hidden = false;
                HudPanel.Hidden = false;
            }
            else
            {
                // Restores each panel from its saved hidden flag rather than simply hiding it.
                TargetPanel.Hidden = _TargetsHidden;
                TimePanel.Hidden = _TimeHidden;
                PowerUp.Hidden = _PowerUpHidden;
                HudPanel.Hidden = _HudHidden;
            }
        }

        /// <summary>
        /// Display the metrics for this frame
        /// </summary>
        /// <param name="display">show the metrics?</param>
        public void SetMetricsDisplay(bool display)
        {
            // Both metrics panels are always toggled together.
            Metrics.Hidden = !display;
            PoolMetrics.Hidden = !display;
        }
    }
}
