/*
 * Holds the scene: layers arranged around a central playfield, the drawable objects, ambient light
 * colours, foreground and background particle effects, and focus areas. Update scales elapsed time
 * by AnimationSpeed, animates every object, then advances emitters and drops those that have
 * become inactive, and finally steps each particle effect in seconds. Objects get increasing Z
 * indices as they are added unless they already carry one. Particle spawning and rendering address
 * effects by index within the foreground or background list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calranix;
using AllaLin;
using Calranix.LanviVio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Calranix.LanviVio
{
    public class LanviVioWorld
    {
        /// <summary>
        /// Foreground layers take indices 0 to _Playfield-1, the playfield sits at _Playfield, and
        /// background layers follow it.
        /// </summary>
        private Layer[] _Layers;
        private int _Playfield; // Index of 0 layer
        public int Layers { get { return _Layers.Length; } }
        public Layer[] Layer { get { return _Layers; } }
        public int Backgrounds { get { return _Layers.Length - (_Playfield + 1); } }
        public int Foregrounds { get { return _Playfield; } }
        internal AllaLin.Bound Bound = Bound.Zero;
        internal bool IsTemporaryBound;

        private GraphicsDevice _GraphicsDevice;
        public GraphicsDevice GraphicsDevice { get { return _GraphicsDevice; } }
        public float AnimationSpeed = 1.0f;

        /// <summary>
        /// Update walks this list in insertion order and removes finished emitters from it.
        /// </summary>
        internal List<LanviVioObject> _Objects = new List<LanviVioObject>(1000);
        public int Objects { get { return _Objects.Count; } }
        /// <summary>
        /// Next Z index to hand out; it starts at 1 because AddObject treats 0 as unassigned.
        /// </summary>
        private int _ZIndexCounter = 1;

        internal int _LightMapZ;
        internal Color _AmbientLightColor = Color.White;
        internal Color _AmbientForegroundColor = Color.White;

        private int _ActiveParticles;
        public int Particles { get { return _ActiveParticles; } }

        private int _ActiveEmitters;
        public int Emitters { get { return _ActiveEmitters; } }

        /// <summary>
        /// Factor applied to the ambient light colour to get the foreground ambient colour.
        /// </summary>
        private float _AmbientForegroundMultiplier = 1.0f;
        public bool ParticlesOn = true;

        internal int _BackgroundParticleZ;

        public int LightMapZ
        {
            get
            {
                return _LightMapZ;
            }
            set
            {
                _LightMapZ = value;
            }
        }

        public int BackgroundParticleZ
        {
            get
            {
                return _BackgroundParticleZ;
            }
            set
            {
                _BackgroundParticleZ = value;
            }
        }

        internal List<ParticleEffect> _ForegroundParticleEffects = new List<ParticleEffect>(10);
        internal List<ParticleEffect> _BackgroundParticleEffects = new List<ParticleEffect>(10);

        public Vector2 FocusPosition;
        public float FocusWidth;
        public float FocusHeight;
        internal List<FocusArea> _FocusAreas = new List<FocusArea>();

        /// <summary>
        /// SetLayers runs while _Layers is still null, so every layer is newly created.
        /// </summary>
        public LanviVioWorld(GraphicsDevice graphicsDevice, int backgrounds, int foregrounds)
        {
            SetLayers(backgrounds, foregrounds);
            _GraphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Static: the line textures are shared through Neon by every world.
        /// </summary>
        public static void Initialise(Texture2D[] lineTextures)
        {
            Neon.Textures = lineTextures;
        }

        public void SetGraphicsDevice(GraphicsDevice device)
        {
            _GraphicsDevice = device;
        }

        /// <summary>
        /// With retainOld, layers are matched by their offset from the playfield. The old playfield
        /// is kept and old layers at the same offset are reused. New offsets get empty layers, and
        /// old layers beyond the new counts are dropped. Example: going from 1 background and 1
        /// foreground (playfield 1) to 2 backgrounds and 0 foregrounds gives playfield 0. Old
        /// layers 1 and 2 move to 0 and 1, layer 2 is created, and old layer 0 is dropped.
        /// </summary>
        public void SetLayers(int backgrounds, int foregrounds, bool retainOld = true)
        {
            Layer[] oldLayers = _Layers;
            int oldPlayfield = _Playfield;

            _Layers = new Layer[backgrounds + foregrounds + 1];
            _Playfield = foregrounds;

            if (oldLayers != null && retainOld)
            {
                _Layers[_Playfield] = oldLayers[oldPlayfield];
                for (int i = 1; i <= backgrounds; ++i)
                {
                    int newIndex = _Playfield + i;
                    int oldIndex = oldPlayfield + i;
                    if (oldIndex < oldLayers.Length)
                    {
                        _Layers[newIndex] = oldLayers[oldIndex];
                    }
                    else
                    {
                        _Layers[newIndex] = new Layer();
                    }
                }
                for (int i = 1; i <= foregrounds; ++i)
                {
                    int newIndex = _Playfield - i;
                    int oldIndex = oldPlayfield - i;
                    if (oldIndex >= 0)
                    {
                        _Layers[newIndex] = oldLayers[oldIndex];
                    }
                    else
                    {
                        _Layers[newIndex] = new Layer();
                    }
                }
            }
            else
            {
                for (int i = 0; i < _Layers.Length; ++i)
                    _Layers[i] = new Layer();
            }
        }

        /// <summary>
        /// The index is relative to the playfield: 0 is the playfield, negatives are foregrounds
        /// and positives are backgrounds. With 2 backgrounds and 3 foregrounds (playfield 3, 6
        /// layers), -1 gives layer 2, 2 gives layer 5, and 3 is out of range and returns null.
        /// </summary>
        public Layer GetLayer(int index)
        {
            index += _Playfield;
            Layer layer = null;
            if (index < _Layers.Length && index >= 0)
                layer = _Layers[index];
            return layer;
        }

        public void SetBound(AllaLin.Bound bound, bool temporary)
        {
            Bound = bound;
            IsTemporaryBound = temporary;
        }

        /// <summary>
        /// Null is ignored. An object whose ZIndex is 0 gets the next counter value; an object with
        /// a preset ZIndex keeps it and does not advance the counter.
        /// </summary>
        public void AddObject(LanviVioObject obj)
        {
            if (obj != null)
            {
                _Objects.Add(obj);

                if (obj.ZIndex == 0)
                {
                    obj.ZIndex = _ZIndexCounter;
                    _ZIndexCounter++;
                }
            }
        }

        /// <summary>
        /// The object is cleared after it is taken out of the list.
        /// </summary>
        public void RemoveObject(LanviVioObject obj)
        {
            if (obj != null)
            {
                _Objects.Remove(obj);
                obj.Clear();
            }
        }

        /// <summary>
        /// Every object is cleared before the list is emptied, and Z numbering restarts at 1.
        /// </summary>
        public void ClearObjects()
        {
            foreach (LanviVioObject obj in _Objects)
            {
                obj.Clear();
            }
            _Objects.Clear();
            _ZIndexCounter = 1;
        }

        /// <summary>
        /// Both ambient setters recompute the foreground colour from the stored colour and
        /// multiplier, so they can be called in either order.
        /// </summary>
        public void SetAmbientLightColor(Color color)
        {
            _AmbientLightColor = color;
            _AmbientForegroundColor = color * _AmbientForegroundMultiplier;
        }

        public void SetAmbientLightForeground(float foregroundMultiplier)
        {
            _AmbientForegroundMultiplier = foregroundMultiplier;
            _AmbientForegroundColor = _AmbientLightColor * _AmbientForegroundMultiplier;
        }

        /// <summary>
        /// The effect is configured for the current graphics device when added. Its position in the
        /// chosen list is the index AddParticle uses.
        /// </summary>
        public void AddParticleEffect(bool foreground, ParticleEffect effect)
        {
            if (foreground)
                _ForegroundParticleEffects.Add(effect);
            else
                _BackgroundParticleEffects.Add(effect);
            effect.ApplySettings(_GraphicsDevice);
        }

        internal void AddParticle(bool foreground, int effect, Vector2 position, Vector2 velocity, Color color, float size, float angle)
        {
            List<ParticleEffect> peList;
            if (foreground)
                peList = _ForegroundParticleEffects;
            else
                peList = _BackgroundParticleEffects;

            // An index outside the chosen list is ignored without error.
            if (effect >= 0 && effect < peList.Count)
            {
                peList[effect].AddParticle(position, velocity, color, size, angle);
            }
        }

        internal void RenderParticles(bool foreground, Camera camera)
        {
            List<ParticleEffect> peList;
            if (foreground)
                peList = _ForegroundParticleEffects;
            else
                peList = _BackgroundParticleEffects;

            foreach (ParticleEffect pe in peList)
            {
                // Each effect gets the camera before it renders.
                pe.SetCamera(camera);
                pe.Render(_GraphicsDevice);
            }
        }

        public void ClearParticles()
        {
            foreach (ParticleEffect pe in _ForegroundParticleEffects)
            {
                pe.KillParticles();
            }
            foreach (ParticleEffect pe in _BackgroundParticleEffects)
            {
                pe.KillParticles();
            }
        }

        public void AddFocusArea(FocusArea area)
        {
            _FocusAreas.Add(area);
        }

        public void RemoveFocusArea(FocusArea area)
        {
            _FocusAreas.Remove(area);
        }

        public void ClearFocusAreas()
        {
            _FocusAreas.Clear();
        }

        /// <summary>
        /// An AnimationSpeed of exactly 0 skips the whole update, which freezes animations,
        /// emitters and particles. Otherwise the elapsed time is scaled once for everything: 33 ms
        /// at speed 0.5 becomes Float.Round(16.5).
        /// </summary>
        public void Update(int timeElapsed)
        {
            if (AnimationSpeed != 0.0f)
            {
                timeElapsed = Float.Round(AnimationSpeed * timeElapsed);
                foreach (LanviVioObject obj in _Objects)
                {
                    obj.UpdateAnimation(timeElapsed, this);
                }
                // Both counters are rebuilt on every update. _ActiveEmitters counts every emitter
                // visited, including ones removed in this pass.
                _ActiveParticles = 0;
                _ActiveEmitters = 0;
                // The index advances only when nothing is removed, so RemoveAt does not skip the
                // next object.
                for (int i = 0; i < _Objects.Count; )
                {
                    bool remove = false;
                    if (_Objects[i] is Emitter)
                    {
                        remove = UpdateEmitter((Emitter)_Objects[i], null, timeElapsed, ref _ActiveParticles);
                        _ActiveEmitters++;
                    }
                    else if (_Objects[i] is Composite<LanviVioObject>)
                    {
                        // Only a Composite<LanviVioObject> matches here; a CompositeSprite is a
                        // Composite<Sprite> and so is not checked for emitters.
                        Composite<LanviVioObject> composite = (Composite<LanviVioObject>)_Objects[i];
                        // A composite is removed only when every child is an emitter that has
                        // finished. Any other child, or an emitter that is still active, keeps it.
                        // A composite with no children is removed.
                        remove = true;
                        for (int j = 0; j < composite.Count; ++j)
                        {
                            if (composite[j] is Emitter)
                            {
                                if (!UpdateEmitter((Emitter)composite[j], composite.Position, timeElapsed, ref _ActiveParticles))
                                    remove = false;
                                _ActiveEmitters++;
                            }
                            else
                            {
                                remove = false;
                            }
                        }
                    }

                    if (remove)
                    {
                        _Objects.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                // Update particles
                float time = timeElapsed / 1000.0f;
                // Particle effects take seconds, so 16 ms becomes 0.016.
                foreach (ParticleEffect pe in _ForegroundParticleEffects)
                {
                    pe.Update(time);
                }
                foreach (ParticleEffect pe in _BackgroundParticleEffects)
                {
                    pe.Update(time);
                }
            }
        }

        /// <summary>
        /// Returns true when the emitter is no longer active, after clearing it. With ParticlesOn,
        /// the focus is updated before the emitter itself; with particles off, the emitter is
        /// stopped instead. parentPosition is null for a standalone emitter and the composite's
        /// Position for an emitter inside a composite.
        /// </summary>
        private bool UpdateEmitter(Emitter emitter, Vector2? parentPosition, int timeElapsed, ref int activeParticles)
        {
            bool remove = false;
            if (ParticlesOn)
            {
                emitter.UpdateFocus(FocusPosition, FocusWidth, FocusHeight, this, parentPosition);
                emitter.Update(timeElapsed, this, parentPosition);
            }
            else
            {
                emitter.Stop();
            }
            if (!emitter.Active)
            {
                emitter.Clear();
                remove = true;
            }
            return remove;
        }
    }
}
