/*
 * Checks the physics layer at a 60 Hz step: gravity integration for free, fixed, gravity-free and
 * damped bodies; a Verlet rope coupled to physics bodies the way the game couples them; and a
 * platform pushing out a tilted capsule actor. Each test builds its bodies or actors directly and
 * steps them with the shared Frame.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Physics;
using Bismuth.Framework.Physics.VerletIntegration;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Bismuth.Framework.SceneGraph;
using MeIsland.Actors;
using MeIsland.Physics;
using MeIsland.Physics.Colliders;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    public class PhysicsTests
    {
        /// <summary>
        /// One sixtieth of a second per update.
        /// </summary>
        private static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000.0 / 60.0));

        [Fact]
        public void BodiesFallUnderGravityUnlessFixedOrIgnoringGravity()
        {
            // BattleWorld's gravity: 1.5 per ms = 1500 units/s².
            var simulator = new PhysicsSimulator(new Vector2(0f, 1.5f));
            var fallingNode = new Node();
            var falling = new PhysicsBody(fallingNode.Transform);
            var pinned = new PhysicsBody(new Node().Transform) { IsFixed = true, Velocity = new Vector2(0f, 100f) };
            var floating = new PhysicsBody(new Node().Transform) { IgnoreGravity = true, Velocity = new Vector2(60f, 0f) };
            var damped = new PhysicsBody(new Node().Transform) { IgnoreGravity = true, Velocity = new Vector2(100f, 0f), Damping = new Vector2(0.9f) };
            simulator.Bodies.AddRange(new IPhysicsBody[] { falling, pinned, floating, damped });

            for (int i = 0; i < 60; i++)
            {
                simulator.Update(Frame);
            }

            // 60 frames are one second, so velocity reaches 1500. Position should be about
            // ½·1500·1² = 750; stepwise integration lands in 740..780. PreviousPosition trails by
            // about one frame's move, 1500/60 = 25.
            Assert.Equal(1500f, falling.VelocityY, 1);
            Assert.InRange(fallingNode.Transform.Position.Y, 740f, 780f);
            Assert.True(falling.PreviousPosition.Y < falling.PositionY - 20f);
            // A fixed body stays put even with a velocity set.
            Assert.Equal(Vector2.Zero, pinned.Position);
            // 60 units/s for one second.
            Assert.Equal(60f, floating.PositionX, 2);
            Assert.Equal(0f, floating.PositionY);
            // Damping multiplies the velocity each frame: 100 · 0.9^60 ≈ 0.18.
            Assert.Equal(100f * (float)Math.Pow(0.9, 60), damped.VelocityX, 3);
        }

        [Fact]
        public void VerletRopeHangsFromFixedNodeKeepingSegmentLengthAndBox()
        {
            // Steps like the game's VerletSimulatorNode: bodies move, verlets copy them, the
            // constraints relax, and the correction goes back into the bodies' velocity.
            const int count = 8;
            const float segment = 20f;
            var simulator = new PhysicsSimulator(new Vector2(0f, 1f));
            var verletSimulator = new VerletSimulator(100);
            var bodies = new List<IPhysicsBody>();
            var verlets = new List<Verlet>();
            for (int i = 0; i < count; i++)
            {
                var position = new Vector2(i * segment, 0f);
                var body = new PhysicsBody(new Node().Transform) { Position = position, Damping = new Vector2(0.98f) };
                bodies.Add(body);
                simulator.Bodies.Add(body);
                verlets.Add(new Verlet { Position = position, PreviousPosition = position });
                if (i > 0)
                {
                    // Minimum 0 and maximum 20: segments may go slack but never stretch beyond 20.
                    verletSimulator.Constraints.Add(new DistanceConstraint(verlets[i - 1], verlets[i], 0f, segment));
                }
            }
            verletSimulator.Constraints.Add(new FixedConstraint(verlets[0], Vector2.Zero));
            // Y grows downward, so a bottom edge at 100 stops the free end above the 140 (7 × 20)
            // the rope could reach.
            var box = new BoundingBox2(-1000f, -1000f, 1000f, 100f);
            verletSimulator.Constraints.Add(new BoxConstraint(verlets[count - 1], box));

            void RunTenSeconds()
            {
                for (int frame = 0; frame < 600; frame++)
                {
                    simulator.Update(Frame);
                    for (int i = 0; i < count; i++)
                    {
                        // Both positions start equal, so after the Verlet step the difference
                        // between them is the constraint correction alone.
                        verlets[i].Position = verlets[i].PreviousPosition = bodies[i].Position;
                    }
                    verletSimulator.Update(Frame);
                    for (int i = 0; i < count; i++)
                    {
                        // Multiplying by 60 divides the correction by the frame time to turn it
                        // into a velocity.
                        bodies[i].Velocity += (verlets[i].Position - verlets[i].PreviousPosition) * 60f;
                        bodies[i].Position = bodies[i].PreviousPosition = verlets[i].Position;
                    }
                }
            }

            RunTenSeconds();

            Assert.Equal(Vector2.Zero, bodies[0].Position);
            for (int i = 1; i < count; i++)
            {
                Assert.True(Vector2.Distance(bodies[i - 1].Position, bodies[i].Position) <= segment + 0.01f);
            }
            Assert.Equal(100f, bodies[count - 1].PositionY, 2);
            // Middle nodes sag below the straight line because the held-up end leaves the rope
            // slack.
            Assert.True(bodies[3].PositionY > 40f);

            // Without the box the free end hangs straight below the pin at the full rope length.
            verletSimulator.Constraints[count].IsEnabled = false;
            RunTenSeconds();
            // Hanging free, the end sits (8 - 1) × 20 = 140 below the pin.
            Assert.InRange(bodies[count - 1].PositionY, (count - 1) * segment - 1f, (count - 1) * segment + 0.01f);
            Assert.InRange(bodies[count - 1].PositionX, -1f, 1f);
        }

        /// <summary>
        /// Attaches a capsule collider with the given radius, height and rotation, then loads the
        /// actor before it is used.
        /// </summary>
        private static T WithCollider<T>(T actor, float radius, float height, float rotation) where T : PhysicsActor
        {
            var collider = new CapsuleCollider { Name = "Collider", Radius = radius, Height = height };
            collider.Transform.Rotation = rotation;
            actor.Children.Add(collider);
            actor.LoadContent(null);
            return actor;
        }

        [Fact]
        public void PlatformPushesATiltedActorTouchingWithItsLowerEndStraightUp()
        {
            // A flat platform from x -100 to 100 at y 0, and an actor capsule tilted so that its Min
            // end, at (14.1, -15.9), is the lower one and sinks 4.1 into the platform's reach of 20.
            var manager = new PlatformCollisionManager();
            // A height of 200 turned by -90° lies flat from x -100 to 100.
            manager.Platforms.Add(WithCollider(new Platform(), 10f, 200f, -MathHelper.PiOver2));
            var actor = WithCollider(new PhysicsActor(), 10f, 40f, MathHelper.ToRadians(135f));
            actor.SetPosition(new Vector2(0f, -30f));
            manager.Actors.Add(actor);

            manager.Resolve(Frame);

            Assert.Equal(0f, actor.Body.PositionX, 3);
            // The end is 30 - 14.1 = 15.9 above the platform axis, inside the 10 + 10 = 20 reach,
            // so the actor rises by 4.1 to -34.14 and x stays 0.
            Assert.Equal(-34.14f, actor.Body.PositionY, 2);
        }
    }
}
