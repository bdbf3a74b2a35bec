using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix;
using Calranix.LanviVio;
using Calranix.GUI;
using AllaLin;

using Rasternauts.Engine;

using TK = Microsoft.Xna.Framework.Input.Keys;

namespace Rasternauts
{
    public class Gameplay : GameStateComponent
    {
        /// <summary>
        /// Milliseconds after death before the fade out and the checkpoint reload begin.
        /// </summary>
        private const int DeathWaitTime = 2000;

        private RosePad _ControlPad;
        public HudScreen Hud { get { return Rasternauts.Gui.HudScreen; } }
        public RosePad ControlPad { get { return _ControlPad; } }

        public LevelState LevelState;
        public int CarriedTokens;
        private int _ReactTimer;

        private bool _AllowSkipScene;
        private int _SkipSceneScript;
        private bool _RejectPause;
        private bool _HideSpeechWhenSkipping;

        public Gameplay( Game game, int update )
            : base( game, update, true )
        {
            Enabled = false;
            Visible = false;

            _EngineDisplay = EngineDisplay.Full;
        }

        public override void Enter( int code )
        {
            base.Enter( code );

            _ControlPad.Enabled = true;
            _ControlPad.EnableSystemPads( true );
            Rasternauts.Gui.DisableInput();
            Rasternauts.Gui.SetScreen( Hud );

            Rasternauts.Gui.SetMouseLock( _ControlPad.Controls == RosePad.ControlMethod.Mouse );

            Rasternauts.Pause( false );
        }

        public override void Exit()
        {
            base.Exit();
            _ControlPad.Enabled = false;
            _ControlPad.EnableSystemPads( false );
            Rasternauts.Gui.EnableInput();

            Rasternauts.Gui.SetMouseLock( false );
        }

        /// <summary>
        /// This must run before Enter, Exit or Update, which all use _ControlPad.
        /// </summary>
        public void SetupPad( PlayerIndex index, RoseEngine engine )
        {
            _ControlPad = new RosePad( index );
            _ControlPad.Enabled = false;
            engine.Pad = _ControlPad;
            engine.World.AssignSpeechPad( _ControlPad.SpeechPad );
        }

        /// <summary>
        /// With mouse controls the crosshair follows the mouse relative to the player's shoulder,
        /// and the pad aims at the resulting crosshair.
        /// </summary>
        public override void Update( GameTime gameTime )
        {
            if ( _ControlPad.Controls == RosePad.ControlMethod.Mouse )
            {
                RosePlayer player = Rasternauts.Engine.Engine.Player;
                if ( player != null )
                    Rasternauts.Gui.HudScreen.SetCrosshairPosition(player.AimingShoulderPosition, Rasternauts.Gui.GetMousePosition(), player.AnalogueAiming);

                ControlPad.SetAimPosition( Rasternauts.Gui.HudScreen.GetCrosshairPosition() );
            }

            base.Update( gameTime );
        }

        /// <summary>
        /// Returns true once the countdown has reached zero; it stays true until the timer is
        /// re-armed.
        /// </summary>
        private bool UpdateReactTimer( int time )
        {
            if ( _ReactTimer > 0 )
            {
                _ReactTimer -= time;
            }
            return ( _ReactTimer <= 0 );
        }

        /// <summary>
        /// The first frame of death arms the timer. After it runs out, the fade is requested every
        /// frame, and the checkpoint is reloaded only once the fade has finished. Tokens collected
        /// since then are lost.
        /// </summary>
        private void UpdatePlayerDead( bool stateChanged, GameTime time )
        {
            if ( Rasternauts.GameProgress.HasLevelCompleteMessage() )
            {
                Rasternauts.Gui.LevelComplete.DisplayComplete( false );
            }

            if ( stateChanged )
            {
                _ReactTimer = DeathWaitTime;
            }
            else
            {
                if ( UpdateReactTimer( time.ElapsedGameTime.Milliseconds ) )
                {
                    Rasternauts.Engine.Fade( GameEngine.FadeMode.FadeOut, 1000 );
                    if ( !Rasternauts.Engine.Fading )
                    {
                        Rasternauts.Engine.Engine.LoadCheckpoint();
                        CarriedTokens = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The fade is requested every frame; the state switch happens only once fading stops, so
        /// it runs on the first idle frame.
        /// </summary>
        private void UpdateLevelComplete( GameTime time )
        {
            Rasternauts.Engine.Fade( GameEngine.FadeMode.FadeOut, 1000 );
            if ( !Rasternauts.Engine.Fading )
            {
                LevelState = LevelState.Complete;
                CarriedTokens = Rasternauts.Engine.Engine.Player.Tokens;
                UpdateCharacterUnlocks();
                Rasternauts.SetPreviousGameState( 1 );
            }
        }

        //force the current level to end
        public void SkipLevel()
        {
            // The last argument -1 selects no exit, unlike the hub exit codes.
            Rasternauts.Engine.Engine.CompleteLevel( LevelEndMethod.Skip, LevelEndAction.None, 0, -1 );
        }

        public override void Draw( GameTime gameTime )
        {
            // Reset every frame; the handlers below may override it for this frame only.
            LevelState = LevelState.Playing;
            RoseEngine engine = Rasternauts.Engine.Engine;
            switch ( engine.State )
            {
                case RoseEngineState.Checkpoint:
                    Rasternauts.Engine.Fade( GameEngine.FadeMode.FadeIn, 300 );
                    break;
                case RoseEngineState.LevelComplete:
                    UpdateLevelComplete( gameTime );
                    break;
                case RoseEngineState.PlayerDead:
                    UpdatePlayerDead( Rasternauts.Engine.StateChanged, gameTime );
                    break;
            }

            UpdateEnginePad( engine );

            Hud.SetHudDetails( engine.Player.Tokens, engine.Player.WeaponPower, engine.Player.WeaponPowerUp, engine.Score.TimeSpan, engine.Targets, engine.Player.HasWeapon );
            Hud.FadeHud( engine.Player.State && engine.Player.Visual.Visible, false );
            if ( Rasternauts.DebugMode )
            {
                Hud.SetMetrics( engine.GetEngineMetrics(), engine.GetObjectMetrics() );
            }

            base.Draw( gameTime );
        }

        public void SetAllowSkipScene( bool allow, bool hideSpeech, int script )
        {
            _AllowSkipScene = allow;
            _SkipSceneScript = script;
            _HideSpeechWhenSkipping = hideSpeech;

            ( (Rasternauts) Game ).Gui.HudScreen.HideSkipSceneIndicator( !allow, false );
        }

        public void SetRejectPause( bool reject )
        {
            _RejectPause = reject;
        }

        public void ResetEngineControls()
        {
            _AllowSkipScene = false;
            _RejectPause = false;
            _HideSpeechWhenSkipping = false;

            ( (Rasternauts) Game ).Gui.HudScreen.HideSkipSceneIndicator( true, false );
        }

        private void UpdateEnginePad( RoseEngine engine )
        {
            if ( !_RejectPause )
            {
                // Pauses on the pause button, on loss of window focus, or on controller
                // disconnect, unless a script has set reject.
                if ( _ControlPad.IsPauseHit() || !Game.IsActive || !_ControlPad.IsConnected() )
                {
                    Pause();
                }
            }

            if ( _AllowSkipScene && this._ControlPad.IsSkipSceneHit() )
            {
                // A negative script means skipping ends the whole level; otherwise the scene's
                // skip script is queued instead.
                if ( _SkipSceneScript >= 0 )
                {
                    engine.AddScript( _SkipSceneScript );
                    if ( _HideSpeechWhenSkipping )
                    {
                        engine.World.HideSpeech( true );
                    }
                }
                else
                {
                    SkipLevel();
                    // Disabled right after the skip so a held button cannot skip twice.
                    SetAllowSkipScene( false, false, 0 );
                }
            }
        }

        public void SetupLevel( GamePathItem pathItem )
        {
            RoseEngine engine = Rasternauts.Engine.Engine;
            LevelState = LevelState.Ready;
            Hud.SetDisplayedHudItems( engine.Level.UseTargets, pathItem.Scoring );
            CarriedTokens = 0;
            engine.Player.Tokens = CarriedTokens;
            ResetEngineControls();
        }

        private void Pause()
        {
            LevelState = LevelState.Paused;
            Rasternauts.SetGameState( GameState.GamePaused, 0, false );
        }

        public void ReturnToHub()
        {
            LevelState = LevelState.ReturnToHub;
            // Keeps the smaller of the carried and current tokens, so entering a hub never gains
            // tokens.
            CarriedTokens = Math.Min( CarriedTokens, Rasternauts.Engine.Engine.Player.Tokens );
            UpdateCharacterUnlocks();
        }

        public void QuitToMenu()
        {
            LevelState = LevelState.Quit;
            CarriedTokens = Math.Min( CarriedTokens, Rasternauts.Engine.Engine.Player.Tokens );
            UpdateCharacterUnlocks();
        }

        public void SetPlayerTokens( int tokens )
        {
            CarriedTokens = tokens;
        }

        private void UpdateCharacterUnlocks()
        {
            foreach ( int character in Rasternauts.Engine.Engine.CharacterUnlocks )
            {
                Rasternauts.Characters.Unlock( character );
            }
        }
    }
}
