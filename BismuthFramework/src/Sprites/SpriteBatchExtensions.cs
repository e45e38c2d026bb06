/*
 * Adds convenience draw overloads on top of ISpriteBatch. It also adds a helper that maps a
 * rectangle through a matrix to whole render-target pixels, which XnaSpriteBatch uses to turn
 * scissor rectangles into device space.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// Draw overloads built on the ISpriteBatch members.
    /// </summary>
    public static class SpriteBatchExtensions
    {
        public static void Draw(this ISpriteBatch spriteBatch, Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            // Fills in neutral defaults: no rotation, zero origin, scale 1, no effects, layer
            // depth 0.
            spriteBatch.Draw(texture, position, sourceRectangle, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// The render target pixels covered by the rectangle under the transform (its bounding box).
        /// </summary>
        internal static Rectangle ToTargetRectangle(Rectangle rectangle, Matrix transform)
        {
            // Starting at the extremes lets the first corner set both min and max.
            var min = new Vector2(float.MaxValue);
            var max = new Vector2(float.MinValue);
            // All four corners are transformed because, under rotation, any corner can be the
            // extreme on either axis.
            foreach (var corner in new[] { new Vector2(rectangle.Left, rectangle.Top), new Vector2(rectangle.Right, rectangle.Top),
                                           new Vector2(rectangle.Left, rectangle.Bottom), new Vector2(rectangle.Right, rectangle.Bottom) })
            {
                var p = Vector2.Transform(corner, transform);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            // Each edge is rounded separately. Example: (0,0,10,10) scaled by 1.5 has corners up
            // to (15,15), which gives (0,0,15,15).
            int x = (int)Math.Round(min.X), y = (int)Math.Round(min.Y);
            return new Rectangle(x, y, (int)Math.Round(max.X) - x, (int)Math.Round(max.Y) - y);
        }
    }
}
