/*
 * Builds a rope between two named verlet nodes. The node pass creates evenly spaced interior
 * nodes. The constraint pass chains neighboring nodes with distance constraints, and Draw marks
 * each node. The node pass must run first, because it fills the Verlets list that the constraint
 * pass and RopeSprite read. The end nodes are looked up by name under the enclosing
 * VerletSimulatorNode. They go into Verlets but not into result, because they already exist in the
 * tree.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Physics.VerletIntegration;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.VerletIntegration
{
    public class RopeGenerator : Node, IVerletNodeGenerator, IConstraintGenerator, IPrimitive
    {
        private readonly List<IVerletNode> _verlets = new List<IVerletNode>();

        public string MinVerletName { get; set; }
        public string MaxVerletName { get; set; }
        public int VerletCount { get; set; }

        public IVerletNode MinVerlet { get; set; }
        public IVerletNode MaxVerlet { get; set; }
        public List<IVerletNode> Verlets { get { return _verlets; } }

        public void Generate(List<IVerletNode> result)
        {
            VerletSimulatorNode simulator = NodeTree.FindParent<VerletSimulatorNode>(this);

            MinVerlet = NodeTree.Find<IVerletNode>(simulator, MinVerletName);
            MaxVerlet = NodeTree.Find<IVerletNode>(simulator, MaxVerletName);
            Vector2 start = MinVerlet.Transform.WorldPosition;
            Vector2 end = MaxVerlet.Transform.WorldPosition;
            // VerletCount interior nodes split the span into VerletCount + 1 equal steps. Example:
            // 3 nodes between (0,0) and (100,0) use a step of 0.25 and sit at x 25, 50 and 75.
            float step = 1f/(VerletCount + 1f);
            _verlets.Add(MinVerlet);

            for (int i = 0; i < VerletCount; i++)
            {
                var node = new VerletNode();
                float amount = (i + 1)*step;
                node.Transform.Position = start*(1f - amount) + end*amount;
                _verlets.Add(node);
                result.Add(node);
            }

            _verlets.Add(MaxVerlet);
        }

        public void Generate(List<IConstraint> result)
        {
            Verlet verlet = _verlets[0].Verlet;

            for (int i = 1; i < _verlets.Count; i++)
            {
                Verlet verlet2 = _verlets[i].Verlet;
                // Each link uses the four-argument form with 0 and the neighbors' spacing,
                // measured from the verlet positions at the moment this runs.
                result.Add(new DistanceConstraint(verlet, verlet2, 0f, Vector2.Distance(verlet.Position, verlet2.Position)));
                verlet = verlet2;
            }
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            var brush = new PrimitiveBrush
                            {
                                BorderAlignment = BorderAlignment.Inside,
                                BorderThickness = 0f,
                                BorderColor = Color.Transparent,
                                FillColor = Color.Orange
                            };
            // Every rope node, ends included, is drawn as a radius-4 dot.
            foreach (IVerletNode verletNode in _verlets)
            {
                primitiveBatch.DrawCircle(verletNode.Verlet.Position, 4f, brush);
            }
        }
    }
}
