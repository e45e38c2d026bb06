/*
 * Adds network replication to a verlet node. Spawn messages carry position and then velocity and
 * snap the node into place. Regular updates carry the same pair but ease the local position toward
 * the received one. Writer and reader must keep the same order.
 */
using Bismuth.Framework.Net;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics.VerletIntegration
{
    public class NetworkVerletNode : VerletNode
    {
        public void SetPosition(Vector2 value)
        {
            // Setting the position and previous position together on the verlet, the body and the
            // transform means the jump implies no verlet velocity.
            Verlet.PreviousPosition = Verlet.Position = value;
            Body.PreviousPosition = Body.Position = value;
            Transform.Position = value;
        }

        public void WriteSpawn(OutgoingMessage om)
        {
            om.Write(Body.Position);
            om.Write(Body.Velocity);
        }

        public void ReadSpawn(IncomingMessage im)
        {
            SetPosition(im.ReadVector2());
            Body.Velocity = im.ReadVector2();
        }

        public void Write(OutgoingMessage om)
        {
            om.Write(Body.Position);
            om.Write(Body.Velocity);
        }

        public void Read(IncomingMessage im)
        {
            Vector2 position = im.ReadVector2();
            Vector2 velocity = im.ReadVector2();

            SetPosition(Smooth(Body.Position, position));
            Body.Velocity = velocity;
        }

        private Vector2 Smooth(Vector2 v1, Vector2 v2)
        {
            // A gap of more than 100 units snaps straight to the target. Otherwise the node moves
            // 10% of the way, so a 50-unit error shrinks to 45.
            if (Vector2.DistanceSquared(v1, v2) > 100*100) return v2;
            return v1 + (v2 - v1)*0.1f;
        }
    }
}
