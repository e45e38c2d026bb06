/*
 * A networked boulder whose size is chosen at random and whose mass follows that size. LoadContent
 * picks a scale from 0.35 to 1.1, and the spawn message carries that scale so ReadSpawn can apply
 * it and recompute the mass. Update spins the child "Boulder" node in proportion to horizontal
 * speed. Landing on a Caveman stuns it. Ground contacts and bounces both play "land" and emit
 * grass particles.
 */
namespace MeIsland.Actors
{
    using Bismuth.Framework;
    using Bismuth.Framework.Animations;
    using Bismuth.Framework.Content;
    using Bismuth.Framework.Net;
    using Bismuth.Framework.Particles;
    using Bismuth.Framework.SceneGraph;

    using MeIsland.Physics;

    using Microsoft.Xna.Framework;

    public class LavaBoulder : NetworkActor
    {
        private Animation _animation;

        private float _angularVelocity;

        private INode _boulder;

        private ParticleEmitter _waterSplashEmitter;

        private ParticleEmitter _grassEmitter;

        public LavaBoulder()
        {
            // Full elasticity with Bounciness 0.35. Water damps hardest and caps speed at 500,
            // against 900 in air and on the ground.
            this.Body.Elasticity = 1f;

            this.Bounciness = 0.35f;
            this.GroundImpact = 0.2f;

            this.AirEnvironment = new EnvironmentInfo { Damping = 0.99f, MaxVelocity = 900 };
            this.GroundEnvironment = new EnvironmentInfo { Damping = 0.95f, MaxVelocity = 900 };
            this.WaterEnvironment = new EnvironmentInfo { Damping = 0.9f, MaxVelocity = 500 };
            this.ShadowOffset = new Vector2(0, -2);
            this.ShadowScale = 0.8f;
        }

        public override void WriteSpawn(OutgoingMessage om)
        {
            base.WriteSpawn(om);
            // The scale follows the base spawn data, so ReadSpawn must read it at the same
            // position, straight after base.ReadSpawn.
            om.Write(this.Transform.Scale);
        }

        public override void ReadSpawn(IncomingMessage im)
        {
            base.ReadSpawn(im);

            this.Transform.Scale = im.ReadSingle();

            // Mass depends on scale, so it has to be recomputed whenever the scale is overwritten.
            this.SetMass();

        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            this._waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
            this._grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");

            this._boulder = NodeTree.Find(this, "Boulder");

            this._animation = contentManager.Load<Animation>("Animations/LavaBoulder", true);
            this._animation.Bind(this);
            this._animation.Play();

            // The scale range 0.35 to 1.1 gives SetMass a mass range of 0.7 to 2.2.
            this.Transform.Scale = RandomHelper.Next(0.35f, 1.1f);

            this.SetMass();
        }

        private void SetMass()
        {
            this.Body.Mass = this.Transform.Scale*2f;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            this._animation.Update(gameTime);

            var milliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Spin follows horizontal speed. For example, Velocity.X 300 gives 9 per second, and a
            // 16 ms frame then adds 9 * 16 * 0.001 = 0.144 to the rotation.
            this._angularVelocity = this.Body.Velocity.X * 0.03f;
            this._boulder.Transform.Rotation += this._angularVelocity * milliseconds * 0.001f;
        }

        public override void Collision(CollisionInfo a, CollisionInfo b)
        {
            // A stun happens only when all of these hold: the boulder is not on the ground, the
            // locations are 1 for a and 0 for b, and a's previous vertical velocity was positive.
            if (this.IsOnGround || a.Location != 1 || b.Location != 0 || !(a.PreviousVelocity.Y > 0))
                return;

            var caveman = b.Actor as Caveman;

            if (caveman != null) caveman.DoStun();
        }

        /// <summary>
        /// CollisionGround and Bounce share the same sound and grass burst.
        /// </summary>
        public override void CollisionGround()
        {
            MainGame.Instance.SoundManager.PlayCue("land");
            this._grassEmitter.Emit();
        }

        public override void Bounce(Vector2 force)
        {
            MainGame.Instance.SoundManager.PlayCue("land");
            this._grassEmitter.Emit();
        }

        public void Hit()
        {
        }
    }
}
