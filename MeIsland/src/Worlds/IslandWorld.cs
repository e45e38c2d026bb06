/*
 * Runs a battle world with water. On setup it looks up the scene's background, foreground, water
 * node and splash particle layer, and loads up to five optional animations that then play for the
 * world's lifetime. Each update it checks every physics actor for a fast vertical crossing of the
 * waterline, answering it with a sound, a particle burst and a water ripple, then advances the
 * animations. Drawing layers the background, the water's back, the foreground and the water's
 * front in that order.
 */
namespace MeIsland.Worlds
{
	using System.Linq;
	using MeIsland;
	using MeIsland.Liquids;
	using MeIsland.Actors;
	using Bismuth.Framework.Animations;
	using Bismuth.Framework.SceneGraph;
	using Bismuth.Framework.Particles;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Audio;
	using Bismuth.Framework.Sprites;
	using Bismuth.Framework.Physics;

	public class IslandWorld : BattleWorld
	{
		/// <summary>
		/// Shared by every splash: its particle layer is set once in Initialize, and Splash moves
		/// it to the impact point before each burst.
		/// </summary>
		private readonly ParticleEmitter _waterSplashEmitter = new ParticleEmitter();

		public string Animation0 { get; set; }
		public string Animation1 { get; set; }
		public string Animation2 { get; set; }
		public string Animation3 { get; set; }
		public string Animation4 { get; set; }
		public string WaterSound { get; set; }

		INode _background;
		INode _foreground;
		IWaterNode _water;
		IAnimation[] _animations;

		public override void Initialize()
		{
			base.Initialize();

			_waterSplashEmitter.ParticleLayer = NodeTree.Find<IParticleLayer>(this, "WaterSplashLayer");

			_background = NodeTree.Find(this, "Background");
			_foreground = NodeTree.Find(this, "Foreground");
			_water = NodeTree.Find<IWaterNode>(this, "Water");

			// One slot per Animation0 to Animation4 property, so a slot stays null when its
			// property is unset.
			IAnimation[] animations = new IAnimation[5];

			if(Animation0 != null) animations[0] = Game.ContentManager.Load<IAnimation>(Animation0, true);	
			if(Animation1 != null) animations[1] = Game.ContentManager.Load<IAnimation>(Animation1, true);
			if(Animation2 != null) animations[2] = Game.ContentManager.Load<IAnimation>(Animation2, true);
			if(Animation3 != null) animations[3] = Game.ContentManager.Load<IAnimation>(Animation3, true);
			if(Animation4 != null) animations[4] = Game.ContentManager.Load<IAnimation>(Animation4, true);

			//Remove nulls, which are anims that weren't defined
			_animations = animations.Where(a => a != null).ToArray();
			// Each animation is bound to this world before it plays. Update advances them every
			// frame, so Initialize must run first because _animations is only assigned here.
			for(int i = 0; i < _animations.Length; i++)
			{
				_animations[i].Bind(this);
				_animations[i].Play();
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			UpdateSplash();

			for(int i = 0; i < _animations.Length; i++)
			{
				_animations[i].Update(gameTime);
			}
		}

		void UpdateSplash()
		{
			for(int i = 0; i < PhysicsActors.Count; i++)
			{
				UpdateSplash(PhysicsActors[i]);
			}
		}

		void UpdatePushWave(PhysicsActor physicsActor)
		{
			Bismuth.Framework.Physics.IPhysicsBody body = physicsActor.Body;

			if (body.Position.Y < 580)
			{
				return;
			}

			if (body.Velocity.X > 100)
			{
				float force = body.Velocity.X * -0.03f;

				if (force > 50)
				{
					force = 50;
				}
				_water.Splash(body.Position.X + 50, force);
			}
			else if (body.Velocity.X < -100)
			{
				float force = body.Velocity.X * 0.03f;

				if (force > 50)
				{
					force = 50;
				}

				_water.Splash(body.Position.X - 50, force);
			}
		}

		void UpdateSplash(PhysicsActor physicsActor)
		{
			IPhysicsBody body = physicsActor.Body;

			// Slow vertical movement, under 150 in either direction, never splashes, so actors
			// resting or bobbing at the waterline stay silent.
			if (body.Velocity.Y > -150 && body.Velocity.Y < 150)
			{
				return;
			}
			// Fires only on the frame the body's Y goes from at most 600 to more than 600.
			// Example: Velocity.Y 400 gives 400 * 0.1 + 60 = 100; Velocity.Y 6000 gives 660,
			// clamped to 600.
			if (body.Position.Y > 600 && body.PreviousPosition.Y <= 600)
			{
				float force = body.Velocity.Y * 0.1f + 60f;

				if (force > 600)
				{
					force = 600;
				}

				Splash(body.Position.X, force);
			}
		}

		public void Splash(float x, float force)
		{
			MainGame.Instance.SoundManager.PlayCue(WaterSound);

			// The particles spawn at a fixed y of 620 whatever the body's height; only x follows
			// the impact.
			_waterSplashEmitter.Transform.Position = new Vector2(x, 620);

			_waterSplashEmitter.Emit();
			_water.Splash(x, force);
		}

		public override void Draw(Vector2 cameraPosition, float cameraZoom, Matrix transform)
		{
			Game.XnaSpriteBatch.Begin(transform);
			SpriteTree.Draw(_background, Game.XnaSpriteBatch);
			Game.XnaSpriteBatch.End();

			// The water's back layer goes between the two sprite passes and its front after them,
			// so foreground sprites are drawn sandwiched inside the water.
			_water.DrawBack(cameraPosition, cameraZoom);

			Game.SpriteBatch.Begin(transform);
			SpriteTree.Draw(_foreground, Game.SpriteBatch);
			Game.SpriteBatch.End();

			_water.DrawFront(cameraPosition, cameraZoom);
		}
	}
}
