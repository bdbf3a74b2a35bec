/*
 * Base for drawable scene objects. It holds position, tint, layer and depth ordering and render
 * state, and builds a render area from Width, Height and Handle. Render computes ShadedColor for
 * subclasses to draw with. A flash effect blends the tint toward a flash color, driven by a timer
 * that UpdateAnimation advances. CompareTo orders objects by layer, then depth, then sampler.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using ConvertColor = Microsoft.Xna.Framework.Color;

namespace Calranix.LanviVio
{
    public abstract class LanviVioObject : IComparable<LanviVioObject>
    {
        /// <summary>
        /// A flags enum, so Both equals Object | Light.
        /// </summary>
        [Flags]
        public enum RenderMode
        {
            None = 0,
            Object = 1,
            Light = 2,
            Both = 3,
        }

        /// <summary>
        /// Starting timer value used by IndefiniteFlash. From there UpdateFlash reflects the timer
        /// at 0 and at the interval instead of letting it run out.
        /// </summary>
        private const int IndefiniteFlashTime = 1000;

        public Vector2 Position = Vector2.Zero;
        public Color Color = Color.White;
        protected Color _FlashColor = Color.White;
        /// <summary>
        /// -1 counts the flash timer down and 1 counts it up. Only indefinite flashes switch it.
        /// </summary>
        private int _FlashDirection = -1;

        public int Z = 0;
        public int Layer = 0;
        public int ZIndex = 0;
        public bool Hidden = false;
        public RenderMode Mode = RenderMode.Object;

        protected Bound _RenderArea = Bound.Zero;
        protected Vector2 _RenderLocation = Vector2.Zero;
        protected int _FlashTimer = 0;
        protected int _FlashInterval = 0;
        protected bool _IndefiniteFlash = false;
        /// <summary>
        /// Result of the last Render call, combining tint, flash and ambience. Subclasses draw with
        /// it.
        /// </summary>
        protected ConvertColor ShadedColor;

        public bool ForcePixelSnap = false;
        public bool IgnoreForegroundAmbience = false;

        protected BlendState _BlendState = BlendState.AlphaBlend;
        protected SamplerState _SamplerState = SamplerState.LinearClamp;

        internal bool _Visible = false;
        internal bool _TitleSafeVisible = false;

        internal Bound RenderArea
        {
            get { return _RenderArea; }
        }

        internal virtual Vector2 RenderPosition
        {
            get { return _RenderLocation; }
        }

        public virtual BlendState BlendState
        {
            get { return _BlendState; }
            set { _BlendState = value; }
        }

        public virtual SamplerState SamplerState
        {
            get { return _SamplerState; }
            set { _SamplerState = value; }
        }

        internal abstract float Width { get; }
        internal abstract float Height { get; }

        public bool Visible
        {
            get { return _Visible; }
        }

        public bool TitleSafeVisible
        {
            get { return _TitleSafeVisible; }
        }

        public virtual Vector2 Handle
        {
            get
            {
                return Vector2.Zero;
            }
            set
            {

            }
        }

        /// <summary>
        /// Shade multiplies this object's Color by the passed color. The flash blend amount is
        /// ((timer - 1) mod interval) / interval, so the interval must be nonzero while the timer
        /// is positive. With interval 100 and timer 251, the blend is 50% toward the flash color,
        /// and the cycle restarts every interval.
        /// </summary>
        internal virtual void Render(Camera camera, ConvertColor color)
        {
            ShadedColor = Calranix.LanviVio.ColorExtension.Shade(Color, color);

            // Render Flash Effect
            if (_FlashTimer > 0)
            {
                ShadedColor = ConvertColor.Lerp(ShadedColor, _FlashColor, ((_FlashTimer - 1) % _FlashInterval) * 1.0f / _FlashInterval);
            }

            // Render Ambience
            if (!IgnoreForegroundAmbience && camera._RenderedLightMap)
            {
                ShadedColor = camera.ShadeWithForegroundAmbience(ShadedColor);
            }
        }

        internal virtual void RenderLight(Camera camera, ConvertColor color, Vector2 offset)
        {

        }

        /// <summary>
        /// The render area is a Width by Height box at position, moved up and left by Handle. Its
        /// top-left corner becomes the render location.
        /// </summary>
        internal virtual void CalculateRenderArea(Camera camera, Vector2 position)
        {
            _RenderArea = new Bound(position, Width, Height);
            _RenderArea.Location -= Handle;
            _RenderLocation = _RenderArea.Location;
        }

        public void Flash(Color color, int time)
        {
            Flash(color, time, time);
        }

        public void Flash(Color color, int time, int interval)
        {
            _FlashColor = color;
            _FlashTimer = time;
            _FlashInterval = interval;
            _FlashDirection = -1;
            _IndefiniteFlash = false;
        }

        public void IndefiniteFlash(Color color, int interval)
        {
            Flash(color, IndefiniteFlashTime, interval);
            _IndefiniteFlash = true;
        }

        public void StopFlash()
        {
            _FlashTimer = 0;
            _IndefiniteFlash = false;
        }

        /// <summary>
        /// Ordinary flashes count down until the timer reaches 0 or below. Indefinite flashes
        /// reflect overshoot at either end: with interval 100, timer 20 and elapsed 30, the timer
        /// goes to -10, then becomes 10 and counts up.
        /// </summary>
        protected void UpdateFlash(int timeElapsed)
        {
            if (_FlashTimer > 0 || _IndefiniteFlash)
            {
                _FlashTimer += timeElapsed * _FlashDirection;

                if (_IndefiniteFlash)
                {
                    if (_FlashTimer <= 0)
                    {
                        _FlashTimer = Math.Abs(_FlashTimer);
                        _FlashDirection = 1;
                    }
                    else if (_FlashTimer >= _FlashInterval)
                    {
                        _FlashTimer = _FlashInterval - (_FlashTimer - _FlashInterval);
                        _FlashDirection = -1;
                    }
                }
            }
        }

        public virtual void UpdateAnimation(int timeElapsed, LanviVioWorld world)
        {
            UpdateFlash(timeElapsed);
        }

        /// <summary>
        /// Within the same layer, higher Z sorts first, then higher ZIndex, then point-sampled
        /// before linear-sampled, and anything else compares equal. Across layers the result is
        /// other.Layer - Layer, so higher layers sort first.
        /// </summary>
        public int CompareTo(LanviVioObject other)
        {
            int compareValue;

            if (this.Layer == other.Layer)
            {
                if (Z > other.Z)
                {
                    compareValue = -1;
                }
                else if (Z < other.Z)
                {
                    compareValue = 1;
                }
                else if (ZIndex > other.ZIndex)
                {
                    compareValue = -1;
                }
                else if (ZIndex < other.ZIndex)
                {
                    compareValue = 1;
                }
                else if (_SamplerState == SamplerState.PointClamp && other._SamplerState == SamplerState.LinearClamp) // point sampled objects get drawn first
                {
                    compareValue = -1;
                }
                else if (_SamplerState == SamplerState.LinearClamp && other._SamplerState == SamplerState.PointClamp) // point sampled objects get drawn first
                {
                    compareValue = 1;
                }
                else
                {
                    compareValue = 0;
                }
            }
            else
            {
                compareValue = other.Layer - this.Layer;
            }

            return compareValue;
        }

        internal virtual void Clear()
        {
        }
    }
}
