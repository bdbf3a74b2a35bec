using Calranix;
using Calranix.LanviVio;
using Microsoft.Xna.Framework;
using Calranix.Pad;
using AllaLin;
using RenraLor;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Creates particle emitters for one-off effects and adds them to the owning world, optionally
    /// with a positional sound and controller rumble.
    /// </summary>
    internal class RoseEffectsManager
    {
        #region Enums

        internal enum EffectSize { Big, Medium, Small, Tiny, Token }

        #endregion

        #region Constants - Field

        /// <summary>
        /// All three effect layers share one Z so explosions, teleports and flame warnings sort
        /// together against other visuals.
        /// </summary>
        private const int ExplosionZ = -60;
        private const int TeleportZ = -60;
        private const int FlameWarningZ = -60;

        /// <summary>
        /// Radius passed to the emitter for each EffectSize; CreateExplosion maps all five,
        /// CreateTeleport maps every size except Token.
        /// </summary>
        private const float TokenSize = 0.5f;
        private const float TinySize = 1.0f;
        private const float SmallSize = 2.0f;
        private const float MediumSize = 6.0f;
        private const float BigSize = 10.0f;

        /// <summary>
        /// Splash radius is chosen only by the bigSplash flag, independent of EffectSize.
        /// </summary>
        private const float BigSplash = 1.0f;
        private const float SmallSplash = 0.3f;

        #endregion

        #region Fields

        private RoseWorld _World;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="world">World in which effects will appear</param>
        internal RoseEffectsManager(RoseWorld world)
        {
            _World = world;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the effect of an explosion
        /// </summary>
        /// <param name="size">Size of the explosion</param>
        /// <param name="position">Where the explosion should occur</param>
        /// <param name="color">Color of the explosion</param>
        /// <param name="sound">True if it should play a noise, False otherwise</param>
        internal void CreateExplosion(EffectSize size, Vector2 position, Color color, bool sound = false)
        {
            float radius = 0.0f;

            // Every EffectSize has a case here, so radius is never left at zero.
            switch (size)
            {
                case EffectSize.Token: radius = TokenSize; break;
                case EffectSize.Tiny: radius = TinySize; break;
                case EffectSize.Small: radius = SmallSize; break;
                case EffectSize.Medium: radius = MediumSize; break;
                case EffectSize.Big: radius = BigSize; break;
            }

            Emitter emitter = RoseParticle.CreateEmitter(position, EmitterType.Explosion, ParticleType.Explosion, radius, Angle.Zero, color, 0.0f);
            emitter.Z = ExplosionZ;
            _World.AddVisual(emitter);

            if (sound)
            {
                // The size's enum value doubles as the sound index within the Explosion category,
                // so reordering EffectSize changes which sound plays.
                _World.Audio.PlaySound(RoseSoundCategory.Explosion, (int)size, position);

                // Vibrate when the explosion is near the screen (only if played a noise)
                CalranixPad.VibrationSpeed speed = CalranixPad.VibrationSpeed.High;

                int time = 0;

                // Bigger explosions rumble longer but with a weaker vibration: Small, Tiny
                // and Token give 200 ms High, Medium 300 ms Medium, Big 500 ms Low.
                switch (size)
                {
                    case EffectSize.Small:
                    case EffectSize.Tiny:
                    case EffectSize.Token:
                        speed = CalranixPad.VibrationSpeed.High;
                        time = 200;
                        break;

                    case EffectSize.Medium:
                        speed = CalranixPad.VibrationSpeed.Medium;
                        time = 300;
                        break;

                    case EffectSize.Big:
                        speed = CalranixPad.VibrationSpeed.Low;
                        time = 500;
                        break;
                }

                // Rumble goes to every pad regardless of where the explosion happened, and only
                // when a sound was requested.
                CalranixPad.VibrateAll(time, speed);
            }
        }

        /// <summary>
        /// Creates the effect of a instantaneous transoportation
        /// </summary>
        /// <param name="size">Size of the effect</param>
        /// <param name="position">Where the effect should occur</param>
        /// <param name="color">Color of the effect</param>
        /// <param name="sound">True if it should play a noise, False otherwise</param>
        internal void CreateTeleport(EffectSize size, Vector2 position, Color color, bool sound = false)
        {
            float radius = 0.0f;

            // Token has no case, so a Token teleport is created with a radius of zero.
            switch (size)
            {
                case EffectSize.Tiny: radius = TinySize; break;
                case EffectSize.Small: radius = SmallSize; break;
                case EffectSize.Medium: radius = MediumSize; break;
                case EffectSize.Big: radius = BigSize; break;
            }

            Emitter emitter = RoseParticle.CreateEmitter(position, EmitterType.Teleport, ParticleType.Teleport, radius, Angle.Zero, color, 0.0f);
            emitter.Z = TeleportZ;

            _World.AddVisual(emitter);

            if (sound)
            {
                // Teleports reuse the Explosion sound category, indexed by size.
                _World.Audio.PlaySound(RoseSoundCategory.Explosion, (int)size, position);
            }
        }

        /// <summary>
        /// Creates a spark when a token is collected
        /// </summary>
        /// <param name="position">Where the spark should appear</param>
        /// <param name="color">Colour of the spark</param>
        internal void CreateTokenCollectSpark(Vector2 position, Color color)
        {
            // Shares the explosion layer so collection sparks draw at the same depth as
            // explosions.
            Emitter emitter = RoseParticle.CreateEmitter(position, EmitterType.Token, ParticleType.Token, TinySize, Angle.Zero, color, 0.0f);
            emitter.Z = ExplosionZ;
            _World.AddVisual(emitter);
        }

        /// <summary>
        /// Creates dust from the impact of something heavy landing on the floor
        /// </summary>
        /// <param name="position">Where the dust should occur</param>
        /// <param name="angle">Direction in which the dust should spread</param>
        /// <param name="color">New colour of dust</param>
        internal void CreateDust(Vector2 position, Angle angle, Color color)
        {
            Emitter dust = RoseParticle.CreateEmitter(position, EmitterType.Dust, ParticleType.Dust, TinySize, angle, color, 0.0f);
            // The emitter is added only when creation returns non-null.
            if (dust != null) _World.AddVisual(dust);
        }

        /// <summary>
        /// Creates the splash effect when something enters the liquid
        /// </summary>
        /// <param name="position">Where the splash should appear</param>
        /// <param name="color">Colour of the splash</param>
        /// <param name="bigSplash">True if it should be a bigger than normal splash, False otherwise</param>
        /// <param name="z">Layer the splash should appear on</param>
        /// <param name="sound">True if a sound should be played, False otherwise</param>
        /// <param name="damage">Damage done by liquid splashing up</param>
        internal void CreateSplash(Vector2 position, Color color, bool bigSplash, int z, bool sound, LiquidDamage damage = LiquidDamage.None)
        {
            float radius = bigSplash ? BigSplash : SmallSplash;
            EmitterType type;
            ParticleType particle;
            // The sound flag also picks the particle set: with sound it is a full Splash, without
            // it a MinorSplash.
            if (sound)
            {
                type = EmitterType.Splash;
                particle = ParticleType.Splash;
            } 
            else 
            {
                type = EmitterType.MinorSplash;
                particle = ParticleType.MinorSplash;
            }
                
            Emitter splash = RoseParticle.CreateEmitter(position, type, particle, radius, Angle.Up, color, 0.0f);
            if (splash != null)
            {
                // Unlike the other effects, the caller chooses the layer so the splash can sit in
                // front of or behind the liquid.
                splash.Z = z;
                _World.AddVisual(splash);

                if (sound) 
                {
                    // Deadly liquid has its own impact sound; every other damage type uses the
                    // first water impact.
                    if (damage == LiquidDamage.Deadly)
                        _World.Audio.PlaySound(RoseSoundCategory.Impact, 4, position); // Lava Hiss
                    else
                        _World.Audio.PlaySound(RoseSoundCategory.Impact, 3, position); // Big Splash
                }
            }
        }

        /// <summary>
        /// The particle looks like a flame particle
        /// </summary>
        /// <param name="position">Where the flame particle should appear</param>
        /// <param name="angle">Direction it should move in</param>
        /// <param name="color">The colour of the flame</param>
        internal void CreateFlameWarning(Vector2 position, Angle angle, Color color)
        {
            Emitter flames = RoseParticle.CreateEmitter(position, EmitterType.FlameWarning, ParticleType.FlameWarning, TinySize, angle, color, 0.0f);
            if (flames != null) _World.AddVisual(flames);
        }

        #endregion
    }
}
