/*
 * Pushes physics actors away from a circle of Radius around this actor's world position. Each
 * frame it tests every collider-bearing actor in the parent BattleWorld's PhysicsActors against
 * that circle, and for each overlapping one it plays a cue and sets that actor's velocity.
 */
using Bismuth.Framework;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.SceneGraph;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class Kicker : Actor
    {
        private BattleWorld _world;

        public float Radius { get; set; }

        public float Force { get; set; }

        public string Sound { get; set; }

        public override void Initialize()
        {
            // This first lookup can come back null; Update repeats it until a world is found.
            _world = NodeTree.FindParent<BattleWorld>(this);
        }

        public override void Update(GameTime gameTime)
        {
            // The parent world may not exist yet when Initialize runs, so the lookup is retried
            // every frame, and nothing is kicked until it is found.
            if (_world == null) _world = NodeTree.FindParent<BattleWorld>(this);
            if (_world == null) return;

            var decal = new BoundingCircle(Transform.WorldPosition, Radius);

            for (var i = 0; i < _world.PhysicsActors.Count; i++)
            {
                var physics = _world.PhysicsActors[i];
                if (physics.Collider == null) continue;

                var capsule = physics.Collider.ToBoundingCapsule();

                if (!capsule.Intersects(decal)) continue;
                {
                    // When Sound is null the cue is "ball_hit". The cue plays once per overlapping
                    // actor in every frame that the overlap lasts.
                    MainGame.Instance.SoundManager.PlayCue(Sound ?? "ball_hit");
                    var dif = capsule.Distance(decal);
                    // The actor's velocity is replaced rather than added to, so it leaves at
                    // exactly Force along the negated capsule-to-circle offset.
                    physics.Body.Velocity = Vector2.Normalize(-dif)*Force;
                }
            }
        }
    }
}
