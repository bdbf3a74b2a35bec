/*
 * Defines the two coordinate axes, X and Y, as an enumeration.
 */
namespace AllaLin
{
    public enum Axis
    {
        X,
        Y
    }
}
