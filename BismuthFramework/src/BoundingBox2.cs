/*
 * Axis-aligned 2D box held as two corner vectors, with point and box tests that count edges as
 * inside, combination into intersection or union, offsetting by a vector from either side, and
 * conversion to the smallest integer Rectangle covering it. No constructor reorders corners, so
 * callers keep Min at or below Max on each axis.
 */
using System;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Axis-aligned box from Min to Max.
    /// </summary>
    public struct BoundingBox2
    {
        public Vector2 Min;
        public Vector2 Max;

        public BoundingBox2(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public BoundingBox2(float minX, float minY, float maxX, float maxY)
            : this(new Vector2(minX, minY), new Vector2(maxX, maxY))
        {
        }

        /// <summary>
        /// Square box from (min, min) to (max, max).
        /// </summary>
        public BoundingBox2(float min, float max)
            : this(new Vector2(min), new Vector2(max))
        {
        }

        public Vector2 Center()
        {
            return (Min + Max) * 0.5f;
        }

        public bool Contains(Vector2 point)
        {
            // Bounds are inclusive, so a point lying exactly on Max is contained.
            return point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y;
        }

        public bool Intersects(BoundingBox2 other)
        {
            // Touching counts: boxes spanning X 0..1 and 1..2 intersect at X = 1.
            return Min.X <= other.Max.X && Max.X >= other.Min.X && Min.Y <= other.Max.Y && Max.Y >= other.Min.Y;
        }

        /// <summary>
        /// The overlap of both boxes (inverted, Min beyond Max, when they do not overlap).
        /// </summary>
        public BoundingBox2 Intersection(BoundingBox2 other)
        {
            // Example: X spans 0..2 and 3..5 give Min 3, Max 2, the inverted result.
            return new BoundingBox2(Vector2.Max(Min, other.Min), Vector2.Min(Max, other.Max));
        }

        /// <summary>
        /// The smallest box holding both boxes.
        /// </summary>
        public BoundingBox2 Union(BoundingBox2 other)
        {
            return new BoundingBox2(Vector2.Min(Min, other.Min), Vector2.Max(Max, other.Max));
        }

        public Rectangle ToRectangle()
        {
            int x = (int)Math.Floor(Min.X);
            int y = (int)Math.Floor(Min.Y);
            // Floor and Ceiling round outward: Min (0.5, 1.2), Max (2.1, 3) gives x 0, y 1, width
            // 3, height 2.
            return new Rectangle(x, y, (int)Math.Ceiling(Max.X) - x, (int)Math.Ceiling(Max.Y) - y);
        }

        public static BoundingBox2 operator +(Vector2 offset, BoundingBox2 box)
        {
            return new BoundingBox2(box.Min + offset, box.Max + offset);
        }

        public static BoundingBox2 operator +(BoundingBox2 box, Vector2 offset)
        {
            return new BoundingBox2(box.Min + offset, box.Max + offset);
        }
    }
}
