/*
 * Gives a node a circular collider, centered on the node's world position, whose radius is
 * multiplied by the world scale; Draw renders nothing.
 */
using Bismuth.Framework;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Physics.Colliders
{
    public class CircleCollider : Node, ICollider
    {
        public float Radius { get; set; }

        public BoundingCircle ToBoundingCircle()
        {
            return new BoundingCircle(Transform.WorldPosition, Radius*Transform.WorldScale);
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
        }
    }
}
