using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Small 2D vector helpers.
    /// </summary>
    public static class MathUtil
    {
        /// <summary>
        /// The vector turned by +90 degrees: (x, y) becomes (-y, x). With Y down, (1, 0) gives (0, 1).
        /// </summary>
        public static Vector2 Skew(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        /// <summary>
        /// Projection of v onto direction (any length); zero for a zero direction.
        /// </summary>
        public static Vector2 Projection(Vector2 v, Vector2 direction)
        {
            float lengthSquared = direction.LengthSquared();
            if (lengthSquared == 0f)
                return Vector2.Zero;
            return direction * (Vector2.Dot(v, direction) / lengthSquared);
        }

        /// <summary>
        /// 2D cross product a.X * b.Y - a.Y * b.X.
        /// </summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }
}
