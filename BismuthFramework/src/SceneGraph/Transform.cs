/*
 * Holds a node's local placement (position, rotation, uniform and per-axis scale, flips, opacity)
 * and works out world values on demand by walking up the owning node's Parent chain. Nothing is
 * cached, so every World* read recurses through all ancestors and always reflects their current
 * values. Each world value composes in its own way: matrices multiply local-then-parent, scale and
 * opacity multiply, flips combine by XOR, and rotation adds, with its sign reversed under a
 * mirrored parent. CopyTo moves only the local values.
 */
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.SceneGraph
{
    /// <summary>
    /// Local transform of a node; the World* values are composed through the parent chain at query time.
    /// </summary>
    public class Transform
    {
        /// <summary>
        /// The owning node. It may be null; the transform then acts as a root, because
        /// ParentTransform returns null.
        /// </summary>
        private readonly INode _node;

        public Transform(INode node)
        {
            _node = node;
            // All three scale factors and opacity start at 1, so a new transform is the identity
            // and fully opaque. Position, rotation and the flips keep their zero/false defaults.
            Scale = 1f;
            ScaleX = 1f;
            ScaleY = 1f;
            Opacity = 1f;
        }

        public Vector2 Position { get; set; }

        public float Rotation { get; set; }

        /// <summary>
        /// Uniform scale factor; ScaleX and ScaleY multiply with it.
        /// </summary>
        public float Scale { get; set; }

        public float ScaleX { get; set; }

        public float ScaleY { get; set; }

        public bool FlipX { get; set; }

        public bool FlipY { get; set; }

        public float Opacity { get; set; }

        private Transform ParentTransform
        {
            get
            {
                // A null owner or a node without a parent ends the chain, and that is what stops
                // every World* recursion.
                INode parent = _node == null ? null : _node.Parent;
                return parent == null ? null : parent.Transform;
            }
        }

        /// <summary>
        /// Scale (with flips as negative scale), then rotation, then translation.
        /// </summary>
        public Matrix LocalMatrix
        {
            get
            {
                // XNA multiplies row vectors, so the leftmost matrix applies first. Example: Scale
                // 2, ScaleX 1.5 and FlipX give an x factor of 2 * 1.5 * -1 = -3.
                return Matrix.CreateScale(Scale * ScaleX * (FlipX ? -1f : 1f), Scale * ScaleY * (FlipY ? -1f : 1f), 1f)
                    * Matrix.CreateRotationZ(Rotation)
                    * Matrix.CreateTranslation(Position.X, Position.Y, 0f);
            }
        }

        public Matrix WorldMatrix
        {
            get
            {
                Transform parent = ParentTransform;
                // Local first, then the parent's full world matrix, so the recursion is as deep as
                // the node's ancestor count.
                return parent == null ? LocalMatrix : LocalMatrix * parent.WorldMatrix;
            }
        }

        public Vector2 WorldPosition
        {
            get
            {
                Transform parent = ParentTransform;
                // Only the parent's matrix is applied, because this node's own Position is exactly
                // its translation.
                return parent == null ? Position : Vector2.Transform(Position, parent.WorldMatrix);
            }
        }

        /// <summary>
        /// A mirrored parent (one flip) turns the local rotation the other way.
        /// </summary>
        public float WorldRotation
        {
            get
            {
                Transform parent = ParentTransform;
                if (parent == null)
                    return Rotation;
                // Example: a parent with world FlipX only and world rotation 0.5, and a child
                // Rotation of 0.2, gives 0.3. When both flips are set they cancel, and the
                // rotation adds normally.
                return parent.WorldRotation + (parent.WorldFlipX != parent.WorldFlipY ? -Rotation : Rotation);
            }
        }

        public float WorldScale
        {
            get
            {
                Transform parent = ParentTransform;
                // Only the uniform Scale values are multiplied; ScaleX, ScaleY and the flips are
                // not part of this value.
                return parent == null ? Scale : Scale * parent.WorldScale;
            }
        }

        public bool WorldFlipX
        {
            get
            {
                Transform parent = ParentTransform;
                // XOR: a FlipX child under a parent whose world FlipX is also set ends up
                // unflipped.
                return parent == null ? FlipX : FlipX != parent.WorldFlipX;
            }
        }

        public bool WorldFlipY
        {
            get
            {
                Transform parent = ParentTransform;
                return parent == null ? FlipY : FlipY != parent.WorldFlipY;
            }
        }

        public float WorldOpacity
        {
            get
            {
                Transform parent = ParentTransform;
                // Example: a child at 0.5 opacity under a parent at 0.5 gives 0.25.
                return parent == null ? Opacity : Opacity * parent.WorldOpacity;
            }
        }

        /// <summary>
        /// Copies the local values to another transform.
        /// </summary>
        public void CopyTo(Transform target)
        {
            // _node is not copied, so the target still takes its world values from its own parent
            // chain.
            target.Position = Position;
            target.Rotation = Rotation;
            target.Scale = Scale;
            target.ScaleX = ScaleX;
            target.ScaleY = ScaleY;
            target.FlipX = FlipX;
            target.FlipY = FlipY;
            target.Opacity = Opacity;
        }
    }
}
