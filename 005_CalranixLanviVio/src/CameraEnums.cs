/*
 * Option sets for camera projection, pixel snapping, display mode, and which edges a camera
 * boundary applies to.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaLin;

namespace Calranix.LanviVio
{
    public enum ProjectionResolution { Hi, Lo };
    public enum PixelSnap { None, Int, Round, Middle };
    public enum CameraDisplayMode { Stretch, Aspect, Resize, Border };

    /// <summary>
    /// Composite members are unions of single edges: Vertical is Top|Bottom, Horizontal is
    /// Left|Right, Bucket is Bottom|Left|Right.
    /// </summary>
    [Flags]
    public enum CameraBoundary
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Horizontal = 12,
        Vertical = 3,
        Bucket = 14,
        All = 15
    };
}
