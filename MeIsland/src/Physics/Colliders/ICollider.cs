using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Physics.Colliders
{
    /// <summary>
    /// A collision shape node of an actor that can draw its outline for debugging.
    /// </summary>
    public interface ICollider : INode
    {
        void Draw(PrimitiveBatch primitiveBatch);
    }
}
