/*
 * Bit-flag enum: None is 0, Start and End are separate bits.
 */
using System;

namespace AllaLin
{
    [Flags]
    public enum PolyHideLine
    {
        None  = 0,
        Start = 1,
        End   = 2,
        /// <summary>
        /// Both equals 3, so it matches checks for either Start or End.
        /// </summary>
        Both  = Start | End
    }
}
