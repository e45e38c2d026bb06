/*
 * Creates one box constraint for every verlet node found under this node. Each constraint uses
 * Bounds shifted by this node's world position at the time of generation. The nodes are gathered
 * into a new list on each call.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;

namespace MeIsland.Physics.VerletIntegration
{
    public class BoxConstraintGroup : Node, IConstraintGenerator
    {
        public BoundingBox2 Bounds { get; set; }

        public void Generate(List<IConstraint> result)
        {
            var nodes = new List<IVerletNode>();
            NodeTree.FindAll(this, nodes);

            for (int i = 0; i < nodes.Count; i++)
            {
                result.Add(new BoxConstraint(nodes[i].Verlet, Transform.WorldPosition + Bounds));
            }
        }
    }
}
