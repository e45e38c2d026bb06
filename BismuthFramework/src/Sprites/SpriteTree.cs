using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// Draws the sprites of a node tree.
    /// </summary>
    public static class SpriteTree
    {
        /// <summary>
        /// Draws every visible ISprite of the tree, parents before children, siblings by ZIndex (stable);
        /// an invisible node hides its whole subtree.
        /// </summary>
        public static void Draw(this INode root, ISpriteBatch spriteBatch)
        {
            if (root == null || !root.IsVisible) return;

            var sprite = root as ISprite;
            if (sprite != null) sprite.Draw(spriteBatch);

            List<INode> children = root.Children;
            if (IsSorted(children))
            {
                for (int i = 0; i < children.Count; i++) Draw(children[i], spriteBatch);
            }
            else
            {
                foreach (var child in children.OrderBy(c => c.ZIndex).ToArray()) Draw(child, spriteBatch);
            }
        }

        private static bool IsSorted(List<INode> children)
        {
            for (int i = 1; i < children.Count; i++)
            {
                if (children[i - 1].ZIndex > children[i].ZIndex) return false;
            }
            return true;
        }
    }
}
