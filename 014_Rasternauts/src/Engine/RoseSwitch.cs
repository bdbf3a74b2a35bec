using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using RenraLor;
using Calranix.LanviVio;
using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
    /// <summary>
    /// A game object that the player can interact with
    /// </summary>
    internal class RoseSwitch : RoseObject
    {
        #region Fields

        /// <summary>
        /// Size of the switch
        /// </summary>
        private const float SwitchWidth = 0.5f,
                            SwitchHeight = (1.5f + 0.4375f);

        /// <summary>
        /// Position of the flame relative to the gate pole
        /// </summary>
        private const float FlameYPosition = -80f;

        /// <summary>
        /// Size of the flame emitter
        /// </summary>
        private const float FlameSize = 4f;

        /// <summary>
        /// Time players can pass over a pass switch without it toggling in milliseconds
        /// </summary>
        private const int PassGraceTime = 500;

        /// <summary>
        /// State of the switch defining its function
        /// </summary>
        private SwitchType _Type;

        /// <summary>
        /// Current state
        /// </summary>
        private bool _State;

        /// <summary>
        /// How often the switch can be used
        /// </summary>
        private SwitchUseState _Use;

        /// <summary>
        /// Timer for the current time state
        /// </summary>
        private int _Timer;

        /// <summary>
        /// Timer that decides when to stop triggering passing switch actions
        /// </summary>
        private int _PassTimer;

        /// <summary>
        /// Time the on state remains on for
        /// </summary>
        private int _ResetTime;

        /// <summary>
        /// The script to execute when becoming on
        /// </summary>
        private int _OnScript = -1;

        /// <summary>
        /// The script to execute when becoming off
        /// </summary>
        private int _OffScript = -1;

        /// <summary>
        /// The checkpoint to set when this switch is activated
        /// </summary>
        private int _Checkpoint = -1;

        /// <summary>
        /// Initial state
        /// </summary>
        private bool _DefaultState;

        /// <summary>
        /// Initial use state
        /// </summary>
        private SwitchUseState _DefaultUseState;

        /// <summary>
        /// Texture for all switches
        /// </summary>
        private static AnimTexture _Texture;

        /// <summary>
        /// Bounding area shared by all switches
        /// </summary>
        private static BoundingArea _BoundArea;
        #endregion

        #region Properties

        /// <summary>
        /// The script to run based on the current state of the switch
        /// </summary>
        private int CurrentScript
        {
            // Picks the script for the state the switch is now in, so Interact must toggle before
            // reading it: after a toggle to on this yields the on script, after a toggle to off
            // the off script.
            get { return (_State ? _OnScript : _OffScript); }
        }

        /// <summary>
        /// Switch sprite
        /// </summary>
        private Sprite Sprite
        {
            // Slot 0 of the composite is the sprite and slot 1 the flame emitter; SetupVisuals
            // must fill them in that order for these casts to hold.
            get { return (Sprite)Composite[0]; }
            set { Composite[0] = value; }
        }

        /// <summary>
        /// Flame emitter to give appearance of being powered
        /// </summary>
        private Emitter Flame
        {
            get { return (Emitter)Composite[1]; }
            set { Composite[1] = value; }
        }

        private Composite<LanviVioObject> Composite
        {
            // Only valid once SetupVisuals has assigned a composite to Visual; before that the
            // cast fails.
            get { return (Composite<LanviVioObject>)Visual; }
        }

        #endregion

        /// <summary>
        /// Creates a dummy switch
        /// </summary>
        internal RoseSwitch()
            : this(Vector2.Zero, SwitchType.Interactive, SwitchUseState.Always, false, 0)
        {
        }

        /// <summary>
        /// Creates a switch
        /// </summary>
        /// <param name="position">World space position</param>
        /// <param name="switchType">Type of switch</param>
        /// <param name="switchUse">How the switch can be used</param>
        /// <param name="state">Initial state</param>
        internal RoseSwitch(Vector2 position, SwitchType switchType, SwitchUseState switchUse = SwitchUseState.Always,
                            bool state = false, int resetTime = 0)
        {
            // The physical object must exist before the shared bounding area and position are
            // applied to it.
            Physical = new PlatformObject(this);
            Physical.CollisionSupport = CollisionSupport.Report; //Only collidable with players for activation

            // Every switch shares the one static bounding area, so LoadContent must run before any
            // switch is constructed or this stays null.
            Physical.BoundingArea = _BoundArea;
            _ResetTime = resetTime;

            // The initial state is kept as the default so Reset can restore it.
            _State = _DefaultState = state;
            _Type = switchType;
            // Visuals read _State and _Type, so both must be set before this call.
            SetupVisuals();
            SetPosition(position, ZBuffer.GameObjectsPhysicalBottom, ZBuffer.Null);
            _Use = _DefaultUseState = switchUse;
        }

        #region Standard Methods

        /// <summary>
        /// Returns the object to the pool
        /// </summary>
        public override void Return()
        {
            base.Return();
            // The flame emitter is returned separately after the base object.
            Flame.Return();
        }

        #endregion Standard Methods

        #region Local Methods

        private Color _Color = new Color(255, 50, 50);

        /// <summary>
        /// Sets up the visual representation of the switch
        /// </summary>
        private void SetupVisuals()
        {
            Visual = new Composite<LanviVioObject>(2); //The graphic composite
            // This placeholder fills slot 0 until the sprite below replaces it, so the flame added
            // later lands in slot 1.
            Composite.AddObject(new Composite<LanviVioObject>(2));

            Sprite = new Sprite(_Texture, 0);
            Sprite.DefaultFrame = 0;

            //Set colour of switch based on type
            Visual.BlendState = BlendState.Additive;
            Visual.Mode = LanviVioObject.RenderMode.Both;
            switch (_Type)
            {
                //Setup colour for the switch
                case SwitchType.Pass: { Sprite.Color = new Color(0, 127, 255); break; }
                case SwitchType.Interactive: { Sprite.Color = new Color(255, 40, 40); break; }
                case SwitchType.Level: { Sprite.Color = new Color(255, 255, 0); break; }
                case SwitchType.Checkpoint: { Sprite.Color = new Color(0, 255, 0); break; }
            }

            //Setup flame emitter
            Composite.AddObject(RoseParticle.CreateEmitter(new Vector2(0, FlameYPosition), EmitterType.Fire, ParticleType.Fire, FlameSize,
                                                           Angle.Up, Sprite.Color * 2.0f, FlameSize));
            // A switch that starts off shows no flame and no light; SetState keeps both in step
            // with the state afterwards.
            Flame.Paused = !_State;

            //Setup light location and behaviour
            Light = RoseLight.CreateLight(RoseLight.LightGraphics.Vector, RoseLight.LightType.Point, RoseLight.LightSize.Medium);
            Light.Color = Sprite.Color;
            // The light sits at the top of the switch, since the bounding rectangle is handled at
            // its bottom centre.
            LightOffset = new Vector2(0, -SwitchHeight);
            Light.Mode = LanviVioObject.RenderMode.Light;

            Light.Hidden = !_State;
        }
        #endregion Local Methods

        #region Static Methods

        /// <summary>
        /// Load in graphics and sounds for a switch
        /// </summary>
        /// <param name="content"></param>
        internal static void LoadContent(ContentManager content)
        {
            // Bottom-centre handle makes the switch position its base, matching the texture handle
            // set below.
            _BoundArea = new BoundingRect(SwitchWidth, SwitchHeight, BoundingAutoHandle.Bottom);

            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Switch"), 64, 128, false);
            // The handle at 32,110 in a 64 by 128 frame puts the origin near the bottom middle of
            // the sprite.
            _Texture.SetAllHandles(32, 110); //Set handles to the proper location
        }

        #endregion Static Methods

        #region Inherited Methods

        /// <summary>
        /// Overriden SetState method since the switch supports flame and states
        /// </summary>
        /// <param name="state"></param>
        internal override void SetState(bool state)
        {
            _State = state;
            if (state)
            {
                // Turning on starts the auto-off countdown; with a reset time of 0 Update never
                // counts down and the switch stays on.
                _Timer = _ResetTime;
            }
            else
            {
                // A zero timer means no pending auto-off.
                _Timer = 0;
            }
            Flame.Paused = !_State;
            Light.Hidden = !_State;
        }

        /// <summary>
        /// Toggles the switch so that is alternates between on and off
        /// </summary>
        internal override void ToggleState()
        {
            SetState(!_State);
        }

        /// <summary>
        /// Updates the switch
        /// </summary>
        /// <param name="time"></param>
        /// <param name="engine"></param>
        internal override void Update(int time, RoseEngine engine)
        {
            // Only a switch that is on with time left counts down; when it runs out it turns off
            // and runs the off script itself.
            if ((_State) & (_Timer > 0))
            {
                _Timer -= time;
                if (_Timer <= 0)
                {
                    SetState(false);
                    engine.AddScript(_OffScript);
                }
            }

            if (_PassTimer > 0)
            {
                // The pass timer may go below zero; anything at or below zero counts as expired.
                _PassTimer -= time;
            }
        }

        /// <summary>
        /// Performs required action when an object triggers a collision with an switch object
        /// </summary>
        /// <param name="obj">Object the collision involves</param>
        /// <param name="collision">Details of the collision</param>
        /// <param name="engine">Engine state</param>
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            if (obj is RosePlayer) //Note: other types may be added later
            {
                switch (_Type)
                {
                    // Interactive switches only register themselves with the player; the player
                    // later calls Interact.
                    case SwitchType.Interactive:
                        ((RosePlayer)obj).InteractiveObject = this;
                        break;
                    default:
                        // Touches keep refreshing the grace timer, so a player standing on a pass
                        // switch triggers it once; it can fire again only after 500 ms without
                        // contact.
                        if (_PassTimer <= 0)
                        {
                            Interact(engine);
                        }
                        _PassTimer = PassGraceTime;
                        break;
                }
            }
        }

        /// <summary>
        /// Switches is state and executes the required script
        /// </summary>
        /// <param name="engine"></param>
        internal override void Interact(RoseEngine engine)
        {
            // A once-only switch becomes Used after its first interaction and ignores every later
            // one until Reset.
            if (_Use != SwitchUseState.Used)
            {
                // Toggle first so CurrentScript picks the script for the new state.
                ToggleState();
                engine.AddScript(CurrentScript);
                engine.World.Audio.PlaySound(RoseSoundCategory.Interaction, 0, Position);

                // Checkpoints and level completion only happen on the off-to-on transition, never
                // when turning off.
                if (_State) //When turned on - e.g. when player is activating the switch
                {
                    if (_Checkpoint >= 0)
                    {
                        engine.SetCurrentCheckpoint(_Checkpoint);
                    }
                    if (_Type == SwitchType.Level)
                    {
                        engine.CompleteLevel(LevelEndMethod.Switch, LevelEndAction.PlayerStop | LevelEndAction.PlayerTeleport |
                                                                    LevelEndAction.DestroyEnemies, 0);
                    }
                }

                if (_Use == SwitchUseState.Once)
                {
                    _Use = SwitchUseState.Used;
                }
            }
        }

        /// <summary>
        /// Reverts object to default values
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            _State = _DefaultState;
            _Timer = 0;
            // A used once-only switch becomes usable again on reset; other use states are left
            // unchanged.
            if (_Use == SwitchUseState.Used)
            {
                _Use = SwitchUseState.Once;
            }
            // The light and the flame follow the restored state.
            Flame.Paused = !_State;
            Light.Hidden = !_State;
        }
        #endregion Inherited Methods

        #region Serialisation

        /// <summary>
        /// Loads a switch off the level disk
        /// </summary>
        /// <param name="stream">Current stream</param>
        /// <returns>Returns a loaded switch</returns>
        internal static RoseSwitch Load(BMaxStream stream)
        {
            //Read in base details
            float x = stream.ReadFloat();
            // Field order must match the level file layout exactly; any change breaks every saved
            // level.
            float y = stream.ReadFloat();
            int layer = stream.ReadInt();
            SwitchType type = (SwitchType)stream.ReadByte();
            bool state = stream.ReadBool();
            int resetTime = stream.ReadInt();
            SwitchUseState useState = (SwitchUseState)stream.ReadByte();

            RoseSwitch newSwitch = new RoseSwitch(new Vector2(x, y), type, useState, state, resetTime);
            newSwitch.SetLayer(layer);
            // The colour is read to keep the stream aligned even though the sprite colour was
            // already chosen from the type.
            newSwitch._Color = stream.ReadColor();
            // Script and checkpoint ids default to -1 but are overwritten here from the stream.
            newSwitch._OnScript = stream.ReadInt();
            newSwitch._OffScript = stream.ReadInt();
            newSwitch._Checkpoint = stream.ReadInt();

            return newSwitch;
        }
        #endregion
    }
}
