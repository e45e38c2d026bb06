using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics.VerletIntegration
{
    /// <summary>
    /// A point of a verlet system; constraints move it in proportion to its inverse mass, so a
    /// Mass of zero or less is never moved by a DistanceConstraint.
    /// </summary>
    public class Verlet
    {
        public Verlet()
        {
            Mass = 1f;
        }

        public Vector2 Position { get; set; }

        public Vector2 PreviousPosition { get; set; }

        public float Mass { get; set; }

        internal float InverseMass
        {
            get { return Mass > 0f ? 1f / Mass : 0f; }
        }
    }
}
