/*
 * Advances each non-fixed body once per Update: gravity (unless ignored) plus ForceX times
 * InverseMass is added to the velocity, damping is scaled to the frame length, and the new
 * velocity moves the position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics
{
    /// <summary>
    /// Steps its bodies by explicit Euler. Gravity is in units per second gained per millisecond
    /// (1.5 = 1500 units/s²), velocities in units per second.
    /// </summary>
    public class PhysicsSimulator
    {
        private const float StepMilliseconds = 1000f / 60f;
        private readonly List<IPhysicsBody> _bodies = new List<IPhysicsBody>();

        public PhysicsSimulator(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public Vector2 Gravity { get; set; }

        public List<IPhysicsBody> Bodies
        {
            get { return _bodies; }
        }

        public void Update(GameTime gameTime)
        {
            float milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Frame length in 1/60 s steps: 33.3 ms gives 2, so Damping 0.9 becomes 0.81; zero
            // elapsed time gives 0 steps and a factor of 1.
            float steps = milliseconds / StepMilliseconds;
            for (int i = 0; i < _bodies.Count; i++)
            {
                IPhysicsBody body = _bodies[i];
                // Recorded before the fixed check, so fixed bodies also get Position -
                // PreviousPosition zero.
                body.PreviousPosition = body.Position;
                body.PreviousRotation = body.Rotation;
                if (body.IsFixed)
                {
                    continue;
                }
                Vector2 acceleration = body.IgnoreGravity ? Vector2.Zero : Gravity;
                acceleration.X += body.ForceX * body.InverseMass;
                Vector2 damping = body.Damping;
                Vector2 velocity = (body.Velocity + acceleration * milliseconds)
                    * new Vector2((float)Math.Pow(damping.X, steps), (float)Math.Pow(damping.Y, steps));
                body.Velocity = velocity;
                // Uses the velocity just computed. Example: gravity (0, 1.5), 16.67 ms from rest
                // gives velocity Y 25 and a move of about 0.42.
                body.Position += velocity * (milliseconds * 0.001f);
            }
        }
    }
}
