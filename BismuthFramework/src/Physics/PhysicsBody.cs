/*
 * Position, PositionX/Y and Rotation read and write the given Transform, while velocity, mass,
 * damping, force and the flags are kept here; the PhysicsSimulator reads these values and its
 * position writes go straight through to the transform.
 */
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Physics
{
    /// <summary>
    /// Body whose Position and Rotation are the owning node's Transform.Position/Rotation, so the
    /// node follows every step and every correction at once.
    /// </summary>
    public class PhysicsBody : IPhysicsBody
    {
        private readonly Transform _transform;

        public PhysicsBody(Transform transform)
        {
            _transform = transform;
            // Starting PreviousPosition and PreviousRotation from the transform makes Position -
            // PreviousPosition zero before the first step.
            PreviousPosition = transform.Position;
            PreviousRotation = transform.Rotation;
            // Mass 1 gives InverseMass 1, so ForceX acts unscaled; Damping of one keeps velocity,
            // since 1 raised to any step count is 1.
            Mass = 1f;
            Damping = Vector2.One;
        }

        public Vector2 Position
        {
            get { return _transform.Position; }
            set { _transform.Position = value; }
        }

        public float PositionX
        {
            get { return _transform.Position.X; }
            // Writes a whole new vector, keeping the transform's other axis as it is.
            set { _transform.Position = new Vector2(value, _transform.Position.Y); }
        }

        public float PositionY
        {
            get { return _transform.Position.Y; }
            set { _transform.Position = new Vector2(_transform.Position.X, value); }
        }

        public Vector2 PreviousPosition { get; set; }

        public Vector2 Velocity { get; set; }

        public float VelocityX
        {
            get { return Velocity.X; }
            // Velocity is an auto-property returning a copy, so one component is changed by
            // assigning a rebuilt vector.
            set { Velocity = new Vector2(value, Velocity.Y); }
        }

        public float VelocityY
        {
            get { return Velocity.Y; }
            set { Velocity = new Vector2(Velocity.X, value); }
        }

        public float Rotation
        {
            get { return _transform.Rotation; }
            set { _transform.Rotation = value; }
        }

        public float PreviousRotation { get; set; }

        public float Mass { get; set; }

        public float InverseMass
        {
            // Example: Mass 2 gives 0.5; Mass 0 or less gives 0, so ForceX then adds no
            // acceleration while gravity still does.
            get { return Mass > 0f ? 1f / Mass : 0f; }
        }

        public float Elasticity { get; set; }

        public Vector2 Damping { get; set; }

        public float ForceX { get; set; }

        public bool IsFixed { get; set; }

        public bool IgnoreGravity { get; set; }
    }
}
