/*
 * Holds a battle level built from a scene-graph node tree and runs its physics each frame.
 * Initialize finds the layers and world objects under this node and must run before Add, which
 * uses the actor layer and particle lookup it sets. Runtime actors are sorted into the simulator
 * and two collision managers by their flags. Update runs forces, simulation, contact gathering,
 * platform motion, platform following and two correction rounds in a fixed order.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Physics;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Actors;
using MeIsland.Actors.Zones;
using MeIsland.Layers;
using MeIsland.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeIsland.Worlds
{
	public class BattleWorld : World
	{
		/// <summary>
		/// Constant gravity toward positive Y for every body added to Bodies.
		/// </summary>
		private readonly PhysicsSimulator _physicsSimulator = new PhysicsSimulator(new Vector2(0f, 1.5f));

		private readonly CollisionManager _actorCollisionManager = new CollisionManager();

		private readonly PlatformCollisionManager _platformCollisionManager = new PlatformCollisionManager();

		private readonly List<PhysicsActor> _physicsActors = new List<PhysicsActor>();
		private readonly List<Caveman> _cavemen = new List<Caveman>();

		private readonly List<Platform> _platforms = new List<Platform>();
		private readonly List<Zone> _zones = new List<Zone>();
		private readonly List<VerletBasedActor> _verletBasedActors = new List<VerletBasedActor>();

		private readonly List<ActorFactory> _actorFactories = new List<ActorFactory>();

		/// <summary>
		/// Factories whose Name is exactly "PlayerStart", filled once in Initialize.
		/// </summary>
		private readonly List<ActorFactory> _playerStarts = new List<ActorFactory>();

		private readonly List<IParticleLayer> _particleLayers = new List<IParticleLayer>();
		private IDictionary<string, IParticleLayer> _particleLayerLookup;

		private readonly List<IParallaxLayer> _parallaxLayers = new List<IParallaxLayer>();

		private INode _actorLayer;
		private ShadowLayer _shadowLayer;

		public BoundingBox2 Bounds { get; set; }

		public MainGame Game { get; set; }

        public List<PhysicsActor> PhysicsActors { get { return _physicsActors; } }

        public List<Caveman> Cavemen { get { return _cavemen; } }
        

        public List<Platform> Platforms { get { return _platforms; } }

        public List<Zone> Zones { get { return _zones; } }

        public List<VerletBasedActor> VerletBasedActors { get { return _verletBasedActors; } }

        public List<ActorFactory> ActorFactories { get { return _actorFactories; } }

        public List<ActorFactory> PlayerStarts { get { return _playerStarts; } }

        public IDictionary<string, IParticleLayer> ParticleLayerLookup { get { return _particleLayerLookup; } }
		/// <summary>
		/// A verlet actor's platforms join the platform list and platform collision, and its
		/// physics actors join actor collision only; they do not enter PhysicsActors or the
		/// simulator here.
		/// </summary>
		public void Add(VerletBasedActor verletBasedActor)
		{
			// VerletActors
			_verletBasedActors.Add(verletBasedActor);

			// Platforms
			_platforms.AddRange(verletBasedActor.Platforms);

			// Collision and physics
			_platformCollisionManager.Platforms.AddRange(verletBasedActor.Platforms);
			_actorCollisionManager.Actors.AddRange(verletBasedActor.PhysicsActors);

			// Actor layer
			_actorLayer.Children.Add(verletBasedActor);
		}

		/// <summary>
		/// Physics actors always join PhysicsActors, join the simulator only when physics is
		/// enabled, and join both collision managers only when collision is enabled; flags changed
		/// after Add are not picked up. Cavemen are also listed for attack updates.
		/// </summary>
		public void Add(Actor actor)
		{
			if (actor is PhysicsActor)
			{
				var physicsActor = (PhysicsActor)actor;

				// Actors
				_physicsActors.Add(physicsActor);

				// Physics
				if (physicsActor.IsPhysicsEnabled)
				{
					_physicsSimulator.Bodies.Add(physicsActor.Body);
				}

				// Collision
				if (physicsActor.IsCollisionEnabled)
				{
					_actorCollisionManager.Actors.Add(physicsActor);
					_platformCollisionManager.Actors.Add(physicsActor);
				}
			}

			if(actor is Caveman)
            {
				_cavemen.Add((Caveman)actor);
            }

			// Actor layer
			_actorLayer.Children.Add(actor);

			// Particles
			ParticleEmitterTree.Bind(actor, _particleLayerLookup);
		}

		/// <summary>
		/// Removes from every list and manager without checking the flags that Add used.
		/// </summary>
		public void Remove(Actor actor)
		{
			if (actor is PhysicsActor)
			{
				var physicsActor = (PhysicsActor)actor;

				// Actors
				_physicsActors.Remove(physicsActor);

				// Physics
				_physicsSimulator.Bodies.Remove(physicsActor.Body);
                

				// Collision
				
				_actorCollisionManager.Actors.Remove(physicsActor);
				_platformCollisionManager.Actors.Remove(physicsActor);
			}

			if (actor is Caveman)
			{
				_cavemen.Remove((Caveman)actor);
			}

			// Actor layer
			_actorLayer.Children.Remove(actor);
		}

		/// <summary>
		/// Besides finding nodes, this builds the particle layer lookup keyed by Name, and
		/// ToDictionary throws on a duplicate or null name. Game must be set first, since it
		/// supplies the shadow texture and the shared particle pool.
		/// </summary>
		public override void Initialize()
		{
			// Find layers
			_actorLayer = NodeTree.Find(this, "ActorLayer");
			_shadowLayer = NodeTree.Find<ShadowLayer>(this, "ShadowLayer");
			_shadowLayer.World = this;
			_shadowLayer.Texture = Game.ContentManager.Load<Texture2D>("Textures/Shadow");

			// Find world objects
			NodeTree.FindAll(this, _platforms);
			NodeTree.FindAll(this, _zones);
			NodeTree.FindAll(this, _actorFactories);
			NodeTree.FindAll(this, _particleLayers);
			NodeTree.FindAll(this, _parallaxLayers);
			NodeTree.FindAll(this, _verletBasedActors);

			// Store player starts
			for (var iActorFactory = 0; iActorFactory < _actorFactories.Count; iActorFactory++)
			{
				// The match is on the exact, case-sensitive Name; the factories stay in
				// ActorFactories as well.
				if (_actorFactories[iActorFactory].Name == "PlayerStart")
				{
					_playerStarts.Add(_actorFactories[iActorFactory]);
				}
			}

			// Add platforms to collision manager
			_platformCollisionManager.Platforms.AddRange(_platforms);

			// Set pools
			for (var iLayer = 0; iLayer < _particleLayers.Count; iLayer++)
			{
				var particleSystem = _particleLayers[iLayer].ParticleSystem;
				if (particleSystem != null)
				{
					particleSystem.Pool = Game.Pool;
				}
			}

			// Build particle layer lookup
			_particleLayerLookup = _particleLayers.ToDictionary(l => l.Name);

			// Bind particle emitters
			ParticleEmitterTree.Bind(this, _particleLayerLookup);

			// Initialize actors
			for(var iVerletActor = 0; iVerletActor < _verletBasedActors.Count; iVerletActor++)
            {
				// Initialize runs before PhysicsActors is read and added to actor collision.
				_verletBasedActors[iVerletActor].Initialize();
				_actorCollisionManager.Actors.AddRange(_verletBasedActors[iVerletActor].PhysicsActors);
            }
		}

		public override void Update(GameTime gameTime)
		{
			// Environment
			for (var iActor = 0; iActor < _physicsActors.Count; iActor++)
			{
				_physicsActors[iActor].ApplyEnvironment();
			}

			// Physics
			_physicsSimulator.Update(gameTime);

			// Gather information
			_actorCollisionManager.UpdateCollision(gameTime);
			_platformCollisionManager.UpdateCollision(gameTime);

			// Update previous bone world transforms
			for (var iPlatform = 0; iPlatform < _platforms.Count; iPlatform++)
			{
				var platform = _platforms[iPlatform];
				// Saves each platform's pose before the verlet update moves it, so the delta below
				// can be taken.
				platform.PreviousWorldTransform = platform.Transform.WorldMatrix;
			}

			// Update verlet bodies
			for (var iVerletActor = 0; iVerletActor < _verletBasedActors.Count; iVerletActor++)
			{
				_verletBasedActors[iVerletActor].UpdatePhysics(gameTime);
			}

			// Update deltas
			for (var iPlatform = 0; iPlatform < _platforms.Count; iPlatform++)
			{
				var platform = _platforms[iPlatform];
				// Delta from the previous pose to the current one; a platform slid from X 100 to X
				// 110 without rotation gives a pure translation of 10 in X.
				platform.MovedTransform = 
					Matrix.Invert(platform.PreviousWorldTransform) 
					* platform.Transform.WorldMatrix;
			}
			for (var iPhysicsActor = 0; iPhysicsActor < _physicsActors.Count; iPhysicsActor++)
			{
				// FollowIsland runs only once every platform's MovedTransform is current for this
				// frame.
				_physicsActors[iPhysicsActor].FollowIsland(gameTime);
			}

			// Make corrections
			_actorCollisionManager.Resolve(gameTime);
			// Each manager resolves twice in alternating order, so a correction by one can be
			// corrected again by the other in the same frame.
			_platformCollisionManager.Resolve(gameTime);

			// Make second corrections
			_actorCollisionManager.Resolve(gameTime);
			_platformCollisionManager.Resolve(gameTime);

			// Update Cavemen attack slams
			for(var iCaveman = 0; iCaveman < _cavemen.Count; iCaveman++)
            {
				// Attack updates run last, after positions are corrected for the frame.
				_cavemen[iCaveman].AttackUpdate(gameTime);
            }
		}

		/// <summary>
		/// Forwards the camera state to every parallax layer found in Initialize; the world does
		/// not call this itself.
		/// </summary>
		public void UpdateParallaxLayers(
			Vector2 worldCenter, Vector2 cameraPosition, float cameraZoom)
		{
			for (var iLayer = 0; iLayer < _parallaxLayers.Count; iLayer++)
			{
				_parallaxLayers[iLayer].UpdateOffset(worldCenter, cameraPosition, cameraZoom);
			}
		}

		/// <summary>
		/// Empty by default; subclasses such as ForestWorld supply the drawing.
		/// </summary>
		public virtual void Draw(
			Vector2 cameraPosition, float cameraZoom, Matrix transform)
		{
		}
	}
}
