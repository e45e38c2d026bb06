/*
 * Links every pair of verlet nodes found under this node with a distance constraint. Each
 * constraint holds the pair at the distance measured when Generate runs. n nodes give n(n-1)/2
 * constraints, so 4 nodes give 6.
 */
using System.Collections.Generic;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.VerletIntegration
{
    public class FixedDistanceGroup : Node, IConstraintGenerator
    {
        public void Generate(List<IConstraint> result)
        {
            var nodes = new List<IVerletNode>();
            NodeTree.FindAll(this, nodes);

            for (int i = 0; i < nodes.Count; i++)
            {
                for (int j = i + 1; j < nodes.Count; j++)
                {
                    IVerletNode a = nodes[i];
                    IVerletNode b = nodes[j];
                    result.Add(new DistanceConstraint(a.Verlet, b.Verlet, Vector2.Distance(a.Verlet.Position, b.Verlet.Position)));
                }
            }
        }
    }
}
