#region

using System;
using AllaLin;
using Calranix.Pool;
using Microsoft.Xna.Framework;

#endregion

namespace Calranix.LanviVio
{
    /// <summary>
    /// A pooled particle emitter; get instances through Get and give them back with Return instead
    /// of constructing them.
    /// </summary>
    public class Emitter : LanviVioObject, IPoolable
    {
        #region ObjectPool Code

        private const int PoolSize = 500;

        private static Pool<Emitter> _Pool = new Pool<Emitter>(PoolSize, true, true, true);

        public bool InPool { get; set; }
        public bool BelongsToPool { get; set; }

        #endregion ObjectPool Code

        protected int _ParticleEffect;
        protected bool _FirstUpdate = true;

        protected bool _Active = true;

        protected EmitterSettings _Settings;

        public bool Paused;
        public bool Active { get { return _Active; } }

        protected Angle _Angle;

        protected float _SpawnDistance;

        protected Vector2 _PreviousPosition;

        protected float _Size;

        protected int _TimeBetweenGenerations;

        protected int _LifeTimer;

        protected int _Timer;

        protected bool _Focus;

        internal override float Height { get { return 0f; } }

        internal override float Width { get { return 0f; } }

        protected bool _InUse;

        public bool InUse
        {
            get { return _InUse; }
        }

        public float Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        public float SpawnDistance
        {
            get { return _SpawnDistance; }
            set { _SpawnDistance = value; }
        }

        public Emitter() { }

        private void Setup(int particleEffect, EmitterSettings settings, float size, Angle angle, float spawnDistance)
        {
            Initialise();
            if (settings == null)
                settings = new EmitterSettings();
            _ParticleEffect = particleEffect;
            _Angle = angle;
            _Size = size;
            _SpawnDistance = spawnDistance;
            _FirstUpdate = true;
            _Settings = settings;

            // Convert the rate to milliseconds
            if (settings.Rate > 0f)
                _TimeBetweenGenerations = (int)(1000 / settings.Rate);
        }

        /// <summary>
        /// Returns null when the pool gives no instance.
        /// </summary>
        public static Emitter Get(int particleEffect, EmitterSettings settings, float size, Angle angle, float spawnDistance)
        {
            var returnValue = _Pool.Get();
            if (returnValue != null)
                returnValue.Setup(particleEffect, settings, size, angle, spawnDistance);
            return returnValue;
        }

        public void Return()
        {
            _Settings = null;
            _InUse = false;
            _Pool.Return(this);
        }

        public static PoolMetric GetPoolMetrics()
        {
            return _Pool.GetMetrics();
        }

        #region Overrides

        protected virtual void Initialise()
        {
            // Only reset to 0 - use negatives for left over time
            _Timer = 0;
            _LifeTimer = 0;
            _Size = 1f;
            _TimeBetweenGenerations = 0;
            _Active = true;
            Paused = false;
            _Focus = true;
            _InUse = true;
        }

        /// <summary>
        /// Determines whether the emitter is going to be updated this frame based on it's relationship to a focus position.
        /// </summary>
        /// <param name="focusPosition">The focus position</param>
        /// <param name="width">The maximum difference range for the x axis</param>
        /// <param name="height">The maximum difference range for the y axis</param>
        internal void UpdateFocus(Vector2 focusPosition, float width, float height, LanviVioWorld world,
            Vector2? parentPosition)
        {
            _Focus = true;
            Vector2 compositePosition;
            if (parentPosition == null) compositePosition = Position;
            else
            {
                var layer = world.GetLayer(this.Layer);
                compositePosition = parentPosition.Value + layer.GetWorldCoordinates(Position);
            }

            if (Math.Abs(focusPosition.X - compositePosition.X) > width)
            {
                _Focus = false;
                return;
            }

            if (Math.Abs(focusPosition.Y - compositePosition.Y) > height)
            {
                _Focus = false;
                return;
            }
        }

        /// <summary>
        /// A LifeSpan of 0 means a single burst: the timer is set to one interval and the emitter
        /// is deactivated. A negative LifeSpan means it never expires.
        /// </summary>
        internal virtual void Update(int time, LanviVioWorld world, Vector2? parentPosition)
        {
            if (Paused)
                return;
            var timeDifference = -_Timer;
            if (_Settings.LifeSpan == 0)
            {
                // If we have no lifespan - just transition into inactive
                _Timer = _TimeBetweenGenerations;
                _Active = false;
            }
            else
            {
                // Update Timer
                _Timer += time;
                // Update life
                if (_Settings.LifeSpan > 0)
                {
                    // Add to the life timer
                    _LifeTimer += time;
                    // Check if the emitter has expired
                    if (_LifeTimer >= _Settings.LifeSpan)
                    {
                        // Exit now, but subtract the life timer because we might still have particles to spawn
                        _Timer -= (_LifeTimer - _Settings.LifeSpan);
                        _Active = false;
                    }
                }
            }

            Vector2 compositePosition;
            if (parentPosition == null) compositePosition = Position;
            else
            {
                var layer = world.GetLayer(this.Layer);
                compositePosition = parentPosition.Value + layer.GetWorldCoordinates(Position);
            }

            // An interval of 0 would make this loop run forever, so a positive LifeSpan needs a
            // positive Rate.
            while (_Timer >= _TimeBetweenGenerations)
            {
                // Set timer to be the leftover from adding a generation
                _Timer -= _TimeBetweenGenerations;
                timeDifference += _TimeBetweenGenerations;
                // Interpolate our spawn point between the previous spawn point and the actual position
                Vector2 renderPosition;
                if (_FirstUpdate == false)
                {
                    // timeDifference is the time into this update at which the generation falls,
                    // so spawn points spread along the path moved since the last update.
                    var renderRatio = timeDifference / (float)time;
                    renderPosition = Vector2.Lerp(_PreviousPosition, compositePosition, renderRatio);
                }
                else
                    renderPosition = compositePosition;

                if (_Focus)
                    CreateParticles(world, renderPosition);

                // A single burst with no interval spawns one generation only
                if (_Settings.LifeSpan == 0 && _TimeBetweenGenerations == 0)
                    break;
            }
            _FirstUpdate = false;
            _PreviousPosition = compositePosition;
        }

        internal virtual void CreateParticles(LanviVioWorld world, Vector2 emitterPosition)
        {
            var angleStep = _Angle;
            var angleRot = Angle.Zero;
            if (_Settings.SimultaneousParticles > 1)
            {
                // Spreads the particles evenly across plus and minus AngleRange. For example, 3
                // particles with a range of 30 go out at -30, 0 and +30 around _Angle.
                angleRot = (_Settings.AngleRange * 2 / (_Settings.SimultaneousParticles - 1));
                angleStep = _Angle - _Settings.AngleRange;
            }
            for (int particleIndex = 0; particleIndex < _Settings.SimultaneousParticles; particleIndex++)
            {
                // Create a Particle
                var angle = angleStep + angleRot * particleIndex;
                angle += RandomNumber.Float(-1, 1) * _Settings.AngleVariance;
                var particleSpawnDistance = _SpawnDistance * RandomNumber.Float(_Settings.MinSpawnDistance, _Settings.MaxSpawnDistance);
                var speed = _Settings.Speed + (RandomNumber.Float(-1, 1) * _Settings.SpeedVariance);

                // Calculate worldCoords for spawn position (pixel distance away from emitter positon)
                var spawnPosition = emitterPosition + VectorExtensions.CreateMagnitude(particleSpawnDistance, angle);
                var emitterVelocity = VectorExtensions.CreateMagnitude(speed, angle);

                // Layer projection
                var layer = world.GetLayer(this.Layer);
                emitterVelocity = layer.GetPixelCoordinates(emitterVelocity);
                spawnPosition = layer.GetPixelCoordinates(spawnPosition);

                // Does this particle need to spin?
                if (!_Settings.UseRotation)
                    angle = Angle.Zero;

                // Should this particle be a background particle or a foreground particle?
                var isBackground = (Z < world._BackgroundParticleZ);
                // Generate the particle and add it to the list
                world.AddParticle(isBackground, _ParticleEffect, spawnPosition, emitterVelocity, Color,
                    _Size, angle);
            }
        }

        public virtual void Stop()
        {
            _Active = false;
        }

        #endregion Overrides

        #region RenderUpdate Management

        /// <summary>
        /// Only emitters with a LifeSpan of 0 or more go back to the pool here; never-ending
        /// emitters are kept.
        /// </summary>
        internal override void Clear()
        {
            base.Clear();
            // Destroy the emitter
            if (_Settings.LifeSpan >= 0)
                Return();
        }

        #endregion RenderUpdate Management
    }
}
