/*
 * Physics actor carrying the matrices and weight used when other actors follow a moving platform.
 */
using Bismuth.Framework;
using Microsoft.Xna.Framework;
using MeIsland.Actors.PowerUps;
using Bismuth.Framework.Physics;
using MeIsland.Physics;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors
{
    public class Platform : PhysicsActor
    {
        public Matrix MovedTransform { get; set; }

        public Matrix PreviousWorldTransform { get; set; }

        public float DistanceWeight { get; set; }
    }
}
