namespace Calranix.LanviVio
{
    /// <summary>
    /// Named only by two type aliases in the game, which use none of its values; how an object
    /// draws is set by LanviVioObject.RenderMode.
    /// </summary>
    public enum RenderType
    {
    }
}
