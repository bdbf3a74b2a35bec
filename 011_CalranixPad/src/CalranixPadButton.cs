using System;
using Microsoft.Xna.Framework.Input;
namespace Calranix.Pad
{
    /// <summary>
    /// A one-value control that takes the largest value from all of its enabled mappings.
    /// </summary>
    public class CalranixPadButton : CalranixPadControl
    {
        public CalranixPadButton(bool analogue)
        {
            this.Analogue = analogue;
            // Starts from a cleared state; this also sets _Flushed, so an input held at creation
            // is ignored until it is released.
            this.Flush();
        }
        /// <summary>
        /// The current value of the button (0f - 1f), which can be used to determine the acceleration of a control.
        /// </summary>
        public override float Value
        {
            get { return _Value; }
        }
        /// <summary>
        /// True if the button is being pressed (or continuously pressed in AutoFire mode).
        /// </summary>
        public override bool Hit
        {
            get { return _Hit; }
        }
        /// <summary>
        /// True during any frame where the button is being pressed.
        /// </summary>
        public override bool Down
        {
            get { return _Value > 0.0f; }
        }

        private float _Value = 0;

        internal override void Poll(int time, CalranixPad pad)
        {
            this._Input = false;
            // Uses last frame's Down: Hit can only survive if the control was up before, and it is
            // cleared again below if nothing is pressed now. Released likewise starts as "was
            // down" and is cleared if still pressed.
            this._Hit = !this.Down;
            this._Released = this.Down;
            this._Value = 0;
            foreach (ControlMap mapping in _Mappings)
            {
                if (mapping.Enabled)
                {
                    float value = mapping.Value(pad);
                    if (value > 0.0f)
                    {
                        // Any mapping reporting a non-zero value marks its device as used this
                        // frame, even if the dead zone later zeroes the value.
                        pad.AddInputType(mapping.InputType);
                    }
                    _Value = System.Math.Max(_Value, value);
                }
            }
            AdjustForDeadzone();
            // The threshold applies after dead-zone rescaling, and a digital value at or above 0.5
            // passes through unchanged rather than becoming 1.
            if (!Analogue && _Value < DigitalThreshold) _Value = 0.0f;
            if (_Value > 0.0f)
            {
                _Released = false;
                _Input = true;
            }
            else
            {
                _Hit = false;
            }
            // Must run last, because auto-repeat and flush locking read the Down, Input and Hit
            // values set above.
            base.Poll(time, pad);
        }

        /// <summary>
        /// Rescales so output still spans 0 to 1. Example: dead zone 0.2 and raw 0.6 give (0.6 -
        /// 0.2) / 0.8 = 0.5.
        /// </summary>
        private void AdjustForDeadzone()
        {
            if (_Value < _DeadZone) _Value = 0.0f;
            else
                _Value = (_Value - _DeadZone) / (1 - _DeadZone);
        }

        /// <summary>
        /// Empties the buffered input of the button.
        /// </summary>
        public override void Flush()
        {
            _Value = 0;
            base.Flush();
        }

        /// <summary>
        /// Maps a button to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapButton(Buttons buttons)
        {
            ButtonMap button = new ButtonMap(buttons, StickDirection.None);
            _Mappings.Add(button);
            return button;
        }
        /// <summary>
        /// Maps a trigger to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapTrigger(Trigger trigger)
        {
            TriggerMap map = new TriggerMap(trigger, StickDirection.None);
            _Mappings.Add(map);
            return map;
        }
        /// <summary>
        /// Maps a thumb stick's axis to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapThumbStick(ThumbStick stick, StickDirection axis)
        {
            ThumbStickMap map = new ThumbStickMap(stick, axis);
            _Mappings.Add(map);
            return map;
        }
        /// <summary>
        /// Maps an axis of the DPad to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapDPad(StickDirection axis)
        {
            DPadMap map = new DPadMap(axis);
            _Mappings.Add(map);
            return map;
        }
        /// <summary>
        /// Maps a keyboard key to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapKey(Keys key)
        {
            KeyMap keymap = new KeyMap(key, StickDirection.None);
            _Mappings.Add(keymap);
            return keymap;
        }
        /// <summary>
        /// Maps a mouse button to be associated with this CalranixPadButton.
        /// </summary>
        public ControlMap MapMouseButton(MouseButton mouseButton)
        {
            MouseButtonMap mouse = new MouseButtonMap(mouseButton, StickDirection.None);
            _Mappings.Add(mouse);
            return mouse;
        }
    }
}
