/*
 * Walks a scene-graph subtree depth-first from the given node. It swaps the texture of each Sprite
 * whose Texture is the same reference as currentTexture, and still searches nodes that are not
 * sprites for sprite children.
 */
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Helpers
{
    public static class SpriteTreeHelper
    {
        public static void ReplaceTexture(INode node, Texture2D currentTexture, Texture2D newTexture)
        {
            var sprite = node as Sprite;

            if (sprite != null)
            {
                if (sprite.Texture == currentTexture)
                {
                    sprite.Texture = newTexture;
                }
            }

            for (int i = 0; i < node.Children.Count; i++)
            {
                ReplaceTexture(node.Children[i], currentTexture, newTexture);
            }
        }
    }
}
