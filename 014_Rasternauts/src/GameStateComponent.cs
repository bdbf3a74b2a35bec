/*
 * Provides a base for game states that switch on and off as components. Enter enables the
 * component, makes it visible only if it was built drawable and fades the engine according to
 * _EngineDisplay. Exit disables and hides the component. Refresh runs Exit and then Enter with the
 * normal code.
 */
using Calranix;
using Calranix.GUI;
using Calranix.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Rasternauts
{
    public partial class GameStateComponent : DrawableGameComponent
    {
        public const int EnterCodeNormal = 0;
        public const int EnterCodeBack = 1;
        public const int EnterCodeFromProfileSelect = 2;

        protected enum EngineDisplay
        {
            None,
            Dimmed,
            Full,
            NoChange
        };

        protected readonly bool Drawable;

        protected EngineDisplay _EngineDisplay;
        protected GameEngine.BackgroundType _BackgroundType;

        public Rasternauts Rasternauts { get { return (Rasternauts) Game; } }

        public GameStateComponent( Game game, int update, bool drawable )
            : base( game )
        {
            // _EngineDisplay is not assigned here, so it keeps its default of None and Enter fades
            // out unless a subclass sets it.
            _BackgroundType = GameEngine.BackgroundType.NoChange;

            // The same value orders both updating and drawing.
            UpdateOrder = DrawOrder = update;
            Drawable = drawable;
        }

        public virtual void Enter( int code )
        {
            Enabled = true;
            Visible = Drawable;

            // NoChange matches no case, so Enter leaves the engine's fade as it is.
            switch( _EngineDisplay )
            {
                case EngineDisplay.None:
                    Rasternauts.Engine.Fade( GameEngine.FadeMode.FadeOut, 300 );
                    break;
                case EngineDisplay.Dimmed:
                    Rasternauts.Engine.Fade( GameEngine.FadeMode.Dim, 300 );
                    break;
                case EngineDisplay.Full:
                    Rasternauts.Engine.Fade( GameEngine.FadeMode.FadeIn, 300 );
                    break;
            }
        }

        public virtual void Exit()
        {
            Enabled = false;
            Visible = false;
        }

        public virtual void Refresh()
        {
            Exit();
            Enter( EnterCodeNormal );
        }
    }
}
