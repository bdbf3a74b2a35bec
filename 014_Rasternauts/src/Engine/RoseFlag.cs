/*
 * Keeps an integer bit field of flags and pushes it to a list of loaded flag-state targets, but
 * only when the value has changed since the previous Update. Reset returns the field and every
 * target to the default.
 */
using System;
namespace Rasternauts.Engine
{
    using Calranix.BMaxStream;

    internal class RoseFlag
    {
        private Int32 _State;
        private Int32 _LastState;
        private Int32 _DefaultState;

        private System.Collections.Generic.List<RoseFlagState> _Targets = new System.Collections.Generic.List<RoseFlagState>();

        internal RoseFlag(Int32 state)
        {
            _State = _LastState = _DefaultState = state;
        }

        internal void Set(Int32 flag, Boolean on)
        {
            // The flag is a bit index, so flag 3 gives mask 8 and only that bit is set or cleared.
            Int32 mask = 1 << flag;
            if (on)
                _State |= mask;
            else
                _State &= ~mask;
        }

        internal void SetDefault(Int32 newDefault)
        {
            // The last pushed state is left alone, so the next Update notifies the targets if the
            // new default differs from it.
            _State = _DefaultState = newDefault;
        }

        internal void Reset()
        {
            _State = _LastState = _DefaultState;

            for (Int32 count = 0; count < _Targets.Count; count++)
            {
                _Targets[count].Reset();
            }
        }

        internal void Update(RoseEngine engine)
        {
            if (_State != _LastState)
            {
                _LastState = _State;
                UpdateTargets(engine);
            }
        }

        internal void UpdateTargets(RoseEngine engine)
        {
            for (Int32 count = 0; count < _Targets.Count; count++)
            {
                _Targets[count].Update(_State, engine);
            }
        }

        internal static RoseFlag Load(BMaxStream stream)
        {
            Int32 state = stream.ReadInt();
            RoseFlag flag = new RoseFlag(state);

            // The stream holds the initial state first, then a target count, then each target's
            // own data.
            Int32 targets = stream.ReadInt();
            flag._Targets.Capacity = targets;
            for (Int32 i = 0; i < targets; i++)
            {
                flag._Targets.Add(RoseFlagState.Load(stream));
            }

            return flag;
        }
    }
}
