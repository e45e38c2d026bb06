using Microsoft.Xna.Framework;

namespace Bismuth.Framework
{
    /// <summary>
    /// Capsule: the points within Radius of the segment from Min to Max. Distance vectors go from
    /// this capsule's segment to the other shape (b minus a); their length ignores the radii.
    /// </summary>
    public struct BoundingCapsule2
    {
        public Vector2 Min;
        public Vector2 Max;
        public float Radius;

        public BoundingCapsule2(Vector2 min, Vector2 max, float radius)
        {
            Min = min;
            Max = max;
            Radius = radius;
        }

        /// <summary>
        /// Vector from the closest point of a's segment to the closest point of b's segment.
        /// </summary>
        public static Vector2 Distance(BoundingCapsule2 a, BoundingCapsule2 b)
        {
            return DistanceInfo(a, b).Distance;
        }

        /// <summary>
        /// Closest points of both segments. Locations are exactly 0 or 1 at a segment end; for
        /// parallel overlapping segments a's point is the middle of the overlap.
        /// </summary>
        public static DistanceInfo DistanceInfo(BoundingCapsule2 a, BoundingCapsule2 b)
        {
            const float epsilon = 1e-6f;
            Vector2 d1 = a.Max - a.Min;
            Vector2 d2 = b.Max - b.Min;
            Vector2 r = a.Min - b.Min;
            float lengthA = d1.LengthSquared();
            float lengthB = d2.LengthSquared();
            float f = Vector2.Dot(d2, r);
            float s = 0f, t = 0f;

            if (lengthA <= epsilon)
            {
                if (lengthB > epsilon)
                    t = MathHelper.Clamp(f / lengthB, 0f, 1f);
            }
            else
            {
                float c = Vector2.Dot(d1, r);
                if (lengthB <= epsilon)
                {
                    s = MathHelper.Clamp(-c / lengthA, 0f, 1f);
                }
                else
                {
                    float bDot = Vector2.Dot(d1, d2);
                    float denominator = lengthA * lengthB - bDot * bDot;
                    if (denominator > epsilon * lengthA * lengthB)
                    {
                        s = MathHelper.Clamp((bDot * f - c * lengthB) / denominator, 0f, 1f);
                    }
                    else
                    {
                        // Parallel: b's ends projected on a; the middle of the overlap, or a's nearer end.
                        float s0 = -c / lengthA, s1 = (bDot - c) / lengthA;
                        float low = MathHelper.Max(0f, MathHelper.Min(s0, s1));
                        float high = MathHelper.Min(1f, MathHelper.Max(s0, s1));
                        s = low <= high ? (low + high) * 0.5f : (high < 0f ? 0f : 1f);
                    }

                    t = (bDot * s + f) / lengthB;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = MathHelper.Clamp(-c / lengthA, 0f, 1f);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = MathHelper.Clamp((bDot - c) / lengthA, 0f, 1f);
                    }
                }
            }

            Vector2 pointA = a.Min + d1 * s;
            Vector2 pointB = b.Min + d2 * t;
            return new DistanceInfo(pointB - pointA, s, t);
        }

        /// <summary>
        /// Vector from the closest point of the segment to the circle's centre.
        /// </summary>
        public Vector2 Distance(BoundingCircle circle)
        {
            Vector2 d = Max - Min;
            float lengthSquared = d.LengthSquared();
            float s = lengthSquared > 0f ? MathHelper.Clamp(Vector2.Dot(circle.Center - Min, d) / lengthSquared, 0f, 1f) : 0f;
            return circle.Center - (Min + d * s);
        }

        public bool Intersects(BoundingCircle circle)
        {
            float radius = Radius + circle.Radius;
            return Distance(circle).LengthSquared() < radius * radius;
        }

        public bool Intersects(BoundingCapsule2 capsule)
        {
            float radius = Radius + capsule.Radius;
            return Distance(this, capsule).LengthSquared() < radius * radius;
        }
    }
}
