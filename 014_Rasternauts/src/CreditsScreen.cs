/*
 * Builds a credits screen with six hidden credit pages and a menu whose entries work as tabs:
 * moving the cursor or mouse onto an entry shows the matching page. The constructor registers the
 * screen with the GUI and then calls Initialise. Initialise lays out a main panel near the bottom
 * of the title-safe area and places shared title, gamertag, screen-name and controls panels, which
 * it fetches from the GUI by name. Each menu item carries its MenuOption value, which is also its
 * page index, so EventHandler can pass the event data straight to SetPage. A back-screen event
 * from any other source returns to the front end, and every event then goes on to the base
 * handler.
 */
using System;
using Calranix.GUI;
using Microsoft.Xna.Framework;

namespace Rasternauts {
	public class CreditsScreen : Screen {
		/// <summary>
		/// Each value (0 to 5) is two things at once: the data value of a menu item and the index
		/// of its page in _Pages. The order here must match the order in which Initialise fills the
		/// pages.
		/// </summary>
		private enum MenuOption {
			Game,
            Playtesting,
            PCTesting,
			Sfx,
			Ambient,
			Thanks
		}
		
        /// <summary>
        /// Six pages, one for each MenuOption. Every page starts hidden, and SetPage shows at most
        /// one of them.
        /// </summary>
        Panel[] _Pages;
        //
        Menu Menu;

        /// <summary>
        /// The screen is registered with the GUI before Initialise runs. Initialise then adds
        /// panels to this screen and looks up shared panels through the same GUI object.
        /// </summary>
        public CreditsScreen/*Member Function*/(string name, CalranixGUI gui)
            : base (name) {
            //
            // Log this screen in the GUI
            gui.AddScreen(name, this);
            //
            // Initialise the screen
            Initialise(gui);
        }

        private void Initialise/*Member Function*/(CalranixGUI gui) {
            // Base UI
            var mainPanel = new Panel("Credits Panel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
            // The main panel is registered with the GUI and also added to this screen. It spans
            // the full title-safe width and is 350 tall.
            gui.AddPanel(mainPanel);
            // The main panel's top edge is set (350 + 75) = 425 above the bottom of the title-safe
            // area, which leaves 75 pixels under it for the bottom-row panels.
            AddPanel(mainPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (mainPanel.Area.Height + 75));
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            // The Gamertag and ScreenNamePanel panels are placed at the same point, 60 above the
            // bottom of the title-safe area.
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            var controlPanel = gui.GetPanel("Controls");
            // The controls panel's own height sets its position, so its bottom edge sits flush
            // with the bottom of the title-safe area.
            AddPanel(controlPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlPanel.Area.Height);
            /// Credits Menu
            Menu = new Menu("Credits Menu", 0, 0, 400, 350, 30, mainPanel);
            // The menu is 400 by 350 at the left of the main panel, with a row height of 30 and
            // centred text.
            Menu.MenuFormat = GuiFormat.Centre;
            Menu.AddItem(new MenuItem("Game", (int)MenuOption.Game));
            // The shown text can differ from the enum name. For example, "Help" carries the
            // Playtesting value, so it opens page 1.
            Menu.AddItem(new MenuItem("Help", (int)MenuOption.Playtesting));
            Menu.AddItem(new MenuItem("PC Help", (int)MenuOption.PCTesting));
            Menu.AddItem(new MenuItem("SFX", (int)MenuOption.Sfx));
            Menu.AddItem(new MenuItem("Ambient", (int)MenuOption.Ambient));
            Menu.AddItem(new MenuItem("Thanks", (int)MenuOption.Thanks));
            // EventHandler reacts only to cursor-over and mouse-enter events from this menu.
            // Hovering over an entry is enough to change the page.
            Menu.AllowSelect = false;
            //
            /// Credits Pages
            _Pages = new Panel[6];
            Panel page;
            Label label;
            // Builds the six pages and gives each one the same two-line footer. The pages start
            // hidden, so nothing shows until an entry is hovered.
            for (int i = 0; i < 6; ++i) {
                // Each page is 555 wide and is right-aligned in the main panel. For a 1152-wide
                // main panel it starts at x = 1152 - 555 = 597, to the right of the 400-wide menu.
                page = new Panel(String.Format("Credits {0}", i), mainPanel.Area.Width - 555, 0, 555, 350, GuiSkinDisplay.Both, mainPanel);
                page.SetColorScheme("ID Card", true);
                page.Hidden = true;
                _Pages[i] = page;
                // Website
                label = new Label("", "Follow More Development At", "SPEECH", 15, page.Area.Height - 65, page.Area.Width - 30, 20, GuiFormat.Centre, page);
                // The Selected colour element marks a label as a heading. The same pattern is used
                // for every heading below.
                label.ColorElement = ColorElement.Selected;
                // On a 350-tall page the two footer labels sit at y = 285 and y = 305.
                label = new Label("", "www.studio-site.example", "Badge", 15, page.Area.Height - 45, page.Area.Width - 30, 30, GuiFormat.Centre, page);
            }
            // Lead Programmer
            page = _Pages[0];
            // width = 555 - 30 = 525, which leaves a 15-pixel margin on each side because every
            // label starts at x = 15. All pages share this width, so computing it from page 0
            // works for all of them.
            int width = page.Area.Width - 30;
            // Headings are 20 tall at y = 15, and the names under them are 30 tall starting at y =
            // 35.
            label = new Label("", "Design, Programming & Graphics", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Owen Barrow", "Badge", 15, 35, width, 30, GuiFormat.Left, page);
            // Musician
            label = new Label("", "Music", "SPEECH", 15, 95, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Felix Hartley", "Badge", 15, 115, width, 30, GuiFormat.Left, page);
            // Version
            label = new Label("", String.Format("Version {0}.{1}", Rasternauts.MajorVersion, Rasternauts.MinorVersion), "SPEECH", 15, page.Area.Height - 85, width, 20, GuiFormat.Left, page);
            // The version label sits at y = 350 - 85 = 265, just above the footer at 285. It is
            // built from the game's major and minor version numbers.
            label.ColorElement = ColorElement.Selected;
            // Playtesting
            page = _Pages[1];
            // Page 1: six names at 30-pixel steps from y = 35 to 185, then a second heading at y =
            // 230.
            label = new Label("", "Playtesting", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Ross Delaney", "Badge", 15, 35, width, 30, GuiFormat.Left, page);
            label = new Label("", "Helen Ashby", "Badge", 15, 65, width, 30, GuiFormat.Left, page);
            label = new Label("", "Gavin Shore", "Badge", 15, 95, width, 30, GuiFormat.Left, page);
            label = new Label("", "Peter Winslow", "Badge", 15, 125, width, 30, GuiFormat.Left, page);
            label = new Label("", "Neil Carver", "Badge", 15, 155, width, 30, GuiFormat.Left, page);
            label = new Label("", "The XBLIG Community", "Badge", 15, 185, width, 30, GuiFormat.Left, page);
            // Video
            label = new Label("", "Video", "SPEECH", 15, 230, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Rachel Barrow", "Badge", 15, 250, width, 30, GuiFormat.Left, page);
            // PC Testing
            page = _Pages[2];
            // Page 2 follows the page 1 layout, with six names from y = 35 to 185.
            label = new Label("", "Additional PC Testing", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Gavin Shore", "Badge", 15, 35, width, 30, GuiFormat.Left, page);
            label = new Label("", "Peter Winslow", "Badge", 15, 65, width, 30, GuiFormat.Left, page);
            label = new Label("", "Tom Whitlock", "Badge", 15, 95, width, 30, GuiFormat.Left, page);
            label = new Label("", "Paul Linden", "Badge", 15, 125, width, 30, GuiFormat.Left, page);
            label = new Label("", "Simon Farrow", "Badge", 15, 155, width, 30, GuiFormat.Left, page);
            label = new Label("", "Karl Bennett", "Badge", 15, 185, width, 30, GuiFormat.Left, page);
            // SFX
            page = _Pages[3];
            // Page 3 has two columns that share their rows. The file names are left-aligned and
            // the credits are right-aligned inside full-width boxes at the same y, so the two
            // labels at a given y belong together. There are eleven rows, from y = 35 to 235 in
            // steps of 20.
            label = new Label("", "SFX From Freesound", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "SFX_MAGIC_FIREBALL_001.wav", "SPEECH", 15, 35, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "hurt2.wav", "SPEECH", 15, 55, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "thumb 1.wav", "SPEECH", 15, 75, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "Thud-dry.wav", "SPEECH", 15, 95, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "Weapons-Synth-Blast-01.wav", "SPEECH", 15, 115, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "submachinegun.wav", "SPEECH", 15, 135, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "flak_hit.wav", "SPEECH", 15, 155, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "gasp.aif", "SPEECH", 15, 175, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "brn121.wav", "SPEECH", 15, 195, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "deathr", "SPEECH", 15, 215, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            label = new Label("", "water_splash.wav", "SPEECH", 15, 235, width, 20, GuiFormat.Bottom | GuiFormat.Left, page);
            // The right-hand column starts here. Its y values repeat those of the file-name labels
            // above, in the same order.
            label = new Label("", "Toby Sounds", "SPEECH", 15, 35, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "thebreadmaker", "SPEECH", 15, 55, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "ClickClackHush", "SPEECH", 15, 75, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "minnowkid", "SPEECH", 15, 95, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "R K", "SPEECH", 15, 115, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "TV", "SPEECH", 15, 135, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "foleyfox", "SPEECH", 15, 155, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "gearwright", "SPEECH", 15, 175, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "wobbleton", "SPEECH", 15, 195, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "Harbor77", "SPEECH", 15, 215, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "noisecraft.example", "SPEECH", 15, 235, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            // Ambient
            page = _Pages[4];
            label = new Label("", "Ambient Sounds From Freesound", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            // On page 4 the file names sit in 300-wide multiline boxes. A long name gets a 40-tall
            // box, and the next row moves down by 40 instead of 20.
            label = new Label("", "AMBIENT - Rain on Forest Canopy - Light (LOOP).mp3", "SPEECH", 15, 35, 300, 40, GuiFormat.Bottom | GuiFormat.Left | GuiFormat.Multiline, page);
            label = new Label("", "Ambient Wind.wav", "SPEECH", 15, 75, 300, 20, GuiFormat.Bottom | GuiFormat.Left | GuiFormat.Multiline, page);
            label = new Label("", "Ewater_drip-echo.mp3", "SPEECH", 15, 95, 300, 20, GuiFormat.Bottom | GuiFormat.Left | GuiFormat.Multiline, page);
            label = new Label("", "asynth 30 bomb.wav", "SPEECH", 15, 115, 300, 20, GuiFormat.Bottom | GuiFormat.Left | GuiFormat.Multiline, page);
            label = new Label("", "Layers 004 2 Phase Space Explorer", "SPEECH", 15, 135, 300, 40, GuiFormat.Bottom | GuiFormat.Left | GuiFormat.Multiline, page);
            // The right-aligned credit labels repeat the y and height of the file-name boxes
            // (35/40, 75/20, ... 135/40), so each credit stays in line with its file.
            label = new Label("", "Borealix", "SPEECH", 15, 35, width, 40, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "DerHase", "SPEECH", 15, 75, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "milotune", "SPEECH", 15, 95, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "KJM", "SPEECH", 15, 115, width, 20, GuiFormat.Bottom | GuiFormat.Right, page);
            label = new Label("", "Darian", "SPEECH", 15, 135, width, 40, GuiFormat.Bottom | GuiFormat.Right, page);
            // Thanks
            page = _Pages[5];
            // Page 5 lists four names at 30-pixel steps, then a second heading at y = 185.
            label = new Label("", "Special Thanks", "SPEECH", 15, 15, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            label = new Label("", "Helen Ashby", "Badge", 15, 35, width, 30, GuiFormat.Left, page);
            label = new Label("", "Peter Winslow", "Badge", 15, 65, width, 30, GuiFormat.Left, page);
            label = new Label("", "The XBLIG Community", "Badge", 15, 95, width, 30, GuiFormat.Left, page);
            label = new Label("", "All My Family and Friends", "Badge", 15, 125, width, 30, GuiFormat.Left, page);
            label = new Label("", "Science Team", "SPEECH", 15, 185, width, 20, GuiFormat.Left, page);
            label.ColorElement = ColorElement.Selected;
            // A multiline box 80 tall at y = 205 holds the long list. It ends at 285, where the
            // footer begins.
            label = new Label("", "Ross, Helen, Peter W, Tom W, Fiona, Bernard, Lisa, Shore, Rachel, Owen, Joe, Simon, Karl, Carver, Niamh, Alan & Ted", "SPEECH", 15, 205, width, 80, GuiFormat.Top | GuiFormat.Left | GuiFormat.Multiline, page);
            //
            // Select...
            CursorDefault = Menu;
        }

        /// <summary>
        /// Hides every page except the one at the given index. With page = 3, only _Pages[3] is
        /// visible. An index outside 0 to 5 hides all six pages.
        /// </summary>
        private void SetPage(int page) {
            for (int i = 0; i < _Pages.Length; ++i) {
                _Pages[i].Hidden = i != page;
            }
        }

        /// <summary>
        /// Events from the menu switch the visible page. A BackScreen event from any other source
        /// leaves the screen. After that, the base handler gets every event.
        /// </summary>
        public override void EventHandler(GuiEvent guiEvent, object game) {
            // The game object is cast to Rasternauts so that its front end can be reached.
            var r = (Rasternauts)game;
            //
            switch (guiEvent.SourceName) {
            case "Credits Menu":
                switch (guiEvent.EventType) {
                case EventType.CursorOver:
                case EventType.MouseEnter:
                    // For menu events the event's Data carries the item's MenuOption value, which
                    // is also the page index.
                    SetPage(guiEvent.Data);
                    break;
                }
                break;
            // BackScreen is handled only in this branch, so it must come from a source other than
            // "Credits Menu".
            default:
                switch (guiEvent.EventType) {
                // Go To Title
                case EventType.BackScreen:
                    r.FrontEnd.ReturnFromCredits();
                    break;
                }
                break;
            }
            // Handle base events (window, popup etc.)
            base.EventHandler(guiEvent, game);
        }
	}
}
