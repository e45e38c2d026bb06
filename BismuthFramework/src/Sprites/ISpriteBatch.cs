/*
 * Abstracts the drawing back end, so sprites draw through Begin, nested Push/Pop state and Draw
 * calls without depending on one implementation. Calls follow the order Begin, then draws and
 * balanced Push/Pop pairs, then End. Each Pop undoes the latest Push of the same kind.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// Batches textured quads and text; Push/Pop calls nest transforms and scissor rectangles inside Begin/End.
    /// </summary>
    public interface ISpriteBatch
    {
        void Begin();

        void Begin(Matrix transformMatrix);

        void Begin(Effect effect, Matrix transformMatrix);

        void End();

        void PushTransform(Matrix matrix);

        void PopTransform();

        /// <summary>
        /// Shorthand for pushing a translation-only transform; undo it with PopTranslation.
        /// </summary>
        void PushTranslation(Vector2 position);

        void PopTranslation();

        void PushScissorRectangle(Rectangle rectangle);

        void PopScissorRectangle();

        void Draw(Texture2D texture, Vector2 position, Color color);

        void Draw(Texture2D texture, Rectangle destinationRectangle, Color color);

        /// <summary>
        /// Takes a full matrix instead of separate position, rotation and scale. Sprite.Draw passes
        /// its world matrix and origin here.
        /// </summary>
        void Draw(Texture2D texture, Matrix transform, Rectangle? sourceRectangle, Color color, Vector2 origin, float layerDepth);

        void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth);

        void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth);

        void DrawString(SpriteFont font, string text, Vector2 position, Color color);

        void DrawString(SpriteFont font, string text, Vector2 position, Color color, float scale);
    }
}
