/*
 * Builds a character selection screen: a menu of character names in a borderless strip along the
 * bottom of the title-safe area, and an ID-card panel on its right that shows the highlighted
 * character's photo, name, job, bio, ID and weapon stats. All textures come from static arrays
 * filled by LoadContent, which must run before the constructor because Initialise reads element 0
 * of each array. RefreshCharacters rebuilds the menu from a list of character IDs, puts the cursor
 * on the player's current character or on the first item, and fills the card through
 * RefreshSelectedCharacter. EventHandler forwards menu select, highlight and back events to the
 * game's CharacterSelect object, then hands every event to the base screen.
 */
using System.Collections.Generic;
using Calranix.GUI;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts
{
    public class CharacterSelectScreen : Screen
    {
        const string MetricsFont = "Metrics";
        const string GfxPath = "Character Profile/";
        const string AnalogueMessage = "360 Aiming";

        public Menu DigitalCharacterSelectMenu;
        
        /// <summary>
        /// Help labels that both show AnalogueMessage; RefreshCharacters shows none, one or both of
        /// them depending on how many listed characters have an ID at or after Characters.Arnor.
        /// </summary>
        Label Analogue1;
        Label Analogue2;

        Panel _DetailsPanel;
        Image _Photo;
        Label _FullName;
        Label _Occupation;
        Label _Bio;
        
        Image _WeaponImage;
        
        Label _ID;
        Image _WeaponPower;
        Image _WeaponRate;
        Image _WeaponAiming;
        
        /// <summary>
        /// Filled by LoadContent and indexed by GameCharacter.TextureID, so the order of loads
        /// there fixes each character's index.
        /// </summary>
        public static Texture2D[] _CharacterPhotos; 
        /// <summary>
        /// Indexed by GameCharacter.Weapon, WeaponPower, WeaponRate and AimMode in
        /// RefreshSelectedCharacter; the power and rate arrays hold three entries and the aim array
        /// two.
        /// </summary>
        static Texture2D[] _WeaponPhotos;
        static Texture2D[] _WeaponPowerIcons;
        static Texture2D[] _WeaponRateIcons;
        static Texture2D[] _WeaponAimIcons;
        
        #region Constructor
        /// <summary>
        /// Registers the screen with the GUI before building its controls.
        /// </summary>
        public CharacterSelectScreen(string name, CalranixGUI gui) : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }


        private void Initialise(CalranixGUI gui)
        {
            
            #region Main
            // 350 high and as wide as the title-safe area; its bottom edge sits 75 pixels above
            // the safe area's bottom.
            Panel panel = new Panel("CharacterSelectPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.None);
            gui.AddPanel(panel);
            AddPanel(panel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (panel.Area.Height + 75));

            
            // Shared panels looked up by name on the GUI; Gamertag and ScreenNamePanel are placed
            // at the same spot, 60 pixels above the safe bottom.
            AddPanel(gui.GetPanel("Title"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            AddPanel(gui.GetPanel("Gamertag"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            AddPanel(gui.GetPanel("ScreenNamePanel"), gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);
            
            // The menu fills the left 400 pixels of the strip, from its top-left corner.
            DigitalCharacterSelectMenu = new Menu("CharacterSelectMenu", 0, 0, 400, 350, 30, panel);
            DigitalCharacterSelectMenu.MenuFormat = GuiFormat.Centre;
            // Right-aligned inside the menu's 400-pixel width, with Analogue1 below Analogue2, so
            // the lower label appears first when only one analogue character is listed.
            Analogue1 = new Label("", AnalogueMessage, "Help", 0, 320, 400, 30, GuiFormat.Right, panel);
            Analogue2 = new Label("", AnalogueMessage, "Help", 0, 290, 400, 30, GuiFormat.Right, panel);
            Analogue1.ColorElement = ColorElement.Item;
            Analogue2.ColorElement = ColorElement.Item;
            #endregion
            
            #region Controls Help Panel
            Panel controls = gui.GetPanel("Controls");
            // Sits flush with the bottom of the title-safe area.
            AddPanel(controls, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controls.Area.Height);
            #endregion

            
            #region Details Panel
            // Anchored to the strip's right edge: with a 1152-wide strip it starts at x = 1152 -
            // 555 = 597.
            _DetailsPanel = new Panel("Character Details", panel.Area.Width - 555, 0, 555, 350, GuiSkinDisplay.Both, panel);
            _DetailsPanel.SetColorScheme("ID Card", true);

            // Element 0 of each texture array is only a placeholder until RefreshSelectedCharacter
            // runs.
            _Photo = new Image("", _CharacterPhotos[0], 15, 25, _DetailsPanel);
            
            // Starts right of the photo at x 158; the width of Width - 173 leaves a 15-pixel right
            // margin (158 + 382 = 540 = 555 - 15).
            _FullName = new Label("", "", "Badge", 158, 15, _DetailsPanel.Area.Width - 173, 30, GuiFormat.Left, _DetailsPanel);
            _Occupation = new Label("", "", "SPEECH", 158, 45, _DetailsPanel.Area.Width - 173, 15, GuiFormat.Left, _DetailsPanel);
            _Occupation.ColorElement = ColorElement.Item;
            
            // Spans the card with 15 pixels each side, under the photo and the weapon row.
            _Bio = new Label("", "", "SPEECH", 15, 178, _DetailsPanel.Area.Width - 30, 150, GuiFormat.Multiline, _DetailsPanel);
            _Bio.ColorElement = ColorElement.Selected;
            
            // Weapon picture at x 411 (555 - 144), with the aim, rate and power icons to its left
            // at x 160, 233 and 307.
            _WeaponImage = new Image("", _WeaponPhotos[0], _DetailsPanel.Area.Width - 144, 67, _DetailsPanel);
            _WeaponPower = new Image("", _WeaponPowerIcons[0], 307, 72, _DetailsPanel);
            _WeaponRate = new Image("", _WeaponRateIcons[0], 233, 72, _DetailsPanel);
            _WeaponAiming = new Image("", _WeaponAimIcons[0], 160, 72, _DetailsPanel);

            // Captions sit under each weapon column at y 155; each is built with _DetailsPanel as
            // its parent and then only recoloured, so one local is reused for all four.
            Label weaponSpecTitle = new Label("", "Aim Mode", "Badge Small", 160, 155, 72, 10, GuiFormat.Left, _DetailsPanel);
            weaponSpecTitle.ColorElement = ColorElement.Item;
            weaponSpecTitle = new Label("", "Fire Rate", "Badge Small", 233, 155, 96, 10, GuiFormat.Left, _DetailsPanel);
            weaponSpecTitle.ColorElement = ColorElement.Item;
            weaponSpecTitle = new Label("", "Power", "Badge Small", 307, 155, 96, 10, GuiFormat.Left, _DetailsPanel);
            weaponSpecTitle.ColorElement = ColorElement.Item;
            weaponSpecTitle = new Label("", "Weapon", "Badge Small", _DetailsPanel.Area.Width - 144, 155, 126, 10, GuiFormat.Left, _DetailsPanel);
            weaponSpecTitle.ColorElement = ColorElement.Item;

            // Centred along the bottom edge of the card.
            _ID = new Label("", "", "Badge Small", 15, 325, _DetailsPanel.Area.Width - 30, 10, GuiFormat.Centre, _DetailsPanel);
            _ID.ColorElement = ColorElement.Item;
            #endregion
        }
        #endregion
        
        #region Load Content
        /// <summary>
        /// Loads every texture this screen uses into the static arrays; path is the content prefix,
        /// with character art under GfxPath and weapon art under Hud/Weapon. Call once before
        /// constructing the screen.
        /// </summary>
        public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content, string path)
        {
            _CharacterPhotos = new[]
                {
                    content.Load<Texture2D>(path + GfxPath + "Rose"), 
                    content.Load<Texture2D>(path + GfxPath + "Joe"),
                    content.Load<Texture2D>(path + GfxPath + "Clyde"),
                    content.Load<Texture2D>(path + GfxPath + "Erica"), 
                    content.Load<Texture2D>(path + GfxPath + "Frank"),
                    content.Load<Texture2D>(path + GfxPath + "Arnor"), 
                    content.Load<Texture2D>(path + GfxPath + "Miko")
                };

            _WeaponPhotos = new[]
                {
                    content.Load<Texture2D>(path + "Hud/Weapon/Pistol"), 
                    content.Load<Texture2D>(path + "Hud/Weapon/Machine Gun"),
                    content.Load<Texture2D>(path + "Hud/Weapon/Shotgun"),
                    content.Load<Texture2D>(path + "Hud/Weapon/Plasma"),
                    content.Load<Texture2D>(path + "Hud/Weapon/Multigun"),
                    content.Load<Texture2D>(path + "Hud/Weapon/Arnor"), 
                    content.Load<Texture2D>(path + "Hud/Weapon/Miko")
                };

            // Index 0 is low, 1 medium and 2 high; the rate array below follows the same order.
            _WeaponPowerIcons = new[]
                {
                    content.Load<Texture2D>(path + GfxPath + "Low Power"), 
                    content.Load<Texture2D>(path + GfxPath + "Medium Power"),
                    content.Load<Texture2D>(path + GfxPath + "High Power"),
                };

            _WeaponRateIcons = new[]
                {
                    content.Load<Texture2D>(path + GfxPath + "Low Rate"), 
                    content.Load<Texture2D>(path + GfxPath + "Medium Rate"),
                    content.Load<Texture2D>(path + GfxPath + "High Rate"),
                };

            // Index 0 is eight-way aiming, 1 is 360 aiming.
            _WeaponAimIcons = new[]
                {
                    content.Load<Texture2D>(path + GfxPath + "8 Way Aiming"), 
                    content.Load<Texture2D>(path + GfxPath + "360 Aiming"),
                };

        }
        #endregion
        
        #region Refresh
        /// <summary>
        /// The list must not be empty, because when the player's character is missing the method
        /// falls back to characters[0]. Each menu item carries the character ID as its value
        /// alongside the name.
        /// </summary>
        public void RefreshCharacters(List<int> characters, GameCharacters charData, GuiCursor cursor, int playerCharacter)
        {
            DigitalCharacterSelectMenu.ClearItems();

            // Stays -1 if playerCharacter is not in the list.
            int selectedMenuItem = -1;
            int analogueCharacters = 0;

            for (int i = 0; i < characters.Count; i++)
            {
                int charID = characters[i];
                string charName = charData[charID].Name;

                MenuItem menuItem = new MenuItem(charName, characters[i]);
                DigitalCharacterSelectMenu.AddItem(menuItem);
                
                // Example: [Rose, Arnor, Miko] gives 2, so both help labels show; [Rose, Joe]
                // gives 0, so both are hidden.
                if (charID >= (int)Characters.Arnor)
                    analogueCharacters++;

                if (charID == playerCharacter)
                    selectedMenuItem = i;
            }

            Analogue1.Hidden = analogueCharacters == 0;
            Analogue2.Hidden = analogueCharacters <= 1;

            if (selectedMenuItem > -1)
            {
                cursor.SetGadget(DigitalCharacterSelectMenu, selectedMenuItem);
            }
            else
            {
                cursor.SetGadget(DigitalCharacterSelectMenu, 0);
                selectedMenuItem = 0;
            }

            // Looks the character up through charData.Characters, while the loop above uses the
            // charData indexer.
            RefreshSelectedCharacter(charData.Characters[characters[selectedMenuItem]]);
        }

        /// <summary>
        /// Copies the text fields and picks each texture by index; every index must be within its
        /// array as loaded by LoadContent.
        /// </summary>
        public void RefreshSelectedCharacter(GameCharacter charData)
        {
            _FullName.Text = charData.FullName;
            _Occupation.Text = charData.JobTitle;
            _Bio.Text = charData.Bio;
            _ID.Text = charData.ID;
            
            _Photo.Texture = _CharacterPhotos[charData.TextureID];
            _WeaponImage.Texture = _WeaponPhotos[charData.Weapon];
            _WeaponPower.Texture = _WeaponPowerIcons[charData.WeaponPower];
            _WeaponRate.Texture = _WeaponRateIcons[charData.WeaponRate];
            _WeaponAiming.Texture = _WeaponAimIcons[charData.AimMode];
        }
        #endregion
        
        /// <summary>
        /// game must be the Rasternauts instance, because the cast throws otherwise.
        /// </summary>
        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            Rasternauts gameObject = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                #region Select Character
                case "CharacterSelectMenu":
                    switch (guiEvent.EventType)
                    {
                        // MouseSelect falls through to Select, so mouse and pad both select.
                        case EventType.MouseSelect:

                        case EventType.Select:
                            // guiEvent.Data is handed straight to SelectCharacter.
                            gameObject.CharacterSelect.SelectCharacter(guiEvent.Data);
                            break;

                        // Cursor and mouse highlights both update the profile preview without
                        // choosing a character.
                        case EventType.CursorOver:

                        case EventType.MouseEnter:
                            gameObject.CharacterSelect.RefreshCharacterProfile(guiEvent.Data);
                            break;
                    }
                    break;
                #endregion

                // From any other source, only BackScreen is handled here.
                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.BackScreen:
                            gameObject.CharacterSelect.GoBack();
                            break;
                    }
                    break;
            }

            // Runs after the screen's own handling for every event, handled or not.
            base.EventHandler(guiEvent, game);
        }
    }
}
