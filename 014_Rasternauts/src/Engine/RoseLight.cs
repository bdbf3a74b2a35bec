/*
 * Builds and drives a placed light: a glow sprite (Light) plus, for every type but ScaledLight, a
 * fixture sprite (Visual) that draws lit or unlit. The static texture arrays from LoadContent must
 * be filled before any light is constructed, since both the constructor and CreateLight index into
 * them. Load reads a light's saved fields and builds it through the constructor, then SetTracking,
 * the scaled-light size and SetBroken, in that order. Each Update may swing a spotlight between
 * its aim limits while the player is near, then runs the flicker timer, which reapplies the on/off
 * look every frame.
 */
using System;
using Calranix;
using Calranix.Action;
using Calranix.BMaxStream;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Rasternauts.Engine;
using Calranix.LanviVio;

namespace Rasternauts.Engine
{
    internal class RoseLight : RoseObject
    {
        #region Nested Enums

        /// <summary>
        /// Vector fixtures draw additively with linear sampling; Raster fixtures draw
        /// alpha-blended, point-sampled and pixel-snapped.
        /// </summary>
        internal enum LightGraphics { Vector, Raster }

        /// <summary>
        /// The order matters: the value is used as an index into _Textures (all four) and into the
        /// fixture arrays (first three only).
        /// </summary>
        internal enum LightType { Point, Lamp, Spotlight, ScaledLight }

        internal enum LightSize { Small, Medium, Large }

        internal enum TrackingMode { Automatic, TrackPlayer }

        #endregion

        #region Constants

        /// <summary>
        /// Uniform scale factors applied to the glow sprite by CreateLight, chosen by type and
        /// size.
        /// </summary>
        private const float SmallPointScale = 3f;
        private const float MediumPointScale = 7.5f;
        private const float LargePointScale = 12.0f;

        private const float SmallLampScale = 9f;
        private const float MediumLampScale = 5f;
        private const float LargeLampScale = 7f;

        private const float SmallSpotScale = 3f;
        private const float MediumSpotScale = 4.5f;
        private const float LargeSpotScale = 6.0f;

        /// <summary>
        /// Multiplies the saved height of a scaled light to get its vertical scale.
        /// </summary>
        private const float ScaledLightScale = 3f;

        /// <summary>
        /// Spotlight sweep speed in full turns per second.
        /// </summary>
        private const float RotateSpeed = 0.2f;
        private const float TrackDistance = 10f;
        /// <summary>
        /// Squared distance, so the sweep runs only while the player's centre is within 20 units.
        /// </summary>
        private const float ActiveDistanceSquared = 400.0f;

        private const float AngleTrackRange = 10f;
        /// <summary>
        /// Milliseconds a spotlight pauses after reversing at an aim limit.
        /// </summary>
        private const int EdgeWaitTime = 1000;

        /// <summary>
        /// Flicker timing in ms: each on spell ends at 500 ± 400, and each off spell starts the
        /// timer at -1000 ± 900, so it stays dark until the timer climbs back to 0.
        /// </summary>
        private const int AverageOnTime = 500;
        private const int OnTimeVariance = 400;
        private const int AverageOffTime = -1000;
        private const int OffTimeVariance = 900;

        private static AnimTexture[] _Textures;
        private static AnimTexture[] _VectorFixtureTextures;
        private static AnimTexture[] _RasterFixtureTextures;

        #endregion

        private bool _DefaultState;
        /// <summary>
        /// Requested on/off state; for a broken light the flicker decides visibility, not this.
        /// </summary>
        private bool _State;
        private Angle _Angle;
        private Angle _DefaultAngle;

        /// <summary>
        /// The angle to divert from the start angle to each edge (or 360 degrees)
        /// </summary>
        private int _DegreesRange;

        /// <summary>
        /// Rotation limits of the light, null when it has no limits
        /// </summary>
        private Angle[] _AimLimits;

        private float _DefaultYPosition;

        private float _ScaledLightWidth;
        private float _ScaledLightHeight;

        private TrackingMode _TrackingMode;
        /// <summary>
        /// 1 or -1, multiplied into each sweep step; flipped at each aim limit.
        /// </summary>
        private int _RotateDirection = 1;
        /// <summary>
        /// Counts down in ms; the spotlight does not move while it is above 0.
        /// </summary>
        private int _RotateWaitTimer;

        private LightType _LightType;

        private bool _Broken;
        /// <summary>
        /// Milliseconds into the current flicker cycle; negative means off.
        /// </summary>
        private int _BrokenTimer;
        /// <summary>
        /// Timer value at which the current on spell ends.
        /// </summary>
        private int _BrokenOffTime;

        #region Constructors

        public RoseLight()
            : this(LightGraphics.Vector, LightType.Point, LightSize.Medium, Color.White, Angle.Zero, true) { }

        public RoseLight(LightGraphics graphics, LightType type, LightSize size, Color color, Angle angle, bool state)
        {
            // The glow gets the color as given; the fixture below gets the same RGB with alpha
            // forced to 255.
            Light = CreateLight(graphics, type, size);
            Light.Color = color;
            if (Light is Sprite)
            {
                ((Sprite)Light).Rotation = angle;
            }

            // A ScaledLight gets no fixture sprite, matching the three-entry fixture arrays.
            if (type != LightType.ScaledLight)
            {
                int typeIndex = (int)type;
                if (graphics == LightGraphics.Vector)
                {
                    Visual = new Sprite(_VectorFixtureTextures[typeIndex], BlendState.Additive, SamplerState.LinearClamp, 0);
                }
                else
                {
                    Visual = new Sprite(_RasterFixtureTextures[typeIndex], BlendState.AlphaBlend, SamplerState.PointClamp, 0);
                    Visual.ForcePixelSnap = true;
                }
                // Drawn in both the object and light passes while on; SetLight removes the Light
                // flag when off.
                Visual.Mode = LanviVioObject.RenderMode.Object | LanviVioObject.RenderMode.Light;
                Visual.Color = new Color(color.R, color.G, color.B, (byte)255);
                ((Sprite)Visual).Rotation = angle;
            }

            _DefaultAngle = _Angle = angle;
            _DefaultState = state;
            // Applies the starting visibility right away, before the first Update.
            SetState(state);
            _LightType = type;

            // Uses the Z_Light layer constant from the base class.
            SetZ(Z_Light);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must run before any RoseLight is built; array order follows LightType, and each handle
        /// pair is the sprite's pivot point.
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            // Source Light Textures
            _Textures = new AnimTexture[4];

            _Textures[0] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Point"), 64, 64, false);
            _Textures[1] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Lamp"), 64, 108, false);
            _Textures[2] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Spotlight"), 156, 83, false);
            _Textures[3] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/ScaledLight"), 32, 32, false);

            _Textures[0].SetAllHandles(32, 32);
            _Textures[1].SetAllHandles(9, 54);
            _Textures[2].SetAllHandles(24, 41.5f);
            _Textures[3].SetAllHandles(0, 0);

            // Source Fixture Textures (Vector)
            _VectorFixtureTextures = new AnimTexture[3];

            _VectorFixtureTextures[0] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Vector Point"), 48, 48, false);
            _VectorFixtureTextures[1] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Vector Lamp"), 28, 52, false);
            _VectorFixtureTextures[2] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Vector Spotlight"), 48, 48, false);

            _VectorFixtureTextures[0].SetAllHandles(24, 24);
            _VectorFixtureTextures[1].SetAllHandles(18, 26);
            _VectorFixtureTextures[2].SetAllHandles(24, 24);

            // Source Fixture Textures (Raster)
            _RasterFixtureTextures = new AnimTexture[3];

            _RasterFixtureTextures[0] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Raster Point"), 51, 51, false);
            _RasterFixtureTextures[1] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Raster Lamp"), 30, 48, false);
            _RasterFixtureTextures[2] = new AnimTexture(content.Load<Texture2D>("Graphics/Objects/Lights/Raster Spotlight"), 51, 51, false);

            _RasterFixtureTextures[0].SetAllHandles(25, 25);
            _RasterFixtureTextures[1].SetAllHandles(21, 24);
            _RasterFixtureTextures[2].SetAllHandles(25, 25);
        }

        /// <summary>
        /// Time is in milliseconds, as the /1000 in the sweep step and the ms constants show.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            if (_RotateWaitTimer > 0)
            {
                _RotateWaitTimer -= time;
            }

            // Only a lit spotlight with a non-zero range sweeps; range 360 sweeps forever because
            // _AimLimits stays null.
            if (_LightType == LightType.Spotlight && _State && _DegreesRange != 0 && _RotateWaitTimer <= 0)
            {
                Sprite light = Light as Sprite;


                if((engine.Player.Physical.Bound.Centre - Position).LengthSquared() <= ActiveDistanceSquared) 
                {
                    if (_RotateDirection != 0)
                    {
                        // At 0.2 turns per second, a 16 ms frame gives 0.2 × 0.016 = 0.0032 of a
                        // circle, about 1.15 degrees.
                        Angle change = RotateSpeed * (time / 1000.0f) * Angle.Circle;

                        // With limits, the gap is measured to the edge the light is moving toward:
                        // limit 1 when turning positively, limit 0 otherwise.
                        if (_AimLimits != null)
                        {
                            Angle distance = 0;
                            if (_RotateDirection == 1)
                            {
                                distance = Math.Abs(light.Rotation.Difference(_AimLimits[1]));
                            }
                            else
                            {
                                distance = Math.Abs(light.Rotation.Difference(_AimLimits[0]));
                            }
                            // When the step would reach past the edge, the step becomes the gap
                            // minus the overshoot, the direction flips and the pause starts; for a
                            // 0.5° gap and a 1.15° step, change becomes -0.15°.
                            if (distance < change)
                            {
                                change = distance - (change - distance);
                                _RotateDirection *= -1;
                                _RotateWaitTimer = EdgeWaitTime;
                            }
                        }

                        // The glow and the fixture share one rotation, and _Angle keeps it so
                        // SetTracking can build limits from the current aim.
                        light.Rotation += change * _RotateDirection;
                        (Visual as Sprite).Rotation = light.Rotation;
                        _Angle = light.Rotation;
                     }
                }
            }

            // Runs every frame even when the sweep is skipped, so visibility is always reapplied
            // here.
            UpdateBrokenTimer(time);
        }

        /// <summary>
        /// Moves vertically only; X is kept from the current position.
        /// </summary>
        internal void SetYPosition(float position)
        {
            SetPosition(new Vector2(Position.X, position));
        }

        internal override void SetState(bool state)
        {
            _State = state;
            SetLight(state);
        }

        /// <summary>
        /// Changes visibility only; _State is left alone, which lets the flicker switch the look
        /// without losing the requested state.
        /// </summary>
        private void SetLight(bool on)
        {
            if (on)
            {
                Light.Hidden = false;
                if (Visual != null)
                {
                    // While off, the fixture leaves the light pass and shows frame 0; when on it
                    // also draws as a light and shows frame 1.
                    Visual.Mode |= LanviVioObject.RenderMode.Light;
                    ((Sprite)Visual).DefaultFrame = 1;
                }
            }
            else
            {
                Light.Hidden = true;
                if (Visual != null)
                {
                    // Clears just the Light flag, leaving Object and any other mode bits as they
                    // were.
                    Visual.Mode &= ~LanviVioObject.RenderMode.Light;
                    ((Sprite)Visual).DefaultFrame = 0;
                }
            }
        }

        private void SetBroken(bool broken)
        {
            _Broken = broken;
            if (broken)
            {
                // Set the timer to a random starting position
                _BrokenTimer = RandomNumber.Int(AverageOffTime, AverageOnTime);
                _BrokenOffTime = AverageOnTime + RandomNumber.Int(-OnTimeVariance, OnTimeVariance);
            }
            else
            {
                // At zero an unbroken light still hits the reset in UpdateBrokenTimer every frame,
                // but its look follows _State, so the drawn values have no visible effect.
                _BrokenTimer = _BrokenOffTime = 0;
            }
        }

        private void UpdateBrokenTimer(int time)
        {
            _BrokenTimer += time;
            // At the end of an on spell the timer jumps to -1000 ± 900 (at most -100, so always
            // off first) and a new on spell length of 500 ± 400 is drawn. For example, a reset to
            // -1200 with an end of 650 gives 1200 ms dark, then 650 ms lit.
            if (_BrokenTimer >= _BrokenOffTime)
            {
                _BrokenTimer = AverageOffTime + RandomNumber.Int(-OffTimeVariance, OffTimeVariance);
                _BrokenOffTime = AverageOnTime + RandomNumber.Int(-OnTimeVariance, OnTimeVariance);
            }

            // An unbroken light follows its state every frame; a broken one is on only while its
            // timer is non-negative.
            SetLight(_Broken ? !(_BrokenTimer < 0) : _State);
        }

        /// <summary>
        /// Limits are built around the current _Angle, so this must follow the constructor; for an
        /// angle of 90° and a range of 45, the limits are 45° and 135°.
        /// </summary>
        public void SetTracking(TrackingMode mode, int range, bool clockwise)
        {
            _TrackingMode = mode;
            _DegreesRange = range;
            _RotateDirection = clockwise ? 1 : -1;
            switch (range)
            {
                // 0 means a fixed light (Update skips it) and 360 means a full unbounded circle;
                // both need no limits.
                case 0:
                case 360: _AimLimits = null; break;
                default:
                    Angle adjust = Angle.FromDegrees(range);
                    _AimLimits = new Angle[] { _Angle - adjust, _Angle + adjust };
                    break;
            }
        }

        internal static LanviVioObject CreateLight(LightGraphics graphics, LightType type, LightSize size)
        {
            LanviVioObject light;
            // ScaledLight falls through every case and keeps Vector2.One here; its real size comes
            // from SetScaledLightDimensions.
            Vector2 scale = Vector2.One;
            switch (type)
            {
                case LightType.Point:
                    switch (size)
                    {
                        case LightSize.Small: scale = new Vector2(SmallPointScale); break;
                        case LightSize.Medium: scale = new Vector2(MediumPointScale); break;
                        case LightSize.Large: scale = new Vector2(LargePointScale); break;
                    }
                    break;
                case LightType.Lamp:
                    switch (size)
                    {
                        case LightSize.Small: scale = new Vector2(SmallLampScale); break;
                        case LightSize.Medium: scale = new Vector2(MediumLampScale); break;
                        case LightSize.Large: scale = new Vector2(LargeLampScale); break;
                    }
                    break;
                case LightType.Spotlight:
                    switch (size)
                    {
                        case LightSize.Small: scale = new Vector2(SmallSpotScale); break;
                        case LightSize.Medium: scale = new Vector2(MediumSpotScale); break;
                        case LightSize.Large: scale = new Vector2(LargeSpotScale); break;
                    }
                    break;
            }

            // Only the ScaledLight branch passes scale to the constructor; sprites get it assigned
            // after creation.
            if (type != LightType.ScaledLight)
            {
                light = new Sprite(_Textures[(int)type], BlendState.Additive, SamplerState.LinearClamp, 0);
                ((Sprite)light).Scale = scale;
            }
            else
            {
                light = new ScaledLight(_Textures[(int)type], scale, BlendState.Additive, SamplerState.LinearClamp);
            }

            light.Mode = LanviVioObject.RenderMode.Object | LanviVioObject.RenderMode.Light;

            return light;
        }

        /// <summary>
        /// Stores the size and, if the glow is a ScaledLight, sets its scale: width × 48 across and
        /// height × 3 down, so width 2 gives 96.
        /// </summary>
        public void SetScaledLightDimensions(float width, float height)
        {
            _ScaledLightWidth = width;
            _ScaledLightHeight = height;

            ScaledLight light = Light as ScaledLight;

            if (light != null)
            {
                // Writes into Scale's fields in place.
                light.Scale.X = width * 48f;
                light.Scale.Y = height * ScaledLightScale;
            }
        }

        /// <summary>
        /// Restores the loaded state, height and aim; X and any sweep direction or limits are left
        /// as they are.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();

            SetState(_DefaultState);
            SetYPosition(_DefaultYPosition);
            if (Visual != null) ((Sprite)Visual).Rotation = _Angle = _DefaultAngle;
            // For a ScaledLight, Light is not a Sprite, so the cast is only made for the other
            // types.
            if (_LightType != LightType.ScaledLight) ((Sprite)Light).Rotation = _Angle;
        }

        /// <summary>
        /// Fields are read in a fixed order that is the saved format; enums come straight from
        /// bytes with no range check.
        /// </summary>
        internal static RoseLight Load(BMaxStream stream)
        {
            // Position
            // The Int length after the position is read then discarded
            float posX = stream.ReadFloat();
            float posY = stream.ReadFloat();
            // This int is read only to move past it.
            stream.ReadInt();

            // Light Data
            LightGraphics graphics = (LightGraphics)stream.ReadByte();
            LightType type = (LightType)stream.ReadByte();
            bool state = stream.ReadBool();
            bool broken = stream.ReadBool();
            LightSize size = (LightSize)stream.ReadByte();
            Color color = stream.ReadColor();
            Angle angle = Angle.FromDegrees(stream.ReadFloat());
            TrackingMode mode = (TrackingMode)stream.ReadByte();
            int range = stream.ReadInt();
            bool clockwise = stream.ReadBool();

            // Create light
            RoseLight light = new RoseLight(graphics, type, size, color, angle, state);
            light.SetPosition(new Vector2(posX, posY));
            // Reset later returns the light to this height.
            light._DefaultYPosition = posY;

            light.SetTracking(mode, range, clockwise);

            // Only scaled lights store a width and height, placed after the clockwise flag.
            if (type == LightType.ScaledLight)
            {
                float width = stream.ReadFloat();
                float height = stream.ReadFloat();
                light.SetScaledLightDimensions(width, height);
            }

            light.Loaded = true;

            // Comes last, so the flicker starts from a freshly drawn cycle once the light is
            // built.
            light.SetBroken(broken);

            return light;
        }

        #endregion Methods
    }
}
