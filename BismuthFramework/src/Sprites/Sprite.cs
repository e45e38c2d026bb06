using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// A node drawing a texture region (Rectangle; empty = whole texture) around Origin with its world transform.
    /// </summary>
    public class Sprite : Node, ISprite
    {
        public Sprite()
        {
            Color = Color.White;
        }

        public Texture2D Texture { get; set; }

        public Rectangle Rectangle { get; set; }

        public Vector2 Origin { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// The source region drawn: Rectangle, or the whole texture when Rectangle is empty.
        /// </summary>
        private Rectangle SourceRectangle
        {
            get
            {
                if (!Rectangle.IsEmpty || Texture == null) return Rectangle;
                return Texture.Bounds;
            }
        }

        /// <summary>
        /// Bounds of the drawn region in the sprite's own space (before Transform.WorldMatrix): from -Origin.
        /// </summary>
        public BoundingBox2 GetBounds()
        {
            var size = SourceRectangle.Size.ToVector2();
            return new BoundingBox2(-Origin, size - Origin);
        }

        public virtual void Draw(ISpriteBatch spriteBatch)
        {
            if (Texture == null) return;
            spriteBatch.Draw(Texture, Transform.WorldMatrix, SourceRectangle, Color * Transform.WorldOpacity, Origin, 0f);
        }
    }
}
