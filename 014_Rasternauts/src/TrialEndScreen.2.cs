using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for informing the player how to purchase the game
    /// </summary>
    public partial class TrialEndScreen: Screen
    {
        /// <summary>
        /// Change the message at the top according to whether the player can purchase
        /// the game or not.
        /// </summary>
        /// <param name="canPurchase">whether the player can purchase</param>
        public void UpdatePurchase(bool canPurchase)
        {
            if (canPurchase)
            {
                // The message and menu item 0 change together, so item 0 is offered only with the
                // can-purchase message.
                TrialEndMessage.Text = TrialEndCanPurchase;
                Menu.HideItem(0, false);
            }
            else
            {
                TrialEndMessage.Text = TrialEndCannotPurchase;
                Menu.HideItem(0, true);
            }
        }

        /// <summary>
        /// Display the method in which the player left the game.
        /// </summary>
        /// <param name="wasPlaying">whether the player left the trial from play rather than from the menu</param>
        public void UpdatePlayingState(bool wasPlaying)
        {
            if (wasPlaying)
            {
                // True picks the boss-beaten text, false the left-from-menu text.
                TrialEndMethod.Text = TrialEndBossBeaten;
            }
            else
            {
                TrialEndMethod.Text = TrialEndFromMenu;
            }
        }

        /// <summary>
        /// Change the message if the game was bought
        /// </summary>
        /// <param name="bought">was the game bought?</param>
        public void UpdateBought(bool bought)
        {
            // After a purchase the whole menu is hidden and the thank-you shown, and the reverse
            // otherwise.
            Menu.Hidden = bought;
            ThankYou.Hidden = !bought;
        }
    }
}
