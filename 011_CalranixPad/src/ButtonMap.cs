/*
 * Reads one gamepad button as 1 while it is held and 0 otherwise. Through the inherited stick
 * direction, the same reading can also push one axis of a stick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calranix.Pad
{
    class ButtonMap : OneDMap
    {
        private Buttons _Button;
        internal override CalranixPad.InputType InputType
        {
            get
            {
                return CalranixPad.InputType.Joypad;
            }
        }
        public ButtonMap(Buttons button, StickDirection stickDirection)
        {
            _Button = button;
            _StickDirection = stickDirection;
        }
        internal override float Value(CalranixPad pad)
        {
            float value = 0.0f;
            // A disconnected pad reports 0 without reading the button state.
            if (pad.IsConnected)
            {
                if (pad.GamePadState.IsButtonDown(_Button)) value = 1.0f;
                else value = 0.0f;
            }
            return value;
        }
    }
}
