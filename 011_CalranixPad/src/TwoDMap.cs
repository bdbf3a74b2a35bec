/*
 * Base class for vector-based mappings. Subclasses supply Vector, and Value reduces it to one
 * non-negative reading chosen by _Axis, which lets a D-pad or thumbstick drive a button.
 */
using System;
using Microsoft.Xna.Framework;
namespace Calranix.Pad
{
    abstract class TwoDMap : ControlMap
    {
        protected StickDirection _Axis;
        internal override CalranixPad.InputType InputType
        {
            get { return CalranixPad.InputType.None; }
        }
        internal override float Value(CalranixPad pad)
        {
            Vector2 vec = Vector(pad);
            float value = 0;
            // Single directions keep only the matching sign: a vector of (-0.6, 0.2) gives 0.6 for
            // Left and 0 for Right. Horizontal and Vertical take the size of one axis. All takes
            // the length capped at 1, so (0.8, 0.8) gives 1 instead of about 1.13. Any other
            // combination, including None, gives 0.
            switch (_Axis)
            {
                case StickDirection.Up:
                    value = vec.Y > 0 ? vec.Y : 0;
                    break;
                case StickDirection.Down:
                    value = vec.Y < 0 ? -vec.Y : 0;
                    break;
                case StickDirection.Left:
                    value = vec.X < 0 ? -vec.X : 0;
                    break;
                case StickDirection.Right:
                    value = vec.X > 0 ? vec.X : 0;
                    break;
                case StickDirection.Horizontal:
                    value = Math.Abs(vec.X);
                    break;
                case StickDirection.Vertical:
                    value = Math.Abs(vec.Y);
                    break;
                case StickDirection.All:
                    value = Math.Min(1.0f, vec.Length());
                    break;
            }
            return value;
        }
    }
}
