using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// Handles the feature checks necessary for the XBox 360 version
    /// </summary>
    public partial class XboxManagement : GameComponent
    {
        /// <summary>
        /// Whether the player is signed in to the XBox Live service
        /// </summary>
        public bool PlayerSignedIn
        {
            get { return _PlayerSignedIn; }
        }
      
        /// <summary>
        /// Whether the player can make a purchase for Rasternauts
        /// </summary>
        public bool PlayerCanPurchase
        {
            get { return _PlayerCanPurchase; }
        }

        /// <summary>
        /// Whether the player is in trial mode
        /// </summary>
        public bool IsTrialMode
        {
            get { return _IsTrialMode; }
        }
        
        /// <summary>
        /// Reset variables when the game returns to title
        /// </summary>
        internal void ReturnToTitle()
        {
            // Sign-in and purchase flags are cleared on returning to title, but trial mode is left
            // as it was.
            _PlayerSignedIn = false;
            _PlayerCanPurchase = false;
        }        
    }
}
