/*
 * Wraps one shared Random to pick values in ranges. The float and double versions scale
 * NextDouble's [0, 1) result into [min, max).
 */
using System;
using Microsoft.Xna.Framework;

namespace MeIsland.Helpers
{
    public static class RandomHelper
    {
        private static Random _random = new Random();

        public static int GetInt(int min, int max)
        {
            // Max is exclusive, so GetInt(2, 5) returns 2, 3 or 4. Random.Next throws when max is
            // below min.
            return _random.Next(max - min) + min;
        }

        public static float GetFloat(float min, float max)
        {
            return (float)_random.NextDouble() * (max - min) + min;
        }

        public static double GetDouble(double min, double max)
        {
            return _random.NextDouble() * (max - min) + min;
        }

        public static Vector2 GetVector2(Vector2 min, Vector2 max)
        {
            return new Vector2(GetFloat(min.X, max.X), GetFloat(min.Y, max.Y));
        }
    }
}
