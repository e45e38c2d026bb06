/*
 * Runs a networked rock whose size, and with it its mass, is picked at random and sent to peers in
 * the spawn message. Each update turns a child sprite node in step with horizontal speed. A
 * falling hit can stun a Caveman, and landings or bounces play a sound and emit grass particles.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Net;
using MeIsland.Physics;

namespace MeIsland.Actors
{
    public class Boulder : NetworkActor
    {
        private float _angularVelocity;
        private INode _boulder;

        private ParticleEmitter _waterSplashEmitter;
        private ParticleEmitter _grassEmitter;

        public Boulder()
        {
            Body.Elasticity = 1f;

            // Tuning for a partial bounce, with more damping and a lower top speed in water than
            // on ground or in air.
            Bounciness = 0.35f;
            GroundImpact = 0.2f;
            AirEnvironment = new EnvironmentInfo() { Damping = 0.99f, MaxVelocity = 900f };
            GroundEnvironment = new EnvironmentInfo() { Damping = 0.95f, MaxVelocity = 900f };
            WaterEnvironment = new EnvironmentInfo() { Damping = 0.9f, MaxVelocity = 500f };

            ShadowOffset = new Vector2(0f, -2f);
            ShadowScale = 0.8f;
        }

        public override void WriteSpawn(OutgoingMessage om)
        {
            base.WriteSpawn(om);

            // Scale is written after the base spawn data, so ReadSpawn must read it back at the
            // same point.
            om.Write(Transform.Scale);
        }

        public override void ReadSpawn(IncomingMessage im)
        {
            base.ReadSpawn(im);

            Transform.Scale = im.ReadSingle();

            // Mass is recomputed from the received scale so that both sides simulate the same
            // weight.
            SetMass();
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            _waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
            _grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");
            _boulder = NodeTree.Find(this, "Boulder");

            // A scale from 0.35 to 1.1 gives a mass from 0.7 to 2.2 through SetMass.
            Transform.Scale = RandomHelper.Next(0.35f, 1.1f);

            SetMass();
        }

        private void SetMass()
        {
            Body.Mass = Transform.Scale * 2f;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Spin follows horizontal speed. At 100 units/s the rate is 3, and a 16 ms frame adds
            // 0.048 to the rotation because dt is in milliseconds.
            _angularVelocity = Body.Velocity.X * 0.03f;
            
            // Only the child Boulder node turns; the actor's own transform and body stay
            // unrotated.
            _boulder.Transform.Rotation += _angularVelocity * dt * 0.001f;
        }

        public override void Collision(CollisionInfo a, CollisionInfo b)
        {
            // Stuns only when this boulder is airborne, the contact locations are 1 and 0, and its
            // Y velocity just before the hit was positive.
            if (!IsOnGround && a.Location == 1f && b.Location == 0f && a.PreviousVelocity.Y > 0f)
            {
                var caveman = b.Actor as Caveman;

                if (caveman != null)
                {
                    caveman.DoStun();
                }
            }
        }

        public override void CollisionGround()
        {
            MainGame.Instance.SoundManager.PlayCue("land");

            _grassEmitter.Emit();
        }

        public override void Bounce(Vector2 force)
        {
            MainGame.Instance.SoundManager.PlayCue("land");

            _grassEmitter.Emit();
        }

        public override void TakeDamage(Bismuth.Framework.GameObjects.Actor by, float amount)
        {
            MainGame.Instance.SoundManager.PlayCue("club_hit_rock");
        }
    }
}
