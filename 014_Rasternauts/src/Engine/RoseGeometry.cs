/*
 * Defines pooled geometric enemy shapes whose behaviour depends on a subtype byte chosen when a
 * shape is taken from the pool. LoadContent builds the shared texture, the bounding circles and a
 * pool of 70. Get then takes an instance, reinitialises it and applies that type's health, speed,
 * collision settings and look. Each frame, Update decides whether the AI may steer, UpdateAI picks
 * a heading for the type, and the overridden Move turns that heading into velocity, while the
 * collision handlers kill, bounce or reflect the shape. A static counter shared by all instances
 * spaces out token drops.
 */
namespace Rasternauts.Engine
{
    using System;
    using Calranix;
    using Calranix.LanviVio;
    using Calranix.BMaxStream;
    using AllaLin;
    using RenraLor;
    using Calranix.Pool;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    internal class RoseGeometry : RoseAir
    {
        internal enum GeometryType
        {
            Homer = 0,
            Buzzer = 1,
            Brute = 2,
            Invincible = 3,
            Shard = 4,
            Ricochet = 5,
        }

        // Geometry
        private const float CharHomerSpeed = 3.0f;
        private const float CharBuzzerSpeed = 3.0f;
        private const float CharBouncerSpeed = 15.0f;
        private const float CharBruteSpeed = 0.5f;
        private const float CharAcceleration = 5.0f;

        private const float HPWeakest = 0.1f;
        private const float CharHealth = HPWeakest;
        private const float CharBruteHealth = 30;

        private const float CharRadius = 1f / 3f;
        private const float CharBigRadius = 1f * 0.75f;
        private const float CharSmallRadius = 1f * 0.25f;

        private const CollisionSupport CharBaseCollision = CollisionSupport.Report | CollisionSupport.Terrain | CollisionSupport.Object;
        private const CollisionSupport CharCollision = CollisionSupport.Report | CollisionSupport.Terrain | CollisionSupport.Object;
        private const float CharMass = 0; // Infinite

        private const float CharRange = 4 * 1f;
        /// <summary>
        /// Squared range, compared with squared distances in UpdateAI so no square root is needed;
        /// a range of 4 gives 16.
        /// </summary>
        private const float CharRange2 = CharRange * CharRange;

        private const double RandomAngleModifier = 20.0 * (Math.PI / 180.0);  // 20 degrees in radians

        private const int CharTokenRate = 8;
        private const int CharTokenStart = 1;
        /// <summary>
        /// Shared by all instances and counted down only by defeats that carry DropTokens; it
        /// starts at the full rate, and ResetTokenCounter sets it to 1 so that the next such defeat
        /// drops a token.
        /// </summary>
        private static int _TokenCounter = CharTokenRate;

        private const int PoolSize = 70;

        /// <summary>
        /// Static content shared by every instance; LoadContent must run before any instance is
        /// built or taken, because the constructor reads _Texture and Get reads _Pool.
        /// </summary>
        private static AnimTexture _Texture;
        private static BoundingArea[] _BoundArea;
        private static Pool<RoseGeometry> _Pool;

        // INSTANCE
        private bool _Act;
        /// <summary>
        /// Health as set by SetupGeometry, which Reset restores.
        /// </summary>
        private HitPoints _DefaultHealth;

        internal override Angle Orientation
        {
            get { return base.Orientation; }
            set
            {
                base.Orientation = value;
                // Keeps the sprite rotation in step with the orientation, and is skipped while no
                // visual is attached.
                if (Visual != null) ((Sprite)Visual).Rotation = value; 
            }
        }

        public RoseGeometry()
        {
            // Every pooled shape shares one sprite sheet; UpdateGraphics picks the frame for each
            // type.
            Visual = new Sprite(_Texture, 0);
            Visual.BlendState = BlendState.Additive;
            Visual.Z = Z_Geometry;
            Visual.Mode = LanviVioObject.RenderMode.Object;
            _CollisionDamage = new HitPoints(1.0f);
            this._Drowns = false;
            ((MovingPlatformObject)this.Physical).WorldBoundary = PlatformBoundary.None;
        }

        private void Setup(GeometryType geomType)
        {
            // The type is stored in _SubType and read back by UpdateGraphics, UpdateAI and the
            // collision handlers, so it must be set before any of them runs.
            this._SubType = (byte)geomType;
            this.SetupGeometry( geomType );
            this.UpdateGraphics();
            this.SetAction((int)ActionType.Hover, 0, false);
        }

        internal void SetupGeometry(GeometryType geomType)
        {
            MovingPlatformObject physical = this.Physical as MovingPlatformObject;
            switch (geomType)
            {
            case GeometryType.Homer:
                this._Health = new HitPoints(CharHealth);
                this.TopSpeed = CharHomerSpeed;
                this._Acceleration = CharAcceleration;
                physical.CollisionSupport = CharCollision;
                physical.FocusRules = FocusRules.NoUpdate;
                physical.BoundingArea = _BoundArea[0];
                physical.Mass = CharMass;
                break;

            case GeometryType.Buzzer:
                this._Health = new HitPoints(CharHealth);
                this.TopSpeed = CharBuzzerSpeed;
                this._Acceleration = CharAcceleration;
                physical.CollisionSupport = CharCollision;
                physical.FocusRules = FocusRules.NoUpdate;
                physical.BoundingArea = _BoundArea[0];
                physical.Mass = CharMass;
                break;

            // Brute keeps the base collision and leaves mass as it was, unlike the other
            // types.
            case GeometryType.Brute:
                this._Health = new HitPoints(CharBruteHealth);
                this.TopSpeed = CharBruteSpeed;
                this._Acceleration = CharAcceleration;
                physical.CollisionSupport = CharBaseCollision;
                physical.FocusRules = FocusRules.NoUpdate;
                physical.BoundingArea = _BoundArea[1];
                break;

            // Zero acceleration sends Move to the base implementation; the focus rules stay the
            // normal ones.
            case GeometryType.Invincible:
                this._Health = HitPoints.Invincible;
                physical.CollisionSupport = CharCollision;
                this.TopSpeed = CharHomerSpeed;
                this._Acceleration = 0;
                physical.FocusRules = FocusRules.NoUpdate;
                physical.BoundingArea = _BoundArea[1];
                break;

            // Shard and Ricochet set no top speed or focus rules here, and with zero acceleration
            // they leave their motion to the base Move and to reflection off terrain.
            case GeometryType.Shard:
            case GeometryType.Ricochet:
                this._Health = new HitPoints(CharHealth);
                physical.CollisionSupport = CharCollision;
                this._Acceleration = 0;
                physical.BoundingArea = _BoundArea[2];
                physical.Mass = CharMass;
                break;

            default:
                this._Health = new HitPoints(CharHealth);
                break;
            }

            this._DefaultHealth = this._Health;
        }

        public static RoseGeometry Get(GeometryType geomType)
        {
            // A null from the pool is passed straight back to the caller without any setup.
            RoseGeometry geometry = _Pool.Get();
            if (geometry != null)
            {
                geometry.Initialise();
                geometry.Setup(geomType);
            }
            return geometry;
        }

        public override void Return()
        {
            // Base cleanup runs before the instance is handed back to the pool for reuse.
            base.Return();
            _Pool.Return(this);
        }

        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        public override void Initialise()
        {
            base.Initialise();
            this._Act = false;
        }

        internal static void LoadContent(ContentManager content)
        {
            // Index 0 is the normal circle (Homer, Buzzer), 1 the big one (Brute, Invincible) and
            // 2 the small one (Shard, Ricochet).
            _BoundArea = new BoundingArea[4];
            _BoundArea[0] = new BoundingCircle(CharRadius);
            _BoundArea[1] = new BoundingCircle(CharBigRadius);
            _BoundArea[2] = new BoundingCircle(CharSmallRadius);

            _Texture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Characters/Vectors/Geometry"), 96, 96, false);
            // Puts the handle at the centre of each 96 by 96 frame, so the sprite rotates about
            // its middle.
            _Texture.SetAllHandles(48, 48);
            _Pool = new Pool<RoseGeometry>(PoolSize, true, true, true);
        }

        private void UpdateGraphics()
        {
            ((Sprite)this.Visual).DefaultFrame = this._SubType;
            // The frame index equals the type value, except that Shard and Ricochet both use frame
            // 4.
            switch ((GeometryType)this._SubType)
            {
            case GeometryType.Homer:
                this.Visual.Color = new Color(0, 255, 255, 255);
                break;

            case GeometryType.Buzzer:
                this.Visual.Color = new Color(255, 180, 0, 255);
                break;

            case GeometryType.Brute:
                this.Visual.Color = new Color(0, 255, 180, 255);
                break;

            case GeometryType.Invincible:
                this.Visual.Color = new Color(255, 0, 255, 255);
                break;

            case GeometryType.Shard:
            case GeometryType.Ricochet:
                this.Visual.Color = new Color(255, 0, 0, 255);
                ((Sprite)this.Visual).DefaultFrame = 4;
                // Shard and Ricochet act from the start instead of waiting in Update to slow down.
                this._Act = true;
                break;
            }
        }

        internal override void Update(int time, RoseEngine engine)
        {
            // After Initialise, or after a Brute's terrain bounce, _Act stays false until the
            // speed drops to TopSpeed or below, so the AI does not steer while a faster push is
            // still carrying the shape; once set it stays set.
            if (!this._Act && ((MovingPlatformObject)this.Physical).Velocity.Length() <= this.TopSpeed)
                this._Act = true;
            base.Update(time, engine);
        }

        protected override void UpdateAI(int time, RoseEngine engine)
        {
            if (this._Act)
            {
                Angle angle;
                GeometryType geometryType = (GeometryType)this._SubType;
                switch (geometryType)
                {
                case GeometryType.Homer:
                case GeometryType.Buzzer:
                case GeometryType.Brute:
                    // Homer, Buzzer and Brute head for the player's centre; a Buzzer within range
                    // turns away instead, and its heading wavers by the 20-degree modifier.
                    Vector2 centre = engine.Player.Physical.Bound.Centre;
                    angle = this.Position.AngleAToB(centre);
                    float range2 = (centre - this.Physical.Bound.Centre).LengthSquared();
                    if (geometryType == GeometryType.Buzzer && range2 <= CharRange2)
                    {
                        angle.Reverse(); // FLEE!
                        angle.Waver((Angle)RandomAngleModifier);
                    }
                    break;

                case GeometryType.Shard:
                case GeometryType.Ricochet:
                    angle = ((MovingPlatformObject)this.Physical).Velocity.Angle();
                    break;

                case GeometryType.Invincible:
                default:
                    // Invincible keeps its orientation, which terrain reflection updates, so it
                    // travels straight between bounces.
                    angle = this._Orientation;
                    break;
                }
                this.SetAction((int)ActionType.Fly, angle, false);
            }
        }

        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            RosePlayer pl = obj as RosePlayer;
            if (pl != null)
            {
                pl.Hit(this._CollisionDamage, collision.Angle(pl.Physical), engine);
                // The player always takes the contact damage; the shape dies from the contact
                // unless it is invincible.
                if (this._Health != HitPoints.Invincible)
                    this.Kill(engine, 1, Angle.Zero, CharacterDefeated.Explode);
            }
        }

        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            GeometryType geomType = (GeometryType)this._SubType;
            MovingPlatformObject pt = this.Physical as MovingPlatformObject;
            switch (geomType)
            {
            case GeometryType.Homer:
            case GeometryType.Buzzer:
            case GeometryType.Shard:
                this.Kill(engine, 1, Angle.Zero, CharacterDefeated.Shatter);
                break;
            case GeometryType.Brute:
                pt.Velocity.ApplyCollisionNormal(collision.Normal);

                // Within this case only the angle test decides. A surface whose normal is within
                // an eighth of Angle.Circle of up pushes the Brute off along that normal by the
                // larger of half its speed and its top speed: a speed of 4 gives a push of 2
                // rather than 0.5. Any other surface flips the incoming horizontal velocity.
                if (geomType != GeometryType.Brute || collision.Normal.Angle().Near(Angle.Up, Angle.Circle * 0.125))
                {
                    pt.Velocity += collision.Normal * (float)Math.Max(pt.Velocity.Length() * 0.5, this.TopSpeed);
                }
                else
                {
                    pt.Velocity.X = -collision.Velocity.X;
                }

                // The Brute stops steering until it has slowed back to TopSpeed, so the AI does
                // not cancel the bounce.
                this._Act = false;
                break;

            case GeometryType.Invincible:
            case GeometryType.Ricochet:
                // Reflecting the incoming velocity about the normal mirrors the path; the
                // orientation follows it so that the Invincible's AI keeps the new heading.
                pt.Velocity = Vector2.Reflect(collision.Velocity, collision.Normal);
                this._Orientation = pt.Velocity.Angle();
                break;
            }
        }

        protected override void Move(float time, Angle angle, float topSpeed, float acceleration = 0, float minSpeed = 0)
        {
            MovingPlatformObject pt = this.Physical as MovingPlatformObject;
            // Only a positive acceleration uses this steering model; zero, as Invincible, Shard
            // and Ricochet set it, falls through to the base Move.
            if (acceleration > 0)
            {
                // always accelerate if briefly facing wrong way:
                if (!angle.Near(this._Orientation, Angle.FromDegrees(15.0)))
                    acceleration *= 2f;

                // Velocity grows by acceleration times time along the wanted heading; if its
                // length then passes topSpeed, say 3.4 against 3, it is rescaled to 3 in the same
                // direction.
                Vector2 v = VectorExtensions.CreateMagnitude(acceleration, angle) * time;
                pt.Velocity += v;

                if (pt.Velocity.Length() > topSpeed)
                    pt.Velocity = VectorExtensions.CreateMagnitude(topSpeed, pt.Velocity.Angle());
            }
            else
                base.Move(time, angle, topSpeed, acceleration, minSpeed);
        }

        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            base.Hit(damage, angle, engine);
            // A defeat by damage explodes and may drop tokens, unlike deaths from contact, which
            // never pass DropTokens.
            if (this._Health.IsDead)
                this.Kill(engine, 1, angle, CharacterDefeated.Explode | CharacterDefeated.DropTokens);
        }

        internal override void SetDefeated(RoseEngine engine, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            base.SetDefeated(engine, defeatFlags);

            // Spin a wheel to decide whether to drop a Time Token
            if ((defeatFlags & CharacterDefeated.DropTokens) != 0 && --_TokenCounter <= 0)
            {
                _TokenCounter = CharTokenRate;
                this.DropTokens(engine, CharTokenStart);
            }
        }

        internal override void Reset()
        {
            base.Reset();
            this._Health = this._DefaultHealth;
        }

        internal static void ResetTokenCounter()
        {
            _TokenCounter = CharTokenStart;
        }

        internal static RoseGeometry Load(BMaxStream stream, byte subType)
        {
            // The stream is not read; the shape is rebuilt from its subtype alone and is null if
            // the pool gives none.
            return RoseGeometry.Get((GeometryType)subType);
        }
    }
}
