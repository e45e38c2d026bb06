/*
 * Each shape call builds an outer and an inner ring of points, transforms them, and turns them
 * into coloured triangles appended to a growing vertex array. The fill is a fan from the shape's
 * centre to the inner ring; the border is a band of quads between the two rings, so both rings
 * must have the same number of points. Apply sends every queued triangle in one triangle-list draw
 * using TransformMatrix and a pixel projection of the current viewport, then empties the queue, so
 * draw calls must come before Apply.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Primitives
{
    /// <summary>
    /// Queues filled and bordered shapes as coloured triangles; Apply draws and clears the queue.
    /// </summary>
    public class PrimitiveBatch
    {
        /// <summary>
        /// 32 points around a circle, 11.25 degrees apart.
        /// </summary>
        private const int CircleSegments = 32;
        /// <summary>
        /// Each rounded corner's quarter arc is cut into 6 segments, giving 7 points per corner.
        /// </summary>
        private const int CornerSegments = 6;

        private readonly GraphicsDevice _graphicsDevice;
        private readonly BasicEffect _effect;
        /// <summary>
        /// Scratch rings reused by every shape call: point i of _inner pairs with point i of
        /// _outer, and their contents only hold between the start and end of one call.
        /// </summary>
        private readonly List<Vector2> _outer = new List<Vector2>();
        private readonly List<Vector2> _inner = new List<Vector2>();
        /// <summary>
        /// Starts at 1024 vertices and doubles in AddTriangle when full; it never shrinks.
        /// </summary>
        private VertexPositionColor[] _vertices = new VertexPositionColor[1024];
        /// <summary>
        /// Always a multiple of 3, as vertices are only added three at a time.
        /// </summary>
        private int _vertexCount;

        /// <summary>
        /// The services are not needed: the graphics device is given directly.
        /// </summary>
        public PrimitiveBatch(GraphicsDevice graphicsDevice, IServiceProvider services)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            _graphicsDevice = graphicsDevice;
            // Vertex colours on, so each triangle shows the colour stored in its vertices.
            _effect = new BasicEffect(graphicsDevice) { VertexColorEnabled = true };
            TransformMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Maps the shapes' coordinates to viewport pixels when Apply draws them.
        /// </summary>
        public Matrix TransformMatrix { get; set; }

        /// <summary>
        /// Defaults to BeginEnd, the enum's first value.
        /// </summary>
        public PrimitiveBatchRenderMode RenderMode { get; set; }

        /// <summary>
        /// A stroke of BorderThickness in BorderColor centred on the segment.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, PrimitiveBrush brush)
        {
            // Lines are border strokes, so FillOnly mode or a thickness of zero or less queues
            // nothing.
            if (RenderMode == PrimitiveBatchRenderMode.FillOnly || brush.BorderThickness <= 0f) return;
            var direction = end - start;
            // A zero-length segment has no direction to normalize, so it is skipped.
            if (direction == Vector2.Zero) return;
            direction.Normalize();
            // Perpendicular of half the thickness. Example: (0,0) to (10,0), thickness 4: side
            // (0,2), quad corners (0,2), (10,2), (10,-2), (0,-2).
            var side = new Vector2(-direction.Y, direction.X) * (brush.BorderThickness * 0.5f);
            AddQuad(start + side, end + side, end - side, start - side, brush.BorderColor);
        }

        public void DrawCircle(Vector2 center, float radius, PrimitiveBrush brush)
        {
            float inner, outer;
            GetBorderOffsets(brush, out inner, out outer);
            _outer.Clear();
            _inner.Clear();
            for (int i = 0; i < CircleSegments; i++)
            {
                var angle = MathHelper.TwoPi * i / CircleSegments;
                var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                // Clamped at zero so an inward border wider than the radius collapses to the
                // centre instead of flipping over it.
                _outer.Add(center + direction * Math.Max(radius + outer, 0f));
                _inner.Add(center + direction * Math.Max(radius + inner, 0f));
            }
            // Circles get no extra transform.
            AddShape(center, brush, Matrix.Identity);
        }

        public void DrawRectangle(Rectangle rectangle, Vector2 cornerRadius, PrimitiveBrush brush)
        {
            DrawRectangle(rectangle, cornerRadius, brush, Matrix.Identity);
        }

        public void DrawRectangle(Rectangle rectangle, Vector2 cornerRadius, PrimitiveBrush brush, Matrix transform)
        {
            // Passes the rectangle's Left, Top, Right and Bottom edges.
            DrawRectangle(new BoundingBox2(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom), cornerRadius, brush, transform);
        }

        public void DrawRectangle(BoundingBox2 rectangle, Vector2 cornerRadius, PrimitiveBrush brush)
        {
            DrawRectangle(rectangle, cornerRadius, brush, Matrix.Identity);
        }

        /// <summary>
        /// A rectangle with elliptic corners of the given radii (zero: sharp corners), its points transformed by transform.
        /// </summary>
        public void DrawRectangle(BoundingBox2 rectangle, Vector2 cornerRadius, PrimitiveBrush brush, Matrix transform)
        {
            float inner, outer;
            GetBorderOffsets(brush, out inner, out outer);
            _outer.Clear();
            _inner.Clear();
            AddRoundedRectangle(_outer, rectangle, cornerRadius, outer);
            // Both rings come from the same cornerRadius, and the segment count depends only on
            // it, so the rings have equal point counts as AddShape needs.
            AddRoundedRectangle(_inner, rectangle, cornerRadius, inner);
            AddShape(rectangle.Center(), brush, transform);
        }

        /// <summary>
        /// Draws the queued triangles with TransformMatrix over the current viewport, then clears the queue.
        /// </summary>
        public void Apply()
        {
            // With nothing queued, no device state is changed.
            if (_vertexCount == 0) return;
            var viewport = _graphicsDevice.Viewport;
            _effect.World = TransformMatrix;
            _effect.View = Matrix.Identity;
            // Y runs down from the viewport's top-left, so shape coordinates after TransformMatrix
            // are viewport pixels.
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            _graphicsDevice.BlendState = BlendState.AlphaBlend;
            _graphicsDevice.DepthStencilState = DepthStencilState.None;
            // No culling, so triangles draw whatever their winding.
            _graphicsDevice.RasterizerState = RasterizerState.CullNone;
            foreach (var pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, _vertexCount / 3);
            }
            // Only the count is reset; the array keeps its size for the next frame.
            _vertexCount = 0;
        }

        /// <summary>
        /// Offsets of the border's inner and outer edge from the outline (negative: inwards).
        /// </summary>
        private void GetBorderOffsets(PrimitiveBrush brush, out float inner, out float outer)
        {
            // FillOnly gives thickness 0, so both offsets are 0 and the fill covers the whole
            // outline; negative thickness also counts as 0.
            float thickness = RenderMode == PrimitiveBatchRenderMode.FillOnly ? 0f : Math.Max(brush.BorderThickness, 0f);
            switch (brush.BorderAlignment)
            {
                case BorderAlignment.Outside:
                    inner = 0f;
                    outer = thickness;
                    break;
                case BorderAlignment.Center:
                    inner = -thickness * 0.5f;
                    outer = thickness * 0.5f;
                    break;
                // Inside, and any other value. Example: thickness 4 gives inner -4, outer 0;
                // Center would give -2 and 2.
                default:
                    inner = -thickness;
                    outer = 0f;
                    break;
            }
        }

        private static void AddRoundedRectangle(List<Vector2> points, BoundingBox2 box, Vector2 radius, float offset)
        {
            // A positive offset grows the box on every side, a negative one shrinks it.
            var min = box.Min - new Vector2(offset);
            var max = box.Max + new Vector2(offset);
            // The corner radius grows or shrinks with the offset, floored at zero so an inner ring
            // may get sharp corners.
            var r = Vector2.Max(radius + new Vector2(offset), Vector2.Zero);
            // Capped at half the box size. Example: a 10 by 6 box with radius (5,5) gets (5,3).
            r = Vector2.Min(r, (max - min) * 0.5f);
            int segments = radius == Vector2.Zero ? 0 : CornerSegments;
            // Corner k's arc spans angles k*90 to (k+1)*90 degrees, so corner 0 at the max/max end
            // uses directions with positive X and Y, and the points run around in order.
            var centers = new[]
            {
                new Vector2(max.X - r.X, max.Y - r.Y), new Vector2(min.X + r.X, max.Y - r.Y),
                new Vector2(min.X + r.X, min.Y + r.Y), new Vector2(max.X - r.X, min.Y + r.Y)
            };
            for (int corner = 0; corner < 4; corner++)
            {
                for (int i = 0; i <= segments; i++)
                {
                    // With no segments a single point per corner is made, at the middle angle: 45,
                    // 135, 225 or 315 degrees.
                    float angle = MathHelper.PiOver2 * (corner + (segments == 0 ? 0.5f : (float)i / segments));
                    var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                    // Signs turn the diagonal into (±1, ±1), so the point lands exactly on the box
                    // corner: centre max - r plus r gives max.
                    if (segments == 0) direction = new Vector2(Math.Sign(direction.X), Math.Sign(direction.Y));
                    // Multiplying by r per axis makes the arc elliptic when the two radii differ.
                    points.Add(centers[corner] + direction * r);
                }
            }
        }

        /// <summary>
        /// Queues the fill inside _inner (whole _outer in FillOnly mode) and the border between _inner and _outer.
        /// </summary>
        private void AddShape(Vector2 center, PrimitiveBrush brush, Matrix transform)
        {
            for (int i = 0; i < _outer.Count; i++)
            {
                // Transformed in place, so both rings and the centre are in output space before
                // triangles are built.
                _outer[i] = Vector2.Transform(_outer[i], transform);
                _inner[i] = Vector2.Transform(_inner[i], transform);
            }
            center = Vector2.Transform(center, transform);

            // A packed value of 0 is fully transparent black, so no fill is queued. The modulo
            // closes the fan from the last point back to the first.
            if (brush.FillColor.PackedValue != 0)
            {
                for (int i = 0; i < _inner.Count; i++)
                {
                    AddTriangle(center, _inner[i], _inner[(i + 1) % _inner.Count], brush.FillColor);
                }
            }
            // The border needs a non-FillOnly mode, a positive thickness and a colour that is not
            // packed 0.
            if (RenderMode != PrimitiveBatchRenderMode.FillOnly && brush.BorderThickness > 0f && brush.BorderColor.PackedValue != 0)
            {
                for (int i = 0; i < _outer.Count; i++)
                {
                    int j = (i + 1) % _outer.Count;
                    // Each quad joins inner i, outer i, outer j and inner j; j wraps to 0 after
                    // the last point.
                    AddQuad(_inner[i], _outer[i], _outer[j], _inner[j], brush.BorderColor);
                }
            }
        }

        private void AddQuad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color color)
        {
            // Split along the a-c diagonal into two triangles.
            AddTriangle(a, b, c, color);
            AddTriangle(a, c, d, color);
        }

        private void AddTriangle(Vector2 a, Vector2 b, Vector2 c, Color color)
        {
            // Doubles rather than growing by three, e.g. 1024 to 2048, so resizes stay rare.
            if (_vertexCount + 3 > _vertices.Length) Array.Resize(ref _vertices, _vertices.Length * 2);
            _vertices[_vertexCount++] = new VertexPositionColor(new Vector3(a, 0f), color);
            _vertices[_vertexCount++] = new VertexPositionColor(new Vector3(b, 0f), color);
            _vertices[_vertexCount++] = new VertexPositionColor(new Vector3(c, 0f), color);
        }
    }
}
