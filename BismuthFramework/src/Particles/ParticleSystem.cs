using System.Collections.Generic;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bismuth.Framework.Particles
{
    /// <summary>
    /// Moves, fades and draws live particles; expired ones go back to Pool.
    /// </summary>
    public class ParticleSystem
    {
        private readonly List<Particle> _particles = new List<Particle>();

        /// <summary>
        /// Where particles come from and return to; without one they are created and dropped.
        /// </summary>
        public Pool<Particle> Pool { get; set; }

        /// <summary>
        /// Number of live particles.
        /// </summary>
        public int Count
        {
            get { return _particles.Count; }
        }

        /// <summary>
        /// A new live particle with Age 0, to be filled by the caller.
        /// </summary>
        public Particle Add()
        {
            var particle = Pool != null ? Pool.Fetch() : new Particle();
            particle.Age = 0f;
            _particles.Add(particle);
            return particle;
        }

        public void Update(float elapsedSeconds)
        {
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var particle = _particles[i];
                particle.Age += elapsedSeconds;
                if (particle.Age >= particle.LifeTime)
                {
                    _particles.RemoveAt(i);
                    if (Pool != null)
                        Pool.Release(particle);
                    continue;
                }
                particle.Velocity += particle.Acceleration * elapsedSeconds;
                particle.Position += particle.Velocity * elapsedSeconds;
            }
        }

        /// <summary>
        /// Draws each particle centred on its position, fading out over its life.
        /// </summary>
        public void Draw(ISpriteBatch spriteBatch)
        {
            for (int i = 0; i < _particles.Count; i++)
            {
                var particle = _particles[i];
                if (particle.Texture == null)
                    continue;
                var origin = new Vector2(particle.Texture.Width, particle.Texture.Height) * 0.5f;
                var color = particle.Color * (1f - particle.Age / particle.LifeTime);
                spriteBatch.Draw(particle.Texture, particle.Position, null, color, 0f, origin, particle.Scale, SpriteEffects.None, 0f);
            }
        }
    }
}
