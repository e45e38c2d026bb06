using System;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// A vector in polar form: length R and angle Theta (radians, from +X towards +Y).
    /// </summary>
    public struct Polar2
    {
        public float R;
        public float Theta;

        public Polar2(float r, float theta)
        {
            R = r;
            Theta = theta;
        }

        public static Polar2 CreateFromVector(Vector2 vector)
        {
            return new Polar2(vector.Length(), (float)Math.Atan2(vector.Y, vector.X));
        }

        public Vector2 ToVector2()
        {
            return new Vector2(R * (float)Math.Cos(Theta), R * (float)Math.Sin(Theta));
        }
    }
}
