/*
 * Returns the left or right thumbstick vector from the pad's gamepad snapshot, already shaped by
 * the pad's DeadZone mode. It returns zero when the pad is disconnected. The Value inherited from
 * TwoDMap can reduce this vector to one axis for a button.
 */
using Microsoft.Xna.Framework;
namespace Calranix.Pad
{
    class ThumbStickMap : TwoDMap
    {
        private ThumbStick _Stick;
        internal override CalranixPad.InputType InputType
        {
            get { return CalranixPad.InputType.Joypad; }
        }
        public ThumbStickMap(ThumbStick stick, StickDirection axis)
        {
            _Axis = axis;
            _Stick = stick;
        }

        internal override Microsoft.Xna.Framework.Vector2 Vector(CalranixPad pad)
        {
            Vector2 vec = Vector2.Zero;
            if (pad.IsConnected)
            {
                // Any value other than Left reads the right stick.
                if (_Stick == ThumbStick.Left) vec = pad.GamePadState.ThumbSticks.Left;
                else vec = pad.GamePadState.ThumbSticks.Right;
            }
            return vec;
        }
    }
    public enum ThumbStick
    {
        Left,
        Right
    }
}
