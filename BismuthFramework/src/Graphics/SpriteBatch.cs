/*
 * Batches textured quads into a fixed vertex array and draws them with MonoGame's SpriteEffect,
 * then the optional user effect. Each draw builds its own matrix and multiplies it by the top of
 * the transform stack, and AddQuad transforms the four corners on the CPU. The Begin matrix is
 * applied later, on the GPU, through the SpriteEffect. Queued quads are flushed when the texture
 * changes, the array fills, a scissor is pushed or popped, or End is called. Begin must come
 * before any draw; it resets both stacks.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Graphics
{
    /// <summary>
    /// The engine's sprite batch: every draw is a quad under a full affine matrix (rotation, non-uniform scale,
    /// flips, shear), inside the stack of pushed transforms; drawn in call order with MonoGame's SpriteEffect.
    /// </summary>
    public class SpriteBatch : ISpriteBatch
    {
        /// <summary>
        /// 2048 quads give 8192 vertices, so the largest index, 8191, still fits in the short index
        /// array.
        /// </summary>
        private const int MaxQuads = 2048;
        /// <summary>
        /// Culling is off because flips and negative scales reverse the triangle winding.
        /// </summary>
        private static readonly RasterizerState ScissorState = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

        private readonly GraphicsDevice _graphicsDevice;
        private readonly SpriteEffect _spriteEffect;
        private readonly VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[MaxQuads * 4];
        private readonly short[] _indices = new short[MaxQuads * 6];
        /// <summary>
        /// Each entry is already the product of all enclosing matrices, so Peek alone gives the
        /// full current transform.
        /// </summary>
        private readonly Stack<Matrix> _transforms = new Stack<Matrix>();
        /// <summary>
        /// Entries are in render target pixels, and each is already intersected with the entry
        /// below it.
        /// </summary>
        private readonly Stack<Rectangle> _scissors = new Stack<Rectangle>();
        /// <summary>
        /// Glyph lookups per font, filled on the first DrawString with that font and kept across
        /// batches.
        /// </summary>
        private readonly Dictionary<SpriteFont, Dictionary<char, SpriteFont.Glyph>> _glyphs = new Dictionary<SpriteFont, Dictionary<char, SpriteFont.Glyph>>();
        /// <summary>
        /// The texture shared by every queued quad; it is kept after a flush, so the same texture
        /// does not force another flush.
        /// </summary>
        private Texture2D _texture;
        private Effect _effect;
        private Matrix _matrix;
        private int _quadCount;
        private bool _isBegun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            _graphicsDevice = graphicsDevice;
            _spriteEffect = new SpriteEffect(graphicsDevice);
            for (int i = 0; i < MaxQuads; i++)
            {
                // Quad i uses vertices i*4 to i*4+3, in the order top-left, top-right,
                // bottom-left, bottom-right, as two triangles (0,1,2) and (1,3,2). For example, i
                // = 1 gives 4,5,6,5,7,6.
                _indices[i * 6] = (short)(i * 4);
                _indices[i * 6 + 1] = (short)(i * 4 + 1);
                _indices[i * 6 + 2] = (short)(i * 4 + 2);
                _indices[i * 6 + 3] = (short)(i * 4 + 1);
                _indices[i * 6 + 4] = (short)(i * 4 + 3);
                _indices[i * 6 + 5] = (short)(i * 4 + 2);
            }
        }

        public void Begin()
        {
            Begin(null, Matrix.Identity);
        }

        public void Begin(Matrix transformMatrix)
        {
            Begin(null, transformMatrix);
        }

        /// <summary>
        /// Starts a batch: transformMatrix maps the batch's space to render target pixels; effect (may be null)
        /// is applied after the sprite effect, so a pixel shader alone is enough.
        /// </summary>
        public void Begin(Effect effect, Matrix transformMatrix)
        {
            if (_isBegun) throw new InvalidOperationException("End must be called before Begin.");
            _isBegun = true;
            _effect = effect;
            _matrix = transformMatrix;
            // Clearing both stacks keeps pushes left over from the previous batch out of this one.
            // The identity at the bottom gives Peek a value when nothing is pushed.
            _transforms.Clear();
            _scissors.Clear();
            _transforms.Push(Matrix.Identity);
        }

        public void End()
        {
            if (!_isBegun) throw new InvalidOperationException("Begin must be called before End.");
            // Flushes before clearing the flag, so whatever is still queued is drawn by End.
            Flush();
            _isBegun = false;
        }

        public void PushTransform(Matrix matrix)
        {
            // The new matrix is applied before the enclosing ones. Pushing translation (10,0) and
            // then scale 2 maps (1,0) to (2,0) and then to (12,0).
            _transforms.Push(matrix * _transforms.Peek());
        }

        public void PopTransform()
        {
            _transforms.Pop();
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
            // The scissor is device state that is set per flush, so quads queued earlier are first
            // drawn under the old clip.
            Flush();
            var clip = SpriteBatchExtensions.ToTargetRectangle(rectangle, _transforms.Peek() * _matrix);
            // Nested clips never extend past the outer clip; with no overlap the intersection is
            // empty.
            if (_scissors.Count > 0) clip = Rectangle.Intersect(clip, _scissors.Peek());
            _scissors.Push(clip);
        }

        public void PopScissorRectangle()
        {
            // Quads queued under the popped clip are drawn with that clip before it goes away.
            Flush();
            _scissors.Pop();
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, Matrix.CreateTranslation(position.X, position.Y, 0f), null, color, Vector2.Zero, 0f);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            // For example, a 64-pixel-wide texture drawn into a 128-wide rectangle is scaled by 2
            // before it is moved to X.
            var matrix = Matrix.CreateScale((float)destinationRectangle.Width / texture.Width, (float)destinationRectangle.Height / texture.Height, 1f)
                         * Matrix.CreateTranslation(destinationRectangle.X, destinationRectangle.Y, 0f);
            Draw(texture, matrix, null, color, Vector2.Zero, 0f);
        }

        /// <summary>
        /// Draws the region with its pixel (u, v) at (u, v) - origin transformed by the matrix.
        /// </summary>
        public void Draw(Texture2D texture, Matrix transform, Rectangle? sourceRectangle, Color color, Vector2 origin, float layerDepth)
        {
            var source = sourceRectangle ?? texture.Bounds;
            // Passing -origin as the corner puts the origin pixel at the transform's origin.
            AddQuad(texture, source, transform * _transforms.Peek(), -origin, source.Width, source.Height, SpriteEffects.None, color, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth);
        }

        /// <summary>
        /// As MonoGame's SpriteBatch: flips mirror the texture inside the quad, the origin stays in place.
        /// </summary>
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            var source = sourceRectangle ?? texture.Bounds;
            // The scale, rotation and translation order matches MonoGame. The corner -origin is
            // scaled too: with scale 2, origin (8,8) and a 16x16 source, the quad spans -16..16
            // around the position.
            var matrix = Matrix.CreateScale(scale.X, scale.Y, 1f) * Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(position.X, position.Y, 0f);
            // Flips are handled in AddQuad by swapping UVs, so the quad's geometry and origin stay
            // unchanged.
            AddQuad(texture, source, matrix * _transforms.Peek(), -origin, source.Width, source.Height, effects, color, layerDepth);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            DrawString(font, text, position, color, 1f);
        }

        /// <summary>
        /// Lays out the glyphs as MonoGame's SpriteBatch.DrawString does.
        /// </summary>
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            Dictionary<char, SpriteFont.Glyph> glyphs;
            // Caches the font's glyph dictionary so it is built once per font.
            if (!_glyphs.TryGetValue(font, out glyphs)) _glyphs[font] = glyphs = font.GetGlyphs();

            // Glyph offsets are in unscaled font pixels; the scale and the position are applied
            // through this matrix.
            var matrix = Matrix.CreateScale(scale, scale, 1f) * Matrix.CreateTranslation(position.X, position.Y, 0f) * _transforms.Peek();
            var offset = Vector2.Zero;
            var firstGlyphOfLine = true;
            foreach (var c in text)
            {
                // Skipping '\r' makes a CRLF pair count as a single line break.
                if (c == '\r') continue;
                if (c == '\n')
                {
                    offset.X = 0;
                    offset.Y += font.LineSpacing;
                    firstGlyphOfLine = true;
                    continue;
                }

                SpriteFont.Glyph glyph;
                if (!glyphs.TryGetValue(c, out glyph))
                {
                    if (!font.DefaultCharacter.HasValue) throw new ArgumentException("Text contains characters that cannot be resolved by this SpriteFont.", "text");
                    glyph = glyphs[font.DefaultCharacter.Value];
                }

                // On the first glyph of a line a negative left bearing is clamped to 0, so the
                // text never starts left of the position. Later glyphs add Spacing plus their own
                // bearing to the advance.
                offset.X = firstGlyphOfLine ? Math.Max(glyph.LeftSideBearing, 0) : offset.X + font.Spacing + glyph.LeftSideBearing;
                firstGlyphOfLine = false;

                // Cropping places the glyph's bitmap within its character cell.
                var corner = offset + new Vector2(glyph.Cropping.X, glyph.Cropping.Y);
                var bounds = glyph.BoundsInTexture;
                AddQuad(font.Texture, bounds, matrix, corner, bounds.Width, bounds.Height, SpriteEffects.None, color, 0f);

                offset.X += glyph.Width + glyph.RightSideBearing;
            }
        }

        /// <summary>
        /// Queues the quad (corner, corner + size) transformed by the matrix, showing the source region of the texture.
        /// </summary>
        private void AddQuad(Texture2D texture, Rectangle source, Matrix matrix, Vector2 corner, float width, float height, SpriteEffects effects, Color color, float depth)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (!_isBegun) throw new InvalidOperationException("Begin must be called before Draw.");
            // Textures are compared by reference, so drawing two textures alternately flushes on
            // every draw.
            if (texture != _texture || _quadCount == MaxQuads)
            {
                Flush();
                _texture = texture;
            }

            // UVs are normalised: a source of (16,0,16,16) in a 64-wide texture gives u from 0.25
            // to 0.5.
            float u0 = (float)source.Left / texture.Width, u1 = (float)source.Right / texture.Width;
            float v0 = (float)source.Top / texture.Height, v1 = (float)source.Bottom / texture.Height;
            // A flip swaps the UVs, not the vertices.
            if ((effects & SpriteEffects.FlipHorizontally) != 0)
            {
                var u = u0;
                u0 = u1;
                u1 = u;
            }
            if ((effects & SpriteEffects.FlipVertically) != 0)
            {
                var v = v0;
                v0 = v1;
                v1 = v;
            }

            // The vertex order matches the index pattern built in the constructor.
            int i = _quadCount * 4;
            SetVertex(i, corner, matrix, color, depth, u0, v0);
            SetVertex(i + 1, corner + new Vector2(width, 0f), matrix, color, depth, u1, v0);
            SetVertex(i + 2, corner + new Vector2(0f, height), matrix, color, depth, u0, v1);
            SetVertex(i + 3, corner + new Vector2(width, height), matrix, color, depth, u1, v1);
            _quadCount++;
        }

        private void SetVertex(int index, Vector2 position, Matrix matrix, Color color, float depth, float u, float v)
        {
            // The Begin matrix is not applied here; the SpriteEffect applies it on the GPU. The
            // depth becomes Z.
            var p = Vector2.Transform(position, matrix);
            _vertices[index] = new VertexPositionColorTexture(new Vector3(p, depth), color, new Vector2(u, v));
        }

        private void Flush()
        {
            // With nothing queued a flush changes no device state.
            if (_quadCount == 0) return;

            var device = _graphicsDevice;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.None;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            // Scissor testing is on only while a clip is pushed.
            if (_scissors.Count > 0)
            {
                device.RasterizerState = ScissorState;
                device.ScissorRectangle = _scissors.Peek();
            }
            else
            {
                device.RasterizerState = RasterizerState.CullNone;
            }

            _spriteEffect.TransformMatrix = _matrix;
            // The sprite pass is applied first; each user pass applied after it replaces only the
            // shaders and state that pass sets.
            _spriteEffect.CurrentTechnique.Passes[0].Apply();
            if (_effect == null)
            {
                DrawQuads();
            }
            else
            {
                // The quads are drawn once per pass.
                foreach (var pass in _effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    DrawQuads();
                }
            }
            _quadCount = 0;
        }

        private void DrawQuads()
        {
            // Set after the pass's Apply so the batched texture is the one in slot 0 for the draw.
            _graphicsDevice.Textures[0] = _texture;
            // Each quad has 4 vertices and 2 triangles.
            _graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, _quadCount * 4, _indices, 0, _quadCount * 2);
        }
    }
}
