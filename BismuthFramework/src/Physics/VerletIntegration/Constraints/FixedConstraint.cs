/*
 * Holds a verlet at a settable Position by overwriting its position on every relaxation pass.
 */
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics.VerletIntegration.Constraints
{
    /// <summary>
    /// Pins a verlet to Position.
    /// </summary>
    public class FixedConstraint : IConstraint
    {
        private readonly Verlet _verlet;

        public FixedConstraint(Verlet verlet, Vector2 position)
        {
            _verlet = verlet;
            Position = position;
            IsEnabled = true;
        }

        public Vector2 Position { get; set; }

        public bool IsEnabled { get; set; }

        public void Resolve(float inverseIterations)
        {
            // Ignores mass and inverseIterations; a constraint later in the list can still move
            // the point within the same pass.
            _verlet.Position = Position;
        }
    }
}
