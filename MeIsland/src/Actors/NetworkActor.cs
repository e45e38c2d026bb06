/*
 * Adds network identity and serialization to a physics actor. Spawn messages carry position,
 * velocity and rotation, and update messages carry position and velocity. A received position is
 * eased toward unless it is far off, in which case it snaps.
 */
using MeIsland.Net;
using MeIsland.Physics;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using System;

namespace MeIsland.Actors {
	public class NetworkActor : PhysicsActor, INetworkActor {
	    public NetworkActor() {
			UpdateFrequency = 3;
			IsNetworkRelevant = true;
		}

		public ActorType Type { get; set; }
		public NetworkGame NetworkGame { get; set; }
		public UInt16 NetworkId { get; set; }
		public byte OwnerId { get; set; }
		public int UpdateFrequency { get; set; }
		public int UpdateFrequencyValue { get; set; }
		public bool IsNetworkRelevant { get; set; }
	 
		public void ForceUpdate() {
			UpdateFrequencyValue = Int32.MaxValue;
		}

		public virtual void WriteSpawn(OutgoingMessage om) { 
			om.Write(Body.Position);
			om.Write(Body.Velocity);
			om.Write(Body.Rotation);
		}

		/// <summary>
		/// Must read in the same order WriteSpawn writes: position, velocity, rotation.
		/// </summary>
		public virtual void ReadSpawn(IncomingMessage im) { 
			SetPosition(im.ReadVector2());
			Body.Velocity = im.ReadVector2();
			SetRotation(im.ReadSingle());
		}

		public virtual void WriteUpdate(OutgoingMessage om) {
			om.Write(Body.Position);
			om.Write(Body.Velocity);
		}

		public virtual void ReadUpdate(IncomingMessage im) {
			Vector2 newPosition = im.ReadVector2();
			Vector2 newVelocity = im.ReadVector2();
			// Position is blended and velocity is taken as sent. Rotation is not part of updates.
			SetPosition(Smooth(Body.Position, newPosition));
			Body.Velocity = newVelocity;
		}

		public float Smooth(float v1, float v2) {
			// Same rule as the vector version, per scalar: a gap over 100 snaps, otherwise the
			// value moves 10% of the way.
			if (Math.Abs(v1 - v2) > 100) {
				return v2;
			} else {
				return v1 + (v2 - v1) * 0.1f;
			}
		}

		/// <summary>
		/// Snaps when the gap is over 100 units (10000 squared), otherwise moves 10% of the way:
		/// going from 0 toward 50 gives 5.
		/// </summary>
		public Vector2 Smooth(Vector2 v1, Vector2 v2) {
			if (Vector2.DistanceSquared(v1, v2) > 10000) {
				return v2;
			} else {
				return v1 + (v2 - v1) * 0.1f;
			}
		}

		public virtual void Spawned() { }
		public virtual void Destroyed() { }
	}
}
