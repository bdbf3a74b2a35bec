/*
 * Defines a rectangular platform or terrain piece whose physics body is a moving-platform object
 * with gravity off, plus two optional behaviours read from a level stream. Collapse is a timer
 * that drops the platform and may later restore it, and Move oscillates it between two bounds on
 * one axis. Load builds the base platform, applies layer, colour and texture, rebuilds its vector
 * map, then attaches either behaviour when its flag is set. Each frame Update advances the
 * collapse timer and turns Move's result into velocity, while player contacts start the countdown
 * and boundary events reactivate a fallen platform. Reset restores physics, behaviours and start
 * position.
 */
using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using System;

namespace Rasternauts.Engine
{
    // This class represents both platforms and terrain
    internal class RosePlatform : RoseObject
    {
        private const float VectorWidth = 0.7f;
        private const float VectorGap = 1.75f;

        /// <summary>
        /// Countdown state for a platform that falls after a player touches it and may later be
        /// restored; _Timer at or below zero means no countdown is running, and -1 is the idle
        /// value set on construction and reset.
        /// </summary>
        internal class Collapse
        {
            private int _Timer;
            private int _CollapseTime;
            private int _ResetTime;
            private bool _Collapsed;
            internal readonly CollisionSupport CollisionSupport;

            internal bool CanCollapse
            {
                get
                {
                    // True only while idle, neither collapsed nor counting down, so repeated
                    // contacts cannot restart a running countdown.
                    return !_Collapsed && !(_Timer > 0);
                }
            }

            internal bool CanReset
            {
                get
                {
                    // A negative reset time marks a platform that, once collapsed, is never
                    // reactivated by UpdateBoundary.
                    return _ResetTime >= 0;
                }
            }

            internal bool CanStartTimer
            {
                get
                {
                    return _Timer <= 0;
                }
            }

            internal Collapse(int collapseTime, int resetTime, CollisionSupport collisionSupport)
            {
                _CollapseTime = collapseTime;
                _ResetTime = resetTime;
                _Timer = -1;
                // Report is always added to the collapsed collision flags. The falling platform
                // raises boundary events, which UpdateBoundary needs to respawn it, as every
                // moving object does.
                this.CollisionSupport = collisionSupport | CollisionSupport.Report;
            }

            /// <summary>
            /// Loads the collapse time by default, or the reset time when collapse is false; a time
            /// of zero or less leaves _Timer non-positive, so Update never counts it down and no
            /// response follows.
            /// </summary>
            internal void StartTimer(bool collapse = true)
            {
                if (collapse)
                {
                    _Timer = _CollapseTime;
                }
                else
                {
                    _Timer = _ResetTime;
                }
            }

            internal CollapseResponse Update(int time)
            {
                CollapseResponse response = CollapseResponse.None;

                // Only a positive timer counts down; idle and expired timers are left alone.
                // Example: collapse time 500 at 16 per call reaches -12 on the 32nd call, giving
                // Collapse once, and _Timer then stays at -12.
                if (_Timer > 0)
                {
                    _Timer -= time;
                    if (_Timer <= 0)
                    {
                        // The same countdown means collapse the first time and restore on the next
                        // run, since _Collapsed stays set until Reset clears it.
                        if (!_Collapsed)
                        {
                            _Collapsed = true;
                            response = CollapseResponse.Collapse;
                        }
                        else
                        {
                            response = CollapseResponse.Reset;
                        }
                    }
                }

                return response;
            }

            internal void Reset()
            {
                _Timer = -1;
                _Collapsed = false;
            }
        }

        /// <summary>
        /// Drives back-and-forth motion along one axis between _Min and _Max, which are compared
        /// directly with the platform's position coordinate; the state and direction given at
        /// construction are kept as defaults for Reset.
        /// </summary>
        internal class Move
        {
            private bool _State;
            private float _Speed;
            private Axis _Axis;
            private int _Direction;
            private float _Min, _Max;
            private bool _AutoShutOff;
            private bool _DefaultState;
            private int _DefaultDirection;

            internal Move(bool state, float speed, Axis axis, int direction, float min, float max, bool autoShutOff = false)
            {
                _State = _DefaultState = state;
                _Speed = speed;
                _Axis = axis;
                _Direction = _DefaultDirection = direction;
                _Min = min; _Max = max;
                _AutoShutOff = autoShutOff;
            }

            internal void Toggle()
            {
                _State = !_State;
            }

            internal void Set(bool state)
            {
                _State = state;
            }

            /// <summary>
            /// Returns this frame's velocity, zero while off; direction flips only once the
            /// position has reached or passed the bound it heads toward. Example on X with min 0,
            /// max 100, direction 1, speed 2: at X = 101 the direction becomes -1 and the velocity
            /// (-2, 0).
            /// </summary>
            internal Vector2 Update(Vector2 position)
            {
                Vector2 velocity = Vector2.Zero;

                if (_State)
                {
                    bool shutOff = _AutoShutOff;
                    bool boundary = false;
                    switch (_Axis)
                    {
                        case Axis.X:
                            if (_Direction == -1 && position.X <= _Min)
                            {
                                _Direction = 1;
                                boundary = true;
                            }
                            else if (_Direction == 1 && position.X >= _Max)
                            {
                                _Direction = -1;
                                boundary = true;
                            }
                            velocity = new Vector2(_Speed * _Direction, 0);
                            break;
                        case Axis.Y:
                            if (_Direction == -1 && position.Y <= _Min)
                            {
                                _Direction = 1;
                                boundary = true;
                            }
                            else if (_Direction == 1 && position.Y >= _Max)
                            {
                                _Direction = -1;
                                boundary = true;
                            }
                            velocity = new Vector2(0, _Speed * _Direction);
                            break;
                        // Any other axis value yields zero velocity.
                        default:
                            break;
                    }

                    // With auto shut-off, reaching a bound stops motion; the direction is already
                    // flipped, so a later Toggle or Set(true) moves back away from that bound.
                    if (boundary && shutOff)
                    {
                        _State = false;
                        velocity = Vector2.Zero;
                    }
                }

                return velocity;
            }

            /// <summary>
            /// Restores start state and direction only; the platform's position is restored
            /// separately by RosePlatform.Reset.
            /// </summary>
            internal void Reset()
            {
                _State = _DefaultState;
                _Direction = _DefaultDirection;
            }
        }

        internal enum CollapseResponse
        {
            None,
            Collapse,
            Reset
        }

        private float _Width;
        private float _Height;
        public RoseTerrain.TextureType TextureType;
        /// <summary>
        /// Optional behaviours, null unless Load read their presence flags as set; every use checks
        /// for null.
        /// </summary>
        internal Collapse Collapsing;
        internal Move Moving;
        /// <summary>
        /// Collision flags and position captured at construction, restored by Reset after a
        /// collapse has swapped the flags and let the platform fall.
        /// </summary>
        private CollisionSupport _DefaultCollisionSupport;
        private Vector2 _DefaultPosition;

        /// <summary>
        /// Default platform is 1 by 1 units, neither terrain nor floor-only.
        /// </summary>
        internal RosePlatform() : this(1, 1, false, false)
        { }

        internal RosePlatform(float width, float height, bool terrain, bool floorOnly) : this(Vector2.Zero, width, height, terrain, floorOnly)
        { }

        internal RosePlatform(Vector2 position, float width, float height, bool terrain, bool floorOnly)
        {
            // Gravity starts off so the platform holds its place until CollapsePlatform turns it
            // on.
            this.Physical = new MovingPlatformObject(this);
            ((MovingPlatformObject)this.Physical).UseGravity = false;
            ((MovingPlatformObject)this.Physical).PopLock = true;
            ((MovingPlatformObject)this.Physical).CarrierSupport = CarrierSupport.Carrier;
            this._Width = width;
            this._Height = height;
            // Width and height must be set first, as SetVectorMap sizes the outline from them;
            // TextureType still holds its default here, so Load rebuilds the map after setting it.
            this.SetVectorMap();

            this.Physical.FocusRules = FocusRules.AlwaysInFocus;
            // Report is always set; terrain adds Object and floor-only adds TopOnly, so terrain
            // that is floor-only gets Report, Object and TopOnly.
            this.Physical.CollisionSupport = CollisionSupport.Report;
            if (terrain) { this.Physical.CollisionSupport |= CollisionSupport.Object; }
            if (floorOnly) { this.Physical.CollisionSupport |= CollisionSupport.TopOnly; }
            this._DefaultCollisionSupport = this.Physical.CollisionSupport;

            this.Physical.BoundingArea = new BoundingRect(_Width, _Height, BoundingAutoHandle.Top);
            this._DefaultPosition = position;
            this.SetPosition(position, -4, 0);
        }

        /// <summary>
        /// Lets the platform fall and switches to the collision flags chosen for the collapsed
        /// state.
        /// </summary>
        internal void CollapsePlatform()
        {
            ((MovingPlatformObject)this.Physical).UseGravity = true;
            this.Physical.CollisionSupport = Collapsing.CollisionSupport;
        }

        internal override void ToggleState()
        {
            if (Moving != null)
            {
                Moving.Toggle();
            }
        }

        internal override void SetState(bool state)
        {
            if (Moving != null)
            {
                Moving.Set(state);
            }
        }

        internal override void Update(int time, RoseEngine engine)
        {
            if (Collapsing != null)
            {
                // A Reset response restores the platform to its saved defaults and then shows a
                // small explosion in its colour at the platform's bound centre.
                switch (Collapsing.Update(time))
                {
                    case CollapseResponse.Collapse:
                        CollapsePlatform();
                        break;
                    case CollapseResponse.Reset:
                        this.Reset();
                        engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, this.Physical.Bound.Centre, this.Visual.Color);
                        break;
                }
            }

            if (Moving != null)
            {
                ((MovingPlatformObject)this.Physical).Velocity = Moving.Update(this.Position);
            }
        }

        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            // Only a player contact with collision.Response set starts the countdown, and only
            // while CanCollapse holds.
            if (Collapsing != null && obj is RosePlayer && collision.Response && Collapsing.CanCollapse)
            {
                Collapsing.StartTimer();
            }
        }
        
        internal override void UpdateBoundary(BoundaryEvent boundaryEvent, RoseEngine engine)
        {
            // After the base handling, an inactive platform whose collapse can reset is
            // reactivated and, if no countdown runs, a new one starts; because _Collapsed is still
            // set, that countdown ends in Reset rather than another collapse.
            base.UpdateBoundary(boundaryEvent, engine);

            if (!this.Active && Collapsing != null && Collapsing.CanReset)
            {
                this.Active = true;
                if (Collapsing.CanStartTimer)
                {
                    Collapsing.StartTimer();
                }
            }
        }

        private void SetVectorMap()
        {
            // Sizes are in units of 48 pixels, so a width of 2.5 gives 120 pixels.
            float wPixels = _Width * 48;
            float hPixels = _Height * 48;

            VectorMap map;
            // An existing map is resized and cleared, so rebuilding it, as Load does, does not
            // stack a second rectangle.
            if (this.Visual != null)
            {
                map = (VectorMap)this.Visual;
                map.Dimensions = new Vector2(wPixels, hPixels);
                map.ClearObjects();
            }
            else
            {
                map = new VectorMap(wPixels, hPixels);
                this.Visual = map;
            }

            Microsoft.Xna.Framework.Graphics.Texture2D polyTexture;
            float vectorWidth = VectorWidth;
            float vectorSeparation = VectorGap;
            // GetPolyTexture may change width and separation through ref, and a null texture
            // leaves the rectangle's texture unset.
            RoseTerrain.GetPolyTexture(TextureType, out polyTexture, ref vectorWidth, ref vectorSeparation);

            int texId = 0;
            // RasterMetal overrides the line width to 3 after GetPolyTexture and uses line texture
            // 3; every other type uses texture 0.
            switch (TextureType)
            {
                case RoseTerrain.TextureType.RasterMetal:
                    vectorWidth = 3;
                    texId = 3;
                    break;
                default:
                    break;
            }

            // Spacing passed is separation times width, e.g. 1.75 × 0.7 = 1.225 with unchanged
            // defaults, or 1.75 × 3 = 5.25 for RasterMetal if separation is unchanged.
            VectorRect rect = map.AddRectangle(Vector2.Zero, wPixels, hPixels, vectorWidth, true, vectorSeparation * vectorWidth);
            rect.LineTextureId = texId;
            // Untextured platforms get a fill at intensity 0.3; textured ones snap to pixels and
            // alpha-blend their lines.
            if (TextureType == RoseTerrain.TextureType.None)
            {
                rect.FillColorIntensity = 0.3f;
            }
            else
            {
                map.ForcePixelSnap = true;
                rect.AlphaBlendLines = true;
            }
            if (polyTexture != null)
            {
                rect.Texture = polyTexture;
            }
            // Handle sits at the top centre of the map.
            map.Handle = new Vector2(wPixels * 0.5f, 0);
        }

        /// <summary>
        /// Gives the platform colour and true only for untextured platforms; otherwise white and
        /// false.
        /// </summary>
        internal bool GetDustColor(out Color color)
        {
            if (TextureType == RoseTerrain.TextureType.None)
            {
                color = this.Visual.Color;
                return true;
            }
            else
            {
                color = Color.White;
                return false;
            }
        }

        internal override void Reset()
        {
            base.Reset();

            // Undoes CollapsePlatform and any movement: gravity off, velocity zero and the
            // construction-time collision flags back in place.
            MovingPlatformObject platform = (MovingPlatformObject)this.Physical;
            platform.UseGravity = false;
            platform.Velocity = Vector2.Zero;
            platform.CollisionSupport = _DefaultCollisionSupport;

            if (Collapsing != null)
            {
                Collapsing.Reset();
            }
            if (Moving != null)
            {
                Moving.Reset();
            }

            // Position is restored last, after both behaviours are reset.
            this.SetPosition(_DefaultPosition);
        }

        /// <summary>
        /// Reads fields in a fixed order that must match the writer: position, layer, size, colour,
        /// collision flags, texture type, then an optional collapse block and an optional move
        /// block, each preceded by a presence flag.
        /// </summary>
        internal static RosePlatform Load(BMaxStream stream)
        {
            float x = stream.ReadFloat();
            float y = stream.ReadFloat();
            int layer = stream.ReadInt();
            float baseWidth = stream.ReadFloat();
            float baseHeight = stream.ReadFloat();
            Color colour = stream.ReadColor();
            bool hasCollision = stream.ReadBool();
            bool floorOnly = stream.ReadBool();
            RoseTerrain.TextureType textureType = (RoseTerrain.TextureType)stream.ReadInt();

            RosePlatform created = new RosePlatform(new Vector2(x, y), baseWidth, baseHeight, hasCollision, floorOnly);
            created.SetLayer(layer);
            created.Visual.Color = colour;
            // The constructor drew the map with the default texture type, so it is rebuilt once
            // TextureType is set.
            created.TextureType = textureType;
            created.SetVectorMap();

            if (stream.ReadBool())
            {
                // Collapse collision flags are stored as an int; the Collapse constructor adds
                // Report to them.
                int collapseTime = stream.ReadInt();
                int collapseReset = stream.ReadInt();
                CollisionSupport collapseCollidability = (CollisionSupport)stream.ReadInt();
                created.Collapsing = new Collapse(collapseTime, collapseReset, collapseCollidability);
            }

            if (stream.ReadBool())
            {
                bool moveState = stream.ReadBool();
                float moveSpeed = stream.ReadFloat();
                Axis moveAxis = (Axis)stream.ReadByte();
                // Direction is stored as a bool: true gives 1, towards larger coordinates, false
                // gives -1; the axis before it is a single byte.
                int moveDirection = (stream.ReadBool()) ? 1 : -1;
                float moveMinDistance = stream.ReadFloat();
                float moveMaxDistance = stream.ReadFloat();
                bool moveAutoShutoff = stream.ReadBool();
                created.Moving = new Move(moveState, moveSpeed, moveAxis, moveDirection, moveMinDistance, moveMaxDistance, moveAutoShutoff);
            }

            return created;
        }
    }
}
