using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// The screen that appears before the user logs in or when logged out
    /// </summary>
    public partial class TitleScreen : Screen
    {
        //Constants
        private const int LogoFadeTime = 1500;

        //GUI labels
        private Label _PressStart;

        //Fragments
        private Image _LargeLogo;
        private Image _SmallLogo;

        //Store for the logo textures
        private static Texture2D _LargeLogoTexture;
        private static Texture2D _SmallLogoTexture;

        /// <summary>
        /// Construct a new startup screen
        /// </summary>
        /// <param name="name">Screen identifier</param>
        /// <param name="gui">GUI</param>
        public TitleScreen(string name, CalranixGUI gui) :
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
        /// <param name="gui">GUI</param>
        private void Initialise(CalranixGUI gui)
        {
            //Registered panels (required due to dynamically-sized text widgets )
            Panel panelTitle = new Panel("Title", gui.TitleSafeArea.Width, _SmallLogoTexture.Height, GuiSkinDisplay.None);
            // Both logo textures are static and read here, so LoadContent must run before any
            // TitleScreen is built, or this throws on a null texture.
            Panel panelBigTitle = new Panel("Large Title", gui.TitleSafeArea.Width, _LargeLogoTexture.Height, GuiSkinDisplay.None);
            gui.AddPanel(panelTitle);
            // The origin is set to the texture centre below, so this places the large logo centred
            // in its panel.
            _LargeLogo = new Image("Logo", _LargeLogoTexture, panelBigTitle.Area.Width / 2, panelBigTitle.Area.Height / 2, panelBigTitle);
            _LargeLogo.SetOrigin(new Point(_LargeLogoTexture.Width / 2, _LargeLogoTexture.Height / 2));
            // With the origin at the texture's right edge, the small logo sits flush with the
            // panel's right side, vertically centred.
            _SmallLogo = new Image("Logo", _SmallLogoTexture, panelTitle.Area.Width, panelTitle.Area.Height / 2, panelTitle);
            _SmallLogo.SetOrigin(new Point(_SmallLogoTexture.Width, _SmallLogoTexture.Height / 2));

            //Registered panels (required due to dynamically-sized text widgets )
            Panel panelStart = new Panel("Start", gui.TitleSafeArea.Width, 400, GuiSkinDisplay.None);
            gui.AddPanel(panelStart);
            // The panel is 400 high and placed 400 above the safe-area bottom, so its bottom edge
            // lines up with the safe area's bottom.
            AddPanel(panelStart, gui.TitleSafeArea.Left, gui.TitleSafeArea.Bottom - 400);
            // The large-title panel sits 20 below the top of the title-safe area.
            AddPanel(panelBigTitle, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top + 20);

            //Press any key text
            _PressStart = new Label("Start", "Press Any Key", 0, 200,
                                        panelStart.Area.Width, 100, panelStart);
        }

        /// <summary>
        /// Load the textures required
        /// </summary>
        /// <param name="content">Content loader</param>
        public static void LoadContent(ContentManager content, string path)
        {
            _LargeLogoTexture = content.Load<Texture2D>(path + "Large Logo");
            _SmallLogoTexture = content.Load<Texture2D>(path + "Small Logo");
        }

        /// <summary>
        /// Toggle logo colour to indicate that cheat mode is on
        /// </summary>
        /// <param name="cheatMode">Cheat mode on/off</param>
        public void SetCheatMode(bool cheatMode)
        {
            if (cheatMode)
            {
                // This red tint marks cheat mode. Any other value resets the tint to white, so
                // calling with false undoes it.
                _SmallLogo.Color = new Color(178, 68, 68);
            }
            else
            {
                _SmallLogo.Color = Color.White;
            }
        }

        /// <summary>
        /// Show/hide the press start text
        /// </summary>
        /// <param name="hide">True for hide text else false</param>
        public void HidePressStart(bool hide)
        {
            _PressStart.Hidden = hide;
        }

        /// <summary>
        /// Show/hide the logo above the title
        /// </summary>
        /// <param name="hide">True for hide text else false</param>
        public void HideLogo(bool hide)
        {
            _LargeLogo.Hidden = hide;
        }

        /// <summary>
        /// Fade the large logo
        /// </summary>
        /// <param name="fadeIn">True for fade in, false for fade out</param>
        public void FadeLogo(bool fadeIn)
        {
            if (fadeIn)
            {
                // The fade-in and fade-out both use LogoFadeTime, so they always take the same
                // time.
                _LargeLogo.SetFade(GadgetFadeType.FadeIn, LogoFadeTime);
            }
            else
            {
                _LargeLogo.SetFade(GadgetFadeType.FadeOut, LogoFadeTime);
            }
        }
    }
}
