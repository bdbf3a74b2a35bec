using Calranix;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// GUI display for the "end credits" screen
    /// </summary>
    public partial class EndCreditsScreen : Screen
    {
        /// <summary>
        /// Hide a credit, so it is not shown
        /// </summary>
        /// <param name="credit">index of credit to hide</param>
        public void HideCredit(int credit)
        {
            // Out-of-range indices, including negatives, are ignored without an error.
            if (credit >= 0 && credit < _Credits.Length)
            {
                _Credits[credit].Hidden = true;
            }    
        }

        /// <summary>
        /// Show a credit that is hidden
        /// </summary>
        /// <param name="credit">index of credit to show</param>
        public void ShowCredit(int credit)
        {
            // Same bounds check as HideCredit, so a bad index does nothing.
            if (credit >= 0 && credit < _Credits.Length)
            {
                _Credits[credit].Hidden = false;
            }
        }
    }
}
