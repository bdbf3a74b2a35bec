/*
 * A level object that applies a force pulse around itself and shows a small explosion in its tint
 * each time. A Shoot pulsar fires when a projectile hits it while it is on and its cooldown has
 * run out; a Timed pulsar fires every PulseRate milliseconds while on. Load reads one from level
 * data. The static LoadContent must run first, because the constructor copies the shared texture
 * and bounding circle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;

namespace Rasternauts.Engine
{
    class RosePulsar : RoseObject
    {
        internal enum PulsarType { Shoot, Timed }

        private const float PulsarRadius        = 0.703125f;
        
        /// <summary>
        /// Force for strength values 0, 1 and 2 from level data, applied within EffectiveDistance.
        /// </summary>
        private const float StrongForce         = 35f;
        private const float MediumForce         = 20f;
        private const float WeakForce           = 10f;
        private const float EffectiveDistance   = 10f;
        /// <summary>
        /// Cooldown in milliseconds that every pulse puts on _Timer.
        /// </summary>
        private const int WaitTime              = 1 * 1000;

        private static AnimTexture _Texture;
        private static BoundingArea _BoundArea;
        
        private PulsarType _Type;
        private bool _State;
        private float _Force;
        /// <summary>
        /// For Shoot, a cooldown counting down and possibly going below zero; for Timed, time
        /// counting up toward _PulseRate.
        /// </summary>
        private int _Timer;
        private int _PulseRate;
        /// <summary>
        /// Initial _Timer restored by Reset: a Shoot pulsar's first cooldown, or a Timed pulsar's
        /// head start.
        /// </summary>
        private int _StartTime;
        private bool _DefaultState;

        internal RosePulsar() : this(PulsarType.Shoot, 0, Vector2.Zero, true, 0, 0) { }

        internal RosePulsar(PulsarType type, int strength, Vector2 position, bool state, int pulseRate, int startTime)
        {
            Physical = new PlatformObject(this);
            Physical.BoundingArea = _BoundArea;
            Visual = new Sprite(_Texture);
            ((Sprite)Visual).Scale = new Vector2(0.75f);

            SetState(state);
            _DefaultState = state;
            _Type = type;
            _PulseRate = pulseRate;
            _StartTime = startTime;

            // Strength 0 and any value other than 1 or 2 give the strong force. Each strength has
            // its own tint, which the pulse explosion reuses.
            switch (strength)
            {
                default:
                case 0:
                    _Force = StrongForce;
                    Visual.Color = new Color(0, 127, 255);
                    break;
                case 1:
                    _Force = MediumForce;
                    Visual.Color = new Color(0, 255, 0);
                    break;
                case 2:
                    _Force = WeakForce;
                    Visual.Color = new Color(255, 255, 0);
                    break;
            }

            Physical.CollisionSupport = CollisionSupport.Report;
            SetPosition(position);
        }

        internal static void LoadContent(ContentManager content)
        {
            _BoundArea = new BoundingCircle(PulsarRadius);
            _Texture = new AnimTexture(content.Load<Texture2D>(RoseEngine.GraphicsPath + "Objects/Pulsar"), 128, 128, false);
            _Texture.SetAllHandles(64f, 64f);
        }

        /// <summary>
        /// Timed example: with rate 2000 and timer 1950, a 100 ms frame gives 2050 and remainder
        /// 50, so it pulses once if on and next fires 1950 ms later. A switched-off Timed pulsar
        /// keeps its rhythm without pulsing.
        /// </summary>
        internal override void Update(int time, RoseEngine engine)
        {
            switch (_Type)
            {
                case PulsarType.Shoot:
                    if (_Timer > 0)
                    {
                        _Timer -= time;
                    }
                break;
                case PulsarType.Timed:
                    _Timer += time;
                    if (_Timer >= _PulseRate)
                    {
                        int remainder = _Timer % _PulseRate;
                        if (_State)
                        {
                            Pulse(engine);
                        }
                        // Pulse sets _Timer to WaitTime, so the remainder taken before it is
                        // restored here.
                        _Timer = remainder;
                    }
                break;
            }
        }

        /// <summary>
        /// Every projectile that touches it gets Hit, even when the pulsar is off or cooling down.
        /// </summary>
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            if (obj is RoseProjectile)
            {
                ((RoseProjectile)obj).Hit(0, engine, false);

                if (_Type == PulsarType.Shoot && _State && _Timer <= 0)
                {
                    Pulse(engine);
                }
            }
        }

        internal override void SetState(bool state)
        {
            _State = state;
        }

        internal override void ToggleState()
        {
            SetState(!_State);
        }

        internal void Pulse(RoseEngine engine)
        {
            engine.World.Physical.AddForcePulse(Position, _Force, EffectiveDistance);
            _Timer = WaitTime;
            engine.EffectsManager.CreateExplosion(RoseEffectsManager.EffectSize.Small, Position, Visual.Color, false);
        }

        internal override void Reset()
        {
            base.Reset();
            SetState(_DefaultState);
            // Timed example: rate 3000 and start 1000 give the first pulse after 2000 ms.
            _Timer = _StartTime;
        }

        /// <summary>
        /// Field order must match the level data. _Timer stays 0 until Reset applies startTime.
        /// </summary>
        internal static RosePulsar Load(BMaxStream stream)
        {
            float x                 = stream.ReadFloat();
            float y                 = stream.ReadFloat();
            int layer               = stream.ReadInt();
            PulsarType type         = (PulsarType)stream.ReadByte();
            bool state              = stream.ReadBool();
            int strength            = stream.ReadInt();
            int pulseRate           = stream.ReadInt();
            int startTime           = stream.ReadInt();

            RosePulsar pulsar = new RosePulsar(type, strength, new Vector2(x, y), state, pulseRate, startTime);
            pulsar.SetLayer(layer);
            return pulsar;
        }
    }
}
