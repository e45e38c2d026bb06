namespace MeIsland.Physics.VerletIntegration
{
    using System.Collections.Generic;
    using Bismuth.Framework.Physics.VerletIntegration.Constraints;
    using Bismuth.Framework.SceneGraph;

    /// <summary>
    /// Represents a node which is capable of converting itself into verlet constraints and dissapearing from the scene at runtime
    /// This class is useful for converting level geometry into constraints at runtime
    /// </summary>
    public interface IConstraintGenerator : INode
    {
        /// <summary>
        /// Generates verlet constraints and places them into a given list
        /// </summary>
        /// <param name="result">The list to place the results into</param>
        void Generate(List<IConstraint> result);
    }
}
