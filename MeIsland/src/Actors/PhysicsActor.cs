/*
 * Base actor that ties a PhysicsBody to the node transform and picks damping from ground, water or
 * air. It carries a grounded actor along with its moving platform and tilts it to match that
 * platform. For an airborne actor it finds the nearest platform at greater Y along a vertical
 * line. Platform and zone lookups read World, and the capsule work needs the Collider child found
 * in LoadContent. Position and velocity can be exchanged through PositionInfo and VelocityInfo,
 * and reading adds the received values instead of replacing them.
 */
using System;
using System.Xml.Serialization;
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Physics;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Actors.Zones;
using MeIsland.Physics;
using MeIsland.Physics.Colliders;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;
namespace MeIsland.Actors {
	public class PhysicsActor : Actor, ILoadContent, ISprite, IPrimitive {
	    public PhysicsActor() {
			Body = new PhysicsBody(Transform);
			AirEnvironment = new EnvironmentInfo {
				Damping = 0.999f,
				MaxVelocity = 200,
			};
            GroundEnvironment = new EnvironmentInfo
			{
                Damping = 0.9f,
                MaxVelocity = 200,
			};
			WaterEnvironment = new EnvironmentInfo
			{
				Damping = 0.95f,
				MaxVelocity = 100,
			};
			Bounciness = 0.5f;
			GroundImpact = 0.5f;
			IsPhysicsEnabled = true;
			IsCollisionEnabled = true;
			UseGroundRotation = true;
			CanTakeDamage = true;
		}

		public virtual void LoadContent(IContentManager contentManager) {
			// Collider stays null when no child named Collider exists. Draw then draws nothing,
			// and FollowIsland skips the platform search and the tilt.
			Collider = NodeTree.Find<CapsuleCollider>(this, "Collider");
		}



		public BattleWorld World { get; set; }
		public Platform Platform { get; set; }
		public BoundingBox2 ZoomBox { get; set; }
		public IPhysicsBody Body { get; private set; }
		public CapsuleCollider Collider { get; private set; }
		public Vector2 LeaveGroundVelocity = Vector2.Zero;
		public Vector2 ShadowOffset = Vector2.Zero;
		public float ShadowScale = 1.0f;

		public bool IsFixed {
			get { return Body.IsFixed; }
			set { Body.IsFixed = value; }
		}
		public float Mass {
			get { return Body.Mass; }
			set { Body.Mass = value; }
		}
		public float Elasticity {
			get { return Body.Elasticity; }
			set { Body.Elasticity = value; }
		}
		public EnvironmentInfo AirEnvironment { get; set; }
		public EnvironmentInfo GroundEnvironment { get; set; }
		public EnvironmentInfo WaterEnvironment { get; set; }
		public float Bounciness { get; set; }
		public float GroundImpact { get; set; }

		public bool IsOnGround { get; set; }
		public bool IsPhysicsEnabled { get; set; }
		public bool IsCollisionEnabled { get; set; }
		public bool UseGroundRotation { get; set; }
		public bool CanTakeDamage { get; set; }

        public void SetPosition(Vector2 value) {
            // Setting the previous value as well leaves previous and current equal after a
            // teleport.
            Body.PreviousPosition = Body.Position = value;
		}

		public void SetRotation(float value) {
            Body.PreviousRotation = Body.Rotation = value;
        }

		public bool IsOverlappingZone<T>() where T : Zone {
			if (World == null) {
				return false;
			}
			for (int i = 0; i < World.Zones.Count; i++) {
				Zone zone = World.Zones[i];
				if (zone is T) {
					// The body position is moved into the zone's local space by the inverse world
					// matrix, so a rotated or scaled zone is tested against its untransformed
					// Bounds.
					Vector2 actorPosition = Vector2.Transform(Body.Position, Matrix.Invert(zone.Transform.WorldMatrix));
					if (zone.Bounds.Contains(actorPosition)) {
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Ground wins over water, and water over air. Only Damping is applied here, with the same
        /// value on both axes.
        /// </summary>
        public void ApplyEnvironment() {
            if (IsOnGround) {
               Body.Damping = new Vector2(GroundEnvironment.Damping);
				return;
			}
			if (IsOverlappingZone<WaterZone>()) {
				Body.Damping = new Vector2(WaterEnvironment.Damping);
				return;
			}
			Body.Damping = new Vector2(AirEnvironment.Damping);
		} 

        public void FollowIsland(GameTime gameTime) {
			// Requires Platform to be set whenever IsOnGround is true.
			if (IsOnGround) {
				float delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				// A zero frame time gives a zero leave velocity instead of a division by zero.
				float inv = delta > 0.0f ? 1.0f / delta : 0.0f;
				Vector2 previous = Body.Position;
				Transform.Position = Body.Position = Vector2.Transform(Body.Position, Platform.MovedTransform);
				// Platform displacement per millisecond, scaled to per second: a 2 unit move over
				// a 16 ms frame gives 125.
				LeaveGroundVelocity = (Body.Position - previous) * inv * 1000.0f;
			}

			if (Collider != null) {
				BoundingCapsule2 bcA = Collider.ToBoundingCapsule();
				if (!IsOnGround) {
					FindNearestPlatform(bcA);
				}
				// Tilt fades with the gap to the platform: the weight reaches 0 when the gap
				// beyond the summed radii is 200 units (200 * 0.005 = 1), and 100 units gives half
				// the platform rotation. Overlap clamps to full weight.
				// Needs Platform to be set, either earlier or by FindNearestPlatform.
				if (UseGroundRotation && Platform != null) {
					BoundingCapsule2 bcB = Platform.Collider.ToBoundingCapsule();
					float radiiSum = bcA.Radius + bcB.Radius;
					Vector2 diff = BoundingCapsule2.Distance(bcA, bcB);
					float penetration = diff.Length() - radiiSum;
					float distanceWeight = 1.0f - MathHelper.Clamp(penetration * 0.005f, 0.0f, 1.0f);
					Transform.Rotation = Body.Rotation = distanceWeight * Platform.Transform.Rotation;
				}
			}
		}

		/// <summary>
		/// Uses the same fade as the tilt in FollowIsland and stores each platform's weight on that
		/// platform, then returns the sum. A platform that overlaps or touches gets 1, and one 200
		/// or more units beyond the radii gets 0.
		/// </summary>
		float ComputeDistanceWeights(BoundingCapsule2 bcA) {
			float totalWeight = 0;
			for (int p = 0; p < World.Platforms.Count; p++) {
				Platform platform = World.Platforms[p];
				BoundingCapsule2 bcB = platform.Collider.ToBoundingCapsule();
				float radiiSum = bcA.Radius + bcB.Radius;
				Vector2 diff = BoundingCapsule2.Distance(bcA, bcB);
				float penetration = diff.Length() - radiiSum;
				float distanceWeight = 1.0f - MathHelper.Clamp(penetration * 0.005f, 0.0f, 1.0f);
				platform.DistanceWeight = distanceWeight;
				totalWeight += distanceWeight;
			}
			return totalWeight;
		}

		void FindNearestPlatform(BoundingCapsule2 bcA) {
			// A vertical line through the capsule's Max end point.
			Line2 lineA = new Line2(bcA.Max, bcA.Max + new Vector2(0, 1));
			float nearestDistance = float.MaxValue;
			for (int p = 0; p < World.Platforms.Count; p++) {
				Platform platform = World.Platforms[p];
				BoundingCapsule2 bcB = platform.Collider.ToBoundingCapsule();
				// Only platforms whose segment spans that X strictly, with Min left of Max, are
				// considered.
				if (bcA.Max.X > bcB.Min.X && bcA.Max.X < bcB.Max.X) {
					Line2 lineB = new Line2(bcB.Min, bcB.Max);
					Vector2 intersection = lineA.Intersection(lineB);
					// A positive distance means the platform line lies at a greater Y than the
					// capsule end, and the smallest such gap wins. If no platform qualifies,
					// Platform keeps its previous value.
					float distance = intersection.Y - bcA.Max.Y;
					if (distance > 0 && distance < nearestDistance) {
						Platform = platform;
						nearestDistance = distance;
					}

				}
			}
		}

		public virtual void Collision(CollisionInfo a, CollisionInfo b) { }
		public virtual void CollisionGround() { }
		public virtual void LeaveGround() { }
		public virtual void Bounce(Vector2 force) { }
		public virtual void TakeDamage(Actor by, float amount) { }

		public virtual void Draw(PrimitiveBatch primitiveBatch) {
			if (Collider == null) {
				return;
			}
			PrimitiveBrush brush = new PrimitiveBrush {
				BorderAlignment = BorderAlignment.Center,
				BorderThickness = 4.0f,
				BorderColor = Color.Turquoise * 0.8f,
				FillColor = Color.Transparent,
			};
			if (IsOnGround) {
				brush.BorderColor = Color.HotPink * 0.8f;
			}
			BoundingCapsule2 boundingCapsule = Collider.ToBoundingCapsule();
			// The capsule is drawn as one thick line between its end points, with the diameter as
			// its width. Hot pink marks a grounded actor.
			brush.BorderThickness = boundingCapsule.Radius * 2.0f;
			primitiveBatch.DrawLine(boundingCapsule.Min, boundingCapsule.Max, brush);
		}

		public virtual void Draw(ISpriteBatch spriteBatch) { }

		public virtual void Write(PositionInfo info) {
			info.IsFixed = Body.IsFixed;
			info.Mass = Body.Mass;
			info.Position = Body.Position;
		}

		public virtual void Read(PositionInfo info) {
			// Adds the received position as an offset instead of assigning it.
			Body.Position += info.Position;
		}

		public virtual void Write(VelocityInfo info) {
			info.IsFixed = Body.IsFixed;
			info.Mass = Body.Mass;
			info.Elasticity = Body.Elasticity;
			info.Velocity = Body.Velocity;
		}

		public virtual void Read(VelocityInfo info) {
			// Velocity is likewise added to the current one.
			Body.Velocity += info.Velocity;
		}
	}
}
