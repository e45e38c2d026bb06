using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// Draws the primitives of a node tree.
    /// </summary>
    public static class PrimitiveTree
    {
        /// <summary>
        /// Calls Draw on every visible IPrimitive of the tree, depth first; an invisible node hides its subtree.
        /// </summary>
        public static void Draw(INode root, PrimitiveBatch primitiveBatch)
        {
            if (root == null || !root.IsVisible) return;

            var primitive = root as IPrimitive;
            if (primitive != null) primitive.Draw(primitiveBatch);

            var children = root.Children;
            for (int i = 0; i < children.Count; i++)
            {
                Draw(children[i], primitiveBatch);
            }
        }
    }
}
