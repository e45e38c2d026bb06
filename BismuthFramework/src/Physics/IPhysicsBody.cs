using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics
{
    /// <summary>
    /// A point body stepped by a PhysicsSimulator. Velocity is in units per second; gravity and
    /// ForceX are accelerations in units per second gained per millisecond.
    /// </summary>
    public interface IPhysicsBody
    {
        Vector2 Position { get; set; }
        float PositionX { get; set; }
        float PositionY { get; set; }

        /// <summary>
        /// Position at the start of the last simulator step.
        /// </summary>
        Vector2 PreviousPosition { get; set; }

        Vector2 Velocity { get; set; }
        float VelocityX { get; set; }
        float VelocityY { get; set; }
        float Rotation { get; set; }
        float PreviousRotation { get; set; }
        float Mass { get; set; }

        /// <summary>
        /// 1 / Mass, or 0 for a mass of zero or less.
        /// </summary>
        float InverseMass { get; }

        float Elasticity { get; set; }

        /// <summary>
        /// Per-axis velocity factor applied once per 1/60 s step (scaled for other frame lengths).
        /// </summary>
        Vector2 Damping { get; set; }

        /// <summary>
        /// Horizontal force; the acceleration it gives is ForceX * InverseMass.
        /// </summary>
        float ForceX { get; set; }

        /// <summary>
        /// A fixed body is not moved by the simulator.
        /// </summary>
        bool IsFixed { get; set; }

        bool IgnoreGravity { get; set; }
    }
}
