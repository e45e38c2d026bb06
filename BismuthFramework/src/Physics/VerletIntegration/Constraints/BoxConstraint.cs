/*
 * Clamps a verlet's position into Bounds, axis by axis, on every relaxation pass.
 */
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics.VerletIntegration.Constraints
{
    /// <summary>
    /// Keeps a verlet inside Bounds.
    /// </summary>
    public class BoxConstraint : IConstraint
    {
        private readonly Verlet _verlet;

        public BoxConstraint(Verlet verlet, BoundingBox2 bounds)
        {
            _verlet = verlet;
            Bounds = bounds;
            IsEnabled = true;
        }

        public BoundingBox2 Bounds { get; private set; }

        public bool IsEnabled { get; set; }

        public void Resolve(float inverseIterations)
        {
            // inverseIterations is not used: each pass moves the point fully inside, whatever its
            // mass.
            _verlet.Position = Vector2.Clamp(_verlet.Position, Bounds.Min, Bounds.Max);
        }
    }
}
