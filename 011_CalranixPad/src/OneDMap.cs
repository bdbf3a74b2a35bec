/*
 * Base class for single-value mappings. Subclasses supply Value, and Vector places that value on
 * one stick axis, which lets a button, key or trigger drive a stick.
 */
using Microsoft.Xna.Framework;

namespace Calranix.Pad
{
    class OneDMap : ControlMap
    {
        protected StickDirection _StickDirection;
        internal override CalranixPad.InputType InputType
        {
            get
            {
                return CalranixPad.InputType.None;
            }
        }
        internal override float Value(CalranixPad pad)
        {
            return 0;
        }
        internal override Vector2 Vector(CalranixPad pad)
        {
            Vector2 vec = Vector2.Zero;
            float value = Value(pad);
            // Only the four single directions place the value. None or any combined direction
            // leaves the vector at zero. For example, a value of 1 gives (1, 0) for Right and (0,
            // -1) for Down.
            switch (_StickDirection)
            {
                case StickDirection.Up:
                    vec.Y = value; break;
                case StickDirection.Down:
                    vec.Y = value * -1.0f; break;
                case StickDirection.Left:
                    vec.X = value * -1.0f; break;
                case StickDirection.Right:
                    vec.X = value; break;
            }
            return vec;
        }
    }
}
