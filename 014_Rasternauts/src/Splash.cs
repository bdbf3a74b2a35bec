/*
 * Plays the startup sequence as a state machine advanced once per Update. It waits, fades the logo
 * in, loads content, holds, fades the logo out, fades in the loading display, loads level data,
 * holds again, fades that out, and then switches to the front end. Fade states request the fade
 * every frame and move on once the screen reports the fade finished, while timed states count
 * FadeBufferTime down by the frame time. Each loading step takes a single frame.
 */
using Microsoft.Xna.Framework;

namespace Rasternauts
{
    public class Splash : GameStateComponent
    {
        private enum State
        {
            Start,
            FadeInLogo,
            LoadContent,
            HoldLogo,
            FadeOutLogo,
            FadeInLoading,
            LoadPath,
            HoldLoading,
            FadeOutLoading
        }

        /// <summary>
        /// In milliseconds. At 60 fps about 16 ms pass per frame, so each wait lasts about 63
        /// frames.
        /// </summary>
        private const int FadeBufferTime = 1000;
        private State _State;
        private int   _Timer;

        public Splash(Game game, int update)
            : base(game, update, false)
        {
            Enabled = false;
        }

        public override void Enter(int code)
        {
            base.Enter(code);
            Rasternauts.Gui.ClearHistory();
            Rasternauts.Gui.SetScreen(Rasternauts.Gui.SplashScreen);
            // Clears any fade left from earlier, so the sequence starts from a known display.
            Rasternauts.Gui.SplashScreen.CancelFade(true);

            _State = State.Start;
            _Timer = FadeBufferTime;
        }

        public override void Update(GameTime gameTime)
        {
            switch (_State)
            {
                case State.Start:
                    // Milliseconds is the millisecond part of the TimeSpan (0 to 999), not the
                    // total, so a frame longer than a second subtracts less than its full length.
                    _Timer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_Timer <= 0)
                    {
                        _State = State.FadeInLogo;
                    }
                    break;
                case State.FadeInLogo:
                    Rasternauts.Gui.SplashScreen.FadeLogo(true);
                    if (!Rasternauts.Gui.SplashScreen.IsLogoFading)
                    {
                        _State = State.LoadContent;
                    }
                    break;
                case State.LoadContent:
                    // LoadAllContent is set at LoadPath, so a later pass through the sequence
                    // skips enabling components and loading content again.
                    if (!Rasternauts.LoadAllContent)
                    {
                        Rasternauts.EnableComponents();
                        Rasternauts.LoadRemainingContent();
                    }
                    // The timer is rearmed here because the Start wait has already used it up.
                    _State = State.HoldLogo;      
                    _Timer = FadeBufferTime;
                    break;
                case State.HoldLogo:
                    _Timer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_Timer <= 0)
                    {
                        _State = State.FadeOutLogo;
                    }
                    break;
                case State.FadeOutLogo:
                    Rasternauts.Gui.SplashScreen.FadeLogo(false);
                    if (!Rasternauts.Gui.SplashScreen.IsLogoFading)
                    {
                        _State = State.FadeInLoading;
                    }
                    break;
                case State.FadeInLoading:
                    Rasternauts.Gui.SplashScreen.FadeLoading(true);
                    if (!Rasternauts.Gui.SplashScreen.IsLoadingFading)
                    {
                        _State = State.LoadPath;
                    }
                    break;
                case State.LoadPath:
                    Rasternauts.LoadLevelData();
                    // Marks content as fully loaded, so a repeat of the sequence does not load it
                    // twice.
                    Rasternauts.LoadAllContent = true;
                    _State = State.HoldLoading;
                    _Timer = FadeBufferTime;
                    break;
                case State.HoldLoading:
                    _Timer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (_Timer <= 0)
                    {
                        _State = State.FadeOutLoading;
                    }
                    break;
                case State.FadeOutLoading:
                    Rasternauts.Gui.SplashScreen.FadeLoading(false);
                    if (!Rasternauts.Gui.SplashScreen.IsLoadingFading)
                    {
                        // The state stays FadeOutLoading, so this runs on every Update until the
                        // game state change takes this component out of play.
                        Rasternauts.SetGameState(GameState.FrontEnd);
                    }
                    break;
            }
            base.Update(gameTime);
        }
    }
}
