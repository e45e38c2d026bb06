/*
 * Builds a vertical capsule collider centered on its node and converts its local height and radius
 * into a world-space capsule.
 */
using Bismuth.Framework;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.Colliders
{
    public class CapsuleCollider : Node, ICollider
    {
        public float Radius { get; set; }
        public float Height { get; set; }

        public BoundingCapsule2 ToBoundingCapsule()
        {
            // The end points sit half the height below and above the local origin and pass through
            // the world matrix. The radius is scaled by the world scale. Example: Height 40 gives
            // the local ends (0,-20) and (0,20).
            float halfHeight = Height*0.5f;
            Vector2 a = Vector2.Transform(new Vector2(0f, -halfHeight), Transform.WorldMatrix);
            Vector2 b = Vector2.Transform(new Vector2(0f, halfHeight), Transform.WorldMatrix);
            return new BoundingCapsule2(a, b, Radius*Transform.WorldScale);
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
        }

        public float CollisionLocation { get; set; }
    }
}
