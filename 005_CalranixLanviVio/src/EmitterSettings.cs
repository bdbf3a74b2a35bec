using System;
using AllaLin;
using ContentDataTypes;

namespace Calranix.LanviVio
{
    /// <summary>
    /// How an Emitter sends out particles. Angles are given in degrees in the data.
    /// </summary>
    public class EmitterSettings
    {
        /// <summary>
        /// Generations of particles per second.
        /// </summary>
        public float Rate;

        /// <summary>
        /// Milliseconds the emitter runs for: 0 is a single burst, below 0 never ends.
        /// </summary>
        public int LifeSpan;

        /// <summary>
        /// Particles in each generation, spread evenly across plus and minus AngleRange.
        /// </summary>
        public int SimultaneousParticles;

        public Angle AngleRange;
        public Angle AngleVariance;

        /// <summary>
        /// Factors of the emitter's spawn distance.
        /// </summary>
        public float MinSpawnDistance;
        public float MaxSpawnDistance;

        /// <summary>
        /// Pixels per second.
        /// </summary>
        public float Speed;
        public float SpeedVariance;

        public bool UseRotation;

        /// <summary>
        /// The defaults of EmitterData.
        /// </summary>
        public EmitterSettings()
            : this(new EmitterData())
        {
        }

        public EmitterSettings(EmitterData data)
        {
            Rate = data.Rate;
            LifeSpan = data.Lifespan;
            SimultaneousParticles = data.Particles;
            AngleRange = Angle.FromDegrees(data.AngleRange);
            AngleVariance = Angle.FromDegrees(data.AngleVariance);
            MinSpawnDistance = data.MinSpawnDistance;
            MaxSpawnDistance = data.MaxSpawnDistance;
            Speed = data.Speed;
            SpeedVariance = data.SpeedVariance;
            UseRotation = data.UseRotation;
        }
    }
}
