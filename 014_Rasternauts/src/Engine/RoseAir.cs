using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using RenraLor;
using Calranix.Log;
using Calranix.Action;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using Calranix.Pool;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Move in the sky only, usually by simple physics
    /// No gun or anything
    /// </summary>
    internal class RoseAir : RoseCharacter
    {
        /// <summary>
        /// Action id's for base RoseEnemy
        /// </summary>
        protected enum ActionType
        {
            /// <summary>
            /// The values start at 1 so that 0, returned by ParseActionName for an unknown name,
            /// matches no action.
            /// </summary>
            Hover = 1,
            Fly = 2,
        }

        /// <summary>
        /// How fast the character slows down when trying to reach max speed
        /// </summary>
        private const float CharDeceleration = 12f;

        /// <summary>
        /// Default minimum speed
        /// </summary>
        private const float CharMinSpeed = 1.0f;

        /// <summary>
        /// Action script names and the script command they relate to
        /// Must be added to in derived classes
        /// </summary>
        private static Dictionary<string, int> _ActionNames;

        /// <summary>
        /// Basic action sequences by their id
        /// </summary>
        private static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();

        #region Fields

        /// <summary>
        /// Top speed if used in action
        /// </summary>
        public float TopSpeed;

        /// <summary>
        /// Acceleration while using any action
        /// </summary>
        protected float _Acceleration;

        /// <summary>
        /// If the entity is trying to reach its max speed, force it to slow down if it goes over
        /// </summary>
        protected bool _ReduceFromTopSpeed = true;

        #endregion

        #region Standard Methods

        /// <summary>
        /// Creates a dummy character
        /// </summary>
        internal RoseAir()
        {
            // The physical object must be moving so velocity can be set by Move and Stop.
            MovingPlatformObject physical = new MovingPlatformObject(this);
            Physical = physical;
            physical.CollisionSupport = CollisionSupport.Object | CollisionSupport.Report | CollisionSupport.Terrain;
            // Air characters do not use gravity, so velocity alone drives them.
            physical.UseGravity = false; //Fall time etc does not apply for types this class covers
            _Drowns = true;
        }

        /// <summary>
        /// Set object to default
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            TopSpeed = 0;
            _Acceleration = 0f;
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Override method to load in all graphics
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            // Asteroid content is loaded here, so its pool and bounding areas exist only after
            // this runs.
            RoseGeometry.LoadContent(content);
            RoseAsteroid.LoadContent(content);
            CreateActions();
        }

        /// <summary>
        /// Creates the base action sequences
        /// </summary>
        private static void CreateActions()
        {
            // Clearing first makes repeated content loads safe from duplicate-key exceptions.
            _Actions.Clear();
            _Actions.Add((int)ActionType.Hover, new ActionSequence((int)ActionType.Hover, ActionMode.Continuous));
            _Actions.Add((int)ActionType.Fly, new ActionSequence((int)ActionType.Fly, ActionMode.Continuous));

            _ActionNames = EnumExtension.GetNamesDictionary<RoseAir.ActionType>();
        }

        /// <summary>
        /// Get a basic action from the collection by its id
        /// </summary>
        /// <param name="actionID">Actio id</param>
        /// <returns>Action sequence</returns>
        internal override ActionSequence GetAction(int actionID)
        {
            ActionSequence action;
            // Returns null for an unknown id.
            _Actions.TryGetValue(actionID, out action);
            return action;
        }

        /// <summary>
        /// Performs default AI behaviour
        /// </summary>
        protected override void BasicAI(int time, RoseEngine engine)
        {
            base.BasicAI(time, engine);
            // Falls back to hover only when no script has set an action and the current one can be
            // interrupted.
            if (!_ActionSet)
            {
                if ((_Action == null) || (_Action.CanInterrupt))
                {
                    SetAction((int)ActionType.Hover); //Currently just hover at the last point
                }
            }
        }

        #region Command Performers

        /// <summary>
        /// Change AI state through a script command
        /// </summary>
        /// <param name="action">The command to run</param>
        /// <returns></returns>
        internal override int ParseActionName(string action)
        {
            int id;
            // An unknown name yields 0, which maps to no ActionType.
            _ActionNames.TryGetValue(action, out id);
            return id;
        }

        /// <summary>
        /// Processes a command to change the state of the object
        /// </summary>
        /// <param name="actionID">AI state to run</param>
        /// <param name="vars">Data for the action</param>
        /// <returns>True if action was successful</returns>
        internal override bool ExecuteScriptInstruction(int actionID, float[] vars, ref bool blocking)
        {
            bool success = true;
            switch ((ActionType)actionID)
            {
                #region Movement
                case ActionType.Fly:
                    {
                        // vars must hold at least two values, the x and y of the destination.
                        success = GoToDestination(actionID, new Vector2(vars[0], vars[1]), ref blocking);
                        break;
                    }
                #endregion
                default:
                    {
                        success = base.ExecuteScriptInstruction(actionID, vars, ref blocking);
                        break;
                    }
            }
            return success;
        }

        /// <summary>
        /// Go to the position with the default move action
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="blocking"></param>
        /// <returns></returns>
        protected bool GoToDestination(int actionID, Vector2 destination, ref bool blocking)
        {
            bool success = true;

            float distSquared = Vector2.DistanceSquared(Position, destination);
            // Already within near range means no movement and no blocking; the call still reports
            // success.
            if (distSquared > NearRange2)
            {
                SetAction(actionID, Position.AngleAToB(destination));
                // Blocking tells the script to wait while the fly action runs.
                blocking = true;
            }
            return success;
        }

        #endregion Command Performers

        /// <summary>
        /// Performs character action
        /// </summary>
        internal override void UpdateAction(int time, RoseEngine engine)
        {
            if (_Action != null)
            {
                _Action.Update(time);
                switch (_Action.State)
                {
                    case ActionState.Running:
                        {
                            switch ((ActionType)_Action.ID)
                            {
                                case ActionType.Hover: { ActionHover(time); break; }
                                case ActionType.Fly: { ActionFly(time, _Action.Angle); break; }
                            }
                            break;
                        }
                }
            }

            base.UpdateAction(time, engine);
        }

        #region Movement

        /// <summary>
        /// Moves the character in the desired aspect, accelerating or decelerating to get there
        /// </summary>
        /// <param name="speed">Top speed of the move</param>
        /// <param name="acceleration">Acceleration applied while getting to destination speed (if speed higher than topspeed deceleration applied)</param>
        protected virtual void Move(float time, Angle angle, float topSpeed, float acceleration = 0, float minSpeed = 0)
        {
            MovingPlatformObject physical = (MovingPlatformObject)Physical;

            float speed = physical.Velocity.Length();

            // Over the top speed with reduction on, the character decelerates instead of moving at
            // the new angle this frame.
            if ((_ReduceFromTopSpeed) && (speed > topSpeed))
            {
                Stop(time, CharDeceleration);
            }
            else
            {
                if (acceleration > 0) //If accelerating to a top speed
                {
                    // Below the minimum speed it jumps straight to the minimum, so it never creeps
                    // up from rest.
                    if (speed < minSpeed)
                    {
                        speed = minSpeed;
                    }
                    else
                    {
                        // Time is in seconds here. For example, an acceleration of 2 over a 16 ms
                        // frame adds 0.032.
                        speed += (acceleration * time); //Accelerate
                        if ((_ReduceFromTopSpeed) && (speed > topSpeed))
                        {
                            speed = topSpeed;
                        }
                    }
                }
                else if (_ReduceFromTopSpeed || speed < topSpeed) //Just move at top speed
                {
                    speed = topSpeed;
                }
                physical.Velocity = VectorExtensions.CreateMagnitude(speed, angle);
            }
        }

        /// <summary>
        /// Decelerates the character movement and stops it if deceleration is 0 (DONT DECELERATE BY 0!!)
        /// </summary>
        protected virtual void Stop(float time, float deceleration = 0)
        {
            MovingPlatformObject physical = (MovingPlatformObject)Physical;

            float speed = physical.Velocity.Length();

            if (speed > 0) //If we're moving
            {
                if (deceleration > 0) //If decelerating
                {
                    // Speed can go below zero here, and CreateMagnitude is then given a negative
                    // length.
                    speed -= (deceleration * time);
                }
                else //Just stop
                {
                    speed = 0;
                }
            }
            // Keeps the current heading and changes only the magnitude.
            physical.Velocity = VectorExtensions.CreateMagnitude(speed, physical.Velocity.Angle());
        }

        /// <summary>
        /// Stops the character movement (still seeking)
        /// </summary>
        protected virtual void ActionHover(int time)
        {
            // Converts milliseconds to seconds. For example, a 16 ms frame with a deceleration of
            // 12 removes 0.192 of speed.
            Stop(time / 1000f, CharDeceleration);
        }

        /// <summary>
        /// Fly in the direction angle indicates
        /// </summary>
        /// <param name="angle"></param>
        protected virtual void ActionFly(int time, Angle angle)
        {
            Move(time / 1000f, angle, TopSpeed, _Acceleration, CharMinSpeed);
            Orientation = angle;
        }

        #endregion Movement

        #endregion

        #region Local Methods

        /// <summary>
        /// Resets the entity to its initial state
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            // Reset always leaves the character hovering.
            SetAction((int)ActionType.Hover);
        }

        #endregion Local Methods
    }

    /// <summary>
    /// Floating lumps of rock or ex-planets
    /// </summary>
    internal class RoseAsteroid : RoseAir
    {
        #region Asteroid Enums

        /// <summary>
        /// How the asteroid reacts to contact with other things
        /// </summary>
        internal enum AsteroidStability
        {
            /// <summary>
            /// Stable bounces forever. Unstable becomes Critical on its first bounce or hit.
            /// Critical splits when its timer runs out. NoContact splits on any terrain contact.
            /// </summary>
            Stable,
            Unstable,
            Critical,
            NoContact
        }

        /// <summary>
        /// Type of the asteroid
        /// Upon a collision the asteroid inverts their velocity creating a bouncing affect
        /// </summary>
        internal enum AsteroidType
        {
            /// <summary>
            /// Large Asteroids:
            /// - Velocity: 1.5
            /// - Health: 1
            /// - Contact Damage: 1
            /// - Collision Box: 0.9375
            ///
            /// When destroyed, the asteroid splits into two mediums.
            /// </summary>
            Large,

            /// <summary>
            /// Medium Asteroids:
            /// - Velocity: 3
            /// - Health: 0.1
            /// - Contact Damage: 1
            /// - Collision Box: 0.5625
            ///
            /// When destroyed, the asteroid splits into two smalls
            /// </summary>
            Medium,

            /// <summary>
            /// Small Astreroids:
            /// - Velocity: 4.5
            /// - Health: 0.1
            /// - Contact Damage: 1
            /// - Collision Box: 0.4375
            ///
            /// When destroyed, the asteroid is simply removed
            /// </summary>
            Small,

            /// <summary>
            /// Large+ Asteroid:
            /// - Velocity: 1.5
            /// - Health: 1
            /// - Contact Damage: 1
            /// - Collision Box: 0.9375
            ///
            /// When destroyed, the asteroid splits into 3 mediums at a 120 apart angle
            /// </summary>
            ThreeParts,

            /// <summary>
            /// Shatter Asteroid:
            /// - Velocity: 1.5
            /// - Health: 1
            /// - Contact Damage: 1
            /// - Collision Box: 0.9375
            ///
            /// When destroyed, the asteroid splits into 6 smalls at a 60 apart angle
            /// </summary>
            Shatter,

            /// <summary>
            /// Indestructuble Asteroid:
            /// - Velocity: 1.5
            /// - Health: Infinite
            /// - Contact Damage: 1
            /// - Collision Box: 0.9375
            ///
            /// </summary>
            Invincible,

            /// <summary>
            /// Large but only a white asteroid
            /// </summary>
            LargeNoPartsOrContact,

            /// <summary>
            /// Virus skin
            /// </summary>
            SmallNoContact,
        }
        #endregion Asteroid Enums

        #region Asteroid Constants

        /// <summary>
        /// Large Asteroids:
        /// - Velocity: 1.5
        /// - Health: 1
        /// - Contact Damage: 1
        /// - Collision Box: 0.9375
        /// </summary>
        private const float CharLargeSpeed = 1.5f;
        private const float CharLargeHealth = 1f;
        private const float CharLargeRadius = 0.9375f;
        /// <summary>
        /// These are token counts for each size. Small asteroids drop none directly and rely on the
        /// shared counter instead.
        /// </summary>
        private const int CharLargeTokens = 2;

        /// <summary>
        /// Medium Asteroids:
        /// - Velocity: 3
        /// - Health: 0.1
        /// - Contact Damage: 1
        /// - Collision Box: 0.5625
        /// </summary>
        private const float CharMediumSpeed = 3f;
        private const float CharMediumHealth = 0.1f;
        private const float CharMediumRadius = 0.5625f;
        private const int CharMediumTokens = 1;

        /// <summary>
        /// Small Astreroids:
        /// - Velocity: 4.5
        /// - Health: 0.1
        /// - Contact Damage: 1
        /// - Collision Box: 0.4375
        /// </summary>
        private const float CharSmallSpeed = 4.5f;
        private const float CharSmallHealth = 0.1f;
        private const float CharSmallRadius = 0.4375f;
        private const int CharSmallTokens = 0;

        /// <summary>
        /// Every x number of asteroids, a small token will spawn
        /// </summary>
        private const int SmallTokenCount = 5;

        /// <summary>
        /// The first token should spawn at this number of asteroids in
        /// </summary>
        private const int SmallTokenStart = 1;


        /// <summary>
        /// Time (in milliseconds) after entering a state unsuited for it, that it explodes
        /// </summary>
        private const int CharCriticalTimer = 4000;

        /// <summary>
        /// There are at most 50 asteroids live at once; Get returns null when the pool is empty.
        /// </summary>
        private const int PoolSize = 50;

        /// <summary>
        /// The trail size is the bounding radius times 8. For example, a large asteroid's trail is
        /// 0.9375 × 8 = 7.5.
        /// </summary>
        private const int TrailRadiusFactor = 8;
        #endregion Asteroid Constants

        #region Static Fields

        /// <summary>
        /// Counts down destroyed small asteroids until a token is dropped
        /// </summary>
        private static int _TokenCounter = SmallTokenCount;

        /// <summary>
        /// Texture for all asteroids
        /// </summary>
        private static AnimTexture _Texture;

        /// <summary>
        /// Bounding areas for the different sizes of asteroid
        /// </summary>
        private static BoundingArea[] _BoundArea;

        /// <summary>
        /// The object pool
        /// </summary>
        private static Pool<RoseAsteroid> _Pool;

        #endregion Asteroid Fields
        #region Asteroid Fields

        /// <summary>
        /// How stable the asteroid is
        /// </summary>
        private AsteroidStability _Stability;

        /// <summary>
        /// Default stability to turn back to on reset
        /// </summary>
        private AsteroidStability _DefaultStability;

        /// <summary>
        /// Default amount of health to begin with
        /// </summary>
        private HitPoints _DefaultHealth;

        /// <summary>
        /// How long the asteroids should wait critical before exploding
        /// </summary>
        private int _CriticalTimer = CharCriticalTimer;

        /// <summary>
        /// Default velocity the asteroid should move at
        /// </summary>
        private Vector2 _DefaultVelocity;

        /// <summary>
        /// True while the asteroid has not yet gained its full collision support
        /// </summary>
        private bool _NoObjectCollisions = true;

        /// <summary>
        /// True if an object collision was found since the last update
        /// </summary>
        private bool _ObjectCollisionFound = true;

        #endregion Asteroid Fields

        #region Asteroid Properties

        /// <summary>
        /// Slot 0 of the visual composite is the sprite and slot 1 the flame; Setup adds slot 1 on
        /// first use.
        /// </summary>
        internal Sprite Asteroid
        {
            get { return (Sprite)((Composite<LanviVioObject>)Visual)[0]; }
            set { ((Composite<LanviVioObject>)Visual)[0] = value; }
        }

        internal Emitter Flame
        {
            get { return (Emitter)((Composite<LanviVioObject>)Visual)[1]; }
            set { ((Composite<LanviVioObject>)Visual)[1] = value; }
        }

        #endregion Asteroid Properties

        #region Standard Methods

        /// <summary>
        /// Create a dummy asteroid
        /// </summary>
        public RoseAsteroid()
        {
            // The base RoseAir constructor has already created the moving physical object.
            MovingPlatformObject physical = (MovingPlatformObject)Physical;
            Composite<LanviVioObject> composite = new Composite<LanviVioObject>(2);
            composite.AddObject(new Sprite(_Texture, BlendState.Additive, SamplerState.LinearClamp, 0));
            composite.Mode = LanviVioObject.RenderMode.Both;
            Visual = composite;
            Visual.Color = new Color(255, 130, 0);
            physical.Mass = 1f;
            SetPosition(Vector2.Zero, ZBuffer.GameObjectsPhysicalTop, ZBuffer.Null); //No layer to start
            _CollisionDamage = new HitPoints(1f);
            _Drowns = false;
            physical.UseGravity = false; //Fall time etc does not apply for types this class covers
            // Terrain is deliberately left out of collision support; Update adds it once the
            // asteroid has cleared overlapping objects.
            physical.CollisionSupport = CollisionSupport.Report |
                                        CollisionSupport.Object;
            // With reduction off, an asteroid keeps the extra velocity inherited on a split
            // instead of braking down to the top speed.
            _ReduceFromTopSpeed = false; //Travel independantly of velocity
        }

        #endregion Standard Methods

        #region Asteroid Methods

        /// <summary>
        /// Setup members used in object pool
        /// </summary>
        /// <param name="type">Asteroid type</param>
        /// <param name="orientation">Initial travel angle</param>
        /// <param name="stability">Used to define stability for NoContactSlim types</param>
        private void Setup(AsteroidType type, Angle orientation, AsteroidStability stability)
        {
            // The subtype must be set before UpdateAsteroidType, which switches on it.
            _SubType = (byte)type;
            _Stability = _DefaultStability = stability;
            //Setup flame emitter
            Emitter flame = RoseParticle.CreateEmitter(Vector2.Zero, EmitterType.Fire, ParticleType.Fire, 1f,
                                                       Angle.Up, new Color(255, 180, 0), 0);
            flame.Paused = true;
            Composite<LanviVioObject> composite = ((Composite<LanviVioObject>)Visual);
            // A fresh pooled object has only the sprite, while a reused one already has a flame in
            // slot 1, which is replaced here.
            if (composite.Count == 1)
            {
                composite.AddObject(flame);
            }
            else
            {
                composite[1] = flame;
            }
            // This must run before the velocity line below, because it sets TopSpeed.
            UpdateAsteroidType();
            _DefaultVelocity = ((MovingPlatformObject)Physical).Velocity = VectorExtensions.CreateMagnitude(TopSpeed, orientation);
            _Orientation = orientation;
        }

        /// <summary>
        /// Method for obtaining a single instance of this object
        /// </summary>
        /// <returns>Returns a character that is active</returns>
        public static RoseAsteroid Get(AsteroidType type, Angle orientation, AsteroidStability stability = AsteroidStability.Stable)
        {
            // The pool can be exhausted, so callers must handle a null result.
            RoseAsteroid newAsteroid = _Pool.Get();
            if (newAsteroid != null)
            {
                newAsteroid.Initialise();
                // The no-contact types always get NoContact stability, whatever stability was
                // requested.
                if ((type == AsteroidType.LargeNoPartsOrContact) || (type == AsteroidType.SmallNoContact))
                {
                    stability = AsteroidStability.NoContact;
                }
                newAsteroid.Setup(type, orientation, stability);
            }
            return newAsteroid;
        }

        /// <summary>
        /// Returns the object to the pool
        /// </summary>
        public override void Return()
        {
            base.Return();
            _Pool.Return((RoseAsteroid)this);
            // The flame is returned after the asteroid itself is back in the pool.
            Flame.Return();
        }

        /// <summary>
        /// Get the metrics for this pool
        /// </summary>
        /// <returns>PoolMetric</returns>
        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        #endregion Asteroid Methods
        #region Standard Overrides

        /// <summary>
        /// Set object to default
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            _CriticalTimer = CharCriticalTimer;
            // Terrain collision is stripped again so that a reused asteroid starts without it.
            Physical.CollisionSupport = CollisionSupport.Report | CollisionSupport.Object;
            _NoObjectCollisions = true;
            // Starting true means at least one full update must pass before terrain collision can
            // turn on.
            _ObjectCollisionFound = true;
        }

        #endregion Standard Overrides

        #region Inherited Methods

        /// <summary>
        /// Override method to load in all graphics
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            // Index 0 is large, 1 medium and 2 small; UpdateAsteroidType relies on this order.
            _BoundArea = new BoundingArea[3];
            _BoundArea[0] = new BoundingCircle(CharLargeRadius);
            _BoundArea[1] = new BoundingCircle(CharMediumRadius);
            _BoundArea[2] = new BoundingCircle(CharSmallRadius);

            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Characters/Vectors/Asteroid"), 128, 128, false);
            _Texture.SetAllHandles(64, 64); //Large asteroid handle is in the middle

            // The pool is created here, so Get must not be called before LoadContent.
            _Pool = new Pool<RoseAsteroid>(PoolSize, true, true, true);
        }

        /// <summary>
        /// Updates all visuals, animations, bounding etc to the current asteroid setup
        /// </summary>
        private void UpdateAsteroidType()
        {
            switch ((AsteroidType)_SubType)
            {
                case AsteroidType.Medium:
                    {
                        Asteroid.DefaultFrame = 1;
                        Physical.BoundingArea = _BoundArea[1];
                        TopSpeed = CharMediumSpeed;
                        _Health = new HitPoints(CharMediumHealth);
                        _TokensDropped = CharMediumTokens;
                        Flame.Paused = true;
                        break;
                    }
                case AsteroidType.Small:
                case AsteroidType.SmallNoContact:
                    {
                        Asteroid.DefaultFrame = 2;
                        Physical.BoundingArea = _BoundArea[2];
                        TopSpeed = CharSmallSpeed;
                        _Health = new HitPoints(CharSmallHealth);
                        _TokensDropped = CharSmallTokens;
                        // Only SmallNoContact shows its flame; plain smalls keep it paused.
                        Flame.Paused = _SubType == (byte)AsteroidType.Small;
                        break;
                    }
                case AsteroidType.Invincible:
                    {
                        Asteroid.DefaultFrame = 0;
                        Physical.BoundingArea = _BoundArea[0];
                        TopSpeed = CharLargeSpeed;
                        // Invincible leaves _TokensDropped as it was.
                        _Health = HitPoints.Invincible;
                        Flame.Paused = true;
                        break;
                    }
                // Large, ThreeParts, Shatter and LargeNoPartsOrContact all use the large setup.
                default: //Large
                    {
                        Asteroid.DefaultFrame = 0;
                        Physical.BoundingArea = _BoundArea[0];
                        TopSpeed = CharLargeSpeed;
                        _Health = new HitPoints(CharLargeHealth);
                        _TokensDropped = CharLargeTokens;
                        Flame.Paused = true;
                        break;
                    }
            }
            Flame.Size = Physical.BoundingArea.Radius * TrailRadiusFactor;
            Flame.SpawnDistance = Flame.Size;
            // The health is captured as the reset default after the type has set it.
            _DefaultHealth = _Health;
        }

        /// <summary>
        /// Performs asteroid movement
        /// </summary>
        protected override void UpdateAI(int time, RoseEngine engine)
        {
            MovingPlatformObject physical = (MovingPlatformObject)Physical;
            // A zero velocity has no angle, so the last orientation is kept.
            if (physical.Velocity != Vector2.Zero)
            {
                _Orientation = physical.Velocity.Angle();
            }
            // Asteroids always fly along their current heading; hover is never used.
            SetAction((int)ActionType.Fly, _Orientation);
        }

        /// <summary>
        /// Update the character and all its consituant objects (Torso, hands and gun(s))
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            // Terrain collision is enabled only after an update in which no object collision was
            // reported, which lets fresh split pieces get clear of each other first.
            if (_NoObjectCollisions)
            {
                if (!_ObjectCollisionFound)
                {
                    Physical.CollisionSupport |= CollisionSupport.Terrain;
                    _NoObjectCollisions = false;
                }
                _ObjectCollisionFound = false;
            }
            base.Update(time, engine);
        }

        /// <summary>
        /// Updates the animation and visual behaviour of the character
        /// Only called during an idle period
        /// </summary>
        internal override void UpdateAction(int time, RoseEngine engine)
        {
            // Medium asteroids spin the opposite way from the others. The spin rate scales with
            // the top speed.
            if (_SubType != (byte)AsteroidType.Medium)
            {
                Asteroid.Rotation += (Angle)(TopSpeed * (time / 2000f));
            }
            else
            {
                Asteroid.Rotation -= (Angle)(TopSpeed * (time / 2000f));
            }
            Asteroid.Rotation.Limit();


            // A critical asteroid splits on its own once its 4000 ms countdown ends.
            if (_Stability == AsteroidStability.Critical) // If were in critical, and have to split soon
            {
                _CriticalTimer -= time;
                if (_CriticalTimer <= 0) // Critical timer expires
                {
                    Split(_Orientation, engine, CharacterDefeated.Explode); //Split
                }
            }
            base.UpdateAction(time, engine);
        }

        /// <summary>
        /// Performs required action when an object triggers a collision with an asteroid object
        /// </summary>
        /// <param name="obj">Object the collision involves</param>
        /// <param name="collision">Details of the collision</param>
        /// <param name="engine">Engine state</param>
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            _ObjectCollisionFound = true;
            if (obj is RosePlayer) //Note: other types may be added later
            {
                ((RosePlayer)obj).Hit(_CollisionDamage, collision.Angle(Physical), engine);
                // Contact with the player always splits the asteroid, whatever its stability.
                Split(collision.Angle(Physical), engine, CharacterDefeated.Explode);
            }
            else if ((obj.Physical.CollisionSupport & CollisionSupport.Terrain) == CollisionSupport.Terrain)
            {
                // Objects that collide with terrain are treated as terrain too, for bouncing.
                if (_Stability == AsteroidStability.NoContact)
                {
                    Split(collision.Angle(Physical), engine, CharacterDefeated.Explode);
                }
                else
                {
                    // This reflects the other object's velocity, not the asteroid's own.
                    ChangeDirection(collision.ObjectNormal(Physical), collision.ObjectVelocity(Physical));
                    if (_Stability == AsteroidStability.Unstable)
                    {
                        _Stability = AsteroidStability.Critical;
                    }
                }
            }
        }

        /// <summary>
        /// Performs required action when an object triggers a collision with an asteroid object with terrain
        /// </summary>
        /// <param name="collision">Details of the collision</param>
        /// <param name="engine">Engine state</param>
        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            if (_Stability == AsteroidStability.NoContact)
            {
                Split(collision.Projection.Angle(), engine, CharacterDefeated.Explode);
            }
            else
            {
                ChangeDirection(collision.Normal, collision.Velocity);

                if (_Stability == AsteroidStability.Unstable)
                {
                    _Stability = AsteroidStability.Critical;
                }
            }
        }

        /// <summary>
        /// Takes as asteroid and changed its direction using two vectors.
        /// </summary>
        /// <param name="normal">Representing the normal from the asteroid centre</param>
        /// <param name="initialVelocity">The velocity that the asteroid is coming into contact with, normally their current direction</param>
        private void ChangeDirection(Vector2 normal, Vector2 initialVelocity)
        {
            ((MovingPlatformObject)Physical).Velocity = Vector2.Reflect(initialVelocity, normal);
        }

        /// <summary>
        /// Reaction to a hit projectile (apart from removing the projectile)
        /// </summary>
        /// <param name="damage">The damage caused by the projectile</param>
        /// <param name="angle">The angle the projectile was moving in</param>
        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            if (Active)
            {
                // Any hit, even one that leaves the asteroid alive, arms an unstable asteroid.
                base.Hit(damage, angle, engine);
                if (_Stability == AsteroidStability.Unstable)
                {
                    _Stability = AsteroidStability.Critical;
                }

                if (_Health.IsDead)
                {
                    // Only a kill by a hit drops tokens; contact and critical splits only explode.
                    Split(angle, engine, CharacterDefeated.Explode | CharacterDefeated.DropTokens);
                }
            }
        }

        /// <summary>
        /// Splits the current asteroid up into its child pieces (depending on type, anywhere from none as it goes to the next
        /// level, to up to 6 for Shatter)
        /// </summary>
        /// <param name="angle">The angle the combining object hit it at</param>
        private void Split(Angle angle, RoseEngine engine, CharacterDefeated defeatFlags)
        {
            //Kill this object but leave it active until its all split
            Kill(engine, 1, angle, defeatFlags);

            //Setup for next mode
            AsteroidType newType;
            int methodCount;
            switch ((AsteroidType)_SubType)
            {
                case AsteroidType.Large:
                case AsteroidType.Invincible:
                    {
                        newType = AsteroidType.Medium;
                        methodCount = 2;
                        break;
                    }
                case AsteroidType.Medium:
                    {
                        newType = AsteroidType.Small;
                        methodCount = 2;
                        break;
                    }
                case AsteroidType.SmallNoContact:
                case AsteroidType.Small:
                default:
                    {
                        methodCount = 0;
                        newType = AsteroidType.Small; //Didnt matter
                        // Only the small-type branch counts down the shared token counter.
                        _TokenCounter -= 1;
                        break;
                    }
                case AsteroidType.ThreeParts:
                    {
                        //Break into three mediums
                        methodCount = 3;
                        newType = AsteroidType.Medium;
                        break;
                    }
                case AsteroidType.Shatter:
                    {
                        //Break into six smalls
                        methodCount = 6;
                        newType = AsteroidType.Small;
                        break;
                    }
                case AsteroidType.LargeNoPartsOrContact:
                    {
                        methodCount = 0;
                        newType = AsteroidType.Small;
                        break;
                    }
            }

            // When there are no pieces, the loop below does nothing. For 3 pieces the offset is a
            // third of a circle, for 6 a sixth.
            Angle locOffset = Angle.Circle / methodCount;
            Angle locAngle = angle + locOffset;
            for (int i = 0; i < methodCount; i++)
            {
                RoseAsteroid newCharacter = RoseAsteroid.Get(newType, locAngle);
                if (newCharacter != null)
                {
                    newCharacter.SetPosition(Position);
                    MovingPlatformObject physical = (MovingPlatformObject)newCharacter.Physical;

                    // Each piece gets half the parent's velocity on top of its own spread
                    // velocity.
                    physical.Velocity += ((MovingPlatformObject)Physical).Velocity * 0.5f;
                    newCharacter.Orientation = physical.Velocity.Angle(); //New asteroid should be facing where it moves
                    // The angle advances only when a piece was actually spawned.
                    locAngle += locOffset;
                    engine.ObjectManager.AddNPC(newCharacter);
                }
            }

            // The counter is shared by all asteroids. It starts at 1, so the first small destroyed
            // drops a token, then one drops every fifth.
            if (_TokenCounter <= 0) //Time to spawn a token!
            {
                _TokenCounter = SmallTokenCount;
                DropTokens(engine, 1);
            }
        }

        /// <summary>
        /// Resets the entity to its initial state
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            _Health = _DefaultHealth;
            _Stability = _DefaultStability;
            _CriticalTimer = CharCriticalTimer;
            ((MovingPlatformObject)Physical).Velocity = _DefaultVelocity;

            // Loaded asteroids stay in focus after a reset, matching how Load sets them.
            if (Loaded)
            {
                Physical.FocusRules = FocusRules.AlwaysInFocus;
            }
        }

        /// <summary>
        /// Sets the token drop counter back to its starting value
        /// </summary>
        internal static void ResetTokenCounter()
        {
            _TokenCounter = SmallTokenStart;
        }

        #endregion Local Methods
        #region Serialisation

        /// <summary>
        /// Loads an asteroid of the specified type
        /// </summary>
        /// <param name="stream">Current stream of data</param>
        /// <returns>A loaded character</returns>
        internal static RoseAsteroid Load(BMaxStream stream, byte subType, Angle orientation)
        {
            AsteroidStability stability = (AsteroidStability)stream.ReadByte();
            // The result is assumed non-null here; an exhausted pool would make the next line
            // throw.
            RoseAsteroid newCharacter = RoseAsteroid.Get((AsteroidType)subType, orientation, stability);
            newCharacter.Physical.FocusRules = FocusRules.AlwaysInFocus;
            return newCharacter;
        }
        #endregion Serialisation
    }
}
