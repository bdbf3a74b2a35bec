/*
 * Reads the left or right analogue trigger as the gamepad state reports it, from 0 to 1. As a
 * OneDMap, the reading can also be placed on a stick axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Calranix.Pad
{
    class TriggerMap : OneDMap
    {
        private Trigger _Trigger;
        internal override CalranixPad.InputType InputType
        {
            get
            {
                return CalranixPad.InputType.Joypad;
            }
        }
        internal TriggerMap(Trigger trigger, StickDirection stickDirection)
        {
            _Trigger = trigger;
            _StickDirection = stickDirection;
        }
        internal override float Value(CalranixPad pad)
        {
            float value = 0.0f;
            // A disconnected pad gives 0.
            if (pad.IsConnected)
            {
                // Any value other than Left reads the right trigger.
                if (_Trigger == Trigger.Left) value = pad.GamePadState.Triggers.Left;
                else value = pad.GamePadState.Triggers.Right;
            }
            return value;
        }
    }
    public enum Trigger
    {
        Left,
        Right
    }
}
