namespace MeIsland.Physics.VerletIntegration
{
    using System.Collections.Generic;
    using Bismuth.Framework.Physics;
    using Bismuth.Framework.Physics.VerletIntegration;
    using Bismuth.Framework.SceneGraph;
    using Bismuth.Framework.Sprites;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Represents a node which provides data for a Verlet node at runtime and is hidden
    /// </summary>
    public interface IVerletNode : INode
    {
        /// <summary>
        /// Gets or sets whether or not this verlet node is fixed in place
        /// </summary>
        bool IsFixed { get; set; }

        /// <summary>
        /// Gets the verlet node created at runtime based upon this node
        /// </summary>
        Verlet Verlet { get; }

        /// <summary>
        /// Gets the body for a verlet system which is created and moved along side the verlet node
        /// This is for other actors to know about this node as their system does
        /// </summary>
        IPhysicsBody Body { get; }

        /// <summary>
        /// Applies the verlet system to the node
        /// </summary>
        /// <param name="inverseElapsedTime"></param>
        void ApplyVerlet(float inverseElapsedTime);

        /// <summary>
        /// Sets the verlet node to the body of this node
        /// </summary>
        void ApplyBody();

        /// <summary>
        /// Moves this node into the world system
        /// </summary>
        void ApplyWorld();
    }

    /// <summary>
    /// Represents an object which generates verlet nodes
    /// This object will usually disappear at runtime
    /// </summary>
    public interface IVerletNodeGenerator : INode
    {
        /// <summary>
        /// Generates verlet nodes and places them into the 'result' list
        /// </summary>
        /// <param name="result">The list to place the nodes into</param>
        void Generate(List<IVerletNode> result);
    }
}
