/*
 * Turns the gamepad's D-pad into a vector with steps of one: X comes from left and right, and Y is
 * positive for up. The inherited axis selection can reduce this vector to a single value for a
 * button.
 */
using Microsoft.Xna.Framework;
namespace Calranix.Pad
{
    class DPadMap : TwoDMap
    {
        internal override CalranixPad.InputType InputType
        {
            get { return CalranixPad.InputType.Joypad; }
        }

        public DPadMap(StickDirection axis)
        {
            _Axis = axis;
        }

        internal override Microsoft.Xna.Framework.Vector2 Vector(CalranixPad pad)
        {
            Vector2 vec = Vector2.Zero;
            if (pad.IsConnected)
            {
                var state = pad.GamePadState;
                if (state.DPad.Up == Microsoft.Xna.Framework.Input.ButtonState.Pressed) vec.Y = 1;
                // Down subtracts instead of assigning, so Up and Down held together give Y of 0.
                // Left and Right held together give X of 1, because Right is checked last.
                if (state.DPad.Down == Microsoft.Xna.Framework.Input.ButtonState.Pressed) vec.Y -= 1;
                if (state.DPad.Left == Microsoft.Xna.Framework.Input.ButtonState.Pressed) vec.X = -1;
                if (state.DPad.Right == Microsoft.Xna.Framework.Input.ButtonState.Pressed) vec.X = 1;
            }
            return vec;
        }
    }
}
