/*
 * Simulates a kickable ball actor: it spins with its horizontal speed, is launched by a running
 * caveman that reaches it from behind, plays a sound and grass particles on landing or bouncing,
 * and remembers which player last damaged it. Physics tuning is fixed in the constructor, and
 * LoadContent must run before Update and the ground callbacks because they use the child nodes it
 * looks up.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Physics;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class RockBall : NetworkActor
    {
        float _angularVelocity;

        INode _ball;
        readonly Timer _hitByTimer = new Timer(4000);

        public byte LastHitByPlayerId { get; private set; }

        ParticleEmitter _waterSplashEmitter;
        ParticleEmitter _grassEmitter;

        public RockBall()
        {
            Body.Elasticity = 1f;
            Body.Mass = 0.5f;
            Bounciness = 0.8f;
            GroundImpact = 0.02f;

            AirEnvironment = new EnvironmentInfo()
            {
                Damping = 0.99f,
                MaxVelocity = 900,
            };

            GroundEnvironment = new EnvironmentInfo()
            {
                Damping = 0.98f,
                MaxVelocity = 900,
            };

            WaterEnvironment = new EnvironmentInfo()
            {
                Damping = 0.9f,
                MaxVelocity = 500,
            };

            ShadowOffset = new Vector2(0, -2);
            ShadowScale = 0.4f;

            ZoomBox = new Bismuth.Framework.BoundingBox2(-300, -100, 300, 100);
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            _waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
            _grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");
            _ball = NodeTree.Find(this, "Ball");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Spin follows horizontal speed, with delta in milliseconds scaled to seconds: at X
            // velocity 100 the rate is 4 radians per second, so a 16 ms frame adds 0.064 radians;
            // moving left spins the other way.
            _angularVelocity = Body.Velocity.X * 0.04f;
            _ball.Transform.Rotation += _angularVelocity * delta * 0.001f;
        }

        public override void Collision(CollisionInfo a, CollisionInfo b)
        {
            // Allows caveman to kick ball without running into it.
            var caveman = b.Actor as Caveman;
            if (caveman != null)
            {
                if (caveman.IsOnGround && caveman.IsRunning)
                {
                    // Kicks only when the caveman runs toward the ball from behind it: running
                    // left while to the right of the ball, or running right while to its left. A
                    // standing, airborne or retreating caveman falls through and nothing happens.
                    if ((caveman.RunDirection == RunDirection.Left && caveman.Transform.WorldPosition.X > Transform.WorldPosition.X) ||
                        (caveman.RunDirection == RunDirection.Right && caveman.Transform.WorldPosition.X < Transform.WorldPosition.X))
                    {
                        var kickForce = new Vector2(400, -600);

                        if (caveman.RunDirection == RunDirection.Left)
                            kickForce.X = -kickForce.X;

                        // The kick is mirrored for a left run, then rotated by the caveman's world
                        // rotation so it follows a slope; the result, added to the caveman's own
                        // velocity, replaces the ball's velocity rather than adding to it.
                        var kickForceRotated = Polar2.CreateFromVector(kickForce);
                        kickForceRotated.Theta += caveman.Transform.WorldRotation;
                        Body.Velocity = caveman.Body.Velocity + kickForceRotated.ToVector2();
                        // Cleared so the ball counts as airborne right after the kick.
                        IsOnGround = false;

                        MainGame.Instance.SoundManager.PlayCue("ball_hit");
                    }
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

        /// <summary>
        /// Only a Caveman attacker updates LastHitByPlayerId; damage from any other actor plays the
        /// sound but keeps the previous id.
        /// </summary>
        public override void TakeDamage(Bismuth.Framework.GameObjects.Actor by, float amount)
        {
            MainGame.Instance.SoundManager.PlayCue("ball_hit");

            var caveman = by as Caveman;
            if (caveman != null)
                LastHitByPlayerId = caveman.OwnerId;
        }
    }
}
