using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// A named region of a sprite sheet texture with its origin.
    /// </summary>
    public class SpriteFrame
    {
        public string Name { get; set; }

        public Texture2D Texture { get; set; }

        public Rectangle Rectangle { get; set; }

        public Vector2 Origin { get; set; }
    }
}
