/*
 * Builds and drives the in-game heads-up display: a top strip with token, timer, target and weapon
 * readouts, a full-screen crosshair, bottom-right door and skip-scene prompts, a fading level
 * title, a speech bubble layer and two hidden debug panels of engine and pool counts. The static
 * LoadContent must run before any HudScreen is constructed, because the constructor builds images
 * from the static textures it fills. Game code then pushes values through SetHudDetails,
 * SetMetrics and the crosshair setters. The show and hide methods record visibility flags that
 * SetHudDetails and DisplayAllItems read back. The nested Crosshair panel keeps the aim point in
 * its own coordinates and draws either that point or a reticle derived from the shoulder-to-aim
 * angle.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calranix.GUI;
using AllaLin;
using Calranix.Speech;
using Calranix.Strings;

using Rasternauts.Engine;

namespace Rasternauts
{
    /// <summary>
    /// Top-level panels are both registered with the GUI and placed on this screen. Child gadgets
    /// are only given their parent panel as the last constructor argument and are not added any
    /// other way.
    /// </summary>
    public class HudScreen : Screen
    {
        #region Constants

        /// <summary>
        /// Used both as the font name of every debug label and as the name of the engine metrics
        /// panel.
        /// </summary>
        private const string MetricsFont = "Metrics";
        /// <summary>
        /// Sub-folder appended to the path handed to LoadContent; weapon images sit under it and
        /// WeaponPath together, e.g. path + "Hud/Weapon/Pistol".
        /// </summary>
        private const string GfxPath = "Hud/";
        private const string WeaponPath = "Weapon/";
        /// <summary>
        /// Duration passed to every SetFade call in this screen: the HUD, the crosshair, both
        /// prompts and the level title.
        /// </summary>
        private const int FadeTime = 500;
        /// <summary>
        /// Offset given to the speech bubble display.
        /// </summary>
        private const int SpeechOffsetX = 24;
        private const int SpeechOffsetY = 0;
        /// <summary>
        /// Serves three roles: the multiplier AdjustPosition applies to its arguments, the height
        /// of each debug label row, and the length of the digits table.
        /// </summary>
        private const int AdjustmentScaleFactor = 10;
        /// <summary>
        /// Fixed height of the top HUD strip; AdjustPosition keeps it while changing the width.
        /// </summary>
        private const int HudPanelHeight = 130;

        #endregion

        #region Variables

        #region Content

        /// <summary>
        /// Textures are static, shared by all instances and filled only by LoadContent. A HudScreen
        /// built before that call meets a null _WeaponTextures array in Initialise and throws.
        /// </summary>
        private static Texture2D _TokenTexture;
        private static Texture2D _TargetTexture;

        /// <summary>
        /// Seven weapon images; the load order in LoadContent defines the weapon numbers
        /// SetWeaponDetails accepts, 0 to 6.
        /// </summary>
        private static Texture2D[] _WeaponTextures;
        /// <summary>
        /// Five power pip images, one per PowerImages slot.
        /// </summary>
        private static Texture2D[] _WeaponPowerTextures;
        /// <summary>
        /// Two power-up icons; SetHudDetails maps power-up 1 to slot 0 and 2 to slot 1.
        /// </summary>
        private static Texture2D[] _PowerUpTextures;

        /// <summary>
        /// Shared by the door and skip-scene prompts, shown in joypad mode.
        /// </summary>
        private static Texture2D _YIcon;
        /// <summary>
        /// Both handed to the Crosshair panel: the reticle, and the helper drawn at the true aim
        /// point in non-analogue mode.
        /// </summary>
        private static Texture2D _CrosshairTexture;
        private static Texture2D _DigitalHelperTexture;

        #endregion

        /// <summary>
        /// StringBuilder with an initial capacity of six, created at the end of Initialise.
        /// </summary>
        StringBuilder sbTest;

        #region Components

        #region HUD

        /// <summary>
        /// Title-safe width by HudPanelHeight; the token, weapon, time and target panels are its
        /// children, so hiding or fading it covers all four.
        /// </summary>
        private Panel HudPanel;
        /// <summary>
        /// Width taken at construction. AdjustPosition adds to this base value rather than to the
        /// current width, so two calls with the same width give the same size.
        /// </summary>
        private int _HudPanelWidth;

        private Panel             TokenPanel;
        private Image             TokenImage;
        /// <summary>
        /// Tokens, Time and Targets are StringBuilderLabels whose Text is cleared and refilled in
        /// place by SetHudDetails.
        /// </summary>
        private StringBuilderLabel Tokens;

        private Panel           WeaponPanel;
        private Image           GunImage;
        /// <summary>
        /// Five pips for weapon power; SetWeaponDetails hides those beyond the maximum and
        /// SetHudDetails greys those beyond the current power.
        /// </summary>
        private Image[]         PowerImages;
        private Image           PowerUp;

        private Panel            TimePanel;
        private StringBuilderLabel Time;

        private Panel             TargetPanel;
        private Image             TargetImage;
        private StringBuilderLabel Targets;
        
        private Panel LevelTitlePanel;
        private Label LevelTitle;

        #endregion

        private Crosshair             CrosshairDisplay;

        private Panel DoorIndicatorPanel;
        private Image DoorButton;
        private Label DoorKey;

        private Panel SkipSceneIndicatorPanel;
        private Image SkipButton;
        private Label SkipKey;

        /// <summary>
        /// Remembered visibility choices: _TimeHidden and _TargetsHidden from SetDisplayedHudItems,
        /// _PowerUpHidden from SetHudDetails, _HudHidden from FadeHud. DisplayAllItems(false)
        /// restores the panels from them, and SetHudDetails skips text updates while they are set.
        /// </summary>
        private bool _TimeHidden;
        private bool _TargetsHidden;
        private bool _PowerUpHidden;
        private bool _HudHidden;

        /// <summary>
        /// Holds the strings "0" to "9", one per index, filled at the end of Initialise.
        /// </summary>
        string[] digits;

        #region Debug Data
        
        /// <summary>
        /// Engine metrics panel, hidden at start and toggled by SetMetricsDisplay; SetMetrics
        /// writes its labels only while it is visible.
        /// </summary>
        private Panel Metrics;
        private Label<float, float> Camera;
        private Label<int> PhysicalItems;
        private Label<int> VisualItems;
        private Label<int> Sounds;
        private Label<int> FocusItems;
        private Label<float, float> CameraPosition;

        /// <summary>
        /// One row per object pool, each showing available, created and active counts; it sits
        /// directly under Metrics.
        /// </summary>
        private Panel  PoolMetrics;
        private Label ProjectilePool;
        private Label GeomPool;
        private Label AsteroidPool;
        private Label TankPool;
        private Label TokenPool;
        private Label ItemPool;
        private Label ActionPool;
        private Label VectornautPool;
        private Label EmitterPool;
        private Label SoundPool;
        private Label BoundaryPool;
        private Label LiquidPool;
        private Label ObjectCollisionPool;
        private Label TerrainPool;
        private Label GridCellPool;
        private Label RoseEventPool;
        private Label SpeechPool;

        /// <summary>
        /// Public so other code can reach the speech bubble layer directly; it is created over the
        /// full base resolution.
        /// </summary>
        public BubbleDisplay Speech;

        #endregion

        #endregion

        #endregion

        #region Setup Methods

        #region Constructor

        /// <summary>
        /// Registers the screen with the GUI under its name before any panel is built, and turns
        /// the mouse off for this screen.
        /// </summary>
        public HudScreen(string name, CalranixGUI gui, bool debugMode)
            : base( name )
        {
            gui.AddScreen( name, this );

            this.AllowMouse = false;
            
            Initialise( gui, debugMode );
        }

        /// <summary>
        /// Builds every gadget once. A panel created with a null parent is top-level: it goes to
        /// gui.AddPanel and is then placed on this screen with this.AddPanel at a title-safe
        /// position. Relies on LoadContent having filled the static textures.
        /// </summary>
        private void Initialise(CalranixGUI gui, bool debugMode)
        {
            #region HUD

            // The strip is as wide as the title-safe area and is placed at its top-left corner.
            _HudPanelWidth = gui.TitleSafeArea.Width;
            HudPanel = new Panel("Hud Panel", _HudPanelWidth, HudPanelHeight, GuiSkinDisplay.None, null);
            HudPanel.UseTitleSafeArea = false;
            gui.AddPanel( HudPanel );
            this.AddPanel( HudPanel, gui.TitleSafeArea.X, gui.TitleSafeArea.Y );

            #endregion

            #region Token Panel

            // Token readout in the strip's top-left 140x80. Its label starts as "X0" and
            // SetHudDetails rewrites it as "x" plus the count.
            TokenPanel = new Panel("Tokens", 0, 0, 140, 80, GuiSkinDisplay.None, HudPanel);
            TokenImage = new Image("TokenImage", _TokenTexture, 4, 4, TokenPanel);
            Tokens = new  StringBuilderLabel("Gems", "X0", 80, 64, 60, 20, GuiFormat.Right, TokenPanel);

            #endregion

            #region Weapon Panel

            // Right-aligned: x is the strip width minus the panel's 212 pixels, the same rule
            // AdjustPosition applies again after resizing.
            WeaponPanel = new Panel("Weapon", HudPanel.Area.Width - 212, 0, 212, 86, GuiSkinDisplay.None, HudPanel);

            // Shows weapon image 0 until SetWeaponDetails picks another.
            GunImage = new Image("Gun", _WeaponTextures[0], 80, 4, WeaponPanel);

            PowerImages = new Image[5];
            // Pips sit 25 pixels apart from x = 80 along y = 64, so pip 4 lands at x = 180; pip i
            // shows the texture loaded as "Power " + (i + 1).
            for (int loop = 0; loop <= 4; loop++)
            {
                PowerImages[loop] = new Image("Power " + loop, _WeaponPowerTextures[loop], 80 + ( 25 * loop ), 64, WeaponPanel);
            }

            // Starts with the first power-up icon; SetHudDetails swaps the texture or hides it.
            PowerUp = new Image("Power Up", _PowerUpTextures[0], 4, 7, WeaponPanel);

            #endregion

            #region Time Panel

            // Placed directly below the token panel by using its height (80) as y.
            TimePanel = new Panel("Time", 0, TokenPanel.Area.Height, 250, 50, GuiSkinDisplay.None, HudPanel);
            Time      = new StringBuilderLabel("Time", "", 4, 4, 100, 20, GuiFormat.Left, TimePanel);

            #endregion

            #region Target Panel

            // Centred: a 140-wide panel at half the strip width minus 70, so a 1200-pixel strip
            // puts it at x = 530.
            TargetPanel = new Panel("Targets", HudPanel.Area.Width / 2 - 70, 0, 140, 86, GuiSkinDisplay.None, HudPanel);
            TargetImage = new Image("TargetImage", _TargetTexture, 4, 2, TargetPanel);
            Targets     = new StringBuilderLabel("Targets", "x0", 72, 64, 74, 20, GuiFormat.Right, TargetPanel);

            #endregion

            #region Crosshair

            // Covers the whole base resolution, so any aim point on screen fits inside it. It has
            // no parent and is placed on the screen at 0,0.
            CrosshairDisplay = new Crosshair("Crosshair", (int)gui.BaseResolution.X, (int)gui.BaseResolution.Y,
                                             _CrosshairTexture, _DigitalHelperTexture, null);
            this.AddPanel(CrosshairDisplay, 0, 0 );

            #endregion

            #region Level Titles

            // The title label is as wide as the title-safe area and centred. The panel starts
            // hidden until SetLevelTitle fades it in.
            LevelTitlePanel = new Panel("Level Title", gui.TitleSafeArea.Width, 50, GuiSkinDisplay.None, null);
            LevelTitle      = new Label("Title", "", 0, 25, gui.TitleSafeArea.Width, 50, GuiFormat.Centre, LevelTitlePanel);
            LevelTitlePanel.Hidden = true;
            
            #endregion

            #region Door Indicators

            // Door prompt: the icon for joypads and a key label for keyboards share the left part,
            // with the fixed "Enter Door" text to the right. The key label starts hidden, as
            // SetJoypadControlIndicators also leaves it.
            DoorIndicatorPanel = new Panel("Door Indicator", 400, 35, GuiSkinDisplay.None, null);
            DoorButton         = new Image("", _YIcon, 100, 0, DoorIndicatorPanel);
            DoorKey            = new Label("", "Test:", "Help", 0, 0, 150, 35, GuiFormat.Centre, DoorIndicatorPanel);
            new Label("Door Indicate", "Enter Door", "Help", 155, 0, 245, 35, GuiFormat.Centre, DoorIndicatorPanel);

            DoorIndicatorPanel.Hidden = true;
            DoorKey.Hidden            = true;

            #endregion

            #region Skip Scene Indicator

            // Same layout as the door prompt, with "Skip Scene" as the fixed text.
            SkipSceneIndicatorPanel = new Panel("Skip Scene Indicator", 400, 35, GuiSkinDisplay.None, null);
            SkipButton              = new Image("", _YIcon, 100, 0, SkipSceneIndicatorPanel);
            SkipKey                 = new Label("", "Test:", "Help", 0, 0, 150, 35, GuiFormat.Centre, SkipSceneIndicatorPanel);
            new Label("Scene Indicate", "Skip Scene", "Help", 155, 0, 245, 35, GuiFormat.Centre, SkipSceneIndicatorPanel);

            SkipSceneIndicatorPanel.Hidden = true;
            SkipKey.Hidden                 = true;

            #endregion

            gui.AddPanel( LevelTitlePanel );
            gui.AddPanel( DoorIndicatorPanel );
            gui.AddPanel( SkipSceneIndicatorPanel );
            // The title sits 75 pixels above the bottom of the safe area. Both prompts go to the
            // bottom-right corner using the door panel's size; the two panels are both 400x35, so
            // they share the same spot.
            this.AddPanel( LevelTitlePanel, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 75 );
            this.AddPanel( DoorIndicatorPanel, gui.TitleSafeArea.Right - DoorIndicatorPanel.Area.Width, gui.TitleSafeArea.Bottom - DoorIndicatorPanel.Area.Height );
            this.AddPanel( SkipSceneIndicatorPanel, gui.TitleSafeArea.Right - DoorIndicatorPanel.Area.Width, gui.TitleSafeArea.Bottom - DoorIndicatorPanel.Area.Height );

            #region Metrics

            // Two columns: captions at x = 5 and values at x = 155, with rows 10 pixels apart to
            // match the label height. The camera format "{0:0.00}x{1:0.00}" shows 1280 and 720 as
            // "1280.00x720.00".
            Metrics = new Panel(MetricsFont, 250, 100, GuiSkinDisplay.None, null);
            new Label("", "Camera", MetricsFont, 5, 5, 100, AdjustmentScaleFactor, Metrics);
            new Label("", "Physical Items", MetricsFont, 5, 15, 100, AdjustmentScaleFactor, Metrics);
            new Label("", "Visual Items", MetricsFont, 5, 25, 100, AdjustmentScaleFactor, Metrics);
            new Label("", "Sounds", MetricsFont, 5, 35, 100, AdjustmentScaleFactor, Metrics);
            new Label("", "Focus", MetricsFont, 5, 45, 100, AdjustmentScaleFactor, Metrics);
            new Label("", "Camera Pos", MetricsFont, 5, 55, 100, AdjustmentScaleFactor, Metrics);
            Camera        = new Label<float, float>("Camera", 0f, 0f, "{0:0.00}x{1:0.00}", MetricsFont, 155, 5, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);
            PhysicalItems = new Label<int>("Physical", 0, null, MetricsFont, 155, 15, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);
            VisualItems   = new Label<int>("Visual", 0, null, MetricsFont, 155, 25, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);
            Sounds        = new Label<int>("Sounds", 0, null, MetricsFont, 155, 35, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);
            FocusItems    = new Label<int>("In Focus", 0, null, MetricsFont, 155, 45, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);
            CameraPosition = new Label<float, float>("Camera Position", 0f, 0f, "{0:0.00}x{1:0.00}", MetricsFont, 155, 55, 95, AdjustmentScaleFactor, GuiFormat.Left, Metrics);

            Metrics.Hidden = true;
            gui.AddPanel(Metrics);
            // Anchored to the top-right corner of the safe area.
            this.AddPanel(Metrics, gui.TitleSafeArea.Right - Metrics.Area.Width, gui.TitleSafeArea.Top);


            // Captions at x = 5 and count text at x = 105, one row per pool, 10 pixels apart from
            // y = 5 to y = 165.
            PoolMetrics = new Panel("Pool Metrics", 250, 90, GuiSkinDisplay.None, null);
            new Label("", "Projectiles", MetricsFont, 5, 5, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Geoms", MetricsFont, 5, 15, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Asteroids", MetricsFont, 5, 25, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Tanks", MetricsFont, 5, 35, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Tokens", MetricsFont, 5, 45, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Items", MetricsFont, 5, 55, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Actions", MetricsFont, 5, 65, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Vectornauts", MetricsFont, 5, 75, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Emitters", MetricsFont, 5, 85, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Sounds", MetricsFont, 5, 95, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Boundary Events", MetricsFont, 5, 105, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Liquid Collisions", MetricsFont, 5, 115, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Object Collisions", MetricsFont, 5, 125, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Terrain Collisions", MetricsFont, 5, 135, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Physical Cells", MetricsFont, 5, 145, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Engine Events", MetricsFont, 5, 155, 100, AdjustmentScaleFactor, PoolMetrics);
            new Label("", "Speeches", MetricsFont, 5, 165, 100, AdjustmentScaleFactor, PoolMetrics);
            ProjectilePool     = new Label("ProjectilePool", "0", MetricsFont, 105, 5, 145, AdjustmentScaleFactor, PoolMetrics);
            GeomPool           = new Label("GeomPool", "0", MetricsFont, 105, 15, 145, AdjustmentScaleFactor, PoolMetrics);
            AsteroidPool       = new Label("AsteroidPool", "0", MetricsFont, 105, 25, 145, AdjustmentScaleFactor, PoolMetrics);
            TankPool           = new Label("TankPool", "0", MetricsFont, 105, 35, 145, AdjustmentScaleFactor, PoolMetrics);
            TokenPool          = new Label("TokenPool", "0", MetricsFont, 105, 45, 145, AdjustmentScaleFactor, PoolMetrics);
            ItemPool           = new Label("ItemPool", "0", MetricsFont, 105, 55, 145, AdjustmentScaleFactor, PoolMetrics);
            ActionPool         = new Label("ActionPool", "0", MetricsFont, 105, 65, 145, AdjustmentScaleFactor, PoolMetrics);
            VectornautPool     = new Label("Vectornauts", "0", MetricsFont, 105, 75, 145, AdjustmentScaleFactor, PoolMetrics);
            EmitterPool        = new Label("EmitterPool", "0", MetricsFont, 105, 85, 145, AdjustmentScaleFactor, PoolMetrics);
            SoundPool          = new Label("SoundPool", "0", MetricsFont, 105, 95, 145, AdjustmentScaleFactor, PoolMetrics);
            BoundaryPool       = new Label("BoundaryPool", "0", MetricsFont, 105, 105, 145, AdjustmentScaleFactor, PoolMetrics);
            LiquidPool         = new Label("LiquidPool", "0", MetricsFont, 105, 115, 145, AdjustmentScaleFactor, PoolMetrics);
            ObjectCollisionPool= new Label("ObjectPool", "0", MetricsFont, 105, 125, 145, AdjustmentScaleFactor, PoolMetrics);
            TerrainPool        = new Label("CollisionPool", "0", MetricsFont, 105, 135, 145, AdjustmentScaleFactor, PoolMetrics);
            GridCellPool       = new Label("CellPool", "0", MetricsFont, 105, 145, 145, AdjustmentScaleFactor, PoolMetrics);
            RoseEventPool      = new Label("EventPool", "0", MetricsFont, 105, 155, 145, AdjustmentScaleFactor, PoolMetrics);
            SpeechPool         = new Label("SpeechPool", "0", MetricsFont, 105, 165, 145, AdjustmentScaleFactor, PoolMetrics);

            PoolMetrics.Hidden = true;
            gui.AddPanel(PoolMetrics);
            // Placed immediately below the engine metrics panel by adding its height (100) to the
            // safe-area top.
            this.AddPanel(PoolMetrics, gui.TitleSafeArea.Right - PoolMetrics.Area.Width, gui.TitleSafeArea.Top + Metrics.Area.Height);

            #endregion

            #region Speech

            // Speech bubbles get the base resolution and safe area, are drawn with PointWrap
            // sampling, and are shifted by SpeechOffsetX and SpeechOffsetY.
            Speech = new BubbleDisplay("Speech", gui.BaseResolution, gui.TitleSafeArea, null);
            Speech.SamplerState = SamplerState.PointWrap;
            Speech.Offset = new Vector2(SpeechOffsetX, SpeechOffsetY);
            Speech.UseTitleSafeArea = false;
            gui.AddPanel(Speech);
            this.AddPanel(Speech, 0, 0);

            #endregion

            sbTest = new StringBuilder(6);

            // Fills digits with the strings "0" through "9", one per index up to
            // AdjustmentScaleFactor.
            digits = new string[AdjustmentScaleFactor];
            for (int loop = 0; loop < AdjustmentScaleFactor; loop++)
            {
                digits[loop] = loop.ToString();
            }
        }

        /// <summary>
        /// Static, and must be called before any HudScreen is constructed. Each asset name is the
        /// caller's path plus a fixed folder. The array sizes here set the valid index ranges used
        /// later: 7 weapons, 5 power pips and 2 power-ups.
        /// </summary>
        public static void LoadContent( ContentManager content, string path )
        {
            #region Resources

            _TokenTexture  = content.Load<Texture2D>( path + GfxPath + "Token" );
            _TargetTexture = content.Load<Texture2D>( path + GfxPath + "Target" );

            #region Weapon Images

            _WeaponTextures = new Texture2D[ 7 ];
            _WeaponTextures[ 0 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Pistol" );
            _WeaponTextures[ 1 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Machine Gun" );
            _WeaponTextures[ 2 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Shotgun" );
            _WeaponTextures[ 3 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Plasma" );
            _WeaponTextures[ 4 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Multigun" );
            _WeaponTextures[ 5 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Arnor" );
            _WeaponTextures[ 6 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Miko" );

            _WeaponPowerTextures = new Texture2D[ 5 ];
            // Power textures are named "Power 1" to "Power 5", so slot i holds "Power " + (i + 1).
            for( int loop = 0; loop <= 4; loop++ )
            {
                _WeaponPowerTextures[ loop ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Power " + ( loop + 1 ) );
            }

            // Slot 0 is the speed icon and slot 1 the damage icon; SetHudDetails selects
            // weaponPowerUp - 1.
            _PowerUpTextures = new Texture2D[ 2 ];
            _PowerUpTextures[ 0 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Speed" );
            _PowerUpTextures[ 1 ] = content.Load<Texture2D>( path + GfxPath + WeaponPath + "Damage" );

            #endregion

            // These come from folders directly under path, not under the Hud folder.
            _YIcon           = content.Load<Texture2D>( path + "Controls/Y" );
            _CrosshairTexture = content.Load<Texture2D>( path + "Cursors/Crosshair" );
            _DigitalHelperTexture = content.Load<Texture2D>( path + "Cursors/DigitalHelper" );
            
            #endregion
        }

        #endregion

        #region HUD Control

        /// <summary>
        /// Nothing is updated while _HudHidden is set by FadeHud(false). Each text label is cleared
        /// with Length = 0 and rebuilt with Append and AppendNumber instead of being given a new
        /// string. Weapon visibility, pip colours and the power-up icon are then set from the
        /// arguments.
        /// </summary>
        public void SetHudDetails(int tokens, int weaponPower, int weaponPowerUp, TimeSpan time, int targets, bool hasWeapon)
        {
            if( !_HudHidden )
            {
                if( !Tokens.Hidden )
                {
                    // Token text is "x" followed by the count, replacing the initial "X0".
                    Tokens.Text.Length = 0;
                    Tokens.Text.Append("x");
                    Tokens.Text.AppendNumber(tokens, 1);
                }

                if( !_TimeHidden )
                {
                    // Written as whole minutes, ':', seconds, '.', tenths. For 83.45 seconds the
                    // values appended are 1, 23 and 450 / 100 = 4. TotalMinutes is cast to int, so
                    // past an hour the minutes keep counting instead of rolling over.
                    Time.Text.Length = 0;
                    Time.Text.AppendNumber((int)time.TotalMinutes, 1);
                    Time.Text.Append(":");
                    Time.Text.AppendNumber(time.Seconds, 2);
                    Time.Text.Append(".");
                    Time.Text.AppendNumber(time.Milliseconds / 100, 1);
                }

                if( !_TargetsHidden )
                {
                    Targets.Text.Length = 0;
                    Targets.Text.Append("x");
                    Targets.Text.AppendNumber(targets, 1);
                }
                
                if( hasWeapon )
                {
                    WeaponPanel.Hidden = false;
                    // Pips below weaponPower are white and the rest dark grey. weaponPower 3
                    // lights pips 0 to 2 and greys 3 and 4; 0 or less greys all five, and 5 or
                    // more lights all.
                    for( int loop = 0; loop <= 4; loop++ )
                    {
                        if( loop < weaponPower )
                        {
                            PowerImages[ loop ].Color = Color.White;
                        }
                        else
                        {
                            PowerImages[ loop ].Color = new Color( 64, 64, 64 );
                        }
                    }

                    // Only 1 and 2 pick an icon (slots 0 and 1); 0, negatives and values above the
                    // array length hide it. _PowerUpHidden is kept in step so
                    // DisplayAllItems(false) restores the same state.
                    if( weaponPowerUp > 0 && weaponPowerUp <= _PowerUpTextures.Length )
                    {
                        PowerUp.Hidden = _PowerUpHidden = false;
                        PowerUp.Texture = _PowerUpTextures[ weaponPowerUp - 1 ];
                    }
                    else
                    {
                        PowerUp.Hidden = _PowerUpHidden = true;
                    }
                }
                else
                {
                    // Without a weapon the whole weapon panel is hidden; the pips and the power-up
                    // keep their last settings.
                    WeaponPanel.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Chooses which optional readouts a level uses. Both the panel and its flag are set, so
        /// SetHudDetails stops refreshing a hidden readout and DisplayAllItems(false) returns to
        /// this choice.
        /// </summary>
        public void SetDisplayedHudItems(bool targets, bool scoring)
        {
            TargetPanel.Hidden = _TargetsHidden = !targets;
            TimePanel.Hidden = _TimeHidden = !scoring;
        }

        /// <summary>
        /// true forces the target, time, power-up and whole strip visible without touching the
        /// flags. false puts each back to its flag, so a true call followed by a false one returns
        /// every item to its recorded state.
        /// </summary>
        public void DisplayAllItems( bool display )
        {
            if( display )
            {
                TargetPanel.Hidden = false;
                TimePanel.Hidden   = false;
                PowerUp.Hidden     = false;
                HudPanel.Hidden    = false;
            }
            else
            {
                TargetPanel.Hidden = _TargetsHidden;
                TimePanel.Hidden   = _TimeHidden;
                PowerUp.Hidden     = _PowerUpHidden;
                HudPanel.Hidden    = _HudHidden;
            }
        }

        /// <summary>
        /// weapon indexes the seven loaded textures (0 to 6), and any other value throws. Pips at
        /// or above maxPower are hidden: 3 leaves pips 0 to 2, 5 or more shows all, 0 hides all.
        /// </summary>
        public void SetWeaponDetails(int weapon, int maxPower)
        {
            GunImage.Texture = _WeaponTextures[ weapon ];

            for( int loop = 0; loop <= 4; loop++ )
            {
                PowerImages[ loop ].Hidden = loop >= maxPower;
            }
        }

        /// <summary>
        /// Arguments are in units of AdjustmentScaleFactor (10) pixels, and the strip grows by
        /// width on each side. x = 2, y = 1, width = 3 become 20, 10 and 30, so the strip moves to
        /// (-10, 10) and becomes _HudPanelWidth + 60 wide.
        /// </summary>
        public void AdjustPosition( int x, int y, int width )
        {
            x *= AdjustmentScaleFactor;
            y *= AdjustmentScaleFactor;
            width *= AdjustmentScaleFactor;

            HudPanel.Position = new Point( x - width, y );
            HudPanel.SetDimensions( _HudPanelWidth + ( width * 2 ), HudPanelHeight );

            // These read HudPanel.Area.Width, so they follow the resize to re-centre the target
            // panel and right-align the weapon panel against the new width.
            TargetPanel.Position = new Point( HudPanel.Area.Width / 2 - (TargetPanel.Area.Width / 2), 0 );
            WeaponPanel.Position = new Point( HudPanel.Area.Width - WeaponPanel.Area.Width, 0 );
        }

        #endregion

        #region Crosshair

        /// <summary>
        /// Screen-space position is converted to the crosshair's own coordinates and clamped there.
        /// </summary>
        public void SetCrosshairPosition(Vector2 aimingShoulderPosition, Point position, bool analogue)
        {
            CrosshairDisplay.SetPosition(aimingShoulderPosition, position, analogue);
        }

        /// <summary>
        /// Returns the clamped aim point, not the digital reticle position, even in non-analogue
        /// mode.
        /// </summary>
        public Vector2 GetCrosshairPosition()
        {
            return CrosshairDisplay.GetPosition();
        }

        #endregion

        #region Indicators

        /// <summary>
        /// Joypad mode: both prompts show the icon and hide the key label.
        /// </summary>
        public void SetJoypadControlIndicators()
        {
            DoorButton.Hidden = false;
            SkipButton.Hidden = false;

            DoorKey.Hidden = true;
            SkipKey.Hidden = true;
        }

        /// <summary>
        /// Keyboard mode: both prompts hide the icon and show the key name followed by a colon, so
        /// "E" becomes "E:".
        /// </summary>
        public void SetKeyboardControlIndicators( string door, string skip )
        {
            DoorButton.Hidden = true;
            SkipButton.Hidden = true;

            DoorKey.Hidden = false;
            SkipKey.Hidden = false;

            DoorKey.Text = string.Format( "{0}:", door ); 
            SkipKey.Text = string.Format( "{0}:", skip );
        }

        #endregion

        #region Hide / Show Indicators

        /// <summary>
        /// instant switches the strip and the crosshair on or off at once; otherwise both get a
        /// fade lasting FadeTime. Either way _HudHidden is updated. That flag stops SetHudDetails
        /// from rewriting text while faded out, and it is what DisplayAllItems(false) restores.
        /// </summary>
        public void FadeHud( bool fadeIn, bool instant = false )
        {
            if( instant )
            {
                HudPanel.Hidden         = !fadeIn;
                CrosshairDisplay.Hidden = !fadeIn;
            }
            else
            {
                if( fadeIn )
                {
                    HudPanel.SetFade( GadgetFadeType.FadeIn, FadeTime, false );
                    CrosshairDisplay.SetFade( GadgetFadeType.FadeIn, FadeTime, false );
                }
                else
                {
                    HudPanel.SetFade( GadgetFadeType.FadeOut, FadeTime, false );
                    CrosshairDisplay.SetFade( GadgetFadeType.FadeOut, FadeTime, false );
                }
            }

            _HudHidden = !fadeIn;
        }

        /// <summary>
        /// Same instant-or-fade choice as FadeHud, but no flag is kept for the prompt.
        /// </summary>
        public void HideDoorIndicator( bool hidden, bool instant = false )
        {
            if( instant )
            {
                DoorIndicatorPanel.Hidden = hidden;
            }

            else
            {
                if( hidden )
                {
                    DoorIndicatorPanel.SetFade( GadgetFadeType.FadeOut, FadeTime, false );
                }
                else
                {
                    DoorIndicatorPanel.SetFade( GadgetFadeType.FadeIn, FadeTime, false );
                }
            }
        }

        /// <summary>
        /// Mirrors HideDoorIndicator for the skip-scene prompt.
        /// </summary>
        public void HideSkipSceneIndicator( bool hidden, bool instant = false )
        {
            if( instant )
            {
                SkipSceneIndicatorPanel.Hidden = hidden;
            }

            else
            {
                if( hidden )
                {
                    SkipSceneIndicatorPanel.SetFade( GadgetFadeType.FadeOut, FadeTime, false );
                }
                else
                {
                    SkipSceneIndicatorPanel.SetFade( GadgetFadeType.FadeIn, FadeTime, false );
                }
            }
        }

        /// <summary>
        /// Separate from Hidden: Render draws the reticle only when ShowCrosshair is true and the
        /// panel is not hidden, so this removes the reticle while FadeHud leaves the panel shown.
        /// </summary>
        public void SetCrosshair( bool visible )
        {
            CrosshairDisplay.ShowCrosshair = visible;
        }

        /// <summary>
        /// The text is replaced first, then the panel is set hidden and given a fade-in, the same
        /// two steps whether or not a title was already showing.
        /// </summary>
        public void SetLevelTitle(string title)
        {
            LevelTitle.Text = title;
            LevelTitlePanel.Hidden = true;
            LevelTitlePanel.SetFade(GadgetFadeType.FadeIn, FadeTime, false);
        }

        /// <summary>
        /// quick hides the title at once; otherwise it fades out over FadeTime.
        /// </summary>
        public void HideLevelTitle( bool quick )
        {
            if (quick)
            {
                LevelTitlePanel.Hidden = true;
            }
            else
            {
                LevelTitlePanel.SetFade(GadgetFadeType.FadeOut, FadeTime, false);
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Each block is skipped while its panel is hidden, which saves the 17 string.Format calls
        /// per refresh when the debug panels are off.
        /// </summary>
        public void SetMetrics(RoseEngineMetrics metrics, PoolMetrics objMetrics)
        {
            if (!Metrics.Hidden)
            {
                Camera.SetValues(metrics.CameraWidth, metrics.CameraHeight);
                PhysicalItems.SetValue(metrics.PhysicalItems);
                VisualItems.SetValue(metrics.VisualItems);
                Sounds.SetValue(metrics.Sounds);
                FocusItems.SetValue(metrics.FocusItems);
                CameraPosition.SetValues(metrics.CameraPosition.X, metrics.CameraPosition.Y);
            }

            if (!PoolMetrics.Hidden)
            {
                // Each pool row reads "available / created (active Active)"; 12, 20 and 8 give "12
                // / 20 (8 Active)".
                ProjectilePool.Text    = string.Format("{0} / {1} ({2} Active)", objMetrics.Projectiles.Available, objMetrics.Projectiles.Created, objMetrics.Projectiles.Active);
                GeomPool.Text          = string.Format("{0} / {1} ({2} Active)",objMetrics.Geoms.Available, objMetrics.Geoms.Created, objMetrics.Geoms.Active);
                AsteroidPool.Text      = string.Format("{0} / {1} ({2} Active)",objMetrics.Asteroids.Available, objMetrics.Asteroids.Created, objMetrics.Asteroids.Active);
                TankPool.Text          = string.Format("{0} / {1} ({2} Active)",objMetrics.Tanks.Available, objMetrics.Tanks.Created, objMetrics.Tanks.Active);
                TokenPool.Text         = string.Format("{0} / {1} ({2} Active)",objMetrics.Tokens.Available, objMetrics.Tokens.Created, objMetrics.Tokens.Active);
                ItemPool.Text          = string.Format("{0} / {1} ({2} Active)",objMetrics.Items.Available, objMetrics.Items.Created, objMetrics.Items.Active);
                ActionPool.Text        = string.Format("{0} / {1} ({2} Active)",objMetrics.Actions.Available, objMetrics.Actions.Created, objMetrics.Actions.Active);
                VectornautPool.Text    = string.Format("{0} / {1} ({2} Active)",objMetrics.Vectornauts.Available, objMetrics.Vectornauts.Created, objMetrics.Vectornauts.Active);
                EmitterPool.Text       = string.Format("{0} / {1} ({2} Active)",objMetrics.Emitters.Available, objMetrics.Emitters.Created, objMetrics.Emitters.Active);
                SoundPool.Text         = string.Format("{0} / {1} ({2} Active)",objMetrics.Sounds.Available, objMetrics.Sounds.Created, objMetrics.Sounds.Active);
                BoundaryPool.Text      = string.Format("{0} / {1} ({2} Active)",objMetrics.Boundaries.Available, objMetrics.Boundaries.Created, objMetrics.Boundaries.Active);
                LiquidPool.Text        = string.Format("{0} / {1} ({2} Active)",objMetrics.LiquidCollisions.Available, objMetrics.LiquidCollisions.Created, objMetrics.LiquidCollisions.Active);
                ObjectCollisionPool.Text=string.Format("{0} / {1} ({2} Active)",objMetrics.ObjectCollisions.Available, objMetrics.ObjectCollisions.Created, objMetrics.ObjectCollisions.Active);
                TerrainPool.Text       = string.Format("{0} / {1} ({2} Active)",objMetrics.TerrainCollisions.Available, objMetrics.TerrainCollisions.Created, objMetrics.TerrainCollisions.Active);
                GridCellPool.Text      = string.Format("{0} / {1} ({2} Active)",objMetrics.GridCells.Available, objMetrics.GridCells.Created, objMetrics.GridCells.Active);
                RoseEventPool.Text     = string.Format("{0} / {1} ({2} Active)",objMetrics.RoseEvents.Available, objMetrics.RoseEvents.Created, objMetrics.RoseEvents.Active);
                SpeechPool.Text        = string.Format("{0} / {1} ({2} Active)",objMetrics.Speeches.Available, objMetrics.Speeches.Created, objMetrics.Speeches.Active);
            }
        }

        /// <summary>
        /// Both debug panels share one switch.
        /// </summary>
        public void SetMetricsDisplay(bool display)
        {
            Metrics.Hidden = !display;
            PoolMetrics.Hidden = !display;
        }

        #endregion

        #region Crosshair Control

        /// <summary>
        /// Full-screen panel that draws the aim reticle itself in Render rather than through child
        /// gadgets. Positions are stored relative to its Area. The texture handles are half-sizes,
        /// so a point is drawn with the texture centred on it.
        /// </summary>
        private class Crosshair : Panel
        {
            /// <summary>
            /// Distance from the shoulder at which the digital reticle is placed.
            /// </summary>
            private const int DigitalReticleDistance = 250;   // in pixels

            /// <summary>
            /// Read by Render and set through SetCrosshair.
            /// </summary>
            public bool ShowCrosshair = true;

            /// <summary>
            /// _CrosshairPosition is the clamped aim point; _DigitalReticlePosition is recomputed
            /// only in non-analogue mode.
            /// </summary>
            private Point _CrosshairPosition;
            private Point _DigitalReticlePosition;

            private Texture2D _Crosshair;
            private Texture2D _DigitalHelper;

            private Point _Handle;
            private Point _DigitalHelperHandle;

            /// <summary>
            /// Set by each SetPosition; chooses which point Render draws the reticle at.
            /// </summary>
            private bool _Analogue;

            #region Constructor

            internal Crosshair(string name, int width, int height, Texture2D crosshairTexture, Texture2D digitalHelper, Gadget parent)
                : base(name, width, height, GuiSkinDisplay.None, parent)
            {
                // Area is set to start at 0,0 with the given size, so in SetPosition Right and
                // Bottom equal the width and height.
                this.Area = new Rectangle(0, 0, width, height);

                if (crosshairTexture != null)
                {
                    _Crosshair = crosshairTexture;
                    // The handle is the texture centre, so a 32x32 texture gives (16, 16), which
                    // is subtracted at draw time. A null texture leaves its field null and its
                    // handle at (0, 0).
                    _Handle = new Point(crosshairTexture.Width / 2, crosshairTexture.Height / 2);
                }

                if (digitalHelper != null)
                {
                    _DigitalHelper = digitalHelper;
                    _DigitalHelperHandle = new Point(digitalHelper.Width / 2, digitalHelper.Height / 2);
                }

                // The aim starts at the panel centre, e.g. (640, 360) for 1280x720.
                _CrosshairPosition = new Point(width / 2, height / 2);
            }

            #endregion

            #region Render

            /// <summary>
            /// Draws the base panel first, then the reticle on top at the screen offset x, y plus
            /// the Area origin. Colours are scaled by _FadeValue times parentFade, so fades set
            /// through SetFade also fade the reticle.
            /// </summary>
            public override void Render(CalranixGUI gui, int x, int y, float parentFade)
            {
                base.Render(gui, x, y, parentFade);

                if( ShowCrosshair && !this.Hidden )
                {
                    Vector2 position;

                    // Analogue aims draw the reticle at the aim point itself.
                    if( _Analogue )
                    {
                        position = new Vector2( _CrosshairPosition.X + x + _Area.X - _Handle.X,
                                                _CrosshairPosition.Y + y + _Area.Y - _Handle.Y );
                    }
                    else
                    {
                        // Digital aims draw the reticle at the computed reticle point, plus a
                        // translucent dark red helper with alpha 96 at the raw aim point.
                        position = new Vector2( _DigitalReticlePosition.X + x + _Area.X - _Handle.X,
                                                _DigitalReticlePosition.Y + y + _Area.Y - _Handle.Y );

                        Color helperColour = Color.Multiply(new Color(127, 0, 0, 96), _FadeValue * parentFade);

                        Vector2 helperPosition = new Vector2( _CrosshairPosition.X + x + _Area.X - _Handle.X,
                                                              _CrosshairPosition.Y + y + _Area.Y - _Handle.Y );

                        gui.SpriteBatch.Draw( _DigitalHelper, helperPosition, helperColour );
                    }

                    // The helper above is drawn before this BeginSprites call; the reticle is
                    // drawn after it, with AlphaBlend and PointClamp.
                    gui.BeginSprites( BlendState.AlphaBlend, SamplerState.PointClamp );

                    // Color.Multiply scales every channel, alpha included, so a combined fade of
                    // 0.5 halves the white.
                    Color colour = Color.Multiply( Color.White, _FadeValue * parentFade );

                    gui.SpriteBatch.Draw( _Crosshair, position, colour );
                }
            }

            #endregion

            /// <summary>
            /// Converts a screen point to panel-local by subtracting the Area origin, then clamps
            /// it. With a 1280x720 Area at 0,0, (1300, -5) becomes (1280, 0). The analogue flag is
            /// stored for Render.
            /// </summary>
            public void SetPosition(Vector2 aimingShoulderPosition, Point position, bool analogue)
            {
                position.X = position.X - this._Area.X;
                position.Y = position.Y - this._Area.Y;

                if (position.X < 0)
                    position.X = 0;
                else if (position.X > this._Area.Right)
                    position.X = this._Area.Right;

                if (position.Y < 0)
                    position.Y = 0;
                else if (position.Y > this._Area.Bottom)
                    position.Y = this._Area.Bottom;

                _CrosshairPosition = position;
                _Analogue = analogue;

                // The angle from aimingShoulderPosition to the clamped aim point goes through
                // Digital(8). The reticle lands at the shoulder plus the vector CreateMagnitude
                // builds from DigitalReticleDistance (250) and that angle, truncated to whole
                // pixels.
                if (!analogue)
                {                    
                    Vector2 target = new Vector2(position.X, position.Y);
                    Angle angle = aimingShoulderPosition.AngleAToB(target).Digital(8);
                    Vector2 digitalTarget = aimingShoulderPosition + VectorExtensions.CreateMagnitude(DigitalReticleDistance, angle);
                    _DigitalReticlePosition = new Point((int)digitalTarget.X, (int)digitalTarget.Y);
                }
            }

            /// <summary>
            /// Returns the stored aim point as a Vector2.
            /// </summary>
            public Vector2 GetPosition()
            {
                return new Vector2(_CrosshairPosition.X, _CrosshairPosition.Y);
            }
        }

        #endregion

        #endregion
    }
}
