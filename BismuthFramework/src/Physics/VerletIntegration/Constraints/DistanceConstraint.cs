/*
 * Pulls two verlet points together or pushes them apart along the line joining them until their
 * distance is back in range. VerletSimulator calls Resolve on every pass, so chained constraints
 * settle over several passes.
 */
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics.VerletIntegration.Constraints
{
    /// <summary>
    /// Keeps the distance between A and B within [minDistance, maxDistance], moving each end by
    /// its share of the inverse masses.
    /// </summary>
    public class DistanceConstraint : IConstraint
    {
        private readonly float _minDistance;
        private readonly float _maxDistance;

        /// <summary>
        /// Equal minimum and maximum hold the points at one fixed length.
        /// </summary>
        public DistanceConstraint(Verlet a, Verlet b, float distance)
            : this(a, b, distance, distance)
        {
        }

        public DistanceConstraint(Verlet a, Verlet b, float minDistance, float maxDistance)
        {
            A = a;
            B = b;
            _minDistance = minDistance;
            _maxDistance = maxDistance;
            IsEnabled = true;
        }

        public Verlet A { get; private set; }

        public Verlet B { get; private set; }

        public bool IsEnabled { get; set; }

        public void Resolve(float inverseIterations)
        {
            Vector2 delta = B.Position - A.Position;
            float distance = delta.Length();
            // Inside the range the target equals the distance, so nothing moves.
            float target = MathHelper.Clamp(distance, _minDistance, _maxDistance);
            float totalInverseMass = A.InverseMass + B.InverseMass;
            // Coincident points give no direction to push along.
            if (distance == target || distance < 1e-6f || totalInverseMass == 0f)
            {
                return;
            }
            // Example: A at (0,0), B at (4,0), max 2, both inverse masses 1: correction = (4,0) *
            // (2 / 8) = (1,0), so A moves to (1,0) and B to (3,0), giving distance 2.
            Vector2 correction = delta * ((distance - target) / (distance * totalInverseMass));
            A.Position += correction * A.InverseMass;
            B.Position -= correction * B.InverseMass;
        }
    }
}
