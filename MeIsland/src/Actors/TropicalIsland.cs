/*
 * Floats a verlet island on water below Y 600 and plays a looping content animation bound to it.
 * Buoyancy is applied to each node before the base physics step.
 */
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using MeIsland.Physics.VerletIntegration;

namespace MeIsland.Actors
{
    public class TropicalIsland : VerletBasedActor
    {
        private Animation _animation;

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            _animation = contentManager.Load<Animation>("Animations/TropicalIsland", true);
            _animation.Bind(this);
            // Bound to this actor, so the animation drives this node's properties.
            _animation.Play();
        }

        public override void UpdatePhysics(GameTime gameTime)
        {
            for (int i = 0; i < Verlets.Count; i++)
            {
                UpdateWaterPhysics(Verlets[i]);
            }

            base.UpdatePhysics(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // Only advances the animation; base Update is not called here.
            _animation.Update(gameTime);
        }

        public void UpdateWaterPhysics(IVerletNode verlet)
        {
            if (verlet.Body.Position.Y > 600f)
            {
                verlet.Body.Velocity *= 0.98f;

                // At Y 620, the velocity is damped 2% and VelocityY drops by 6.
                var force = (verlet.Body.Position.Y - 600f) * 0.3f;

                verlet.Body.VelocityY -= force;
            }
        }
    }
}
