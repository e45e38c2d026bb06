using System;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Random values from one shared generator.
    /// </summary>
    public static class RandomHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// A random bool.
        /// </summary>
        public static bool Next()
        {
            return _random.Next(2) == 0;
        }

        /// <summary>
        /// An int from min (inclusive) to max (exclusive), as Random.Next.
        /// </summary>
        public static int Next(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>
        /// A float between min and max.
        /// </summary>
        public static float Next(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// A vector with each component between the components of min and max.
        /// </summary>
        public static Vector2 Next(Vector2 min, Vector2 max)
        {
            return new Vector2(Next(min.X, max.X), Next(min.Y, max.Y));
        }
    }
}
