/*
 * Actor that carries a 2D bounding box and the environment settings for one area of the world.
 */
using Bismuth.Framework;
using Bismuth.Framework.GameObjects;

namespace MeIsland.Actors.Zones
{
    public class Zone : Actor
    {
        public BoundingBox2 Bounds { get; set; }
        public EnvironmentInfo Environment { get; set; }

        public void GetOverlappingActors()
        {
            
        }
    }
}
