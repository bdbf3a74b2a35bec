/*
 * Manages collectible tokens drawn from a fixed pool of 300, each with a sprite, a moving physics
 * body and a point light. LoadContent creates the shared texture, bounds and pool, and
 * SetupTokenLights then attaches a light to every pooled token; Get relies on both. A token's type
 * sets its lifetime and when a living player may collect it. Update counts the lifetime down and
 * destroys the token with a small explosion, terrain hits make it bounce and spark, and Return
 * puts it back in the pool.
 */
using Microsoft.Xna.Framework;
using Calranix;
using Calranix.BMaxStream;
using AllaLin;
using Calranix.Pool;
using RenraLor;
using Calranix.LanviVio;
using Calranix.Action;

namespace Rasternauts.Engine
{
    internal class RoseToken : RoseObject
    {
        /// <summary>
        /// Stable tokens have no lifetime, Dropped and Scattered last 5000 ms, and Lost lasts 500
        /// ms and is never collectable.
        /// </summary>
        internal enum TokenType { Stable, Dropped, Scattered, Lost }
        private const float TokenRadius = 0.4375f;  // Physical.Radius            
        private const int TokenLifetime = 5000;
        private const int TokenLostLifetime = 500;
        private const float TokenSpeed = 15;
        /// <summary>
        /// A Scattered token can be picked up only once its remaining time falls below this, that
        /// is 1500 ms after it appears.
        /// </summary>
        private const int TokenLostPickup = 3500;
        private const float TokenMass = 0.8f;
        private const float TokenStaticMass = 0.0f;
        private const float TokenLightRadius = 4f;
        private const float LightColorFactor = 1f;
        private const int TokenFlashInterval = 500;
        private const float TokenBounceSpeed = 0.65f; // Must error on the side of safety to always bounce the right way if given an incorrect normal
        private const float TokenTinkleSpeedSquared = 9f;
        private const int TokenColours = 7;
        internal int Frame { get {return ((Sprite)Visual).DefaultFrame; } set { ((Sprite)Visual).DefaultFrame = value; } }

        private const int PoolSize = 300;
        private static AnimTexture _Texture;
        private static BoundingArea _BoundArea;
        private static Pool<RoseToken> _Pool; 
        private TokenType _Type;
        private int _Timer;        
        private Color _SparkColor;

        public RoseToken()
        {
            Physical = new MovingPlatformObject(this);
            Physical.BoundingArea = _BoundArea;
            Visual = new Sprite(_Texture, 0);
            Visual.ForcePixelSnap = true;
            SetPosition(Vector2.Zero, -1, 0);
            Physical.CollisionSupport = CollisionSupport.All;
        }
        /// <summary>
        /// Only the timer, flashing and mass depend on type here. _Type stays as Initialise left it
        /// unless the caller sets it.
        /// </summary>
        private void Setup(bool staticToken, TokenType type, Vector2 position)
        {            
            SetFrame(RandomNumber.Int(0, TokenColours - 1));
            MovingPlatformObject physical = (MovingPlatformObject)Physical;
            // Static tokens are created with gravity off.
            physical.UseGravity = !staticToken;
            switch (type)
            {
                case TokenType.Stable:
                    _Timer = 0;
                    physical.Mass = TokenMass;
                    break;
                case TokenType.Dropped:
                    _Timer = TokenLifetime;
                    physical.Mass = TokenMass;
                    break;
                case TokenType.Scattered:
                    _Timer = TokenLifetime;
                    // The 1500 ms given to Flash (5000 - 3500) equals the wait before pickup is
                    // allowed.
                    Visual.Flash(Color.Gray, TokenLifetime - TokenLostPickup, TokenFlashInterval);                    
                    physical.Mass = TokenMass;
                    break;
                case TokenType.Lost:
                    _Timer = TokenLostLifetime;
                    break;
            }

            SetPosition(position, -40, 0);
        }
        /// <summary>
        /// Each of the seven frames has its own spark colour, which is also used for the light; a
        /// frame outside 0 to 6 keeps the previous spark colour. Light must already exist, which
        /// SetupTokenLights provides.
        /// </summary>
        private void SetFrame(int frame)
        {
            Frame = frame;
            switch (Frame)
            {
                case 0:
                    _SparkColor = new Color(0xFF, 0x30, 0x30);
                    break;
                case 1:
                    _SparkColor = new Color(0xFF, 0x7F, 0x30);
                    break;
                case 2:
                    _SparkColor = new Color(0xFF, 0xFF, 0x30);
                    break;
                case 3:
                    _SparkColor = new Color(0x30, 0xFF, 0x30);
                    break;
                case 4:
                    _SparkColor = new Color(0x30, 0xFF, 0xFF);
                    break;
                case 5:
                    _SparkColor = new Color(0x30, 0x7F, 0xFF);
                    break;
                case 6:
                    _SparkColor = new Color(0xFF, 0x30, 0xFF);
                    break;
            }
            Light.Color = Color.Multiply(_SparkColor, LightColorFactor);
        }
        /// <summary>
        /// Returns null when the pool yields none, so callers must check. A reused token is
        /// reinitialised before setup.
        /// </summary>
        public static RoseToken Get(bool staticToken, TokenType type, Vector2 position)
        {
            RoseToken token = _Pool.Get();
            if (token != null)
            {
                token.Initialise();
                token.Setup(staticToken, type, position);                
            }
            return token;
        }
        /// <summary>
        /// Launches a non-static token at TokenSpeed times speed in the given direction, so speed
        /// 0.5 gives a magnitude of 7.5. It also records the type, so the pickup rules follow it.
        /// </summary>
        public static RoseToken Get(Vector2 position, Angle angle, float speed = 1f, TokenType type = TokenType.Stable)
        {
            RoseToken token = Get(false, type, position);
            if (token != null)
            {
                ((MovingPlatformObject)token.Physical).Velocity = VectorExtensions.CreateMagnitude(TokenSpeed * speed, angle);
                token._Type = type;
            }
            return token;
        }
        public override void Return()
        {
            base.Return();
            _Pool.Return(this);
        }
        public static PoolMetric GetPoolMetrics() { return _Pool.GetMetrics(); }

        /// <summary>
        /// Clears state left by a previous use, including any flash still running.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            _Timer = 0;
            _Type = TokenType.Stable;            
            Visual.StopFlash();
        }
        internal static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // Bounds and texture are set before the pool is created, since the constructor reads
            // both.
            _BoundArea = new BoundingCircle(TokenRadius);
            _Texture = new AnimTexture(content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/Objects/Token"), 45, 45);
            _Texture.SetAllHandles(24f, 24f);            
            _Pool = new Pool<RoseToken>(PoolSize, true, true, true);
        }
        internal static void SetupTokenLights()
        {
            // Takes every pooled token out at once so each gets its own light, then returns them
            // all.
            for (int i = 0; i < PoolSize; i++)
            {
                RoseToken token = _Pool.Get();
                LanviVioObject tokenLight = RoseLight.CreateLight(RoseLight.LightGraphics.Raster, RoseLight.LightType.Point, RoseLight.LightSize.Small);
                ((Sprite)tokenLight).Scale = new Vector2(TokenLightRadius);
                tokenLight.Mode = LanviVioObject.RenderMode.Both;
                token.Light = tokenLight;
            }
            _Pool.ReturnAll();
        }
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            // Lost tokens, and Scattered tokens in their first 1500 ms, are ignored; a dead player
            // cannot collect.
            if (_Type == TokenType.Dropped || _Type == TokenType.Stable || (_Type == TokenType.Scattered && _Timer < TokenLostPickup))
            {
                if (obj is RosePlayer)
                {
                    RosePlayer player = obj as RosePlayer;
                    if (!player.Health.IsDead)
                    {
                        Active = false;
                        player.CollectToken(engine, this);
                        engine.EffectsManager.CreateTokenCollectSpark(Position, _SparkColor);
                    }
                }
            }
        }
        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            // Solid collision response            
            ((MovingPlatformObject)Physical).Velocity = Vector2.Reflect(collision.Velocity, collision.Normal) * TokenBounceSpeed;
            // Every hit bounces at 65% of the reflected velocity. Sound and a spark at the token's
            // base follow only when the incoming speed is at least 3, compared as a squared length
            // of 9 to avoid a square root.
            if (collision.Velocity.LengthSquared() >= TokenTinkleSpeedSquared)
            {
                engine.World.Audio.PlaySound(RoseSoundCategory.Token, 1, Position);
                Emitter spark = RoseParticle.CreateEmitter(new Vector2(Position.X, Physical.Bound.Bottom), EmitterType.Spark, ParticleType.Spark, 1, collision.Normal.Angle(), _SparkColor);
                if (spark != null)
                {
                    // The spark takes the token's depth.
                    spark.Z = Visual.Z;
                    engine.ObjectManager.World.AddVisual(spark);
                }
            }
        }
        internal override void Update(int time, RoseEngine engine)
        {
            // Check lifetime
            if (_Timer > 0)
            {
                // Only positive timers count down, so Stable tokens never expire. For example, a
                // Dropped token at 5000 ms with 16 ms frames is destroyed on the 313th update.
                _Timer -= time;
                if (_Timer <= 0)
                {
                    Destroy(engine);
                    engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Tiny,
                                Physical.Bound.Centre, _SparkColor);
                }
            }
        }        
        /// <summary>
        /// Reads x, y, layer and frame, then builds a static token with gravity off and zero mass.
        /// The stored frame replaces the random one and the token is flagged as loaded. Returns
        /// null when the pool is exhausted.
        /// </summary>
        internal static RoseToken Load(BMaxStream stream)
        {
            float x = stream.ReadFloat();
            float y = stream.ReadFloat();
            int layer = stream.ReadInt();
            int frame = stream.ReadInt();

            RoseToken token = RoseToken.Get(true, TokenType.Stable, new Vector2(x, y));
            if (token == null)
                return null;
            token.SetLayer(layer);
            token.SetFrame(frame);
            token.Loaded = true;
            ((MovingPlatformObject)token.Physical).Mass = TokenStaticMass;
            return token;
        }
    } // End of Class
} // End of Namespace
