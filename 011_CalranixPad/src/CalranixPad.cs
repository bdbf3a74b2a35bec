/*
 * Holds one player's input state. Each instance adds itself to a static list when constructed, so
 * PollAll, FlushAll and VibrateAll reach every pad until Delete takes it out. Poll must run once
 * per frame before buttons and sticks are read. It takes snapshots of the gamepad, keyboard and
 * mouse, counts down any running vibration by the elapsed time, and then lets each button and
 * stick combine its mappings from those snapshots. Mappings call AddInputType during that pass, so
 * HasInput and HasInputType describe only the latest poll.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace Calranix.Pad
{
    public class CalranixPad
    {
        /// <summary>
        /// This list is shared by every pad: the constructor appends to it and Delete removes from
        /// it. The node kept in _Node lets Delete remove this pad directly, without searching the
        /// list.
        /// </summary>
        private static LinkedList<CalranixPad> _Pads = new LinkedList<CalranixPad>();
        private LinkedListNode<CalranixPad> _Node;
        public PlayerIndex Player;
        public CalranixPadButton[] _Button;
        /// <summary>
        /// Both arrays are sized once in the constructor and are the same ones returned by Button
        /// and Stick.
        /// </summary>
        public CalranixPadStick[] _Stick;
        private bool _IsConnected;
        /// <summary>
        /// Remaining vibration time, in the units passed to Poll. Any value above 0 counts as
        /// vibrating.
        /// </summary>
        private int _VibrationTime;
        /// <summary>
        /// Bit set of the devices that gave nonzero input during the latest Poll.
        /// </summary>
        private InputType _InputType;
        private GamePadState _GamePadState;
        private KeyboardState _KeyboardState;
        private MouseState _MouseState;
        /// <summary>
        /// Static switches shared by every pad. Vibration needs both this one and the pad's own
        /// AllowVibration, and controls are only polled while EnableAll and the pad's Enabled are
        /// both true.
        /// </summary>
        private static bool _AllowGlobalVibration = true;
        private static bool _EnableAll = true;

        public static int PadCount
        {
            get
            {
                return _Pads.Count;
            }
        }
        public int ButtonCount
        {
            get
            {
                return _Button.Length;
            }
        }
        public int StickCount
        {
            get
            {
                return _Stick.Length;
            }
        }
        public CalranixPadButton[] Button
        {
            get
            {
                return _Button;
            }
        }

        public CalranixPadStick[] Stick
        {
            get { return _Stick; }
        }

        public bool IsVibrating
        {
            get { return _VibrationTime > 0; }
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            // Every assignment flushes all controls and stops the motors, even when the value does
            // not change.
            set
            {
                _Enabled = value;
                Flush();
                StopVibration();
            }
        }

        public bool AllowVibration
        {
            get { return _AllowVibration; }
            set { _AllowVibration = value; }
        }
        public static bool AllowGlobalVibration
        {
            get { return CalranixPad._AllowGlobalVibration; }
            set { CalranixPad._AllowGlobalVibration = value; }
        }

        public static bool EnableAll
        {
            get { return _EnableAll; }
            set { _EnableAll = value; }
        }

        internal GamePadState GamePadState
        {
            get { return _GamePadState; }
        }
        internal KeyboardState KeyboardState
        {
            get { return _KeyboardState; }
        }

        internal MouseState MouseState
        {
            get { return _MouseState; }
        }

        public bool HasInput
        {
            get { return _InputType != InputType.None; }
        }

        /// <summary>
        /// Passed to GamePad.GetState on each Poll, so it shapes the thumbstick vectors that
        /// mappings read.
        /// </summary>
        public GamePadDeadZone DeadZone = GamePadDeadZone.IndependentAxes;
        private bool _Enabled = true;
        private bool _AllowVibration = true;

        public enum VibrationSpeed
        {
            Low, Medium, High
        }
        [Flags]
        public enum InputType
        {
            None,
            Joypad = 1,
            Keyboard = 2,
            Mouse = 4
        }

        /// <summary>
        /// Every button and stick gets the same analogue flag. Adding to _Pads keeps this pad
        /// reachable through the static methods until Delete is called.
        /// </summary>
        public CalranixPad(PlayerIndex player, int buttons, int sticks, bool analogue)
        {
            _Button = new CalranixPadButton[buttons];
            _Stick = new CalranixPadStick[sticks];
            Player = player;
            for (int i = 0; i < buttons; i++)
            {
                _Button[i] = new CalranixPadButton(analogue);
            }
            for (int i = 0; i < sticks; i++)
            {
                _Stick[i] = new CalranixPadStick(analogue);
            }
            _Node = _Pads.AddLast(this);
        }
        /// <summary>
        /// Polls the states of every CalranixPad.
        /// </summary>
        public static void PollAll(int time)
        {
            foreach (CalranixPad pad in _Pads)
                pad.Poll(time);
        }
        /// <summary>
        /// Flushes the inputs from all CalranixPads.
        /// </summary>
        public static void FlushAll()
        {
            foreach (CalranixPad pad in _Pads)
                pad.Flush();
        }
        /// <summary>
        /// Causes all Controllers to vibrate with the given time and speed (if enabled).
        /// </summary>
        /// <param name="time">The number of milliseconds to vibrate for.</param>
        /// <param name="speed">The vibration speed to use.</param>
        public static void VibrateAll(int time, VibrationSpeed speed)
        {
            foreach (CalranixPad pad in _Pads)
            {
                if (pad.Enabled)
                {
                    pad.SetVibration(time, speed);
                }
            }
        }

        /// <summary>
        /// The time argument is the time elapsed since the previous poll. For example, with
        /// _VibrationTime at 250 and time at 100 on each call, the value goes to 150, then 50, then
        /// -50, and the motors stop on the third poll.
        /// </summary>
        public void Poll(int time)
        {
            _GamePadState = GamePad.GetState(Player, DeadZone);
            _IsConnected = _GamePadState.IsConnected;
            _KeyboardState = Keyboard.GetState();
            _MouseState = Mouse.GetState();
            // Cleared before the controls are polled, so the device flags come only from this
            // frame.
            _InputType = InputType.None;
            bool stopVib = false;
            // A disconnected pad does not count down, so its remaining vibration time is kept
            // until it reports connected again.
            if (_IsConnected)
            {
                if (_VibrationTime > 0)
                {
                    // If vibration is switched off while a countdown is running, the next poll
                    // stops the motors at once.
                    if (_AllowVibration && _AllowGlobalVibration)
                    {
                        _VibrationTime -= time;
                        if (_VibrationTime <= 0)
                        {
                            stopVib = true;
                        }
                    }
                    else
                    {
                        stopVib = true;
                    }
                }
            }
            if (stopVib)
            {
                StopVibration();
            }
            // While disabled, buttons and sticks are not polled and keep their last state. The
            // Enabled setter flushes them when it is changed.
            if (_Enabled && _EnableAll)
            {
                foreach (CalranixPadButton button in _Button)
                    button.Poll(time, this);
                foreach (CalranixPadStick stick in _Stick)
                    stick.Poll(time, this);
            }
        }
        /// <summary>
        /// Clears any hits and events in the buffer.
        /// </summary>
        public void Flush()
        {
            foreach (CalranixPadButton button in _Button)
                button.Flush();
            foreach (CalranixPadStick stick in _Stick)
                stick.Flush();
        }
        /// <summary>
        /// Deletes this CalranixPad from the list of pads.
        /// </summary>
        public void Delete()
        {
            _Pads.Remove(_Node);
        }

        /// <summary>
        /// Causes the controller to vibrate for the given amount of time.
        /// </summary>
        /// <param name="time">The number of milliseconds to vibrate for.</param>
        public bool SetVibration(int time, float leftMotor, float rightMotor)
        {
            // When any of the three flags is off, nothing is stored or sent and the method returns
            // false. Otherwise the time is stored even if GamePad.SetVibration reports failure.
            bool success = false;
            if (_Enabled && _AllowVibration && _AllowGlobalVibration)
            {
                _VibrationTime = time;
                success = GamePad.SetVibration(Player, leftMotor, rightMotor);
            }
            return success;
        }
        /// <summary>
        /// Causes the controller to vibrate for the given amount of time, with a certain speed.
        /// </summary>
        /// <param name="time">The number of milliseconds to vibrate for.</param>
        /// <param name="speed">The vibration speed to use.</param>
        public bool SetVibration(int time, VibrationSpeed speed)
        {
            bool success;
            // Each speed drives both motors at the same strength: Low at 0.3, Medium at 0.5 and
            // High at 1.0. An undefined enum value stops vibration and returns false.
            switch (speed)
            {
                case VibrationSpeed.Low:
                    success = SetVibration(time, 0.3f, 0.3f);
                    break;
                case VibrationSpeed.Medium:
                    success = SetVibration(time, 0.5f, 0.5f);
                    break;
                case VibrationSpeed.High:
                    success = SetVibration(time, 1.0f, 1.0f);
                    break;
                default:
                    StopVibration();
                    success = false;
                    break;
            }
            return success;
        }

        /// <summary>
        /// Stops the controller from vibrating.
        /// </summary>
        public void StopVibration()
        {
            // Zero strength is always sent, even when the pad is not vibrating.
            _VibrationTime = 0;
            GamePad.SetVibration(Player, 0, 0);
        }

        public void ClearMapping()
        {
            foreach (CalranixPadButton button in _Button)
                button.ClearMapping();
            foreach (CalranixPadStick stick in _Stick)
                stick.ClearMapping();
        }

        internal void AddInputType(InputType input)
        {
            // OR lets several devices build up within one frame. For example, a key and a gamepad
            // button both pressed give Keyboard | Joypad, which is 3.
            _InputType |= input;
        }

        /// <summary>
        /// Returns true if the CalranixPad was used with any of the given input devices.
        /// </summary>
        public bool HasInputType(InputType input)
        {
            // True when any of the given flags was seen, not all of them.
            return (_InputType & input) != 0;
        }
    }
}
