/*
 * Flag set of axes; Both (3) is X|Y, and None sets neither.
 */
#region

using System;
using Microsoft.Xna.Framework;

#endregion

namespace Calranix.LanviVio
{
    [Flags]
    public enum TrackAxis
    {
        None = 0,
        X = 1,
        Y = 2,
        Both = 3
    };
}
