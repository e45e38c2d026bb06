using System.Collections.Generic;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics.VerletIntegration
{
    /// <summary>
    /// Relaxes its constraints. The points are moved by their owners (e.g. physics bodies) before
    /// Update; the owners read the correction back as Position - PreviousPosition.
    /// </summary>
    public class VerletSimulator
    {
        private readonly List<IConstraint> _constraints = new List<IConstraint>();

        public VerletSimulator(int iterations)
        {
            Iterations = iterations;
        }

        public int Iterations { get; set; }

        public List<IConstraint> Constraints
        {
            get { return _constraints; }
        }

        /// <summary>
        /// Runs Iterations passes over the enabled constraints, in list order.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (Iterations <= 0)
            {
                return;
            }
            float inverseIterations = 1f / Iterations;
            for (int iteration = 0; iteration < Iterations; iteration++)
            {
                for (int i = 0; i < _constraints.Count; i++)
                {
                    if (_constraints[i].IsEnabled)
                    {
                        _constraints[i].Resolve(inverseIterations);
                    }
                }
            }
        }
    }
}
