/*
 * Pairs a verlet point with a physics body built on the node's transform and copies state between
 * them. ApplyWorld seeds both from the world position. ApplyBody copies the body's position into
 * the verlet, and ApplyVerlet takes the verlet result back into the body as a position plus added
 * velocity.
 */
using Bismuth.Framework.Physics;
using Bismuth.Framework.Physics.VerletIntegration;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Physics.VerletIntegration
{
    public class VerletNode : Node, IVerletNode
    {
        private readonly IPhysicsBody _body;
        private readonly Verlet _verlet = new Verlet();

        public VerletNode()
        {
            _body = new PhysicsBody(Transform);
        }

        public bool IsFixed { get; set; }

        public float Mass
        {
            get { return _verlet.Mass; }
            set { _verlet.Mass = value; }
        }

        public string FixedDistanceTo { get; set; }

        public Verlet Verlet
        {
            get { return _verlet; }
        }

        public IPhysicsBody Body
        {
            get { return _body; }
        }

        public void ApplyVerlet(float inverseElapsedTime)
        {
            _body.Position = _body.PreviousPosition = _verlet.Position;
            // The body's previous position equals its new position, so the verlet's displacement
            // reaches the body only as added velocity. Example: a 0.5 move with inverseElapsedTime
            // 0.06 adds 0.5 × 0.06 × 1000 = 30.
            _body.Velocity += (_verlet.Position - _verlet.PreviousPosition)*inverseElapsedTime*1000;
        }

        public void ApplyBody()
        {
            // Setting both verlet positions equal leaves the verlet with no implied velocity from
            // its last step.
            _verlet.Position = _verlet.PreviousPosition = _body.Position;
        }

        public void ApplyWorld()
        {
            _verlet.Position = _verlet.PreviousPosition = Transform.WorldPosition;
            _body.Position = _body.PreviousPosition = Transform.WorldPosition;
        }
    }
}
