/*
 * Game component holding sign-in, purchase and trial-mode flags, and pushing the purchase option
 * state to the pause, main-menu and trial-end screens. ReturnToTitle clears the sign-in and
 * purchase flags, and the constructor starts outside trial mode.
 */
using Microsoft.Xna.Framework;

namespace Rasternauts
	{
	public class XboxManagement:GameComponent
		{
		private bool _PlayerSignedIn;
		private bool _PlayerCanPurchase;
		private bool _IsTrialMode;

		public Rasternauts Rasternauts
			{
			get { return (Rasternauts)Game; }
			}

		public bool PlayerSignedIn
			{
			get { return _PlayerSignedIn; }
			}

		public bool PlayerCanPurchase
			{
			get { return _PlayerCanPurchase; }
			}
		
		public bool IsTrialMode
			{
			get { return _IsTrialMode; }
			}

		public XboxManagement(Game game,int order):base(game)
			{
			UpdateOrder = order;
			_IsTrialMode = false;
			ReturnToTitle();
			}


		public override void Update(GameTime gameTime)
			{
			base.Update(gameTime);
			}

		//The player has changed, refresh menu states
		internal void SetActivePlayer(PlayerIndex? player)
			{
			// The player argument is not used; any change only refreshes the trial and purchase
			// state.
			UpdateTrialMode();
			}

		/// <summary>
		/// Purchase options on the pause and main menus show only in trial mode with purchase
		/// allowed; the trial-end screen depends on the purchase flag alone. The game returns to
		/// the title only when trial mode is on and trialChanged is true.
		/// </summary>
		internal void UpdateTrialMode(bool trialChanged = false)
			{
			if (_IsTrialMode)
				{
				if (trialChanged)
					Rasternauts.ReturnToTitle();
				}
			Rasternauts.Gui.PauseScreen.UpdatePurchase(_IsTrialMode && _PlayerCanPurchase);
			Rasternauts.Gui.MainMenuScreen.UpdatePurchase(_IsTrialMode && _PlayerCanPurchase);
			Rasternauts.Gui.TrialEnd.UpdatePurchase(_PlayerCanPurchase);
			}

		internal void PurchaseFullGame()
			{
			}

		internal void ReturnToTitle()
			{
			_PlayerSignedIn = false;
			_PlayerCanPurchase = false;
			}
		}
	}
