/*
 * Adds a level hazard that pulls nearby objects while it is active and in focus, spins its spiral
 * sprite, and reacts to overlaps. It hits the player and then shuts itself off for a timed period
 * with an outward pulse, shatters other characters, and removes projectiles and tokens. Load reads
 * its placement and orbit setup from a level stream. The orbiting asteroids or tokens are spawned
 * on the first Update after SetOrbits or Reset, because spawning needs the engine. LoadContent
 * must run before any instance is built, since every constructor uses the shared static texture
 * and bounding circle.
 */
namespace Rasternauts.Engine
{
    using Calranix.BMaxStream;
    using Calranix.LanviVio;
    using AllaLin;
    using RenraLor;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    internal class RoseBlackHole : RoseObject
    {        
        private const float HoleRadius = 0.8854167f; // This is the radius of the hole graphic (in pixels) times 1 / 48 for conversion to meters

        /// <summary>
        /// Pulse uses these values. The pulse radius is the pull radius times this proportion, so
        /// 1.0 makes them equal: 10 for the large type and 5 for the small one.
        /// </summary>
        private const float PulseForce = 7.0f;
        private const float PulseRadiusProportion = 1.0f;

        /// <summary>
        /// Sets how long the hole stays off after hitting the player. Update also divides by it to
        /// turn _RotateSpeed into a per-update rotation.
        /// </summary>
        private const float DisabledTime = 1000.0f;

        /// <summary>
        /// The constructor picks one gravitation and radius pair per type: the large type pulls
        /// weakly over 10 units and the small type pulls strongly over 5.
        /// </summary>
        private const float LargeGravitation = 8.0f;
        private const float SmallGravitation = 20.0f;

        private const float LargeRadius = 10.0f;
        private const float SmallRadius = 5.0f;

        private const float SmallSpiralScale = 3.75f;

        private const float SmallSpiralRotateSpeed = -90.0f;

        /// <summary>
        /// The numeric values match the bytes that Load casts, so reordering members changes how
        /// levels load.
        /// </summary>
        internal enum BlackHoleType
        {
            LargeWeak = 0,
            SmallStrong = 1
        }

        internal enum OrbitType
        {
            Asteroids = 0,
            Tokens = 1, 
            Mixed = 2
        }

        /// <summary>
        /// CreateOrbitingObjects casts the first three values straight to
        /// RoseAsteroid.AsteroidType. SmallMix and LargeMix are first resolved through the arrays
        /// below.
        /// </summary>
        internal enum AsteroidType
        {
            Large = 0,
            Medium = 1,
            Small = 2,
            SmallMix = 3,
            LargeMix = 4
        }

        private static AnimTexture _Texture;
        private static BoundingArea _BoundArea;

        /// <summary>
        /// CreateOrbitingObjects cycles through these in order. For example, LargeMix with 5
        /// asteroids gives Large, Small, Small, Large, Small.
        /// </summary>
        private static AsteroidType[] SmallMixedAsteroids = new AsteroidType[]{ AsteroidType.Medium, AsteroidType.Small};
        private static AsteroidType[] LargeMixedAsteroids = new AsteroidType[] { AsteroidType.Large, AsteroidType.Small, AsteroidType.Small };
        
        private float _Gravitation;
        private float _Radius;

        private BlackHoleType _Type;

        private int _OrbitCount;
        private OrbitType _OrbitType;
        private AsteroidType _AsteroidType;
        
        private Angle _RotateSpeed;

        /// <summary>
        /// _State says whether the hole is active, meaning it pulls and harms. _DefaultState is the
        /// value Reset restores. _Timer counts down the disabled period, and the hole becomes
        /// active again once the timer reaches zero or below.
        /// </summary>
        private bool _State;
        private bool _DefaultState;
        private float _Timer;

        /// <summary>
        /// False means the orbiters still need spawning on the next Update.
        /// </summary>
        private bool _CreatedOrbiters;

        #region Properties

        /// <summary>
        /// Slot 0 of the composite is the spiral layer, the one whose rotation and scale are
        /// changed.
        /// </summary>
        internal Sprite Spiral
        {
            get
            {
                return ((CompositeSprite)this.Visual)[0];
            }
            set
            {
                ((CompositeSprite)this.Visual)[0] = value;
            }
        }

        #endregion

        #region Constructor

        internal RoseBlackHole()
            : this(BlackHoleType.LargeWeak, Vector2.Zero, false)
        {

        }

        internal RoseBlackHole(BlackHoleType type, Vector2 position, bool state)
        {
            this.Physical = new PlatformObject(this);

            this.Physical.BoundingArea = _BoundArea;

            CompositeSprite sprite = new CompositeSprite(_Texture);

            // Three layers share one texture and differ by blend state and by the frame set below.
            // The first, additive layer is the spiral and shows frame 2; the alpha-blended layer
            // shows frame 0; the last additive layer shows frame 1.
            sprite.AddObject(new Sprite(_Texture, BlendState.Additive, SamplerState.LinearClamp));
            sprite.AddObject(new Sprite(_Texture, BlendState.AlphaBlend, SamplerState.LinearClamp));
            sprite.AddObject(new Sprite(_Texture, BlendState.Additive, SamplerState.LinearClamp));

            sprite[0].DefaultFrame = 2;
            sprite[1].DefaultFrame = 0;
            sprite[2].DefaultFrame = 1;
            
            this.Visual = sprite;
            
            this.Spiral.Rotation = Angle.Zero;

            this._Type = type;
            
            switch (type)
            {
                case BlackHoleType.LargeWeak:

                    this._Gravitation = LargeGravitation;
                    this._Radius = LargeRadius;

                    this.Visual.Color = new Color(160,40,200);
                    this.Spiral.Scale = new Vector2(7.5f);
                    this._RotateSpeed = Angle.FromDegrees(-45.0f);

                    break;

                case BlackHoleType.SmallStrong:

                    this._Gravitation = SmallGravitation;
                    this._Radius = SmallRadius;

                    this.Visual.Color = Color.FromNonPremultiplied(200, 40, 40, 255);
                    this.Spiral.Scale = new Vector2(SmallSpiralScale);
                    this._RotateSpeed = Angle.FromDegrees(SmallSpiralRotateSpeed);

                    break;
            }

            // The state and the default are set together, so Reset returns the hole to the state
            // given here.
            this.SetState(state);
            this._DefaultState = state;

            this.Physical.CollisionSupport = CollisionSupport.Report;
            this.Physical.FocusRules = FocusRules.NoUpdate;

            this.SetPosition(position, 0, 0);
        }

        #endregion

        internal void SetOrbits(int count, OrbitType orbitType, AsteroidType asteroidType)
        {
            this._OrbitCount = count;
            this._OrbitType = orbitType;
            this._AsteroidType = asteroidType;

            // A count of 0 leaves nothing to spawn, so the flag starts true. Otherwise Update
            // calls CreateOrbitingObjects once.
            if (count == 0)
            {
                this._CreatedOrbiters = true;
            }
            else
            {
                this._CreatedOrbiters = false;
            }
        }

        internal void CreateOrbitingObjects(RoseEngine engine)
        {
            // The flag is set first so that Update does not spawn again on later frames.
            this._CreatedOrbiters = true;

            int nextMixedAsteroid = 0;

            Angle sectorTotal = Angle.Zero;

            // Only if more than one object to orbit
            if (this._OrbitCount > 1)
            {
                // With a single orbiter, sectorTotal stays zero and that object sits at angle
                // zero.
                sectorTotal = Angle.SectorSize(this._OrbitCount);
            }

            for (int i = 0; i < this._OrbitCount; i++)
            {
                Angle offsetAngle = Angle.Zero + (sectorTotal * i);

                // Each object starts 3 units out along its angle and moves at 8 units along the
                // angle plus ninety degrees, which is tangential to the hole.
                Vector2 offsetPosition = VectorExtensions.CreateMagnitude(3.0f, offsetAngle) + this.Position;
                Vector2 offsetVelocity = VectorExtensions.CreateMagnitude(8.0f, offsetAngle + Angle.Ninety);

                OrbitType orbitType = this._OrbitType;

                // Mixed orbits alternate by index: even indices are asteroids and odd ones are
                // tokens. For example, 4 orbiters give asteroid, token, asteroid, token.
                if (this._OrbitType == OrbitType.Mixed)
                {
                    if (i % 2 == 1)
                    {
                        orbitType = OrbitType.Tokens;
                    }
                    else
                    {
                        orbitType = OrbitType.Asteroids;
                    }
                }

                RoseObject element = null;

                switch (orbitType)
                {
                    case OrbitType.Asteroids:

                        AsteroidType type;

                        switch (this._AsteroidType)
                        {
                            case AsteroidType.SmallMix:
                                type = SmallMixedAsteroids[nextMixedAsteroid % SmallMixedAsteroids.Length];
                                break;

                            case AsteroidType.LargeMix:
                                type = LargeMixedAsteroids[nextMixedAsteroid % LargeMixedAsteroids.Length];
                                break;

                            default:
                                type = this._AsteroidType;
                                break;
                        }
                        
                        element = RoseAsteroid.Get((RoseAsteroid.AsteroidType)type, offsetAngle,
                            RoseAsteroid.AsteroidStability.Stable);

                        // Only asteroids advance this counter, so in a Mixed orbit the tokens do
                        // not skip entries in the mix sequence.
                        nextMixedAsteroid++;

                        break;

                    case OrbitType.Tokens:

                        element = RoseToken.Get(false, RoseToken.TokenType.Stable, Vector2.Zero);

                        break;
                }

                if (element != null)
                {
                    element.SetPosition(offsetPosition);

                    // Both asteroid and token physicals must be MovingPlatformObject, or this cast
                    // throws.
                    MovingPlatformObject mpo = (MovingPlatformObject)element.Physical;

                    mpo.Velocity = offsetVelocity;
                    mpo.GravState = MovingPlatformObject.GravitationState.Captured;
                    
                    switch (orbitType)
                    {
                        // Asteroids are registered as NPCs through a RoseCharacter cast, while
                        // tokens are added as plain objects.
                        case OrbitType.Asteroids:
                            engine.ObjectManager.AddNPC((RoseCharacter)element);
                            break;

                        case OrbitType.Tokens:
                            engine.ObjectManager.AddObject(element);
                            break;
                    }
                }
            }
        }

        #region Other Methods

        internal static void LoadContent(ContentManager content)
        {
            // These statics are shared by every black hole, so this must run before any
            // constructor. The sheet is cut into 128x128 frames with handles at the centre
            // (64,64).
            _BoundArea = new BoundingCircle(HoleRadius);

            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Black Hole"), 128, 128, false);
            _Texture.SetAllHandles(64, 64);
        }

        #endregion

        #region Update Methods

        internal override void Update(int time, RoseEngine engine)
        {
            if (!this._CreatedOrbiters)
            {
                this.CreateOrbitingObjects(engine);
            }

            // The countdown runs only while the timer is positive. Once it reaches zero or below,
            // the hole is re-enabled and the timer stays there until the next player hit.
            if (this._Timer > 0.0f)
            {
                this._Timer -= time;

                if (this._Timer <= 0.0f)
                {
                    this._State = true;
                }
            }

            // The pull applies only while the hole is both in focus and active. The spiral keeps
            // turning even while the hole is disabled.
            if (this.Physical.InFocus && this._State)
            {
                engine.World.Physical.AddGravitationalForce(this.Position, this._Gravitation, this._Radius);
            }

            // _RotateSpeed is degrees per 1000 time units. For example, the large hole (-45) with
            // time 16 turns by -0.72 degrees this update.
            Angle delta = this._RotateSpeed * (time / DisabledTime);

            Angle rotation = Spiral.Rotation + delta;

            rotation.Limit();

            this.Spiral.Rotation = rotation;
        }

       internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision,
			RoseEngine engine)
        {
            // Characters are affected only while the hole is active. Projectiles and tokens are
            // handled in any state.
            if (obj is RoseCharacter && this._State)
            {
                if (obj is RosePlayer)
                {
                    // Collided with player
                    ((RosePlayer)obj).Hit(new HitPoints(1.0f), collision.Angle(this.Physical), engine);

                    // Clearing _State makes later contacts skip the character branch, so the
                    // player takes one hit and then gets DisabledTime of respite along with the
                    // outward pulse.
                    this._State = false;
                    this._Timer = DisabledTime;

                    this.Pulse(engine);
                }
                else
                {
                    ((RoseCharacter)obj).SetDefeated(engine, CharacterDefeated.Shatter);
                }
            }
            else if (obj is RoseProjectile)
            {
                ((RoseProjectile)obj).Hit(Angle.Zero, engine);
            }
            else if (obj is RoseToken)
            {
                ((RoseToken)obj).Destroy(engine);
            }
        }

        /// <summary>
        /// SetState changes only _State and leaves _Timer alone, so a running countdown still
        /// re-enables the hole when it expires.
        /// </summary>
        internal override void SetState(bool state)
        {
            this._State = state;
        }

        internal override void ToggleState()
        {
            this.SetState(!this._State);
        }

        #endregion
        
        internal void Pulse(RoseEngine engine)
        {
            engine.World.Physical.AddForcePulse(this.Position, PulseForce, this._Radius * PulseRadiusProportion);

            engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, this.Position, this.Visual.Color);
        }

        internal override void Reset()
        {
			base.Reset();
			
			// The hole returns to its default state with the timer cleared. Orbit spawning is
			// re-armed whenever orbiters are configured.
			this.SetState(this._DefaultState);
            this._Timer = 0.0f;
            
            this._CreatedOrbiters = (this._OrbitCount == 0);
        }

        /// <summary>
        /// The stream holds x and y as floats, the layer as an int, the type as a byte, the state
        /// as a bool, then the orbit count, orbit type and asteroid type as bytes. Because the
        /// count is a byte, a hole has at most 255 orbiters.
        /// </summary>
        internal static RoseBlackHole Load(BMaxStream stream)
        {
            float x = stream.ReadFloat();

            float y = stream.ReadFloat();

            int layer = stream.ReadInt();

            BlackHoleType type = (BlackHoleType)stream.ReadByte();

            bool state = stream.ReadBool();

            // Read the orbiting details

            int orbitCount = (int)stream.ReadByte();

            OrbitType orbitType = (OrbitType)stream.ReadByte();
            AsteroidType asteroidType = (AsteroidType)stream.ReadByte();

            RoseBlackHole blackHole = new RoseBlackHole(type, new Vector2(x, y), state);

            blackHole.SetLayer(layer);

            blackHole.SetOrbits(orbitCount, orbitType, asteroidType);

            return blackHole;
        }
    }
}
