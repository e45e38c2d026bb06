/*
 * Spawns actors of one configured type through NetworkGame on a timer, and draws its spawn area as
 * a magenta debug rectangle. It spawns either at every randomly rolled interval or only once.
 * LoadContent sets the first interval, so it must run before UpdateSpawn.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Net;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Actors {
	public class ActorFactory : Node, ILoadContent, IPrimitive {
		Timer _spawnTimer = new Timer(0, false);

	    private bool _hasSpawned;

		public ActorType ActorType { get; set; }
		public SpawnMode SpawnMode { get; set; }
		public RandomInt SpawnInterval { get; set; }
		public RandomVector2 SpawnPosition { get; set; }
		public NetworkGame NetworkGame { get; set; }

		public void LoadContent(IContentManager contentManager) {
			_spawnTimer.Interval = SpawnInterval.GetValue();
			_spawnTimer.Reset();
		}

		public void UpdateSpawn(GameTime gameTime) {
			if (_spawnTimer.Tick(gameTime)) {
				if (SpawnMode == SpawnMode.EveryInterval) {
					// A new random interval is rolled before each reset, so the gaps between
					// spawns vary.
					_spawnTimer.Interval = SpawnInterval.GetValue();
					_spawnTimer.Reset();
					Spawn(0);
				} else if (SpawnMode == SpawnMode.Once && !_hasSpawned) {
					_hasSpawned = true;
					Spawn(0);
				}
			}
		}

		public void Spawn(byte ownerId) {
			// The random offset is added to the world position without rotation. The actor starts
			// with zero velocity and the factory's world rotation.
			Vector2 position = Transform.WorldPosition + SpawnPosition.GetValue();
			NetworkGame.Spawn(ActorType, ownerId, position, Vector2.Zero, Transform.WorldRotation);
		}

        public void Draw(PrimitiveBatch primitiveBatch) {
			BoundingBox2 box = new BoundingBox2(SpawnPosition.Min, SpawnPosition.Max);
			PrimitiveBrush brush = new PrimitiveBrush { 
				BorderThickness = 4,
                BorderColor = Color.Magenta,
			};
            primitiveBatch.DrawRectangle(box, Vector2.Zero, brush, Transform.WorldMatrix);
        }
	}
}
