/*
 * Flag set of edges; Vertical is Top|Bottom, Horizontal Left|Right, All every edge.
 */
using System;

namespace Calranix.LanviVio
{
    [Flags]
    public enum TilemapRepeat
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Vertical = 3,
        Horizontal = 12,
        All = 15
    };
}
