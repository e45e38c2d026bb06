/*
 * Handles contacts between actors and platforms by testing each actor against every platform; the
 * platforms are never moved here. Resolve moves the actor's body out of overlap. When the contact
 * falls inside the platform's span, it moves the body vertically. UpdateCollision cancels the
 * actor's velocity into the platform and applies a bounce above a speed threshold. It also
 * rebuilds ground contact and calls CollisionGround or LeaveGround when that state changes between
 * passes.
 */
using System.Collections.Generic;
using Bismuth.Framework;
using MeIsland.Actors;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics
{
    public class PlatformCollisionManager
    {
        /// <summary>
        /// The speed along the contact direction that an impact must exceed before an actor with
        /// positive Bounciness bounces. It is compared in squared form.
        /// </summary>
        private const float _bouncinessLimit = 400f;

        private readonly List<PhysicsActor> _actors = new List<PhysicsActor>();
        public List<PhysicsActor> Actors { get { return _actors; } }

        private readonly List<Platform> _platforms = new List<Platform>();
        public List<Platform> Platforms { get { return _platforms; } }

        public void Resolve(GameTime gameTime)
        {
            for (int i = 0; i < _actors.Count; i++)
            {
                PhysicsActor actor = _actors[i];
                for (int j = 0; j < _platforms.Count; j++)
                {
                    Resolve(actor, _platforms[j]);
                }
            }
        }

        private void Resolve(PhysicsActor a, Platform b)
        {
            BoundingCapsule2 colliderA = a.Collider.ToBoundingCapsule();
            BoundingCapsule2 colliderB = b.Collider.ToBoundingCapsule();
            float totalRadius = colliderA.Radius + colliderB.Radius;

            DistanceInfo distanceInfo = BoundingCapsule2.DistanceInfo(colliderA, colliderB);
            Vector2 distance = distanceInfo.Distance;

            if (distance.LengthSquared() < totalRadius * totalRadius)
            {
                if (distance == Vector2.Zero) distance = -Vector2.UnitY;
                // A contact strictly inside the platform segment (location between 0 and 1,
                // exclusive) is resolved by moving the actor vertically. A contact at or past a
                // platform end falls through to the normal push below.
                if (0f < distanceInfo.Location2 && distanceInfo.Location2 < 1f)
                {
                    var lineB = new Line2(colliderB.Min, colliderB.Max);
                    float offset = totalRadius;
                    Vector2 point;

                    // Picks the end of the actor's capsule nearest the contact: a location below
                    // 0.5 means the Min end. The offset's sign follows whether that end lies above
                    // or below the other end in Y.
                    if (distanceInfo.Location1 < 0.5f)
                    {
                        if (colliderA.Max.Y < colliderA.Min.Y) offset = -offset;
                        point = colliderA.Min;
                    }
                    else
                    {
                        if (colliderA.Min.Y < colliderA.Max.Y) offset = -offset;
                        point = colliderA.Max;
                    }

                    lineB.Translate(offset);
                    // A vertical line through the chosen end meets the offset platform line, and
                    // the body moves by the difference. Example: an end at (5,100) whose crossing
                    // is (5,90) gives delta (0,10), so the body moves by (0,-10).
                    var lineA = new Line2(point, point + new Vector2(0f, 1f));
                    Vector2 delta = point - lineA.Intersection(lineB);
                    a.Body.Position -= delta;
                }
                else
                {
                    // Outside the span, the same normal push used for actor pairs applies, and the
                    // actor takes the whole correction.
                    Vector2 normal = Vector2.Normalize(distance);
                    Vector2 delta = normal*totalRadius - distance;
                    a.Body.Position -= delta;
                }
            }
        }

        public void UpdateCollision(GameTime gameTime)
        {
            // Locations are reset once a pass, so a collider touched by any pair keeps its
            // location.
            for (int j = 0; j < _platforms.Count; j++)
                _platforms[j].Collider.CollisionLocation = -99f;

            for (int i = 0; i < Actors.Count; i++)
            {
                PhysicsActor actor = Actors[i];
                // Ground state is rebuilt from scratch on each pass. It is cleared, then set by
                // any qualifying platform contact, and the old value is kept to detect changes.
                bool wasOnGround = actor.IsOnGround;
                actor.IsOnGround = false;
                actor.Collider.CollisionLocation = -99f;
                for (int j = 0; j < _platforms.Count; j++)
                {
                    UpdateCollision(actor, _platforms[j]);
                }

                if (!wasOnGround && actor.IsOnGround)
                {
                    actor.CollisionGround();
                }

                if (wasOnGround && !actor.IsOnGround)
                {
                    actor.LeaveGround();
                }
            }
        }

        private void UpdateCollision(PhysicsActor a, Platform b)
        {
            BoundingCapsule2 colliderA = a.Collider.ToBoundingCapsule();
            BoundingCapsule2 colliderB = b.Collider.ToBoundingCapsule();
            float totalRadius = colliderA.Radius + colliderB.Radius;

            DistanceInfo distanceInfo = BoundingCapsule2.DistanceInfo(colliderA, colliderB);
            Vector2 direction = distanceInfo.Distance;

            if (direction.LengthSquared() < totalRadius * totalRadius)
            {
                if (direction == Vector2.Zero) direction = -Vector2.UnitY;
                a.Collider.CollisionLocation = distanceInfo.Location1;
                b.Collider.CollisionLocation = distanceInfo.Location2;
                var aInfo = new CollisionInfo(a, a.Body.Velocity, direction, distanceInfo.Location1);
                var bInfo = new CollisionInfo(b, b.Body.Velocity, -direction, distanceInfo.Location2);
                UpdateVelocities(direction, a, b, distanceInfo.Location1, distanceInfo.Location2);
                a.Collision(aInfo, bInfo);
                b.Collision(bInfo, aInfo);
            }
        }

        private void UpdateVelocities(Vector2 direction, PhysicsActor a, Platform b, float locationA, float locationB)
        {
            // Projecting the negated velocity onto the direction gives the part that cancels the
            // approach. Example: velocity (0,300) with direction (0,-1) gives (0,-300), which
            // removes the Y component.
            Vector2 resultA = MathUtil.Projection(-a.Body.Velocity, direction);

            // Above the limit, the actor also gains Bounciness times the cancelling vector.
            // Example: a 600 impact with Bounciness 0.5 adds -900, leaving 300 moving back out.
            if (a.Bounciness > 0f && resultA.LengthSquared() > _bouncinessLimit * _bouncinessLimit)
            {
                a.Bounce(resultA);
                a.Body.Velocity += resultA + resultA*a.Bounciness;
            }
            else
            {
                a.Body.Velocity += resultA;

                // Only a contact at location exactly 1 on the actor's capsule, strictly inside the
                // platform span, counts as standing. A bounce skips this check.
                if (locationA == 1f && 0f < locationB && locationB < 1f)
                {
                    a.Platform = b;
                    a.IsOnGround = true;
                }
            }
        }
    }
}
