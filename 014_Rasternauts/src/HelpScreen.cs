/*
 * Builds a help screen of illustrated pages next to a menu, where the highlighted menu item picks
 * which page is shown. The constructor registers the screen with the GUI. It then lays out a wide
 * container panel, places the shared title, gamertag, screen-name and controls panels, and builds
 * the menu and the pages. Each page has a heading, one or two centred images and wrapped captions.
 * The images come from static textures that the constructor reads for their widths, so LoadContent
 * must run before any HelpScreen is built. At runtime, EventHandler shows one page and hides the
 * rest, and passes a back request to the options screen.
 */
using System.Linq;

using Calranix;
using Calranix.GUI;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts
{
    public class HelpScreen : Screen
    {
        /// <summary>
        /// Subfolder inserted between the caller's path and each texture name.
        /// </summary>
        private const string GfxPath = "Help/";

        private Panel[] _Pages;
        private Menu Menu;

        /// <summary>
        /// Static, so every instance shares one set of textures loaded by LoadContent.
        /// </summary>
        private static Texture2D _Moving;
        private static Texture2D _Jumping;
        private static Texture2D _Shooting;
        private static Texture2D _Aiming;
        private static Texture2D _Tokens;
        private static Texture2D _PowerUps;
        private static Texture2D _Vectornauts;
        private static Texture2D _Switches;
        private static Texture2D _Pulsars;
        private static Texture2D _Tutorial;


        #region Initialisation
        public HelpScreen(string name, CalranixGUI gui)
            : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            // The container spans the full title-safe width and is 350 pixels tall, holding the
            // menu and the pages.
            Panel dynamicPanel = new Panel(
                "Help Panel",
                gui.TitleSafeArea.Width,
                350,
                GuiSkinDisplay.Both
                );
            gui.AddPanel(dynamicPanel);
            // The y value puts the container's bottom 75 pixels above the title-safe bottom. With
            // a bottom of 680, the top lands at 680 - 425 = 255.
            AddPanel(dynamicPanel,
                gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - (dynamicPanel.Area.Height + 75)
                );

            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            // The Gamertag and ScreenNamePanel panels are given the same position, 60 pixels above
            // the title-safe bottom.
            AddPanel(gui.GetPanel("Gamertag"),
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"),
                gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            Panel controls = gui.GetPanel("Controls");
            // Aligns the bottom of the controls panel with the bottom of the title-safe area.
            AddPanel(controls, gui.TitleSafeArea.Left,
                gui.TitleSafeArea.Bottom - controls.Area.Height);

            // The menu is created as a child of the container, at its origin.
            Menu = new Menu(
                "Help Menu",
                0,
                0,
                400,
                350,
                30,
                dynamicPanel
                );
            Menu.MenuFormat = GuiFormat.Centre;
            // The second argument is the item id. It equals the MenuOption value, which is also
            // the page index that SetPage uses. For example, "Torches" carries Switches (4) and
            // shows _Pages[4].
            Menu.AddItem(new MenuItem("Movement", (int)MenuOption.Movement));
            Menu.AddItem(new MenuItem("Shooting", (int)MenuOption.Shooting));
            Menu.AddItem(new MenuItem("Items", (int)MenuOption.Gems));
            Menu.AddItem(new MenuItem("Enemies", (int)MenuOption.Enemies));
            Menu.AddItem(new MenuItem("Torches", (int)MenuOption.Switches));
            Menu.AddItem(new MenuItem("Pulsars", (int)MenuOption.Pulsars));
            Menu.AddItem(new MenuItem("Tutorial", (int)MenuOption.Tutorial));
            // With selection off, the menu only moves its highlight.
            Menu.AllowSelect = false;

            // Every page starts hidden, and SetPage reveals one at a time.
            _Pages = new Panel[8];
            Panel panel;
            Label label;
            Image img;
            int maxWidth;
            for (int _i = 0; _i < _Pages.Length; _i++)
            {
                // x = container width - 555 right-aligns each 555-pixel page inside the container.
                // With a container 1180 wide, pages start at x 625.
                panel = new Panel(
                    string.Format("Help {0}", _i),
                    dynamicPanel.Area.Width - 555,
                    0,
                    555,
                    350,
                    GuiSkinDisplay.Both,
                    dynamicPanel
                    );
                panel.SetColorScheme("ID Card", true);
                panel.Hidden = true;
                _Pages[_i] = panel;
            }

            // Movement
            panel = _Pages[0];
            // Leaves 15 pixels of margin on each side, giving 525. This is computed once from page
            // 0 and reused, which holds only while every page has the same width.
            maxWidth = panel.Area.Width - 30;
            new Label("", "Movement", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            // The image sits at the page's horizontal centre with its origin at half the texture
            // width, so it is centred whatever the texture size. It starts at y 55, below the
            // heading.
            img = new Image("", _Moving, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Moving.Width / 2, 0));
            // Caption y positions are fixed numbers placed below the image, so they depend on the
            // image heights.
            label = new Label(
                "",
                "You can move and crouch, and run faster with the run control. Inertia affects your movement, so take care!",
                "SPEECH",
                15,
                141,
                maxWidth,
                60,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            // Draws the caption in the scheme's heading colour rather than the default label
            // colour.
            label.ColorElement = ColorElement.Heading;
            img = new Image("", _Jumping, panel.Area.Width / 2, 200, panel);
            img.SetOrigin(new Point(_Jumping.Width / 2, 0));
            label = new Label(
                "",
                "Hold down Jump to jump higher.",
                "SPEECH",
                15,
                310,
                maxWidth,
                20,
                GuiFormat.Left,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Shooting
            panel = _Pages[1];
            new Label("", "Shooting", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Shooting, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Shooting.Width / 2, 0));
            label = new Label(
                "",
                "You're armed, so shoot things!",
                "SPEECH",
                15,
                141,
                maxWidth,
                20,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;
            img = new Image("", _Aiming, panel.Area.Width / 2, 165, panel);
            img.SetOrigin(new Point(_Aiming.Width / 2, 0));
            label = new Label(
                "",
                "Some characters are restricted to eight directions, others can shoot at any angle. Use the Aim controls to lock your position to make that accurate shot.",
                "SPEECH",
                15,
                255,
                maxWidth,
                80,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Items
            panel = _Pages[2];
            new Label("", "Items", "Badge",
                15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Tokens, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Tokens.Width / 2, 0));
            label = new Label(
                "",
                "As long as you have one of these gems in your possession, you can take a hit without dying. They'll also power up your weapon, so grab them!",
                "SPEECH",
                15,
                105,
                maxWidth,
                80,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;
            img = new Image("", _PowerUps, panel.Area.Width / 2, 195, panel);
            img.SetOrigin(new Point(_PowerUps.Width / 2, 0));
            label = new Label(
                "",
                "Power Ups will also help by protecting you or boosting your weapon. Find them and see what they do!",
                "SPEECH",
                15,
                272,
                maxWidth,
                60,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Enemies
            panel = _Pages[3];
            new Label("", "Enemies", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Vectornauts, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Vectornauts.Width / 2, 0));
            label = new Label(
                "",
                "These... things! Strange, glowing, incomprehensible. They're kidnapping our science team and you must stop them! We believe the blue ones are mere foot soldiers and should be easily dispatched, but the others are stronger. There are probably other threats lurking out there, but you'll have to discover and understand them for yourself.",
                "SPEECH",
                15,
                151,
                maxWidth,
                180,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Torches
            panel = _Pages[4];
            new Label("", "Torches", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Switches, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Switches.Width / 2, 0));
            label = new Label(
                "",
                "These strange torches appear to be capable of affecting the enviornment by moving platforms around, or temporarily recording your progress in each area. We still don't understand them fully but we think they're pretty safe to use - perhaps even essential.",
                "SPEECH",
                15,
                188,
                maxWidth,
                140,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Pulsars
            panel = _Pages[5];
            new Label("", "Pulsars", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Pulsars, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Pulsars.Width / 2, 0));
            label = new Label(
                "",
                "When shot, these oddities propel any nearby objects away from them. They appear to come in three strengths, shown above in order from weakest to strongest. Do take care not to set one off accidentally, but you may one day need to use their power to get around.",
                "SPEECH",
                15,
                188,
                maxWidth,
                140,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // Tutorial
            panel = _Pages[6];
            new Label("", "Tutorial", "Badge", 15, 15, maxWidth, 30, GuiFormat.Left, panel);
            img = new Image("", _Tutorial, panel.Area.Width / 2, 55, panel);
            img.SetOrigin(new Point(_Tutorial.Width / 2, 0));
            label = new Label(
                "",
                "Pixel Plateau prides itself on its commitment to employee development. For a hands-on learning experience, please pay a visit to the Staff Training Centre when you begin your mission.",
                "SPEECH",
                15,
                230,
                maxWidth,
                100,
                GuiFormat.Centre | GuiFormat.Multiline,
                panel
                );
            label.ColorElement = ColorElement.Heading;

            // The cursor starts on the menu when the screen opens.
            CursorDefault = Menu;
        }
        #endregion

        #region Load Content
        /// <summary>
        /// Builds each asset name as path + "Help/" + name. With a path of "Gfx/", the first load
        /// reads "Gfx/Help/Moving". This must run before any HelpScreen is constructed.
        /// </summary>
        public static void LoadContent(ContentManager content, string path)
        {
            _Moving = content.Load<Texture2D>(path + GfxPath + "Moving");
            _Jumping = content.Load<Texture2D>(path + GfxPath + "Jumping");
            _Shooting = content.Load<Texture2D>(path + GfxPath + "Shooting");
            _Aiming = content.Load<Texture2D>(path + GfxPath + "Aiming");
            _Tokens = content.Load<Texture2D>(path + GfxPath + "Token");
            _PowerUps = content.Load<Texture2D>(path + GfxPath + "Power Ups");
            _Vectornauts = content.Load<Texture2D>(path + GfxPath + "Vectornauts");
            _Switches = content.Load<Texture2D>(path + GfxPath + "Switch");
            _Pulsars = content.Load<Texture2D>(path + GfxPath + "Pulsar");
            _Tutorial = content.Load<Texture2D>(path + GfxPath + "Tutorial");
        }
        #endregion
        
        private void SetPage(int page)
        {
            // Shows only the page at the given index. An index outside the array hides every page.
            for (int _i = 0; _i < _Pages.Length; _i++)
                _Pages[_i].Hidden = _i == page ? false : true;
        }

        public void UpdateControls(RosePad.FaceButtonSystem system)
        {
        }
        #region Event Handler
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            // The game object is cast to Rasternauts, and a different type throws here.
            Rasternauts rGame = (Rasternauts)game;
            switch (guiEvent.SourceName)
            {
                case "Help Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.MouseEnter:
                        // Both the mouse and the cursor moving onto an item switch the page, so
                        // the page follows the highlight even though selection is disabled.
                        case EventType.CursorOver:
                            SetPage(guiEvent.Data);
                            break;
                    }
                    break;
                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.BackScreen:
                            // The back action returns control to the options screen's parent menu.
                            rGame.Options.ReturnFromSubMenu();
                            break;
                    }
                    break;
            }
            // Every event reaches the base handler after the cases above.
            base.EventHandler(guiEvent, game);
        }
        #endregion
        /// <summary>
        /// The order matters: each value is both a menu item id and a page index.
        /// </summary>
        private enum MenuOption
        {
            Movement,
            Shooting,
            Gems,
            Enemies,
            Switches,
            Pulsars,
            Tutorial
        }
    }
}
