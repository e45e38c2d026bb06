using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Infinite line through two points.
    /// </summary>
    public struct Line2
    {
        public Vector2 Point1;
        public Vector2 Point2;

        public Line2(Vector2 point1, Vector2 point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        /// <summary>
        /// Where both lines cross. For parallel lines: the point of other nearest to Point1.
        /// </summary>
        public Vector2 Intersection(Line2 other)
        {
            Vector2 d1 = Point2 - Point1;
            Vector2 d2 = other.Point2 - other.Point1;
            float denominator = MathUtil.Cross(d1, d2);
            if (denominator == 0f)
                return other.Point1 + MathUtil.Projection(Point1 - other.Point1, d2);
            float t = MathUtil.Cross(other.Point1 - Point1, d2) / denominator;
            return Point1 + d1 * t;
        }

        /// <summary>
        /// Moves the line by offset along its normal MathUtil.Skew(Point2 - Point1), normalised:
        /// for a line from left to right a negative offset moves it up (towards -Y).
        /// </summary>
        public void Translate(float offset)
        {
            Vector2 delta = MathUtil.Skew(Vector2.Normalize(Point2 - Point1)) * offset;
            Point1 += delta;
            Point2 += delta;
        }
    }
}
