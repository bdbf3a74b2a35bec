/*
 * Builds and drives the main menu screen. A static loader fills the joypad and keyboard icon
 * textures. The constructor registers the screen with the GUI and lays out the menu, the
 * control-hint strip, a change-page hint and a gamertag line inside the title-safe area. Callers
 * then show or hide menu items and hint panels through the Update and Set methods as game state
 * changes. Menu selections arrive as GUI events whose data is the item id, and that id maps back
 * onto the MenuOption values used when the items were added. LoadContent has to run before any
 * instance is constructed, because layout reads the first texture of each icon array.
 */
#region Using Statements

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Calranix.GUI;

#endregion

namespace Rasternauts
{
    public class MainMenuScreen : Screen
    {
        /// <summary>
        /// Each value is cast to an int and stored as a menu item's id. The order here therefore
        /// fixes the ids that EventHandler casts back, and both sides stay in step only while they
        /// use this enum.
        /// </summary>
        public enum MenuOption
        {
            Continue,
            New,
            LevelSelect,
            Options,
            PurchaseFullGame,
            Profiles,
            Credits,
            Exit
        }

        /// <summary>
        /// Format string that SetGamertag fills with the signed-in tag.
        /// </summary>
        private const string GamertagIntro      = "Signed in as {0}";
        private const string GamertagNotSignedIn = "Not Signed In";


        public Menu Menu;

        private Panel           _ControlsPanel;
        private Panel           _MoveCursorControl;
        private Panel           _AdjustControl;
        private Panel           _SelectItemControl;
        private Panel           _BackOutControl;
        private Panel           _ChangePageControl;
        private Panel           _GamertagPanel;
        private Label           _Gamertag;
        private Image           _MoveIcon;
        private Image           _AdjustIcon;
        private Image           _SelectIcon;
        private Image           _BackIcon;
        /// <summary>
        /// Index into the static icon arrays for the set now shown, 0 for joypad and 1 for
        /// keyboard. It starts at 0 because Initialise assigns the index-0 textures.
        /// </summary>
        private int             _IconType = 0;

        /// <summary>
        /// Shared by all instances. Each array is null until LoadContent fills it with two
        /// textures, joypad at index 0 and keyboard at index 1.
        /// </summary>
        private static Texture2D[]                      _MoveIcons;
        private static Texture2D[]                      _AdjustIcons;
        private static Texture2D[]                      _SelectIcons;
        private static Texture2D[]                      _BackIcons;
                                                                        

        public MainMenuScreen( String name, CalranixGUI gui ) : base(name)
        {
            gui.AddScreen( name, this );
            Initialise( gui );
        }


        private void Initialise( CalranixGUI gui )
        {
            // The menu page spans the full title-safe width and is 350 high. Its top is placed at
            // Bottom - (350 + 75), which leaves its bottom edge 75 pixels above the safe-area
            // bottom.
            Panel page = new Panel("MenuPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
            gui.AddPanel(page);
            
            base.AddPanel(page, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (page.Area.Height+75)); 
            // Title and ScreenNamePanel are fetched from the GUI by name, so they must already be
            // registered there before this screen is built.
            base.AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top); 
            base.AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom-60); 

            Menu = new Menu("Menu", 0, 0, 400, 350, 30, page);
            Menu.MenuFormat = GuiFormat.Centre;
            Menu.AddItem(new MenuItem("Continue Game", (Int32)MenuOption.Continue));
            Menu.AddItem(new MenuItem("New Game", (Int32)MenuOption.New));
            Menu.AddItem(new MenuItem("Level Select", (Int32)MenuOption.LevelSelect));
            Menu.AddItem(new MenuItem("Help and Options", (Int32)MenuOption.Options));
            Menu.AddItem(new MenuItem("Purchase Full Game", (Int32)MenuOption.PurchaseFullGame));
            Menu.AddItem(new MenuItem("Profiles", (Int32)MenuOption.Profiles));
            Menu.AddItem(new MenuItem("Credits", (Int32)MenuOption.Credits));
            Menu.AddItem(new MenuItem("Exit Game", (Int32)MenuOption.Exit));
            
            CursorDefault = Menu;


            // Hint strip along the bottom of the safe area. Move and Adjust sit at fixed x offsets
            // 0 and 225, while Select and Back are placed from the right edge. With a 1000-wide
            // strip, Select covers 645 to 779 and Back covers 896 to 1000. Every icon starts from
            // index 0, the joypad set, which matches the initial _IconType.
            _ControlsPanel = new Panel( "Controls", gui.TitleSafeArea.Width, 35, GuiSkinDisplay.None);
            _MoveCursorControl = new Panel( "Move Cursor", 200, 35, GuiSkinDisplay.None, _ControlsPanel);
            _MoveCursorControl.Position = new Point(0,0);
            _MoveIcon = new Image( "", _MoveIcons[0], 0, 0, _MoveCursorControl);
            Label _MoveLabel = new Label( "", "Move", "Help", 50, 0, 200, 35, GuiFormat.Left, _MoveCursorControl);
            _AdjustControl = new Panel( "Change Value", 200, 35, GuiSkinDisplay.None, _ControlsPanel);
            _AdjustControl.Position = new Point(225,0);
            _AdjustIcon = new Image( "", _AdjustIcons[0], 0, 0, _AdjustControl);
            Label _AdjustLabel = new Label( "", "Adjust", "Help", 50, 0, 200, 35, GuiFormat.Left, _AdjustControl);
            _SelectItemControl = new Panel( "Select Item", 134, 35, GuiSkinDisplay.None, _ControlsPanel);
            _SelectItemControl.Position = new Point(_ControlsPanel.Area.Width-355,0);
            _SelectIcon = new Image( "", _SelectIcons[0], 0, 0, _SelectItemControl);
            Label _SelectLabel = new Label( "", "Select", "Help", 0, 0, 134, 35, GuiFormat.Centre, _SelectItemControl);
            _BackOutControl = new Panel( "Back Out", 104, 35, GuiSkinDisplay.None, _ControlsPanel);
            _BackOutControl.Position = new Point(_ControlsPanel.Area.Width-104, 0);
            _BackIcon = new Image( "", _BackIcons[0], 0, 0, _BackOutControl);
            Label _BackLabel = new Label( "", "Back", "Help", 0, 0, 104, 35, GuiFormat.Centre, _BackOutControl);
            _BackOutControl.AllowMouse = true;
            gui.AddPanel(_ControlsPanel);
            base.AddPanel(_ControlsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - _ControlsPanel.Area.Height); 
    
            // The Change Page hint is registered with the GUI but not added to this screen. Its
            // image is not kept in a field, so SetControlIconType never swaps it and it keeps the
            // joypad adjust icon.
            _ChangePageControl = new Panel( "Change Page", 200, 35, GuiSkinDisplay.None);
            Image _ChangePageIcon = new Image( "", _AdjustIcons[0], 0, 0, _ChangePageControl);
            Label _ChangePageLabel = new Label( "", "Change Page", "Help", 50, 0, 200, 35, GuiFormat.Left, _ChangePageControl);
            gui.AddPanel(_ChangePageControl);

            // Gamertag strip, 25 high, placed at Bottom - 60 like the screen-name panel. It ends
            // 35 above the bottom, which is where the 35-high control strip begins. SetGamertag
            // replaces its text.
            _GamertagPanel = new Panel("Gamertag", gui.TitleSafeArea.Width, 25, GuiSkinDisplay.None);
            _Gamertag = new Label( "", "WINDOWS USER!", "Help", 0, 0, _GamertagPanel.Area.Width, _GamertagPanel.Area.Height, GuiFormat.Centre, _GamertagPanel);
            _Gamertag.ColorElement = ColorElement.Item;
            gui.AddPanel(_GamertagPanel);
            base.AddPanel(_GamertagPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60); 

        }


        /// <summary>
        /// Each HideItem flag is the negation of a show condition. Continue shows only while a game
        /// is in progress. Level Select shows when a game is in progress, when any story is
        /// complete, or when debug or cheat mode is on.
        /// </summary>
        public void UpdateMenu( GamePath path, bool debugMode, bool cheatMode)
        {
            Menu.HideItem( (int)MenuOption.Continue, !(path.InProgress));
            Menu.HideItem( (int)MenuOption.LevelSelect, !((path.InProgress) || (path.AnyStoryComplete) || debugMode || cheatMode));
        }

        public void UpdatePurchase(bool canPurchase)
        {
            Menu.HideItem((int)MenuOption.PurchaseFullGame, !canPurchase);
        }

        public void SetControls( bool moveCursor, bool adjustValue, bool selectItem, bool backScreen)
        {
            _MoveCursorControl.Hidden   = !moveCursor;
            _AdjustControl.Hidden       = !adjustValue;
            _SelectItemControl.Hidden   = !selectItem;
            _BackOutControl.Hidden      = !backScreen;
        }
        public void SetGamertag( bool signedIn, string tag)
        {
            if (signedIn)
            {
                _Gamertag.Text = String.Format(GamertagIntro, tag);
            }
            else
            {
                _Gamertag.Text = GamertagNotSignedIn;
            }
        }

        /// <summary>
        /// Swaps the four hint icons only when the requested kind differs from _IconType. Calling
        /// it repeatedly with the same input therefore makes no texture assignments.
        /// </summary>
        public void SetControlIconType(bool joypad)
        {
            int iconNr = (joypad) ? 0 : 1;
            if (iconNr != _IconType)
            {
                _MoveIcon.Texture   = _MoveIcons[iconNr];
                _AdjustIcon.Texture = _AdjustIcons[iconNr];
                _SelectIcon.Texture = _SelectIcons[iconNr];
                _BackIcon.Texture   = _BackIcons[iconNr];
                _IconType = iconNr;
            }
        }

      
        /// <summary>
        /// Menu selections dispatch on the item id. Back from any source other than the menu
        /// returns to the title. The base handler always runs afterwards.
        /// </summary>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            // The game argument is cast without a check, so any object other than a Rasternauts
            // instance throws InvalidCastException.
            Rasternauts GameObject = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                case "Menu":
                    switch (guiEvent.EventType)
                    {
                        case EventType.Select:
                        case EventType.MouseSelect:
                            // The event data is the item id given in Initialise, cast back to
                            // MenuOption. An id with no matching case does nothing here.
                            switch ((MenuOption)guiEvent.Data)
                            {
                                case MenuOption.Continue:
                                    GameObject.FrontEnd.StartGame( StartGame.GameStartMode.Continue);
                                    break;
                                case MenuOption.New:
                                    GameObject.FrontEnd.StartGame( StartGame.GameStartMode.New);
                                    break;
                                case MenuOption.LevelSelect:
                                    GameObject.FrontEnd.StartGame( StartGame.GameStartMode.LevelSelect);
                                    break;
                                case MenuOption.Options:
                                    GameObject.SetGameState(GameState.Options);
                                    break;
                                case MenuOption.PurchaseFullGame:
                                    GameObject.XboxManagement.PurchaseFullGame();
                                    break;
                                case MenuOption.Profiles:
                                    // Clears the profile screen's exit-game option before
                                    // switching the game state to it.
                                    GameObject.Gui.ProfileSelect.SetExitGameOption(false);
                                    GameObject.SetGameState(GameState.ProfileSelect);
                                    break;
                                case MenuOption.Credits:
                                    GameObject.Gui.SetScreen(GameObject.Gui.Credits);
                                    break;
                                case MenuOption.Exit:
                                    GameObject.Gui.SetScreen(GameObject.Gui.ExitGame);
                                    break;
                            }
                            break;
                    }
                    break;
                
                // Menu events of any other type skip the dispatch above. From any other source,
                // only a BackScreen event triggers a return to the title.
                default:
                    if (guiEvent.EventType == EventType.BackScreen)
                    {
                        GameObject.ReturnToTitle();
                    }
                    break;
            }
            

            base.EventHandler(guiEvent, game);

        }

        /// <summary>
        /// Must be called before the first MainMenuScreen is constructed. It loads two textures per
        /// hint, joypad at index 0 and keyboard at index 1, from the Controls folder under path.
        /// Because the strings are joined directly, path needs its own trailing separator.
        /// </summary>
        public static void LoadContent( Microsoft.Xna.Framework.Content.ContentManager content, string path )
        {
            _MoveIcons      = new Texture2D[2];
            _AdjustIcons    = new Texture2D[2];
            _SelectIcons    = new Texture2D[2];
            _BackIcons      = new Texture2D[2];

            _MoveIcons[0]   = content.Load<Texture2D>(path + "Controls/joypadMove");
            _AdjustIcons[0] = content.Load<Texture2D>(path + "Controls/joypadAdjust");
            _SelectIcons[0] = content.Load<Texture2D>(path + "Controls/joypadSelect");
            _BackIcons[0]   = content.Load<Texture2D>(path + "Controls/joypadBack");


            _MoveIcons[1]   = content.Load<Texture2D>(path + "Controls/keyboardMove");
            _AdjustIcons[1] = content.Load<Texture2D>(path + "Controls/keyboardAdjust");
            _SelectIcons[1] = content.Load<Texture2D>(path + "Controls/keyboardSelect");
            _BackIcons[1]   = content.Load<Texture2D>(path + "Controls/keyboardBack");
                
        }
        
    }
}
