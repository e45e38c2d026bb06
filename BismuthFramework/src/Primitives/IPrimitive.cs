using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// A node that draws shapes with a primitive batch.
    /// </summary>
    public interface IPrimitive : INode
    {
        void Draw(PrimitiveBatch primitiveBatch);
    }
}
