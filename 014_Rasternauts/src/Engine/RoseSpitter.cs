using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;
using RenraLor;
using Calranix.LanviVio;
using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
    /// <summary>
    /// Object that emits projectiles
    /// </summary>
    internal class RoseSpitter : RoseObject
    {
        #region Fields

        /// <summary>
        /// Bounding radius for the bounding circle
        /// </summary>
        private const float SpitterRadius = 0.5f;

        /// <summary>
        /// Default damage caused
        /// </summary>
        private const float SpitterDamage = 1.0f;

        /// <summary>
        /// True if this is currently spitting
        /// </summary>
        private bool _State;

        /// <summary>
        /// Millisecond timer between projectiles
        /// </summary>
        private int _Timer;

        /// <summary>
        /// Millisecond time between spit
        /// </summary>
        private int _SpitRate;

        /// <summary>
        /// Time to reset to after spitting
        /// </summary>
        private int _DefaultTime;

        /// <summary>
        /// Scales the diameter and collision bounding of projectile
        /// </summary>
        private float _Size;

        /// <summary>
        /// True if the projectiles are affected by gravity
        /// </summary>
        private bool _ProjectileGravity;

        /// <summary>
        /// Angle it spits at
        /// </summary>
        private Angle _Angle;

        /// <summary>
        /// Default state of the spitter
        /// </summary>
        private bool _DefaultState;

        /// <summary>
        /// Speed spit travels at
        /// </summary>
        private float _Speed;

        /// <summary>
        /// Public so the loader can overwrite it after construction.
        /// </summary>
        internal Color ProjectileColor = new Color(255, 180, 0);

        #endregion Fields

        #region Standard Methods

        /// <summary>
        /// Creates a dummy enemy
        /// </summary>
        internal RoseSpitter()
            : this(Vector2.Zero, false, 1, 1, (Angle)0f, 1f, 1f, true)
        {
        }

        /// <summary>
        /// Creates a character set up to spit things out
        /// </summary>
        /// <param name="position">World space position</param>
        /// <param name="state">Initial state</param>
        /// <param name="spitRate">Time between spitting</param>
        /// <param name="defaultTime">Initial time timer is set to</param>
        /// <param name="angle">Angle to fire projectile in</param>
        internal RoseSpitter(Vector2 position, bool state, int spitRate, int defaultTime, Angle angle, float speed, float size, bool gravity)
        {
            Physical = new PlatformObject(this);
            // The initial state is kept as the default for Reset.
            _State = _DefaultState = state;
            _Angle = angle;
            _SpitRate = spitRate;
            _DefaultTime = defaultTime;
            _Speed = speed;
            _Size = size;
            _ProjectileGravity = gravity;
            SetPosition(position, ZBuffer.GameObjects, ZBuffer.Null);
            // The first shot comes once the default time has passed, not the spit rate.
            _Timer = _DefaultTime;
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Overriden SetState method since we can reset the timer
        /// </summary>
        /// <param name="state"></param>
        internal override void SetState(bool state)
        {
            _State = state;
            if (state)
            {
                // Turning on zeroes the timer, so the next update drives it negative and fires at
                // once.
                _Timer = 0;
            }
        }

        /// <summary>
        /// Toggles the switch so that is alternates between on and off
        /// </summary>
        internal override void ToggleState()
        {
            SetState(!_State);
        }


        /// <summary>
        /// Updates the spitter
        /// </summary>
        /// <param name="time"></param>
        /// <param name="engine"></param>
        internal override void Update(int time, RoseEngine engine)
        {
            bool fire = false;
            if (_State)
            {
                _Timer -= time;
                // Adding the rate instead of assigning it carries the overshoot forward. For
                // example, with a rate of 1000 and a timer at -20, the next shot comes 980 ms
                // later. At most one shot is fired per update.
                if (_Timer < 0)
                {
                    fire = true;
                    _Timer += _SpitRate;
                }
            }
            // The timer keeps running while out of focus, but shots that fall due off-focus are
            // dropped rather than queued.
            if (Physical.InFocus)
            {
                if (fire)
                {
                    Fire(engine);
                }
            }
        }

        /// <summary>
        /// Spits a projectile in the defined direction and speed
        /// </summary>
        /// <param name="engine">Engine object</param>
        private void Fire(RoseEngine engine)
        {
            RoseProjectile projectile = RoseProjectile.Get(WeaponGroup.Vector, Position, _Angle, _Speed, _Size, _Size,
                                                           new HitPoints(SpitterDamage), RoseProjectile.Behaviour.None, null);
            // The pool may be empty, in which case no projectile is fired.
            if (projectile != null)
            {
                ((MovingPlatformObject)projectile.Physical).UseGravity = _ProjectileGravity;
                // Spit survives contact rather than vanishing on the first hit.
                projectile.DestroyOnContact = false;
                projectile.Color = ProjectileColor;
                projectile.FlameSpark = true;
                engine.ObjectManager.AddProjectile(projectile);
            }
        }

        /// <summary>
        /// Sets state and timer back to their default values
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            _State = _DefaultState;
            _Timer = _DefaultTime;
        }

        #endregion Inherited Methods

        #region FileHandler

        /// <summary>
        /// Loads a spitter off the level disk
        /// </summary>
        /// <param name="stream">Current stream</param>
        /// <returns>Returns a loaded spitter</returns>
        internal static RoseSpitter Load(BMaxStream stream)
        {
            float x = stream.ReadFloat();
            float y = stream.ReadFloat();
            int layer = stream.ReadInt();
            bool state = stream.ReadBool();
            int spitTime = stream.ReadInt();
            // The second int is the initial timer value, not the spit rate.
            int timer = stream.ReadInt();
            Angle angle = Angle.FromDegrees(stream.ReadFloat());
            float speed = stream.ReadFloat();
            float size = stream.ReadFloat();
            bool gravity = stream.ReadBool();
            Color c = stream.ReadColor();
            RoseSpitter newSpitter = new RoseSpitter(new Vector2(x, y), state, spitTime, timer, angle, speed, size, gravity);
            newSpitter.SetLayer(layer);
            newSpitter.ProjectileColor = c;
            return newSpitter;
        }

        #endregion FileHandler
    }
}
