using System;
using System.Collections.Generic;

using Calranix;
using Calranix.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Rasternauts.Engine;

namespace Rasternauts
{
    /// <summary>
    /// Level select screen: a menu on the left and a details panel on the right. The panel shows
    /// either a level's description or the player's best character, difficulty and time, never
    /// both.
    /// </summary>
    public class LevelSelectScreen : Screen
    {
        const string GfxPath = "Levels/";

        public Menu LevelSelectMenu;

        Panel _DetailsPanel;
        Label _LevelTitle;
        Label _LevelWorld;
        Label _LevelHub;
        Image _LevelImage;
        Label _Description;
        Label _LevelDifficulty;
        Label<int, float> _LevelTime;
        Label _LevelCharacter;
        Image _LevelCharacterPic;
        Image _LevelDifficultyPic;
        Image _LevelTimePic;

        static Texture2D _DefaultThumbnail;
        static Texture2D _TimeIcon;
        static Dictionary<string, Texture2D> _LevelThumbnails;

        public LevelSelectScreen(string name, CalranixGUI gui)
            : base(name)
        {
            gui.AddScreen(name, this);
            Initialise(gui);
        }

        private void Initialise(CalranixGUI gui)
        {
            // The panel is 350 high and sits 75 above the bottom of the title-safe area, which
            // leaves room for the gamertag and controls panels placed below it.
            var levelSelectPanel = new Panel("LevelSelectPanel", gui.TitleSafeArea.Width, 350, GuiSkinDisplay.Invisible, null);
            gui.AddPanel(levelSelectPanel);
            AddPanel(levelSelectPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - (levelSelectPanel.Area.Height + 75));

            var titlePanel = gui.GetPanel("Title");
            AddPanel(titlePanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);

            var gamertagPanel = gui.GetPanel("Gamertag");
            AddPanel(gamertagPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            var screenName = gui.GetPanel("ScreenNamePanel");
            AddPanel(screenName, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 60);

            LevelSelectMenu = new Menu("LevelSelectMenu", 0, 0, 400, 350, 30, levelSelectPanel);
            LevelSelectMenu.MenuFormat = GuiFormat.Middle;
            // The details panel is 555 wide and pinned to the right edge of the select panel.
            _DetailsPanel = new Panel("Level Details", levelSelectPanel.Area.Width - 555, 0, 555, 350, GuiSkinDisplay.NoHighlight, levelSelectPanel);
            _DetailsPanel.SetColorScheme("ID Card", true);

            // The picture and icon textures are placeholders at half-transparent grey.
            // UpdateScores replaces them, so CharacterSelectScreen and DifficultySelectScreen must
            // have loaded their textures before this screen is built.
            _LevelCharacterPic = new Image("", CharacterSelectScreen._CharacterPhotos[0], 15, 32, _DetailsPanel);
            _LevelCharacterPic.Color = new Color(128, 128, 128, 128);

            _LevelDifficultyPic = new Image("", DifficultySelectScreen._Icons[(int)DifficultyLevel.Easy], 15, 98, _DetailsPanel);
            _LevelDifficultyPic.Color = new Color(128, 128, 128, 128);
            
            // The time icon is static and is set in LoadContent, so LoadContent must run before
            // this constructor or the image gets a null texture.
            _LevelTimePic = new Image("", _TimeIcon, 468, 98, _DetailsPanel);
            _LevelTimePic.Color = new Color(128, 128, 128, 128);

            _LevelTitle = new Label("", "", "Badge", 15, 15, _DetailsPanel.Area.Width - 30, 30, GuiFormat.Top, _DetailsPanel);
            _LevelWorld = new Label("", "", "SPEECH", 15, 50, _DetailsPanel.Area.Width - 30, 20, GuiFormat.Top, _DetailsPanel);
            _LevelHub = new Label("", "", "SPEECH", 15, 70, _DetailsPanel.Area.Width - 30, 20, GuiFormat.Top, _DetailsPanel);
            // The thumbnail starts as the default until UpdatePanel chooses one.
            _LevelImage = new Image("", _DefaultThumbnail, 15, 200, _DetailsPanel);
            _LevelWorld.ColorElement = ColorElement.SubSubCaption;
            _LevelHub.ColorElement = ColorElement.SubSubCaption;

            // The description shares its top edge with the hub label and wraps into a 125-high
            // box. It is shown in place of the score row at 175.
            _Description = new Label("", "", "SPEECH", 15, 70, _DetailsPanel.Area.Width - 30, 125, GuiFormat.Wrap | GuiFormat.Top, _DetailsPanel);
            _Description.ColorElement = ColorElement.Small;

            _LevelCharacter = new Label("", "", "SPEECH", 15, 175, 200, 20, GuiFormat.Left, _DetailsPanel);
            _LevelDifficulty = new Label("", "", "SPEECH", 0, 175, _DetailsPanel.Area.Width, 20, GuiFormat.Centred, _DetailsPanel);
            // Shows minutes and seconds. For example, (1, 5.3f) displays as "1:05.3".
            _LevelTime = new Label<int, float>("", 0, 0, "{0}:{1:00.0}", "SPEECH", _DetailsPanel.Area.Width - 215, 175, 200, 20, GuiFormat.Right, _DetailsPanel);

            _LevelCharacter.ColorElement = ColorElement.Small;
            _LevelDifficulty.ColorElement = ColorElement.Small;
            _LevelTime.ColorElement = ColorElement.Small;

            var controlsPanel = gui.GetPanel("Controls");
            AddPanel(controlsPanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - controlsPanel.Area.Height);

            CursorDefault = LevelSelectMenu;
        }

        /// <summary>
        /// Loads the shared textures into static fields. Run it once before any LevelSelectScreen
        /// is created. A second call would throw on the duplicate Add keys.
        /// </summary>
        public static void LoadContent(ContentManager content, string path)
        {
            _TimeIcon = content.Load<Texture2D>(path + "Time");

            _DefaultThumbnail = content.Load<Texture2D>(path + GfxPath + "Default");
            // The keys are level thumbnail ids passed to UpdatePanel. The first digit groups them
            // as in the section comments below.
            _LevelThumbnails = new Dictionary<string, Texture2D>(45);

            _LevelThumbnails.Add("0001", content.Load<Texture2D>(path + GfxPath + "Intro"));
            _LevelThumbnails.Add("0002", content.Load<Texture2D>(path + GfxPath + "Armed and Ready"));

            _LevelThumbnails.Add("0003", content.Load<Texture2D>(path + GfxPath + "World 1"));
            _LevelThumbnails.Add("0004", content.Load<Texture2D>(path + GfxPath + "World 2"));
            _LevelThumbnails.Add("0005", content.Load<Texture2D>(path + GfxPath + "World 3"));

            _LevelThumbnails.Add("0006", content.Load<Texture2D>(path + GfxPath + "Attack"));
            _LevelThumbnails.Add("0007", content.Load<Texture2D>(path + GfxPath + "Astro"));
            _LevelThumbnails.Add("0008", content.Load<Texture2D>(path + GfxPath + "Ending"));

            // World 1
            _LevelThumbnails.Add("1001", content.Load<Texture2D>(path + GfxPath + "World 1/Enter"));
            _LevelThumbnails.Add("1002", content.Load<Texture2D>(path + GfxPath + "World 1/Hub"));
            _LevelThumbnails.Add("1003", content.Load<Texture2D>(path + GfxPath + "World 1/Boss"));
            _LevelThumbnails.Add("1101", content.Load<Texture2D>(path + GfxPath + "World 1/1-1"));
            _LevelThumbnails.Add("1102", content.Load<Texture2D>(path + GfxPath + "World 1/1-2"));
            _LevelThumbnails.Add("1103", content.Load<Texture2D>(path + GfxPath + "World 1/1-3"));
            _LevelThumbnails.Add("1104", content.Load<Texture2D>(path + GfxPath + "World 1/1-4"));
            _LevelThumbnails.Add("1105", content.Load<Texture2D>(path + GfxPath + "World 1/1-5"));
            _LevelThumbnails.Add("1106", content.Load<Texture2D>(path + GfxPath + "World 1/1-6"));
            _LevelThumbnails.Add("1107", content.Load<Texture2D>(path + GfxPath + "World 1/1-7"));
            _LevelThumbnails.Add("1108", content.Load<Texture2D>(path + GfxPath + "World 1/1-8"));
            _LevelThumbnails.Add("1109", content.Load<Texture2D>(path + GfxPath + "World 1/1-9"));
            _LevelThumbnails.Add("1110", content.Load<Texture2D>(path + GfxPath + "World 1/1-10"));

            // World 2
            _LevelThumbnails.Add("2000", content.Load<Texture2D>(path + GfxPath + "World 2/Base"));
            _LevelThumbnails.Add("2001", content.Load<Texture2D>(path + GfxPath + "World 2/Enter"));
            _LevelThumbnails.Add("2002", content.Load<Texture2D>(path + GfxPath + "World 2/Hub"));
            _LevelThumbnails.Add("2003", content.Load<Texture2D>(path + GfxPath + "World 2/Boss"));
            _LevelThumbnails.Add("2004", content.Load<Texture2D>(path + GfxPath + "World 2/Enter 2"));
            _LevelThumbnails.Add("2101", content.Load<Texture2D>(path + GfxPath + "World 2/2-1"));
            _LevelThumbnails.Add("2102", content.Load<Texture2D>(path + GfxPath + "World 2/2-2"));
            _LevelThumbnails.Add("2103", content.Load<Texture2D>(path + GfxPath + "World 2/2-3"));
            _LevelThumbnails.Add("2104", content.Load<Texture2D>(path + GfxPath + "World 2/2-4"));
            _LevelThumbnails.Add("2105", content.Load<Texture2D>(path + GfxPath + "World 2/2-5"));

            // World 3
            _LevelThumbnails.Add("3000", content.Load<Texture2D>(path + GfxPath + "World 3/Base"));
            _LevelThumbnails.Add("3001", content.Load<Texture2D>(path + GfxPath + "World 3/Outside"));
            _LevelThumbnails.Add("3002", content.Load<Texture2D>(path + GfxPath + "World 3/Hub"));
            _LevelThumbnails.Add("3003", content.Load<Texture2D>(path + GfxPath + "World 3/Boss"));
            _LevelThumbnails.Add("3101", content.Load<Texture2D>(path + GfxPath + "World 3/3-1"));
            _LevelThumbnails.Add("3102", content.Load<Texture2D>(path + GfxPath + "World 3/3-2"));
            _LevelThumbnails.Add("3103", content.Load<Texture2D>(path + GfxPath + "World 3/3-3"));
            _LevelThumbnails.Add("3104", content.Load<Texture2D>(path + GfxPath + "World 3/3-4"));
            _LevelThumbnails.Add("3105", content.Load<Texture2D>(path + GfxPath + "World 3/3-5"));

            _LevelThumbnails.Add("4001", content.Load<Texture2D>(path + GfxPath + "Attack/Attack"));
            _LevelThumbnails.Add("4002", content.Load<Texture2D>(path + GfxPath + "Attack/Roof"));
            _LevelThumbnails.Add("4003", content.Load<Texture2D>(path + GfxPath + "Attack/Return"));

            // Rasternauts Finale
            _LevelThumbnails.Add("5001", content.Load<Texture2D>(path + GfxPath + "Finale/F-1"));
            _LevelThumbnails.Add("5002", content.Load<Texture2D>(path + GfxPath + "Finale/F-2"));
            _LevelThumbnails.Add("5003", content.Load<Texture2D>(path + GfxPath + "Finale/F-3"));
            _LevelThumbnails.Add("5004", content.Load<Texture2D>(path + GfxPath + "Finale/F-4"));
            _LevelThumbnails.Add("5005", content.Load<Texture2D>(path + GfxPath + "Finale/Boss"));

            _LevelThumbnails.Add("10001", content.Load<Texture2D>(path + GfxPath + "Trial/Trial 1"));
            _LevelThumbnails.Add("10002", content.Load<Texture2D>(path + GfxPath + "Trial/Trial 2"));
            _LevelThumbnails.Add("10003", content.Load<Texture2D>(path + GfxPath + "Trial/Trial 3"));
            _LevelThumbnails.Add("20001", content.Load<Texture2D>(path + GfxPath + "Arnor/Arnor 1"));
            _LevelThumbnails.Add("20002", content.Load<Texture2D>(path + GfxPath + "Arnor/Arnor 2"));
            _LevelThumbnails.Add("20003", content.Load<Texture2D>(path + GfxPath + "Arnor/Arnor 3"));
            _LevelThumbnails.Add("20004", content.Load<Texture2D>(path + GfxPath + "Arnor/Arnor 4"));
        }

        /// <summary>
        /// Uses the default thumbnail when the id is unknown or the loaded image differs in height
        /// from the default, which keeps the panel layout fixed.
        /// </summary>
        public void UpdatePanel(string levelName, string thumbnailId)
        {
            Texture2D thumb;
            if (!_LevelThumbnails.TryGetValue(thumbnailId, out thumb) ||
                thumb.Height != _DefaultThumbnail.Height)
            {
                thumb = _DefaultThumbnail;
            }
            
            _LevelImage.Texture = thumb;

            _LevelTitle.Text = levelName;
        }

        /// <summary>
        /// Shows the best-run row and hides the description. character and difficulty index
        /// straight into the photo and icon arrays, so they must be in range.
        /// </summary>
        public void UpdateScores(int character, string characterName, DifficultyLevel difficulty,
            TimeSpan time)
        {
            _LevelCharacter.Text = characterName;
            _LevelCharacterPic.Texture = CharacterSelectScreen._CharacterPhotos[character];
            _LevelDifficulty.Text = RoseDifficulty.GetDifficultyName(difficulty);
            _LevelDifficultyPic.Texture = DifficultySelectScreen._Icons[(int)difficulty];
            // Seconds are truncated to tenths. For example, 83.47 seconds gives 1 minute and 23 +
            // 4/10 = 23.4.
            _LevelTime.SetValues((int)time.TotalMinutes, time.Seconds + (time.Milliseconds / 100) / 10.0f);

            _LevelCharacter.Hidden = false;
            _LevelDifficulty.Hidden = false;
            _LevelTime.Hidden = false;
            _LevelCharacterPic.Hidden = false;
            _LevelDifficultyPic.Hidden = false;
            _LevelTimePic.Hidden = false;

            _Description.Hidden = true;
        }

        /// <summary>
        /// The reverse of UpdateScores: shows the description and hides every score element.
        /// </summary>
        public void UpdateDescription(string description)
        {
            _Description.Text = description;

            _Description.Hidden = false;

            _LevelCharacter.Hidden = true;
            _LevelDifficulty.Hidden = true;
            _LevelTime.Hidden = true;
            _LevelCharacterPic.Hidden = true;
            _LevelDifficultyPic.Hidden = true;
            _LevelTimePic.Hidden = true;
        }

        public void UpdateBreadcrumbs(string world, string hub)
        {
            _LevelWorld.Text = world;
            _LevelHub.Text = hub;
        }

        public override void EventHandler(GuiEvent guiEvent, object game)
        {
            var rasternauts = (Rasternauts)game;

            switch (guiEvent.SourceName)
            {
                case "LevelSelectMenu":
                    switch (guiEvent.EventType)
                    {
                        // Life and MenuSelect both choose the item. guiEvent.Data carries the item
                        // index.
                        case EventType.Life:
                        case EventType.MenuSelect:
                            rasternauts.LevelSelect.SelectItem((int)guiEvent.Data);
                            break;

                        // Highlight or index changes only refresh the details panel and do not
                        // select.
                        case EventType.MenuHighlight:
                        case EventType.MenuIndex:
                            rasternauts.LevelSelect.UpdateLevelDetailsPanel((int)guiEvent.Data);
                            break;
                    }
                    break;

                default:
                    switch (guiEvent.EventType)
                    {
                        case EventType.Back:
                            rasternauts.LevelSelect.GoBack();
                            break;
                    }
                    break;
            }
            
            // The base handler still runs after the screen-specific handling.
            base.EventHandler(guiEvent, game);
        }
    }
}
