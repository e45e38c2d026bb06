using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// A box of vectors from Min to Max that gives a random vector inside it on each GetValue.
    /// </summary>
    public class RandomVector2
    {
        public Vector2 Min { get; set; }
        public Vector2 Max { get; set; }

        public Vector2 GetValue()
        {
            return RandomHelper.Next(Min, Max);
        }
    }
}
