/*
 * Floats each node of a verlet island on lava lying below Y 600, damping it and pushing it back up
 * harder the deeper it sinks, before the base physics step runs.
 */
using MeIsland.Physics.VerletIntegration;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class LavaIsland : VerletBasedActor
    {
        public override void UpdatePhysics(GameTime gameTime)
        {
            for (int i = 0; i < Verlets.Count; i++)
            {
                UpdateLavaPhysics(Verlets[i]);
            }

            base.UpdatePhysics(gameTime);
        }
        
        public void UpdateLavaPhysics(IVerletNode verlet)
        {
            if (verlet.Body.Position.Y > 600f)
            {
                verlet.Body.Velocity *= 0.98f;

                // At Y 620 the force is 6, taken off VelocityY after the 2% damping.
                var force = (verlet.Body.Position.Y - 600f) * 0.3f;

                verlet.Body.VelocityY -= force;
            }
        }
    }
}
