/*
 * Wraps another ISpriteBatch and passes every call through unchanged, with the same arguments.
 * Before forwarding, each draw call hands its texture (or, for text, its font) to the
 * TextureTracker, so the tracker sees the sequence of textures drawn. Begin, End and the push/pop
 * calls are forwarded without recording anything.
 */
using System;
using Bismuth.Framework;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Performance
{
    public class SpriteBatchAnalyzer : ISpriteBatch
    {
        private readonly ISpriteBatch _spriteBatch;
        private readonly TextureTracker _textureTracker;

        /// <summary>
        /// Both dependencies are required: a null for either fails here with ArgumentNullException
        /// rather than later, on the first draw or tracker call.
        /// </summary>
        public SpriteBatchAnalyzer(ISpriteBatch spriteBatch, TextureTracker textureTracker)
        {
            if (spriteBatch == null) throw new ArgumentNullException("spriteBatch");
            if (textureTracker == null) throw new ArgumentNullException("textureTracker");
            _spriteBatch = spriteBatch;
            _textureTracker = textureTracker;
        }

        /// <summary>
        /// Begin and End go straight through. The wrapped batch alone keeps its begin/end state,
        /// and the tracker is not told where a batch starts or stops.
        /// </summary>
        public void Begin()
        {
            _spriteBatch.Begin();
        }

        public void Begin(Matrix transformMatrix)
        {
            _spriteBatch.Begin(transformMatrix);
        }

        public void Begin(Effect effect, Matrix transformMatrix)
        {
            _spriteBatch.Begin(effect, transformMatrix);
        }

        public void End()
        {
            _spriteBatch.End();
        }

        /// <summary>
        /// Transform, translation and scissor pushes and pops are forwarded as is, so the wrapped
        /// batch keeps its own stacks and the tracker never sees them.
        /// </summary>
        public void PushTransform(Matrix matrix)
        {
            _spriteBatch.PushTransform(matrix);
        }

        public void PopTransform()
        {
            _spriteBatch.PopTransform();
        }

        public void PushTranslation(Vector2 position)
        {
            _spriteBatch.PushTranslation(position);
        }

        public void PopTranslation()
        {
            _spriteBatch.PopTranslation();
        }

        public void PushScissorRectangle(Rectangle rectangle)
        {
            _spriteBatch.PushScissorRectangle(rectangle);
        }

        public void PopScissorRectangle()
        {
            _spriteBatch.PopScissorRectangle();
        }

        /// <summary>
        /// The texture is pushed to the tracker before the inner draw, so it is recorded even if
        /// the wrapped Draw throws.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            _textureTracker.Push(texture);
            _spriteBatch.Draw(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            _textureTracker.Push(texture);
            _spriteBatch.Draw(texture, destinationRectangle, color);
        }

        public void Draw(Texture2D texture, Matrix transform, Rectangle? sourceRectangle, Color color, Vector2 origin, float layerDepth)
        {
            _textureTracker.Push(texture);
            _spriteBatch.Draw(texture, transform, sourceRectangle, color, origin, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            _textureTracker.Push(texture);
            _spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            _textureTracker.Push(texture);
            _spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        /// <summary>
        /// Text is tracked by its SpriteFont rather than by a texture, through the tracker's font
        /// overload; the font is pushed once per call, however long the string.
        /// </summary>
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            _textureTracker.Push(font);
            _spriteBatch.DrawString(font, text, position, color);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            _textureTracker.Push(font);
            _spriteBatch.DrawString(font, text, position, color, scale);
        }
    }
}
