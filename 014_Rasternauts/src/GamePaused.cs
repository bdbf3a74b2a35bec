using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// The pause screen and menu
    /// </summary>
    public partial class GamePaused : GameStateComponent
    {
        //State
        private int MenuItem;

        /// <summary>
        /// Create a new game pause screen
        /// </summary>
        /// <param name="game">XNA game</param>
        /// <param name="update">Update sequence number</param>
        public GamePaused(Game game, int update) :
            base(game, update, false)
        {
            //Disable initially
            Enabled = false;
            // The engine display stays dimmed behind the pause menu.
            _EngineDisplay = EngineDisplay.Dimmed;
        }

        /// <summary>
        /// Enter the state
        /// </summary>
        /// <param name="code">Entry code</param>
        public override void Enter(int code)
        {
            //Show the pause screen
            base.Enter(code);
            Rasternauts.Gui.ClearHistory();
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.PauseScreen);
            switch (code)
            {
                case 1:
                    // Code 1 keeps the cursor on the item saved at the last Exit, unless that item
                    // has since been hidden (for example the purchase option). In that case it
                    // falls back to the first visible item.
                    if (Rasternauts.Gui.PauseScreen.Menu.Item[MenuItem].IsHidden)
                    {
                        MenuItem = Rasternauts.Gui.PauseScreen.Menu.FirstVisibleIndex();
                    }
                    break;
                default:
                    // Any other entry code always starts on the first visible item.
                    MenuItem = Rasternauts.Gui.PauseScreen.Menu.FirstVisibleIndex();
                    break;
            }
            // The screen is set before the cursor is placed, so the cursor targets the pause menu.
            Rasternauts.Gui.Cursor.SetGadget(Rasternauts.Gui.PauseScreen.Menu, MenuItem);
            Rasternauts.Pause(true);
            Rasternauts.Gameplay.ControlPad.EnableGameplayStatePad(true);
        }

        /// <summary>
        /// Exit the state
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            // Stores the cursor position so a later Enter with code 1 can restore it.
            MenuItem = Rasternauts.Gui.Cursor.Index;
            Rasternauts.Gameplay.ControlPad.EnableGameplayStatePad(false);
        }

        /// <summary>
        /// Update the pause state
        /// </summary>
        /// <param name="gameTime">Game time</param>
        public override void Update(GameTime gameTime)
        {
            //Return to game if hit pause
            if(Rasternauts.Gameplay.ControlPad.IsPauseHit())
            {
                // Pressing pause again leaves this state the same way as the Resume menu item.
                Rasternauts.SetPreviousGameState(1);
            }

            //Pass to base class for GUI input
            base.Update(gameTime);
        }

        /// <summary>
        /// Skip the intro part of the level
        /// </summary>
        public void SkipLevel()
        {
            Rasternauts.Gameplay.SkipLevel();
        }

        /// <summary>
        /// Return to the game hub
        /// </summary>
        public void ReturnToHub()
        {
            Rasternauts.Gameplay.ReturnToHub();
            // Both ReturnToHub and QuitToMenu let Gameplay act first, then revert to GameProgress
            // with entry code 1.
            Rasternauts.RevertToGameState(GameState.GameProgress, 1);
        }

        /// <summary>
        /// Quit to the title screen
        /// </summary>
        public void QuitToMenu()
        {
            Rasternauts.Gameplay.QuitToMenu();
            Rasternauts.RevertToGameState(GameState.GameProgress, 1);
        }
    }
}
