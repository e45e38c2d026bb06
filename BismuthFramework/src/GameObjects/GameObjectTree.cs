using System.Collections.Generic;
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.GameObjects
{
    /// <summary>
    /// Initialisation of a freshly loaded tree of game objects.
    /// </summary>
    public static class GameObjectTree
    {
        /// <summary>
        /// Calls the virtual Initialize() once on every node of the tree as it is at the call, parents
        /// first (depth-first in child order). Classes that hide Initialize with a non-virtual method
        /// get only the base call; their owners initialise them explicitly.
        /// </summary>
        public static void Initialize(INode root)
        {
            var nodes = new List<INode>();
            Collect(root, nodes);
            var done = new HashSet<INode>(ReferenceEqualityComparer.Instance);
            foreach (INode node in nodes)
            {
                if (!done.Add(node))
                    continue;
                // Called through Node, not INode: an interface re-implemented by a class that hides
                // Initialize would reach the hiding method.
                var baseNode = node as Node;
                if (baseNode != null)
                    baseNode.Initialize();
                else
                    node.Initialize();
            }
        }

        private static void Collect(INode node, List<INode> nodes)
        {
            nodes.Add(node);
            foreach (INode child in node.Children)
                Collect(child, nodes);
        }
    }
}
