/*
 * Simulates a tail as a verlet rope hanging from a Caveman. Initialize damps the rope and adds a
 * capsule constraint for each node after the first. Each update pins one constraint to this node's
 * world position and runs the physics. While the owner has a player, the capsules take an offset
 * copy of his platform's collider. Without a player, they become a flat floor below the owner and
 * gravity is tilted. A sprite child draws the rope and is re-textured when the owner's team
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Physics.VerletIntegration;
using Bismuth.Framework.Physics.VerletIntegration.Constraints;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using MeIsland.Physics.VerletIntegration;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors
{
    public class TigerTail : VerletBasedActor
    {
        /// <summary>
        /// One constraint per rope node after the first, all sharing the same capsule each frame.
        /// </summary>
        private CapsuleConstraint[] _capsule;
        private TigerTailSprite _sprite;
        private Caveman _owner;
        /// <summary>
        /// Last seen owner team, starting at 0; the sprite is re-textured only when the owner's
        /// team differs from it.
        /// </summary>
        private byte _team;

        public override void Initialize()
        {
            base.Initialize();

            // Requires a Caveman ancestor and a TigerTailSprite below this node; Update uses both
            // without checks.
            _owner = NodeTree.FindParent<Caveman>(this);

            _sprite = NodeTree.Find<TigerTailSprite>(this);
            _sprite.Initialize();

            VerletSimulator verletSimulator = VerletSimulators[0].VerletSimulator;

            VerletSimulators[0].Verlets.ForEach(v =>
            {
                // Every rope node loses 10% of its velocity per step on both axes.
                v.Body.Damping = new Vector2(0.9f);
            });

            _capsule = VerletSimulators[0].Verlets
                .Skip(1).Select(v => new CapsuleConstraint()
                {
                    Target = v.Verlet,
                }).ToArray();

            verletSimulator.Constraints.AddRange(_capsule);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_team != _owner.Team)
            {
                _team = _owner.Team;
                _sprite.UpdateTeam(_owner);
            }

            if (_owner.Platform != null && _owner.Player != null)
            {
                var capsule = _owner.Platform.Collider.ToBoundingCapsule();
                // The platform capsule is shifted 10 along MathUtil.Skew of its unit axis, with
                // the radius set to 10.
                var n = MathUtil.Skew(Vector2.Normalize(capsule.Max - capsule.Min));
                capsule.Min += n * 10f;
                capsule.Max += n * 10f;
                capsule.Radius = 10f;
                
                for (int i = 0; i < _capsule.Length; i++)
                {
                    _capsule[i].Capsule = capsule;
                }
            }

            VerletSimulator verletSimulator = VerletSimulators[0].VerletSimulator;

            // Assumes the constraint at index 8 is a FixedConstraint; the cast throws otherwise.
            // It is moved to this node's world position before physics runs.
            FixedConstraint fixedConstraint = (FixedConstraint)verletSimulator.Constraints[8];
            fixedConstraint.Position = Transform.WorldPosition;

            VerletSimulators[0].UpdatePhysics(gameTime);

            // With no player, the tail lies on a flat floor 75 below the owner with sideways
            // gravity, in place of the platform capsule.
            if (_owner.Player == null)
            {
                // Set after this frame's physics step, so the floor and gravity take effect on the
                // next update.
                float ground = _owner.Transform.WorldPosition.Y + 75f;
                BoundingCapsule2 capsule = new BoundingCapsule2(new Vector2(-1000, ground), new Vector2(1000, ground), 10f);
                VerletSimulators[0].PhysicsSimulator.Gravity = new Vector2(0.3f, 1.2f);

                for (int i = 0; i < _capsule.Length; i++)
                {
                    _capsule[i].Capsule = capsule;
                }                
            }
        }
        
        /// <summary>
        /// Pushes a single verlet, treated as a circle of radius 8, out of a capsule.
        /// </summary>
        class CapsuleConstraint : IConstraint
        {
            public CapsuleConstraint()
            {
                IsEnabled = true;
            }

            public Verlet Target { get; set; }

            public BoundingCapsule2 Capsule { get; set; }

            public bool IsEnabled { get; set; }

            public void Resolve(float inverseIterations)
            {
                // With a capsule radius of 10 the contact distance is 18. A gap of 12 pushes the
                // node 6 along the normal, leaving it exactly 18 away.
                float size = this.Capsule.Radius + 8f;

                Vector2 diff = this.Capsule.Distance(new BoundingCircle(this.Target.Position, 8f));

                if (diff.LengthSquared() < size * size)
                {
                    Vector2 normal = Vector2.Normalize(diff);
                    Vector2 pushBack = normal * size - diff;

                    this.Target.Position += pushBack;
                }
            }
        }
    }
}
