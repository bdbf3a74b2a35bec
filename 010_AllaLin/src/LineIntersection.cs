/*
 * Three-valued line intersection result: false, true, or coincident.
 */
namespace AllaLin
{
    public enum LineIntersection
    {
        False,
        True,
        Coincident
    }
}
