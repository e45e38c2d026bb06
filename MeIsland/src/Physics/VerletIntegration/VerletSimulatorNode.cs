/*
 * Runs a combined body and verlet simulation over the nodes beneath it in the scene graph.
 * Initialize gathers the verlet nodes, including generated ones, registers their bodies and builds
 * constraints from generators and node settings. UpdatePhysics steps the physics simulator, calls
 * each node's ApplyBody, steps the verlet solver, then calls ApplyVerlet. Draw renders the
 * constraints and bodies as debug primitives.
 */
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Physics;
using Bismuth.Framework.Physics.VerletIntegration;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.VerletIntegration
{
    public class VerletSimulatorNode : Node, IPrimitive
    {
        public int Iterations
        {
            get { return _verletSimulator.Iterations; }
            set { _verletSimulator.Iterations = value; }
        }

        public Vector2 Gravity
        {
            get { return _physicsSimulator.Gravity; }
            set { _physicsSimulator.Gravity = value; }
        }

        public List<IVerletNode> Verlets
        {
            get { return _verlets; }
        }

        private readonly PhysicsSimulator _physicsSimulator = new PhysicsSimulator(new Vector2(0, 1));
        private readonly VerletSimulator _verletSimulator = new VerletSimulator(100);
        private readonly List<IVerletNode> _verlets = new List<IVerletNode>();

        public PhysicsSimulator PhysicsSimulator
        {
            get { return _physicsSimulator; }
        }

        public VerletSimulator VerletSimulator
        {
            get { return _verletSimulator; }
        }

        /// <summary>
        /// Generators append to the list FindAll filled, so generated verlets are registered too.
        /// ApplyWorld runs on every node before any constraint is built, so the fixed and distance
        /// constraints capture positions as they stand after it.
        /// </summary>
        public void Initialize()
        {
            NodeTree.FindAll(this, _verlets);

            var generators = new List<IVerletNodeGenerator>();
            NodeTree.FindAll(this, generators);
            generators.ForEach(i => i.Generate(_verlets));

            for (int i = 0; i < _verlets.Count; i++)
            {
                _verlets[i].ApplyWorld();
                _physicsSimulator.Bodies.Add(_verlets[i].Body);
            }

            var constraintGenerators = new List<IConstraintGenerator>();
            NodeTree.FindAll(this, constraintGenerators);
            constraintGenerators.ForEach(i => i.Generate(_verletSimulator.Constraints));

            for (int i = 0; i < _verlets.Count; i++)
            {
                var verlet = _verlets[i];
                // A fixed node is pinned to the position it has during initialization.
                if (verlet.IsFixed)
                    _verletSimulator.Constraints.Add(new FixedConstraint(verlet.Verlet, verlet.Verlet.Position));

                // FixedDistanceTo names another verlet; the first one with that Name is held at
                // the current separation, so points at (0,0) and (3,4) stay 5 apart. A name with
                // no match adds no constraint.
                if (verlet is VerletNode &&
                        !string.IsNullOrEmpty(((VerletNode)verlet).FixedDistanceTo))
                {
                    var other = _verlets.FirstOrDefault(v => v.Name == ((VerletNode)verlet).FixedDistanceTo);
                    if (other != null)
                        _verletSimulator.Constraints.Add(new DistanceConstraint(verlet.Verlet, other.Verlet, Vector2.Distance(verlet.Verlet.Position, other.Verlet.Position)));
                }
            }
        }

        public void UpdatePhysics(GameTime gameTime)
        {
            var elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The inverse elapsed time is the reciprocal of the frame time in milliseconds, so 16 ms gives 0.0625.
            // A zero-length frame gives 0 instead of dividing by zero.
            var inverseElapsedTime = elapsedTime > 0f ? 1 / elapsedTime : 0;

            // The order is the physics step, ApplyBody on each node, the verlet solve, then
            // ApplyVerlet with the inverse frame time.
            _physicsSimulator.Update(gameTime);

            for (int i = 0; i < _verlets.Count; i++)
                _verlets[i].ApplyBody();

            _verletSimulator.Update(gameTime);

            for (int i = 0; i < _verlets.Count; i++)
                _verlets[i].ApplyVerlet(inverseElapsedTime);
        }

        /// <summary>
        /// Debug view: one brush is reused and recoloured, giving grey boxes, turquoise distance
        /// links and pink circles of radius 6 for bodies. They are drawn in that order, so the
        /// bodies end up on top.
        /// </summary>
        public void Draw(PrimitiveBatch primitiveBatch)
        {
            var pb = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Outside,
                BorderThickness = 4f,
                BorderColor = Color.Gray,
                FillColor = Color.Transparent
            };

            for (int i = 0; i < _verletSimulator.Constraints.Count; i++)
            {
                var bc = _verletSimulator.Constraints[i] as BoxConstraint;
                if (bc != null)
                    primitiveBatch.DrawRectangle(bc.Bounds, Vector2.Zero, pb);
            }

            pb.BorderColor = Color.Turquoise;
            for (int i = 0; i < _verletSimulator.Constraints.Count; i++)
            {
                var dc = _verletSimulator.Constraints[i] as DistanceConstraint;
                if (dc != null)
                    primitiveBatch.DrawLine(dc.A.Position, dc.B.Position, pb);
            }

            pb.BorderColor = Color.HotPink;
            for (int i = 0; i < _verlets.Count; i++)
                primitiveBatch.DrawCircle(_verlets[i].Body.Position, 6f, pb);
        }
    }
}
