/*
 * Progress states of an animation; sprites count Stop and Exit as not running.
 */
using AllaLin;

namespace Calranix.LanviVio
{
    public enum AnimationProgress { Play, Stop, Loop, Exit };
}
