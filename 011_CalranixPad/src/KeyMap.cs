/*
 * Reports one keyboard key as 1 while held and 0 otherwise. It reads the keyboard snapshot taken
 * in the pad's Poll and makes no connection check, so it works without a gamepad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calranix.Pad
{
    class KeyMap : OneDMap
    {
        private Keys _Key;
        internal override CalranixPad.InputType InputType
        {
            get
            {
                return CalranixPad.InputType.Keyboard;
            }
        }
        internal KeyMap(Keys key, StickDirection stickDirection)
        {
            _Key = key;
            _StickDirection = stickDirection;
        }
        internal override float Value(CalranixPad pad)
        {
            if (pad.KeyboardState.IsKeyDown(_Key)) return 1.0f;
            else return 0.0f;
        }
    }
}
