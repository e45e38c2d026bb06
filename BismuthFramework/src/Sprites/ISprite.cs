using Bismuth.Framework.SceneGraph;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// A node that draws itself with a sprite batch.
    /// </summary>
    public interface ISprite : INode
    {
        void Draw(ISpriteBatch spriteBatch);
    }
}
