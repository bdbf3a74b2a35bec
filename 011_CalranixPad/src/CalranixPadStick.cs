using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AllaLin;
namespace Calranix.Pad
{
    /// <summary>
    /// A two-axis control. Each axis keeps the largest-magnitude value from all mappings, then dead
    /// zone, digital rounding and direction flags are applied in that order.
    /// </summary>
    public class CalranixPadStick : CalranixPadControl
    {
        public CalranixPadStick(bool analogue)
        {
            this.Analogue = analogue;
            this.Flush();
        }
        /// <summary>
        /// Returns a Vector2 representing the current XY axes of the stick.
        /// </summary>
        public Vector2 State
        {
            get { return _State; }
        }
        /// <summary>
        /// Returns an enum representing the direction(s) the stick is being pushed in.
        /// </summary>
        public StickDirection Direction
        {
            get { return _Direction; }
        }

        /// <summary>
        /// The current value of the button (0f - 1f), which can be used to determine the acceleration of a control.
        /// </summary>
        public override float Value
        {
            get { return _Value; }
        }
        /// <summary>
        /// True if the button is being pressed.
        /// </summary>
        public override bool Down
        {
            get { return _Value > 0.0f; }
        }
        /// <summary>
        /// True if the button has been pressed.
        /// </summary>
        public override bool Hit
        {
            get { return _Hit; }
        }

        /// <summary>
        /// Returns an Angle for rotational use.
        /// </summary>
        public Angle Angle
        {
            get { return _Angle; }
        }

        private StickDirection _Direction;
        private Vector2 _State = Vector2.Zero;
        private float _Value = 0;
        private Angle _Angle = (Angle)0f;

        /// <summary>
        /// Set to true to recalibrate the CalranixPadStick to use screen coordinates.
        /// </summary>
        public bool UseScreenCoordinates = false;

        internal override void Poll(int time, CalranixPad pad)
        {
            this._Input = false;
            // As with buttons, these start from last frame's Down and are overwritten once this
            // frame's value is known.
            this._Released = this.Down;
            this._Hit = !this.Down;
            this._State = Vector2.Zero;
            foreach (ControlMap mapping in _Mappings)
            {
                if (mapping.Enabled)
                {
                    Vector2 vector = mapping.Vector(pad);
                    if (vector != Vector2.Zero)
                    {
                        pad.AddInputType(mapping.InputType);
                    }
                    // Per-axis comparison, not per-vector, so one mapping can provide X while
                    // another provides Y. On a tie the earlier mapping keeps the axis.
                    if (System.Math.Abs(_State.X) < System.Math.Abs(vector.X)) _State.X = vector.X;
                    if (System.Math.Abs(_State.Y) < System.Math.Abs(vector.Y)) _State.Y = vector.Y;
                }
            }
            // Flipped before the dead zone and direction steps, so those work on screen-space Y
            // where down is positive.
            if (UseScreenCoordinates) _State.Y *= -1.0f;

            AdjustForDeadzone();
            _Value = _State.Length();
            // The length is capped at 1 because diagonals can exceed it, for example about 1.41
            // from cursor keys.
            _Value = _Value > 1 ? 1 : _Value;
            if (!Analogue)
            {
                // X or Y at exactly -0.5 rounds to -1, but exactly +0.5 rounds to 0, so the two
                // sides are not symmetric.
                if (_State.X <= -DigitalThreshold) _State.X = -1;
                else if (_State.X > DigitalThreshold) _State.X = 1;
                else _State.X = 0;
                if (_State.Y <= -DigitalThreshold) _State.Y = -1;
                else if (_State.Y > DigitalThreshold) _State.Y = 1;
                else _State.Y = 0;
                // Value is also set from the length before rounding, so it can be 0 while an axis
                // rounds to 1, or the reverse.
                _Value = _Value > DigitalThreshold ? 1 : 0;
            }
            _Angle = _State.Angle();
            _Direction = StickDirection.None;
            if (_State.X < 0) _Direction |= StickDirection.Left;
            else if (_State.X > 0) _Direction |= StickDirection.Right;
            // Up always means toward the top of the screen, whichever Y convention is in use.
            if ((UseScreenCoordinates && _State.Y < 0) || (!UseScreenCoordinates && _State.Y > 0)) _Direction |= StickDirection.Up;
            else if ((UseScreenCoordinates && _State.Y > 0) || (!UseScreenCoordinates && _State.Y < 0)) _Direction |= StickDirection.Down;

            if (_Value > 0.0f)
            {
                _Released = false;
                _Input = true;
            }
            else
            {
                _Hit = false;
            }
            base.Poll(time, pad);
        }

        /// <summary>
        /// Each axis is handled on its own, so a dead zone also snaps near-diagonal pushes onto an
        /// axis.
        /// </summary>
        private void AdjustForDeadzone()
        {
            if (System.Math.Abs(_State.X) < _DeadZone) _State.X = 0;
            else
            {
                // Reads the clamped DeadZone property, which gives the same value as _DeadZone.
                // Example: dead zone 0.2 and X at -0.6 give (-0.6 + 0.2) / 0.8 = -0.5.
                if (_State.X > 0) _State.X = (_State.X - DeadZone) / (1 - DeadZone);
                else _State.X = (_State.X + DeadZone) / (1 - DeadZone);
            }
            if (System.Math.Abs(_State.Y) < _DeadZone) _State.Y = 0;
            else
            {
                if (_State.Y > 0) _State.Y = (_State.Y - DeadZone) / (1 - DeadZone);
                else _State.Y = (_State.Y + DeadZone) / (1 - DeadZone);
            }
        }

        /// <summary>
        /// Empties the buffered input of the Stick.
        /// </summary>
        public override void Flush()
        {
            _Angle = (Angle)0f;
            _State = Vector2.Zero;
            _Value = 0;
            _Direction = StickDirection.None;
            base.Flush();
        }
        /// <summary>
        /// Maps a button to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapButton(Buttons buttons, StickDirection stickDirection)
        {
            ButtonMap button = new ButtonMap(buttons, stickDirection);
            _Mappings.Add(button);
            return button;
        }

        /// <summary>
        /// Maps a trigger to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapTrigger(Trigger trigger, StickDirection stickDirection)
        {
            TriggerMap trigmap = new TriggerMap(trigger, stickDirection);
            _Mappings.Add(trigmap);
            return trigmap;
        }
        /// <summary>
        /// Maps a thumb stick to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapThumbStick(ThumbStick stick)
        {
            // None makes Value return 0 for this map; only Vector is read for sticks.
            ThumbStickMap thumb = new ThumbStickMap(stick, StickDirection.None);
            _Mappings.Add(thumb);
            return thumb;
        }
        /// <summary>
        /// Maps the DPad to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapDPad()
        {
            DPadMap dpad = new DPadMap(StickDirection.None);
            _Mappings.Add(dpad);
            return dpad;
        }
        /// <summary>
        /// Maps a keyboard key to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapKey(Keys key, StickDirection stickDirection)
        {
            KeyMap keymap = new KeyMap(key, stickDirection);
            _Mappings.Add(keymap);
            return keymap;
        }
        /// <summary>
        /// Maps all cursor keys to be associated with this stick.
        /// </summary>
        public void MapCursors()
        {
            _Mappings.Add(new KeyMap(Keys.Up, StickDirection.Up));
            _Mappings.Add(new KeyMap(Keys.Down, StickDirection.Down));
            _Mappings.Add(new KeyMap(Keys.Left, StickDirection.Left));
            _Mappings.Add(new KeyMap(Keys.Right, StickDirection.Right));
        }
        /// <summary>
        /// Maps a mouse button to be associated with this CalranixPadStick.
        /// </summary>
        public ControlMap MapMouseButton(MouseButton mouseButton, StickDirection stickDirection)
        {
            MouseButtonMap mouse = new MouseButtonMap(mouseButton, stickDirection);
            _Mappings.Add(mouse);
            return mouse;
        }

        /// <summary>
        /// Tests whether the given direction is being pressed.
        /// </summary>
        public bool TestDirection(StickDirection direction, bool exclusive = false)
        {
            bool val = false;
            // Exclusive mode requires an exact match, so Up is false while the stick points
            // UpLeft.
            if (exclusive) val = direction == _Direction;
            else
                val = ((_Direction & direction) != 0);
            return val;
        }
    }
    /// <summary>
    /// Represents a stick direction.
    /// </summary>
    [Flags]
    public enum StickDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
        /// <summary>
        /// The composites cover several directions at once; TwoDMap treats Horizontal, Vertical and
        /// All as magnitudes.
        /// </summary>
        Horizontal = Left | Right,
        Vertical = Up | Down,
        UpLeft = Up | Left,
        UpRight = Up | Right,
        DownLeft = Down | Left,
        DownRight = Down | Right,
        All = Up | Down | Left | Right
    }
}
