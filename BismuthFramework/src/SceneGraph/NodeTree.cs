using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.SceneGraph
{
    /// <summary>
    /// Lookups and traversals over a node tree. Searches run depth-first in child order over the
    /// descendants of the given node (the node itself is not a candidate).
    /// </summary>
    public static class NodeTree
    {
        public static INode Find(this INode root, string name)
        {
            return Find<INode>(root, name);
        }

        public static T Find<T>(this INode root, string name)
        {
            foreach (INode child in root.Children)
            {
                if (child is T && child.Name == name)
                    return (T)child;
                T found = Find<T>(child, name);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public static T Find<T>(this INode root)
        {
            foreach (INode child in root.Children)
            {
                if (child is T)
                    return (T)child;
                T found = Find<T>(child);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        /// <summary>
        /// Adds every descendant of type T to result.
        /// </summary>
        public static void FindAll<T>(this INode root, ICollection<T> result)
        {
            FindAll<T>(root, null, result);
        }

        public static void FindAll<T>(this INode root, Func<T, bool> predicate, ICollection<T> result)
        {
            foreach (INode child in root.Children)
            {
                if (child is T && (predicate == null || predicate((T)child)))
                    result.Add((T)child);
                FindAll(child, predicate, result);
            }
        }

        /// <summary>
        /// The nearest ancestor of type T, or null.
        /// </summary>
        public static T FindParent<T>(this INode node)
        {
            for (INode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T)
                    return (T)parent;
            }
            return default(T);
        }

        public static INode GetRoot(this INode node)
        {
            while (node.Parent != null)
                node = node.Parent;
            return node;
        }

        public static T Clone<T>(this INode node)
        {
            return (T)node.Clone();
        }

        /// <summary>
        /// Updates root and then its subtree, parents first. Children added or removed during the
        /// walk take effect from the next call.
        /// </summary>
        public static void Update(INode root, GameTime gameTime)
        {
            root.Update(gameTime);
            List<INode> children = root.Children;
            if (children.Count == 0)
                return;
            INode[] snapshot = children.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
                Update(snapshot[i], gameTime);
        }
    }
}
