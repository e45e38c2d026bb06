/*
 * Implements ISpriteBatch over MonoGame's SpriteBatch, keeping a stack of cumulative transforms
 * and a stack of device-space scissor rectangles. SpriteBatch fixes its matrix and rasterizer
 * state at Begin. So every Push or Pop ends the inner batch, changes a stack, and restarts through
 * Start, which reads the top of both stacks. Begin resets both stacks and pushes its matrix as the
 * base, so between Begin and End the transform stack has an entry for Start to read. The matrix
 * Draw overload splits its matrix into the position, rotation, scale and flip arguments
 * SpriteBatch accepts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Sprites
{
    /// <summary>
    /// ISpriteBatch over MonoGame's SpriteBatch. Matrix draws are decomposed into position, rotation, scale and flips
    /// (no shear); pushed transforms and scissor rectangles restart the inner batch.
    /// </summary>
    public class XnaSpriteBatch : ISpriteBatch
    {
        /// <summary>
        /// Like RasterizerState.CullNone but with the scissor test on. Start picks it only while a
        /// scissor rectangle is pushed.
        /// </summary>
        private static readonly RasterizerState ScissorState = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

        private readonly GraphicsDevice _graphicsDevice;
        private readonly SpriteBatch _spriteBatch;
        /// <summary>
        /// The top entry is the product of every pushed matrix and the Begin matrix, so it is the
        /// full current transform.
        /// </summary>
        private readonly Stack<Matrix> _transforms = new Stack<Matrix>();
        /// <summary>
        /// Entries are already in render-target pixels and intersected with the enclosing clip, so
        /// the top entry alone is the active clip.
        /// </summary>
        private readonly Stack<Rectangle> _scissors = new Stack<Rectangle>();
        /// <summary>
        /// Kept so that each restart in Start reuses the effect given to Begin.
        /// </summary>
        private Effect _effect;

        public XnaSpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            _graphicsDevice = graphicsDevice;
            _spriteBatch = new SpriteBatch(graphicsDevice);
        }

        public void Begin()
        {
            Begin(null, Matrix.Identity);
        }

        public void Begin(Matrix transformMatrix)
        {
            Begin(null, transformMatrix);
        }

        public void Begin(Effect effect, Matrix transformMatrix)
        {
            _effect = effect;
            // Clearing here keeps entries from an earlier Begin out of this batch.
            _transforms.Clear();
            _scissors.Clear();
            _transforms.Push(transformMatrix);
            Start();
        }

        public void End()
        {
            // The stacks are left as they are; the next Begin clears them.
            _spriteBatch.End();
        }

        public void PushTransform(Matrix matrix)
        {
            _spriteBatch.End();
            // The new matrix applies first, then the enclosing ones, so pushed values are in the
            // current space. Example: pushing translation (10,0) under a base scale of 2 moves the
            // origin to (20,0).
            _transforms.Push(matrix * _transforms.Peek());
            Start();
        }

        public void PopTransform()
        {
            _spriteBatch.End();
            // Pops must match pushes: popping the Begin entry leaves Start peeking an empty stack,
            // which throws InvalidOperationException.
            _transforms.Pop();
            Start();
        }

        public void PushTranslation(Vector2 position)
        {
            PushTransform(Matrix.CreateTranslation(position.X, position.Y, 0f));
        }

        public void PopTranslation()
        {
            PopTransform();
        }

        /// <summary>
        /// Clips to the rectangle (in the current transform's space, intersected with the enclosing one).
        /// </summary>
        public void PushScissorRectangle(Rectangle rectangle)
        {
            _spriteBatch.End();
            // The device scissor is in render-target pixels, so the rectangle is mapped through
            // the current transform. Rectangle.Intersect gives an empty rectangle when there is no
            // overlap, which clips everything.
            var clip = SpriteBatchExtensions.ToTargetRectangle(rectangle, _transforms.Peek());
            if (_scissors.Count > 0) clip = Rectangle.Intersect(clip, _scissors.Peek());
            _scissors.Push(clip);
            Start();
        }

        public void PopScissorRectangle()
        {
            _spriteBatch.End();
            // Restores the enclosing clip, or turns the scissor test off when none is left.
            _scissors.Pop();
            Start();
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            _spriteBatch.Draw(texture, position, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            _spriteBatch.Draw(texture, destinationRectangle, color);
        }

        /// <summary>
        /// Draws the region with its pixel (u, v) at (u, v) - origin transformed by the matrix; shear is dropped.
        /// </summary>
        public void Draw(Texture2D texture, Matrix transform, Rectangle? sourceRectangle, Color color, Vector2 origin, float layerDepth)
        {
            // transform = Scale(sx, sy) * Rotation * Translation; a mirror shows as a negative sx.
            float rotation = (float)Math.Atan2(-transform.M21, transform.M22);
            // Reading the angle from the y row turns a negative sy into a 180° turn plus a
            // negative sx, which draws the same image, so only horizontal flipping is needed.
            float cos = (float)Math.Cos(rotation), sin = (float)Math.Sin(rotation);
            float scaleY = new Vector2(transform.M21, transform.M22).Length();
            // Projects the x row onto the rotation direction, which gives the signed x scale.
            // Example: Scale(-2,1) with no rotation gives -2, so the sprite is drawn flipped.
            float scaleX = transform.M11 * cos + transform.M12 * sin;
            var effects = SpriteEffects.None;
            if (scaleX < 0f)
            {
                // A horizontal flip mirrors the region inside its own width, so the origin is
                // mirrored to keep the same pivot pixel. Example: width 32 and origin.X 8 become
                // 24.
                var width = sourceRectangle.HasValue ? sourceRectangle.Value.Width : texture.Width;
                scaleX = -scaleX;
                origin.X = width - origin.X;
                effects = SpriteEffects.FlipHorizontally;
            }
            // The translation row is where the origin point lands.
            var position = new Vector2(transform.M41, transform.M42);
            _spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scaleX, scaleY), effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            _spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            _spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            _spriteBatch.DrawString(font, text, position, color);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            // Text uses no rotation, a zero origin and no effects; only the uniform scale is
            // passed through.
            _spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        private void Start()
        {
            var clipped = _scissors.Count > 0;
            // The device rectangle changes only after the inner batch has ended, so each deferred
            // batch flushes with its own clip.
            if (clipped) _graphicsDevice.ScissorRectangle = _scissors.Peek();
            // Deferred mode keeps submission order, so the order of Draw calls is the stacking
            // order on screen.
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,
                clipped ? ScissorState : RasterizerState.CullNone, _effect, _transforms.Peek());
        }
    }
}
