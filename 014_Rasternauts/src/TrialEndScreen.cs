/*
 * Builds the screen shown when the trial ends. One panel holds a heading, a message, a
 * Purchase/Quit menu and a hidden thank-you label, alongside the shared title, gamertag,
 * screen-name and controls panels. Callers adjust it before or while it shows: UpdatePlayingState
 * picks the heading, UpdatePurchase picks the message and hides or shows the Purchase item, and
 * UpdateBought swaps the menu for the thank-you label. Choosing Purchase starts the purchase
 * through the Xbox management object, while Quit and a back event both count as refusing it. Every
 * event then goes on to the base screen.
 */
using Calranix.GUI;

namespace Rasternauts
{
    public class TrialEndScreen : Screen
    {
        public enum MenuOption
        { 
            Purchase,
            Quit
        }

        private const string TrialEndBossBeaten = "What lies behind that door?";
        private const string TrialEndFromMenu = "I'll have to stop you there...";
        private const string TrialEndCanPurchase = "You've reached the end of the trial, so thank you for playing and I hope you've had a lot of fun. There's plenty more where that came from, so if you'd like to purchase the full game you can do so now. If not, that's fair enough too, maybe another time!";
        private const string TrialEndCannotPurchase = "You've reached the end of the trial, so thank you for playing and I hope you've had a lot of fun. There's plenty more of that in the full game - I heartily recommend it. But then I suppose I would!";
        private const string TrialEndThanks = "Thanks!";

        private Menu Menu;
        private Label TrialEndMethod;
        private Label TrialEndMessage;
        private Label ThankYou;

        public TrialEndScreen(string name, CalranixGUI gui) : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            // Same placement as the other menu screens: the panel's bottom edge sits 75 above the
            // title-safe bottom.
            Panel mainPanel = new Panel("Purchase Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Both, null);
            gui.AddPanel(mainPanel);
            AddPanel(mainPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (mainPanel.Area.Height + 75));

            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // The initial texts are the from-menu heading and the can-purchase message until
            // UpdatePlayingState and UpdatePurchase change them.
            TrialEndMethod = new Label("", TrialEndFromMenu, 0, 0, mainPanel.Area.Width, 30, GuiFormat.Centre, mainPanel);
            TrialEndMessage = new Label("", TrialEndCanPurchase, 0, 30, mainPanel.Area.Width, 220, GuiFormat.Multiline, mainPanel);
            // The menu and the thank-you label share the panel, and UpdateBought shows one or the
            // other.
            Menu = new Menu("Menu", 0, 0, 400, 350, 30, mainPanel);
            Menu.MenuFormat = GuiFormat.Centre;
            // Item ids are the MenuOption values, so UpdatePurchase can hide the Purchase item by
            // id and EventHandler can cast guiEvent.Data back.
            Menu.AddItem(new MenuItem("Purchase Full Game", (int)MenuOption.Purchase));
            Menu.AddItem(new MenuItem("Quit to Menu", (int)MenuOption.Quit));
            ThankYou = new Label("", TrialEndThanks, 0, 280, mainPanel.Area.Width, 30, GuiFormat.Multiline, mainPanel);
            // Stays hidden until UpdateBought(true) is called.
            ThankYou.Hidden = true;

            CursorDefault = Menu;

            Panel controlsPanel = gui.GetPanel("Controls");
            AddPanel(controlsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsPanel.Area.Height);
        }

        /// <summary>
        /// When purchase is not possible, the Purchase item is hidden, leaving Quit as the only
        /// choice, and the message no longer offers to buy.
        /// </summary>
        public void UpdatePurchase(bool canPurchase)
        {
            if (canPurchase)
            {
                TrialEndMessage.Text = TrialEndCanPurchase;
                Menu.HideItem((int)MenuOption.Purchase, false);
            }
            else
            {
                TrialEndMessage.Text = TrialEndCannotPurchase;
                Menu.HideItem((int)MenuOption.Purchase, true);
            }
        }

        public void UpdatePlayingState(bool wasPlaying)
        {
            // wasPlaying chooses which of the two headings is shown above the message.
            if (wasPlaying)
            {
                TrialEndMethod.Text = TrialEndBossBeaten;
            }
            else
            {
                TrialEndMethod.Text = TrialEndFromMenu;
            }
        }

        public void UpdateBought(bool bought)
        {
            // true hides the menu and shows the thanks label; false restores the menu and hides
            // the label.
            Menu.Hidden = bought;
            ThankYou.Hidden = !bought;
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts rasternauts = (Rasternauts)game;
            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseSelect:
                        case EventType.Select:
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.Purchase:
                                    rasternauts.XboxManagement.PurchaseFullGame();
                                    break;
                                case MenuOption.Quit:
                                    rasternauts.GameProgress.RefusePurchase();
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (guiEvent.EventType)
                    {
                        // Backing out from any other source is handled like Quit.
                        case EventType.BackScreen:
                            rasternauts.GameProgress.RefusePurchase();
                            break;
                    }
                    break;
            }
            base.EventHandler(guiEvent, game);
        }
    }
}
