/*
 * A networked physics actor whose random size sets its mass, whose child named Acorn spins with
 * horizontal speed, and which stuns a Caveman it meets while airborne. LoadContent picks the
 * scale, and the spawn message carries it, so a peer that reads the spawn gets the same size and
 * mass.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using MeIsland.Physics;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
namespace MeIsland.Actors {
	public class Acorn : NetworkActor {
		public Acorn() {
			Body.Elasticity = 1.0f;
			Bounciness = 0.35f;
			GroundImpact = 0.2f;
			AirEnvironment = new EnvironmentInfo {
                Damping = 0.99f,
				MaxVelocity = 900,
			};
            GroundEnvironment = new EnvironmentInfo {
                Damping = 0.95f,
                MaxVelocity = 900,
            };
             WaterEnvironment = new EnvironmentInfo {
                Damping = 0.9f,
                MaxVelocity = 500,
            };
			ShadowOffset = new Vector2(0, -2f);
			ShadowScale = 0.8f;
		}

		public override void WriteSpawn(OutgoingMessage om) {
			base.WriteSpawn(om);
			om.Write(Transform.Scale);
		}

		/// <summary>
		/// Reads in the same order WriteSpawn writes: base fields first, then the scale. Mass is
		/// recomputed because it comes from the scale.
		/// </summary>
		public override void ReadSpawn(IncomingMessage im) {
			base.ReadSpawn(im);
			Transform.Scale = im.ReadSingle();
			SetMass();
		}

		float _angularVelocity = 0;
		INode _acorn;
        ParticleEmitter _waterSplashEmitter;
		ParticleEmitter _grassEmitter;

		public override void LoadContent(IContentManager contentManager) {
			base.LoadContent(contentManager);
			_waterSplashEmitter = NodeTree.Find<ParticleEmitter>(this, "WaterSplashEmitter");
			_grassEmitter = NodeTree.Find<ParticleEmitter>(this, "GrassEmitter");
			_acorn = NodeTree.Find(this, "Acorn");
			// Scale is drawn between 0.35 and 1.1, so SetMass gives a mass between 0.7 and 2.2.
			Transform.Scale = RandomHelper.Next(0.35f, 1.1f);
			SetMass();
		}

		void SetMass() {
			Body.Mass = Transform.Scale * 2.0f;
		}

		public override void Update(GameTime gameTime) {
			base.Update(gameTime);
			float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			_angularVelocity = Body.Velocity.X * 0.03f;
			// Spin is 0.03 per unit of horizontal speed per second. An X velocity of 100 turns the
			// child 3 rotation units each second. Delta is in milliseconds, hence the 0.001.
			_acorn.Transform.Rotation += _angularVelocity * delta * 0.001f;
		}

		public override void Collision(CollisionInfo a, CollisionInfo b) {
			// The stun needs the exact locations 1.0 on this actor and 0.0 on the other, plus a
			// positive Y velocity before the contact.
			if (!IsOnGround && a.Location == 1.0f && b.Location == 0.0f && a.PreviousVelocity.Y > 0) {
				Caveman caveman = b.Actor as Caveman;
				if (caveman != null) {
					caveman.DoStun();
				}
			}
		}

		public override void CollisionGround() {
            MainGame.Instance.SoundManager.PlayCue("land");
			_grassEmitter.Emit();
		}

		public override void Bounce(Vector2 force) {
			MainGame.Instance.SoundManager.PlayCue("land");
			_grassEmitter.Emit();
		}

		public void Hit() {

		}
	}
}
