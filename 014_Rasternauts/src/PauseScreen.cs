using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.Action;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// The screen that appears when the game is paused
    /// </summary>
    public class PauseScreen : Screen
    {
        //Enums
        private enum MenuOption
        {
            /// <summary>
            /// These values double as the menu item codes, and the items are added in this same
            /// order. GamePaused indexes Menu.Item by a stored position, so reordering changes
            /// which item is restored.
            /// </summary>
            Resume,
            SkipIntro,
            Hub,
            Options,
            PurchaseFullGame,
            Quit
        }

        //Fragments
        public Menu Menu;

        /// <summary>
        /// Create a new pause screen
        /// </summary>
        /// <param name="name">Screen identifier</param>
        /// <param name="gui">GUI</param>
        public PauseScreen(string name, CalranixGUI gui) :
            base(name)
        {
            //Register screen with GUI
            gui.AddScreen(name, this);

            //Initialise screen
            Initialise(gui);
        }

        /// <summary>
        /// Initialise the screen
        /// </summary>
        private void Initialise(CalranixGUI gui)
        {
            //Menu
            Panel panelMenu = new Panel("PauseMenuPanel", gui.TitleSafeArea.Width, 350);
            gui.AddPanel(panelMenu);
            // The 350-high menu panel ends 75 above the bottom of the safe area, leaving room for
            // the footer panels.
            AddPanel(panelMenu, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panelMenu.Area.Height + 75));
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            // The Gamertag and ScreenNamePanel panels share the same spot, 60 above the safe-area
            // bottom.
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            Menu = new Menu("Menu", 0, 0, 400, 350, 30, panelMenu);
            Menu.MenuFormat = GuiFormat.HCenter | GuiFormat.VCenter;
            Menu.AddItem(new MenuItem("Resume Game", (int)MenuOption.Resume));
            Menu.AddItem(new MenuItem("Skip Intro", (int)MenuOption.SkipIntro));
            Menu.AddItem(new MenuItem("Return to Hub", (int)MenuOption.Hub));
            Menu.AddItem(new MenuItem("Options", (int)MenuOption.Options));
            Menu.AddItem(new MenuItem("Purchase Full Game", (int)MenuOption.PurchaseFullGame));
            Menu.AddItem(new MenuItem("Quit to Menu", (int)MenuOption.Quit));

            //Footer controls
            Panel panelControls = gui.GetPanel("Controls");
            AddPanel(panelControls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - panelControls.Area.Height);

            //Set menu as default
            CursorDefault = Menu;
        }

        /// <summary>
        /// Update menu to selectively hide options not required for title screen
        /// </summary>
        public void UpdateMenu(bool allowReturnToHub, bool allowSkipIntro)
        {
            // Hiding is the inverse of the allow flags; items stay in the menu, so their indices
            // don't shift.
            Menu.HideItem((int)MenuOption.Hub, !allowReturnToHub);
            Menu.HideItem((int)MenuOption.SkipIntro, !allowSkipIntro);
        }

        /// <summary>
        /// Update menu with item for purchasing game (can be hidden if no purchase available)
        /// </summary>
        /// <param name="canPurchase">True if player can purchase full game</param>
        public void UpdatePurchase(bool canPurchase)
        {
            Menu.HideItem((int)MenuOption.PurchaseFullGame, !canPurchase);
        }

        /// <summary>
        /// Handle gui events
        /// </summary>
        /// <param name="guiEvent">GUI event</param>
        /// <param name="game">Game</param>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts currentGame = (Rasternauts)game;

            //Check source
            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.Activate:
                        case EventType.MenuSelect:
                            // Data is cast straight to MenuOption; a value with no case here does
                            // nothing.
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.Resume:
                                    // Returns to the previous state with entry code 1.
                                    currentGame.SetPreviousGameState(1);
                                    break;

                                case MenuOption.SkipIntro:
                                    // The level is skipped first, then play resumes the same way
                                    // as Resume.
                                    currentGame.GamePaused.SkipLevel();
                                    currentGame.SetPreviousGameState(1);
                                    break;

                                case MenuOption.Hub:
                                    currentGame.GamePaused.ReturnToHub();
                                    break;

                                case MenuOption.Options:
                                    currentGame.SetGameState(GameState.Options, 0, false);
                                    break;

                                case MenuOption.PurchaseFullGame:
                                    currentGame.XboxManagement.PurchaseFullGame();
                                    break;

                                case MenuOption.Quit:
                                    currentGame.GamePaused.QuitToMenu();
                                    break;
                            }
                            break;
                    }
                    break;

                // A Cancel from any source other than the menu resumes the game, the same as
                // Resume.
                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.Cancel:
                            currentGame.SetPreviousGameState(1);
                            break;
                    }
                    break;
            }

            // The base handler always runs, even after one of the actions above.
            base.EventHandler(guiEvent, game);
        }
    }
}
