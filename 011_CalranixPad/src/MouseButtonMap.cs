/*
 * Reports one mouse button as 1 while pressed and 0 otherwise, using the mouse snapshot taken in
 * the pad's Poll. No gamepad connection check is made, so mouse input counts even when no
 * controller is present. The MouseButton enum selects which of the five mouse-state buttons is
 * read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace Calranix.Pad
{
    class MouseButtonMap : OneDMap
    {
        private MouseButton _Mouse;
        internal override CalranixPad.InputType InputType
        {
            get
            {
                return CalranixPad.InputType.Mouse;
            }
        }
        internal MouseButtonMap(MouseButton mouseButton, StickDirection stickDirection)
        {
            _Mouse = mouseButton;
            _StickDirection = stickDirection;
        }
        internal override float Value(CalranixPad pad)
        {
            // Starts at 0, so a MouseButton value outside the five cases reads as released.
            float val = 0;
            switch (_Mouse)
            {
                case MouseButton.Left:
                    val = pad.MouseState.LeftButton == ButtonState.Pressed ? 1 : 0;
                    break;
                case MouseButton.Middle:
                    val = pad.MouseState.MiddleButton == ButtonState.Pressed ? 1 : 0;
                    break;
                case MouseButton.Right:
                    val = pad.MouseState.RightButton == ButtonState.Pressed ? 1 : 0;
                    break;
                case MouseButton.XButton1:
                    val = pad.MouseState.XButton1 == ButtonState.Pressed ? 1 : 0;
                    break;
                case MouseButton.XButton2:
                    val = pad.MouseState.XButton2 == ButtonState.Pressed ? 1 : 0;
                    break;
            }
            return val;
        }
    }
    public enum MouseButton
    {
        Left,
        Middle,
        Right,
        XButton1,
        XButton2
    }
}
