/*
 * Simulates a ruby pickup that tumbles with its horizontal speed and is removed through
 * NetworkGame.Destroy when a caveman touches it while it rests on the ground. The constructor sets
 * bounce and per-environment damping, and LoadContent finds the child node that Update rotates, so
 * it must run first.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using MeIsland.Physics;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class Ruby : NetworkActor
    {
        float _angularVelocity;

        INode _ruby;

        ParticleEmitter _waterSplashEmitter;
        ParticleEmitter _grassEmitter;

        public Ruby()
        {
            Body.Elasticity = 1f;
            Bounciness = 0.35f;
            GroundImpact = 0.2f;

            AirEnvironment = new EnvironmentInfo()
            {
                Damping = 0.99f,
                MaxVelocity = 900,
            };

            GroundEnvironment = new EnvironmentInfo()
            {
                Damping = 0.95f,
                MaxVelocity = 900,
            };

            WaterEnvironment = new EnvironmentInfo()
            {
                Damping = 0.9f,
                MaxVelocity = 500,
            };

            ShadowOffset = new Vector2(0, -2);
            ShadowScale = 0.2f;
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            _waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
            _grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");
            _ruby = NodeTree.Find(this, "Ruby");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Spins at twice the rock ball's rate per unit of horizontal speed: X velocity 100
            // gives 8 radians per second, 0.128 radians over a 16 ms frame.
            _angularVelocity = Body.Velocity.X * 0.08f;
            _ruby.Transform.Rotation += _angularVelocity * delta * 0.001f;
        }

        public override void Collision(CollisionInfo a, CollisionInfo b)
        {
            // A ruby still in the air ignores cavemen, so it can only be collected once it is on
            // the ground.
            if (IsOnGround && (b.Actor is Caveman))
            {
                NetworkGame.Destroy(this);
            }
        }
    }
}
