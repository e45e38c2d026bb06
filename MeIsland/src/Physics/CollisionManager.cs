/*
 * Handles actor-against-actor contacts by visiting every unordered pair of registered actors.
 * Resolve pushes overlapping capsules apart through position corrections. UpdateCollision changes
 * velocities along the contact direction and then notifies both actors. Each pair's data goes
 * through shared scratch objects: each actor writes its state into one, the math edits it, and the
 * actor reads the result back. The same four scratch objects are reused for every pair.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using MeIsland.Actors;
using Microsoft.Xna.Framework;

namespace MeIsland.Physics
{
    /// <summary>
    /// One side of a contact: the actor, its velocity before this contact changed it, the contact
    /// direction as seen from that side (the other side gets the negated vector), and the contact
    /// location on its capsule.
    /// </summary>
    public struct CollisionInfo
    {
        public PhysicsActor Actor;
        public Vector2 PreviousVelocity;
        public Vector2 Direction;
        public float Location;

        public CollisionInfo(PhysicsActor actor, Vector2 previousVelocity, Vector2 direction, float location)
        {
            Actor = actor;
            PreviousVelocity = previousVelocity;
            Direction = direction;
            Location = location;
        }
    }

    /// <summary>
    /// Scratch state for position resolution. On return, Resolve has overwritten Position with a
    /// correction offset rather than a location.
    /// </summary>
    public class PositionInfo
    {
        public bool IsFixed;
        public float Mass;
        public Vector2 Position;
    }

    /// <summary>
    /// Scratch state for velocity resolution. For an actor that moves, Velocity comes back as the
    /// change in its component along the contact direction, not as a new velocity.
    /// </summary>
    public class VelocityInfo
    {
        public bool IsFixed;
        public float Mass;
        public float Elasticity;
        public Vector2 Velocity;
        public float Location;
    }

    public class CollisionManager
    {
        private readonly List<PhysicsActor> _actors = new List<PhysicsActor>();
        public List<PhysicsActor> Actors { get { return _actors; } }

        private readonly PositionInfo _positionInfoA = new PositionInfo();
        private readonly PositionInfo _positionInfoB = new PositionInfo();
        private readonly VelocityInfo _velocityInfoA = new VelocityInfo();
        private readonly VelocityInfo _velocityInfoB = new VelocityInfo();

        public void Resolve(GameTime gameTime)
        {
            // Starting j after i visits each unordered pair once, so n actors give n(n-1)/2 tests.
            for (int i = 0; i < _actors.Count; i++)
            {
                for (int j = i + 1; j < _actors.Count; j++)
                {
                    Resolve(_actors[i], _actors[j]);
                }
            }
        }

        private void Resolve(PhysicsActor a, PhysicsActor b)
        {
            BoundingCapsule2 colliderA = a.Collider.ToBoundingCapsule();
            BoundingCapsule2 colliderB = b.Collider.ToBoundingCapsule();
            float totalRadius = colliderA.Radius + colliderB.Radius;

            Vector2 distance = BoundingCapsule2.Distance(colliderA, colliderB);

            // Squared lengths avoid a square root. Example: radii 10 and 15 overlap when the
            // closest gap is shorter than 25.
            if (distance.LengthSquared() < totalRadius * totalRadius)
            {
                a.Write(_positionInfoA);
                b.Write(_positionInfoB);
                Resolve(totalRadius, distance, _positionInfoA, _positionInfoB);
                a.Read(_positionInfoA);
                b.Read(_positionInfoB);
            }
        }

        private void Resolve(float totalRadius, Vector2 direction, PositionInfo a, PositionInfo b)
        {
            // A zero gap can't be normalized, so +X is used instead. delta is how far the gap
            // falls short of the required separation: with totalRadius 25 and direction (0,20),
            // delta is (0,5).
            Vector2 normal = direction == Vector2.Zero ? Vector2.UnitX : Vector2.Normalize(direction);
            Vector2 delta = normal * totalRadius - direction;

            // A fixed side gets a zero offset and the other side takes the full correction. When
            // both sides are fixed, this first branch is taken, so a is the one that moves.
            if (b.IsFixed)
            {
                a.Position = -delta;
                b.Position = Vector2.Zero;
            }
            else if (a.IsFixed)
            {
                a.Position = Vector2.Zero;
                b.Position = delta;
            }
            else
            {
                // The correction is split in inverse proportion to mass. With masses 1 and 3, a
                // moves by 3/4 of delta and b by 1/4 of it, in opposite directions.
                float reverseMass = 1f / (a.Mass + b.Mass);
                a.Position = -delta * b.Mass * reverseMass;
                b.Position = delta * a.Mass * reverseMass;
            }
        }

        public void UpdateCollision(GameTime gameTime)
        {
            // Reset once a pass, so an actor that touches nothing reports no location while one
            // touched by any pair keeps it; later touching pairs overwrite earlier ones.
            for (int i = 0; i < _actors.Count; i++)
                _actors[i].Collider.CollisionLocation = -99f;

            for (int i = 0; i < _actors.Count; i++)
            {
                for (int j = i + 1; j < _actors.Count; j++)
                {
                    UpdateCollision(_actors[i], _actors[j]);
                }
            }
        }

        private void UpdateCollision(PhysicsActor a, PhysicsActor b)
        {
            BoundingCapsule2 colliderA = a.Collider.ToBoundingCapsule();
            BoundingCapsule2 colliderB = b.Collider.ToBoundingCapsule();
            float totalRadius = colliderA.Radius + colliderB.Radius;

            DistanceInfo distanceInfo = BoundingCapsule2.DistanceInfo(colliderA, colliderB);
            Vector2 direction = distanceInfo.Distance;

            if (direction.LengthSquared() < totalRadius * totalRadius)
            {
                // The fallback comes after the overlap test, so the test uses the real gap and
                // only the projections get the +X direction.
                if (direction == Vector2.Zero) direction = Vector2.UnitX;
                a.Collider.CollisionLocation = distanceInfo.Location1;
                b.Collider.CollisionLocation = distanceInfo.Location2;
                // The infos capture the velocities before UpdateVelocities runs, so the handlers
                // see the velocity from before the impact.
                var aInfo = new CollisionInfo(a, a.Body.Velocity, direction, distanceInfo.Location1);
                var bInfo = new CollisionInfo(b, b.Body.Velocity, -direction, distanceInfo.Location2);
                _velocityInfoA.Location = distanceInfo.Location1;
                _velocityInfoB.Location = distanceInfo.Location2;
                a.Write(_velocityInfoA);
                b.Write(_velocityInfoB);
                UpdateVelocities(direction, _velocityInfoA, _velocityInfoB);
                a.Read(_velocityInfoA);
                b.Read(_velocityInfoB);
                // Handlers run after the new velocities are read back. Each actor receives its own
                // info first and the other side's second.
                a.Collision(aInfo, bInfo);
                b.Collision(bInfo, aInfo);
            }
        }

        private void UpdateVelocities(Vector2 direction, VelocityInfo a, VelocityInfo b)
        {
            // A fixed a swaps the roles and negates the direction, so the bounce is always
            // computed for the side that moves.
            if (b.IsFixed)
            {
                VelocityFixedBounce(direction, a, b);
            }
            else if (a.IsFixed)
            {
                VelocityFixedBounce(-direction, b, a);
            }
            else
            {
                VelocityExchange(direction, a, b);
            }
        }

        private void VelocityExchange(Vector2 direction, VelocityInfo a, VelocityInfo b)
        {
            // Only the components along the direction change, because the method returns the new
            // normal component minus the old one. Example: with equal masses, e = 1, pa = 5 and pb
            // = 0, resultA is 0 and resultB is 5, so the velocities swap and the returned changes
            // are -5 and +5.
            Vector2 projectionA = MathUtil.Projection(a.Velocity, direction);
            Vector2 projectionB = MathUtil.Projection(b.Velocity, direction);

            float reverseMass = 1f / (a.Mass + b.Mass);
            float averageElasticity = (a.Elasticity + b.Elasticity) * 0.5f;
            Vector2 resultA = (projectionA * (a.Mass - b.Mass * averageElasticity) + projectionB * (b.Mass + b.Mass * averageElasticity)) * reverseMass;
            Vector2 resultB = (projectionB * (b.Mass - a.Mass * averageElasticity) + projectionA * (a.Mass + a.Mass * averageElasticity)) * reverseMass;

            a.Velocity = resultA - projectionA;
            b.Velocity = resultB - projectionB;
        }
        
        private void VelocityFixedBounce(Vector2 direction, VelocityInfo a, VelocityInfo b)
        {
            // The moving side's normal component is reversed and scaled by the average elasticity.
            // Example: pa = 10 and e = 0.5 give resultA = -5, so the returned change is -15.
            Vector2 projectionA = MathUtil.Projection(a.Velocity, direction);
            float averageElasticity = (a.Elasticity + b.Elasticity) * 0.5f;
            Vector2 resultA = projectionA * -averageElasticity;

            a.Velocity = resultA - projectionA;
        }
    }
}
