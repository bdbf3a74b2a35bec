/*
 * Builds and runs the difficulty picker: a four-item menu on the left of a panel and a details
 * card on its right that shows the icon, name, summary and description for one index from 0 to 3.
 * LoadContent must fill the shared _Icons array before any instance is constructed, because
 * Initialise reads _Icons[0] for the card's starting image. Hovering an item sends its index to
 * UpdatePanel. Selecting it stores the difficulty in the game options, and _StartGamePathway then
 * decides whether selection and Back step through the start-game sequence or return to the options
 * menu.
 */
using Calranix.GUI;
using Calranix.Pad;
using Rasternauts.Engine;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts
{
    public partial class DifficultySelectScreen : Screen
    {
        /// <summary>
        /// UpdatePanel picks these texts by index: the four descriptions map to indices 0 to 3 in
        /// the order declared here, the same order as the icons in LoadContent.
        /// </summary>
        private const string VeryEasyDescription = "Out of practice, inexperienced or just looking for an easy time of it? This is the setting for you. Enemies are easier to kill, and you are harder. Hey, the enemies will even lay off you for a while. What more could you want?";
        private const string EasyDescription = "A moderate challenge, but not exactly a breeze. If you take a hit and drop those gems that mean so much, you'll be able to recover them. The ideal setting for the intermediate hero or budding lab assistant.";
        private const string NormalDescription = "Your foes come at you fast and some can take a beating, and some of your gems when you get hit will be lost forever. Quick reflexes and sharp shooting will be needed to survive, and a PhD in applied gaming wouldn't hurt either.";
        private const string HardDescription = "The ultimate challenge. Expect assault from all angles as the enemies attack with all their strength, and if you want to keep your weapon powered up, don't even think about getting shot. Whatever your qualifications, you will die. But can you win?";

        /// <summary>
        /// The summaries follow the same 0 to 3 order and fill the single-line label under the
        /// name.
        /// </summary>
        private const string VeryEasySummary = "Run And Gun 101";
        private const string EasySummary = "I'm Getting The Hang Of This";
        private const string NormalSummary = "Bring It On!";
        private const string HardSummary = "Have Mercy, I'm A Scientist!";
        /// <summary>
        /// LoadContent puts the caller's path in front of this, so a path P loads P +
        /// "Difficulty/Easy" and so on.
        /// </summary>
        private const string GfxPath = "Difficulty/";

        public Menu DifficultyMenu;

        private Panel _DetailsPanel;
        private Label _DifficultyName;
        private Label _DifficultySummary;
        private Label _Description;
        private Image _DifficultyIcon;
        /// <summary>
        /// Static and shared by every instance; it stays null until LoadContent runs, and an icon's
        /// index equals the value of its menu item.
        /// </summary>
        public static Texture2D[] _Icons;

        /// <summary>
        /// True when the screen is reached while starting a game, false when it is opened from the
        /// options menu; set from outside through SetStartGamePathway.
        /// </summary>
        private bool _StartGamePathway;

        public DifficultySelectScreen(string name, CalranixGUI gui)
            : base(name)
        {
            // The screen registers itself with the GUI before Initialise builds its panels.
            gui.AddScreen(name, this);
            Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            Panel menuPanel = new Panel("DifficultySelectPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Background, null);
            gui.AddPanel(menuPanel);

            // The menu panel's bottom edge sits 75 pixels above the title-safe bottom: with height
            // 350, its top is at Bottom - 425.
            AddPanel(menuPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (menuPanel.Area.Height + 75));
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            // The gamertag and screen-name panels both sit 60 pixels above the title-safe bottom,
            // below the menu panel's bottom edge.
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            // The menu fills the left 460 pixels of the menu panel at its full 350 height. The
            // item values 0 to 3 are the indices that EventHandler reads from guiEvent.Data and
            // casts to DifficultyLevel.
            DifficultyMenu = new Menu("DifficultyMenu", 0, 0, 460, 350, 30, menuPanel);
            DifficultyMenu.MenuFormat = GuiFormat.Top | GuiFormat.Left;
            DifficultyMenu.AddItem(new MenuItem(RoseDifficulty.GetDifficultyName(DifficultyLevel.Easy), 0));
            DifficultyMenu.AddItem(new MenuItem(RoseDifficulty.GetDifficultyName(DifficultyLevel.Normal), 1));
            DifficultyMenu.AddItem(new MenuItem(RoseDifficulty.GetDifficultyName(DifficultyLevel.Hard), 2));
            DifficultyMenu.AddItem(new MenuItem(RoseDifficulty.GetDifficultyName(DifficultyLevel.Extreme), 3));

            //create panel for the details
            _DetailsPanel = new Panel("Difficulty Details", menuPanel.Area.Width - 555, 0, 555, 350, GuiSkinDisplay.Both, menuPanel);
            // The card created above is right-aligned inside the menu panel, because its x is the
            // panel width minus its own 555-pixel width.
            _DetailsPanel.SetColorScheme("ID Card", true);

            // Labels are inset 15 pixels on each side (width minus 30). The name is at y 15, the
            // summary at 50, the icon at 75, and the multiline description runs from 155 to 335,
            // filling the 350-pixel card.
            _DifficultyName = new Label("", "", "Badge", 15, 15, _DetailsPanel.Area.Width - 30, 30, GuiFormat.Left, _DetailsPanel);
            _DifficultySummary = new Label("", "", "SPEECH", 15, 50, _DetailsPanel.Area.Width - 30, 20, GuiFormat.Left, _DetailsPanel);
            _Description = new Label("", "", "SPEECH", 15, 155, _DetailsPanel.Area.Width - 30, 180, GuiFormat.Multiline | GuiFormat.Left, _DetailsPanel);

            _DifficultySummary.ColorElement = ColorElement.Item;
            _Description.ColorElement = ColorElement.Heading;

            // This needs LoadContent to have run first; the card shows icon 0 until UpdatePanel
            // changes it.
            _DifficultyIcon = new Image("", _Icons[0], 15, 75, _DetailsPanel);

            // Controls panel
            Panel controls = gui.GetPanel("Controls");
            // The shared Controls panel sits flush with the title-safe bottom, placed by its own
            // height.
            AddPanel(controls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controls.Area.Height);
        }

        public static void LoadContent(ContentManager content, string path)
        {
            // A new array replaces any earlier one, so calling this again reloads all four icons
            // in index order 0 to 3.
            _Icons = new Texture2D[4];
            _Icons[0] = content.Load<Texture2D>(path + GfxPath + "Very Easy");
            _Icons[1] = content.Load<Texture2D>(path + GfxPath + "Easy");
            _Icons[2] = content.Load<Texture2D>(path + GfxPath + "Normal");
            _Icons[3] = content.Load<Texture2D>(path + GfxPath + "Hard");
        }

        /// <summary>
        /// The cursor and UpdatePanel get the same index, so the selected menu item and the details
        /// card agree.
        /// </summary>
        public void RefreshDifficulty(GuiCursor cursor, int difficulty)
        {
            cursor.SetGadget(DifficultyMenu, difficulty);
            UpdatePanel(difficulty);
        }

        public void SetStartGamePathway(bool startGamePathway)
        {
            _StartGamePathway = startGamePathway;
        }

        /// <summary>
        /// difficulty must be 0 to 3: the icon lookup runs first and throws for any other index
        /// before the switch is reached.
        /// </summary>
        public void UpdatePanel(int difficulty)
        {
            _DifficultyIcon.Texture = _Icons[difficulty];
            // The name comes from casting the index to DifficultyLevel, the same cast EventHandler
            // uses when it stores a choice.
            _DifficultyName.Text = RoseDifficulty.GetDifficultyName((DifficultyLevel)difficulty);

            switch (difficulty)
            {
                case 0:
                    _Description.Text = VeryEasyDescription;
                    _DifficultySummary.Text = VeryEasySummary;
                    break;
                case 1:
                    _Description.Text = EasyDescription;
                    _DifficultySummary.Text = EasySummary;
                    break;
                case 2:
                    _Description.Text = NormalDescription;
                    _DifficultySummary.Text = NormalSummary;
                    break;
                case 3:
                    _Description.Text = HardDescription;
                    _DifficultySummary.Text = HardSummary;
                    break;
            }
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            // game must be the Rasternauts instance; any other object makes this cast throw.
            Rasternauts rasternauts = (Rasternauts)game;
            switch (guiEvent.SourceName)
            {
                case "DifficultyMenu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseSelect:
                        case EventType.Select:
                            // The chosen difficulty is stored before navigating away, on both
                            // pathways.
                            rasternauts.Options.SetDifficulty((DifficultyLevel)guiEvent.Data);
                            if (_StartGamePathway)
                                rasternauts.StartGame.DoNextStep();
                            else
                                rasternauts.Options.ReturnFromSubMenu();
                            break;

                        // Hovering only previews: the card changes but the options are not
                        // touched.
                        case EventType.CursorOver:
                        case EventType.MouseEnter:
                            UpdatePanel(guiEvent.Data);
                            break;
                    }
                    break;

                default:
                    switch (guiEvent.EventType)
                    {
                        // Back from any source other than the menu mirrors selection: one step
                        // back in the start-game sequence, or a return to the options menu.
                        case EventType.BackScreen:
                            if (_StartGamePathway)
                                rasternauts.StartGame.DoPreviousStep();
                            else
                                rasternauts.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }

            // The base handler runs after every event, including the ones handled above.
            base.EventHandler(guiEvent, game);
        }
    }
}
