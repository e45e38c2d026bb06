using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Closest points of two capsule segments: Distance goes from the first segment's point to the
    /// second's; Location1/Location2 are those points' parameters (0 = Min, 1 = Max) on each segment.
    /// </summary>
    public struct DistanceInfo
    {
        public Vector2 Distance;
        public float Location1;
        public float Location2;

        public DistanceInfo(Vector2 distance, float location1, float location2)
        {
            Distance = distance;
            Location1 = location1;
            Location2 = location2;
        }
    }
}
