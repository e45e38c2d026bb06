namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// What Apply draws of the queued shapes.
    /// </summary>
    public enum PrimitiveBatchRenderMode
    {
        /// <summary>
        /// Fill and border of every shape, shape after shape in call order.
        /// </summary>
        BeginEnd,

        /// <summary>
        /// Only the fills (borders and lines are skipped); fills cover the whole outline.
        /// </summary>
        FillOnly
    }
}
