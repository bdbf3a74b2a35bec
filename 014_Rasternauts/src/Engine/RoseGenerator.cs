namespace Rasternauts.Engine
{
    using Calranix.BMaxStream;
    using Calranix.LanviVio;
    using AllaLin;
    using RenraLor;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    // Generator spawns things in aRe:Volution. They are the base of all operations for Rasternauts,
    // and by killing them, they can be inceasingly weakened and eventually the game progress will be.
    internal class RoseGenerator : RoseSpawn
    {
        private const float CharSpriteScale = 1; // The scale of the image, not to be confused with the generator's actual size.
        private const float CharMinSize = 0.75f; // The minimum size the generator can drop to.
        private const int CharMaxTimerSpeed = 5; // The Timer Speed is changed depending on the size.

        private const float CharHealth = 20; // The amount of hit points the generator has at full.

        private const float CharRadius = 0.9375f; // Close to a SingleTile.
        private const int CharTokens = 5;

        private static AnimTexture _Texture; // The textures used to represent the generator.
        private static BoundingArea _BoundArea; // The full-size BoundingArea each generator copies, which never changes.

        // Provides access to the generators Emitter component.
        internal Emitter Emitter
        {
            get { return (Emitter)((Composite<LanviVioObject>)Visual)[1]; }
            set { ((Composite<LanviVioObject>)Visual)[1] = value; }
        }
        // Provides access to the generators Sprite component.
        internal Sprite Sprite
        {
            get { return (Sprite)((Composite<LanviVioObject>)Visual)[0]; }
            set { ((Composite<LanviVioObject>)Visual)[0] = value; }
        }

        // Default constructor.
        internal RoseGenerator()
            : this(SpawnType.Random, null, false, Angle.Zero, Angle.Zero, 1000, 1, 0, 20, true)
        {
        }
        internal RoseGenerator(SpawnType spawnType, string spawnProfile, bool useAngle, Angle angle, Angle angleRange, int rate, int concurrentSpawns, float speed, int totalSpawns, bool rolling, int defaultTimer = -1)
            : base(spawnType, spawnProfile, true, useAngle, angle, angleRange, rate, concurrentSpawns, speed, totalSpawns, rolling, defaultTimer)
        {
            // Build the visual representation.
            Color col = new Color(255, 0, 255);
            Composite<LanviVioObject> cmp = new Composite<LanviVioObject>(2);
            cmp.AddObject(new Sprite(_Texture));
            // The emitter is sized to the generator's smallest radius, so it stays inside the
            // sprite at every size.
            cmp.AddObject(RoseParticle.CreateEmitter(Vector2.Zero, EmitterType.Sun, ParticleType.Fire, 1, Angle.Zero, col * 0.5f, CharRadius * CharMinSize));
            Visual = cmp;
            Visual.Color = col;
            Visual.Z = -20;

            // Add the bounding area: each generator gets its own circle, since SetSize resizes it.
            Physical.CollisionSupport = CollisionSupport.Report;
            Physical.BoundingArea = new BoundingCircle(_BoundArea.Radius);

            // Add hit points, so we can damage the generator.
            _Health = new HitPoints(CharHealth);

            // Fix the scale back as per parents spec' (it was 0.5 and should be 1).
            Sprite.Scale = new Vector2(CharSpriteScale);

            // Generators are the most rewarding benefit, so drop more tokens when they are destroyed.
            _TokensDropped = CharTokens;
        }

        // Loads content (graphics and sounds) for this class.
        internal static void LoadContent(ContentManager content)
        {
            // Set the bounding area, this won't change over the course of the game.
            _BoundArea = new BoundingCircle(CharRadius);
            // Just one graphic to load.
            _Texture = new AnimTexture(content.Load<Texture2D>("Graphics/Characters/Vectors/Generator"), 128, 128);
            _Texture.SetAllHandles(64, 64);
        }

        // Hits the generator from a projectile.
        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            base.Hit(damage, angle, engine);

            // Handle the generator's size depending on its health.
            float percentage = (float)Health.Value / 200f;
            // Size grows linearly with health: at 0 health it is CharMinSize, and at full health
            // (CharHealth, held as 200) with NearRange 0.25 it is 0.75 + 0.25 = 1.0.
            SetSize(CharMinSize + NearRange * percentage);
            // Timer speed falls as health rises: at 0 health it is 5, and at a percentage of 1 it
            // is 5 - 4 = 1.
            _TimerSpeed = CharMaxTimerSpeed - CharMaxTimerSpeed * 0.8f * percentage;

            // If the damage killed it, deal with it.
            if (_Health.IsDead)
                Kill(engine, 1, Angle.Zero, CharacterDefeated.Explode | CharacterDefeated.DropTokens);
        }
        // Sets the generator's size.
        private void SetSize(float size)
        {
            Sprite.Scale = new Vector2(size * CharSpriteScale);
            // This writes to the generator's own BoundingArea; the shared _BoundArea keeps the
            // full size.
            Physical.BoundingArea.Radius = CharRadius * size;
        }

        // Causes the generator to be defeated.
        internal override void SetDefeated(RoseEngine engine, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            base.SetDefeated(engine, defeatFlags);
        }

        // Tests if the generator can be harmed by a projectile.
        internal override bool CanProjectileDamage(RoseProjectile.Impact impact, out bool destroyProjectile)
        {
            bool damage = base.CanProjectileDamage(impact, out destroyProjectile);

            // Projectiles that hit a generator are always destroyed, whether or not they deal
            // damage.
            destroyProjectile = true; // This'll be a wall when it's active.

            return damage;
        }
        // Resets the generator back to its maximum health.
        internal override void Reset()
        {
            base.Reset();
            // Size is restored before health, since Hit would otherwise leave the generator shrunk
            // from its last damage.
            SetSize(1);
            _Health = new HitPoints(CharHealth);
        }

        // Loads a RoseGenerator from a stream.
        internal static RoseGenerator Load(BMaxStream stream, Angle orientation)
        {
            // Get spawn type.
            SpawnType spawnType = (SpawnType)stream.ReadInt();
            // Get use zone angles (?)
            bool useAngle = stream.ReadBool();
            // Get zone forward angle.
            Angle angle = Angle.FromDegrees(stream.ReadFloat());
            // Get concurrent spawns.
            int concurrentSpawns = stream.ReadInt();
            // Get profile (characters allowed string).
            string profile = stream.ReadString().Trim();
            // Get rate.
            int rate = stream.ReadInt();
            // Get default timer.
            int defaultTimer = stream.ReadInt();
            // Get amount to spawn in total.
            int total = stream.ReadInt();
            // Get rolling.
            bool rolling = stream.ReadBool();
            // Temporary value.
            float scaleY = stream.ReadFloat();

            // Build the generator.
            return new RoseGenerator(spawnType, profile, useAngle, orientation, angle, rate, concurrentSpawns, scaleY, total, rolling, defaultTimer);
        }
    }
}
