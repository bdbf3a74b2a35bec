using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.GUI;

namespace Rasternauts
{
    /// <summary>
    /// The splash screen that appears when between game states
    /// </summary>
    public class SplashScreen : Screen
    {
        //Enums
        public enum FadeDirection
        {
            In,
            Out
        }

        //Constants
        private const int FadeInTime = 1000;
        private const int FadeOutTime = 1000;

        //Fragments
        private Image _Splash;
        private Panel _Loading;

        //Store for the logo texture
        private static Texture2D _SplashTexture;
        private static Texture2D _LoadingTexture;

        /// <summary>
        /// Is the logo still fading (true for still fading or fade pending)
        /// </summary>
        public bool IsLogoFading
        {
            // True while a fade is running or still pending.
            get { return _Splash.IsFading(); }
        }

        /// <summary>
        /// Is the loading fading (true for still fading or fade pending)
        /// </summary>
        public bool IsLoadingFading
        {
            get { return _Loading.IsFading(); }
        }

        /// <summary>
        /// Construct a new startup screen
        /// </summary>
        /// <param name="name">Screen identifier</param>
        /// <param name="gui">GUI</param>
        public SplashScreen(string name, CalranixGUI gui) :
            base(name)
        {
            //Register screen with GUI
            gui.AddScreen(name, this);

            //No mouse on splash screen
            AllowMouse = false;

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
            Panel panelSplash = new Panel("Splash", gui.TitleSafeArea.Width, gui.TitleSafeArea.Height);
            gui.AddPanel(panelSplash);
            AddPanel(panelSplash, gui.TitleSafeArea.Left, gui.TitleSafeArea.Top);
            // The texture is static and set by LoadContent, which must run before this screen is
            // built.
            _Splash = new Image("", _SplashTexture, panelSplash.Area.Width / 2, panelSplash.Area.Height / 2, panelSplash);
            _Splash.SetOrigin(new Point(_SplashTexture.Width / 2, _SplashTexture.Height / 2));
            // The splash is tinted cyan (0, 255, 255) instead of drawn in its own colours.
            _Splash.Color = new Color(0, 255, 255);
            // The splash and the loading panel start hidden, so they only appear through a fade or
            // CancelFade(false).
            _Splash.Hidden = true;
            // The 198 by 120 panel is offset by half its size (99, 60), which centres it in the
            // splash panel.
            _Loading = new Panel("Loading", panelSplash.Area.Width / 2 - 99, panelSplash.Area.Height / 2 - 60, 198, 120, panelSplash);
            // The label at y 90 with height 30 fills the bottom strip of the 120-high panel, below
            // the image at 0, 0.
            new Label("", "Loading...", 0, 90, _Loading.Area.Width, 30, _Loading);
            new Image("", _LoadingTexture, 0, 0, _Loading);
            _Loading.Hidden = true;
        }

        /// <summary>
        /// Load the textures required
        /// </summary>
        /// <param name="content">Content loader</param>
        public static void LoadContent(ContentManager content, string path)
        {
            _SplashTexture = content.Load<Texture2D>(path + "Mostly Fictional");
            _LoadingTexture = content.Load<Texture2D>(path + "Loading");
        }

        /// <summary>
        /// Fade the logo
        /// </summary>
        /// <param name="fadeIn">True for fade in, false for fade out</param>
        public void FadeLogo(bool fadeIn)
        {
            if (fadeIn)
            {
                _Splash.SetFade(GadgetFadeType.FadeIn, FadeInTime);
            }
            else
            {
                _Splash.SetFade(GadgetFadeType.FadeOut, FadeOutTime);
            }
        }

        /// <summary>
        /// Fade the loading
        /// </summary>
        /// <param name="fadeIn">True for fade in, false for fade out</param>
        public void FadeLoading(bool fadeIn)
        {
            if (fadeIn)
            {
                _Loading.SetFade(GadgetFadeType.FadeIn, FadeInTime);
            }
            else
            {
                _Loading.SetFade(GadgetFadeType.FadeOut, FadeOutTime);
            }
        }

        /// <summary>
        /// Cancel any fade in progress
        /// </summary>
        /// <param name="hidden">True to set gadgets hidden at end else false to leave visible</param>
        public void CancelFade(bool hidden)
        {
            // Fades are cancelled before Hidden is set, so the chosen visibility is what stays on
            // screen.
            _Splash.CancelFade();
            _Loading.CancelFade();
            _Splash.Hidden = hidden;
            _Loading.Hidden = hidden;
        }
    }
}
