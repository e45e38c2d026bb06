namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// Where a shape's border lies relative to its outline.
    /// </summary>
    public enum BorderAlignment
    {
        Inside,
        Outside,
        Center
    }
}
