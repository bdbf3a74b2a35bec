/*
 * Builds the game's particle effects and emitter presets from loaded content, and hands out
 * emitters configured from those presets. LoadContent must run first, because it fills the static
 * fields with the shared particle texture, the single shader effect and the particle and emitter
 * data arrays. SetupParticles then registers two particle effects per particle type with the
 * visual world and builds one EmitterSettings per emitter type, in EmitterType order.
 * CreateEmitter looks up a preset by emitter type, asks Emitter.Get for an emitter and, when one
 * comes back, sets its colour and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Calranix;
using Calranix.LanviVio;
using AllaLin;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Holds only static state and static methods, and being abstract it is never instantiated.
    /// </summary>
    abstract class RoseParticle
    {
        private const string ParticlesPath = "Data/Particles/";
        private const string EmittersPath = "Data/Emitters/";

        private static Texture2D _Texture;
        /// <summary>
        /// Only one effect is ever added, in LoadContent, so RoseConst.EffectType.Vector has to map
        /// to index 0 for the lookups in SetupParticles to find it.
        /// </summary>
        private static List<Effect> _Effects = new List<Effect>();
        /// <summary>
        /// Filled by SetupParticles and indexed by the integer value of EmitterType. It stays empty
        /// until then, so earlier CreateEmitter calls get null settings.
        /// </summary>
        private static List<EmitterSettings> _EmitterSettings = new List<EmitterSettings>();

        /// <summary>
        /// Per-type data arrays from the content pipeline, indexed by casting ParticleType or
        /// EmitterType to int.
        /// </summary>
        private static ContentDataTypes.ParticleData[] _ParticleData;
        private static ContentDataTypes.EmitterData[] _EmitterData;

        internal static Emitter CreateEmitter( Vector2 position, EmitterType emitterType, ParticleType particleType, float size, Angle angle, Color color, float spawnDistance = 0.0f )
        {
            int settingsIndex = (int) emitterType;
            EmitterSettings settings = null;
            // An emitter type outside the list's range, including any type requested before
            // SetupParticles has run, leaves settings null instead of throwing.
            if ( settingsIndex >= 0 && settingsIndex < _EmitterSettings.Count )
                settings = _EmitterSettings[settingsIndex];
            Emitter emitter = Emitter.Get( (int) particleType, settings, size, angle, spawnDistance );
            // Colour and position are applied only when Emitter.Get returns an emitter; a null
            // result is passed straight back to the caller.
            if ( emitter != null )
            {
                emitter.Color = color;
                emitter.Position = position;
            }
            return emitter;
        }

        internal static void LoadContent( ContentManager content )
        {
            // Everything loaded here is read by SetupParticles, so this method has to be called
            // before it.
            _Texture = content.Load<Texture2D>( "Graphics/2D/Particle" );
            _Effects.Add( content.Load<Effect>( "ParticleEffects/Vector" ) );
            _ParticleData = content.Load<ContentDataTypes.ParticleData[]>( "Data/Particles/Particles" );
            _EmitterData = content.Load<ContentDataTypes.EmitterData[]>( "Data/Particles/Emitters" );
        }

        internal static void SetupParticles( LanviVioWorld visual )
        {
            // Each particle type gets a fresh ParticleSettings built from its data entry, and all
            // of them share the one texture and effect. The first argument is true for this block
            // of ten and false for the matching block below, so every type is registered twice
            // with separate settings objects.
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Explosion] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Trail] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Spark] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Fire] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Splash] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Teleport] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Token] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Dust] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.MinorSplash] ) ) );
            visual.AddParticleEffect( true, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.FlameWarning] ) ) );

            // These are the same ten particle types in the same order, this time registered with
            // the flag set to false.
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Explosion] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Trail] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Spark] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Fire] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Splash] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Teleport] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Token] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.Dust] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.MinorSplash] ) ) );
            visual.AddParticleEffect( false, new ParticleEffect( _Effects[(int)RoseConst.EffectType.Vector], _Texture, new ParticleSettings( _ParticleData[(int)ParticleType.FlameWarning] ) ) );

            // CreateEmitter reads this list by the emitter type's integer value, so these eleven
            // adds have to stay in EmitterType's numeric order. Sun has an emitter preset here but
            // no particle effect above.
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Explosion] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Trail] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Spark] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Fire] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Splash] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Sun] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Teleport] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Token] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.Dust] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.MinorSplash] ) );
            _EmitterSettings.Add( new EmitterSettings( _EmitterData[(int) EmitterType.FlameWarning] ) );
        }
    }
}
