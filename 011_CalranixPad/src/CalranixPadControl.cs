using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
namespace Calranix.Pad
{
    /// <summary>
    /// Shared state and auto-repeat timing for buttons and sticks. Subclasses reset the per-frame
    /// flags, fill in their value, then call base Poll last so auto-repeat and flush locking see
    /// this frame's state.
    /// </summary>
    public abstract class CalranixPadControl
    {
        /// <summary>
        /// The minimum value that will be returned.
        /// </summary>
        public float DeadZone
        {
            get { return _DeadZone; }
            set
            {
                // Clamped to 0.8 so the rescale (v - dz) / (1 - dz) never divides by a value near
                // zero; negative input falls back to the default of 0.
                if (value > MaxDeadzone) _DeadZone = MaxDeadzone;
                else if (value < 0.0f) _DeadZone = DefaultDeadzone;
                else _DeadZone = value;
            }
        }
        /// <summary>
        /// True during any frame where the button is being pressed.
        /// </summary>
        public bool Input
        {
            get { return _Input; }
        }
        /// <summary>
        /// True if the button has been released this frame.
        /// </summary>
        public bool Released
        {
            get { return _Released; }
        }
        /// <summary>
        /// Time (in milliseconds) to wait before firing continuously if AutoFire is enabled.
        /// </summary>
        public int AutoFireWait
        {
            get { return _AutoFireWait; }
        }
        /// <summary>
        /// The speed of the continuous fire after the initial wait, if AutoFire is enabled.
        /// </summary>
        public int AutoFireInterval
        {
            get { return _AutoFireInterval; }
        }
        /// <summary>
        /// When enabled the button will continuously queue events.
        /// </summary>
        public bool AutoFire
        {
            get { return _AutoFire; }
            set
            {
                _AutoFire = value;
                // Restarting the timer means the next hold waits the full AutoFireWait again.
                _AutoFireTime = 0;
            }
        }

        /// <summary>
        /// True if the control reports analogue values rather than digital ones.
        /// </summary>
        public bool Analogue = true;
        protected const float DefaultDeadzone = 0.0f;
        protected const float DigitalThreshold = 0.5f;
        protected const float MaxDeadzone = 0.8f;
        protected float _DeadZone = DefaultDeadzone;
        protected bool _Input = false;
        protected bool _Released = false;
        protected bool _Hit = false;
        protected bool _Flushed = false;
        public bool FlushLock = true;
        protected bool _AutoFire = false;
        protected int _AutoFireTime = 0;
        private const int AutoFireWaitTime = 700;
        protected int _AutoFireWait = AutoFireWaitTime;
        private const int AutoFireIntervalTime = 100;
        protected int _AutoFireInterval = AutoFireIntervalTime;
        internal List<ControlMap> _Mappings = new List<ControlMap>();

        internal virtual void Poll(int time, CalranixPad pad)
        {
            if (_AutoFire)
            {
                if (this.Down)
                {
                    // Records whether the initial wait was still running, so crossing it fires
                    // exactly once on that frame.
                    bool was = _AutoFireTime < _AutoFireWait;
                    _AutoFireTime += time;
                    if (_AutoFireTime >= _AutoFireWait)
                    {
                        if (was) _Hit = true;
                        else
                        {
                            // Carries the overshoot forward. Example: wait 700, interval 100,
                            // timer at 930 gives remainder 230, so Hit fires and the timer becomes
                            // 730.
                            int remainder = _AutoFireTime - _AutoFireWait;
                            // Strictly greater, so a remainder exactly equal to the interval waits
                            // one more frame.
                            if (remainder > _AutoFireInterval)
                            {
                                _Hit = true;
                                _AutoFireTime = _AutoFireWait + (remainder % _AutoFireInterval);
                            }
                        }
                    }
                }
                else
                {
                    _AutoFireTime = 0;
                }
            }
            // After a Flush, a held input stays flushed every frame until it is released, so a
            // press carried across a flush cannot register. Setting FlushLock to false turns this
            // off.
            if (_Flushed == true && FlushLock == true)
            {
                if (_Input) Flush();
                else _Flushed = false;
            }
        }
        public void ClearMapping()
        {
            _Mappings.Clear();
        }
        public void RemoveMapping(ControlMap mapping)
        {
            _Mappings.Remove(mapping);
        }
        /// <summary>
        /// Empties the buffered input of the button.
        /// </summary>
        public virtual void Flush()
        {
            _Input = false;
            _Released = false;
            _Hit = false;
            _Flushed = true;
        }
        /// <summary>
        /// Enables AutoFire mode.
        /// </summary>
        public void SetAutoFire(int waitTime, int interval)
        {
            // Values are taken as given; a zero interval would make the modulo below throw once
            // the wait has passed.
            _AutoFireWait = waitTime;
            _AutoFireInterval = interval;
            AutoFire = true;
        }
        /// <summary>
        /// The current value of the button (0f - 1f), which can be used to determine the acceleration of a control.
        /// </summary>
        public abstract float Value { get; }
        /// <summary>
        /// True if the button is being pressed (or continuously pressed in AutoFire mode).
        /// </summary>
        public abstract bool Hit { get; }
        /// <summary>
        /// True during any frame where the button is being pressed.
        /// </summary>
        public abstract bool Down { get; }
    }
}
