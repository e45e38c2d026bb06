using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// One live particle, in world space; pooled by its ParticleSystem.
    /// </summary>
    public class Particle
    {
        public Vector2 Position { get; set; }

        public Vector2 Velocity { get; set; }

        public Vector2 Acceleration { get; set; }

        public float Scale { get; set; }

        public Color Color { get; set; }

        public Texture2D Texture { get; set; }

        /// <summary>
        /// Seconds since it was emitted; it expires when Age reaches LifeTime.
        /// </summary>
        public float Age { get; set; }

        public float LifeTime { get; set; }
    }
}
