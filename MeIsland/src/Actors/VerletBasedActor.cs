/*
 * Base class for fixed, networked actors built from verlet nodes. Initialize collects descendant
 * nodes into typed lists, initializes the simulators, and links each platform and verlet physics
 * actor to its end verlets by name. UpdatePhysics steps the simulators, then copies verlet results
 * into platforms and physics actors. Spawn and update messages delegate to each NetworkVerletNode
 * in list order, so writer and reader must hold the same nodes in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using Bismuth.Framework.SceneGraph;
using MeIsland.Physics.VerletIntegration;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class VerletBasedActor : NetworkActor
    {
        private readonly List<VerletSimulatorNode> _verletSimulators = new List<VerletSimulatorNode>();
        private readonly List<IVerletNode> _verlets = new List<IVerletNode>();
        private readonly List<NetworkVerletNode> _networkVerlets = new List<NetworkVerletNode>();
        private readonly List<VerletPlatform> _platforms = new List<VerletPlatform>();
        private readonly List<VerletPhysicsActor> _verletPhysicsActors = new List<VerletPhysicsActor>();
        private readonly List<PhysicsActor> _physicsActors = new List<PhysicsActor>();

        public VerletBasedActor()
        {
            // The body is fixed; motion comes from the verlets instead.
            this.Body.IsFixed = true;
        }

        public List<VerletSimulatorNode> VerletSimulators { get { return this._verletSimulators; } }

        public List<IVerletNode> Verlets { get { return this._verlets; } }

        public List<NetworkVerletNode> NetworkVerlets { get { return this._networkVerlets; } }

        public List<VerletPlatform> Platforms { get { return this._platforms; } }

        public List<VerletPhysicsActor> VerletPhysicsActors { get { return this._verletPhysicsActors; } }

        public List<PhysicsActor> PhysicsActors { get { return this._physicsActors; } }

        public override void Initialize()
        {
            base.Initialize();

            NodeTree.FindAll(this, this._verletSimulators);
            NodeTree.FindAll(this, this._verlets);
            NodeTree.FindAll(this, this._networkVerlets);
            NodeTree.FindAll(this, this._platforms);
            NodeTree.FindAll(this, this._verletPhysicsActors);
            // PhysicsActors excludes this actor itself and any Platform.
            NodeTree.FindAll(this, physicsActor => physicsActor != this && !(physicsActor is Platform), this._physicsActors);

            for (var i = 0; i < this._verletSimulators.Count; i++)
            {
                this._verletSimulators[i].Initialize();
            }

            for (var i = 0; i < this._platforms.Count; i++)
            {
                var platform = this._platforms[i];
                // FirstOrDefault gives null when no verlet has the name. With duplicate names, the
                // first match in list order wins.
                platform.MinVerlet = this._verlets.FirstOrDefault(v => v.Name == platform.MinVerletName);
                platform.MaxVerlet = this._verlets.FirstOrDefault(v => v.Name == platform.MaxVerletName);
            }

            for (var i = 0; i < this._verletPhysicsActors.Count; i++)
            {
                var physicsActor = this._verletPhysicsActors[i];
                physicsActor.MinVerlet = this._verlets.FirstOrDefault(v => v.Name == physicsActor.MinVerletName);
                physicsActor.MaxVerlet = this._verlets.FirstOrDefault(v => v.Name == physicsActor.MaxVerletName);
            }
        }

        public virtual void UpdatePhysics(GameTime gameTime)
        {
            for (var i = 0; i < this._verletSimulators.Count; i++)
            {
                this._verletSimulators[i].UpdatePhysics(gameTime);
            }

            // This step must come after the simulator step so platforms pick up this frame's
            // verlet positions.
            for (var i = 0; i < this._platforms.Count; i++)
            {
                this._platforms[i].UpdateWorldValuesFromVerlets();
            }

            for (var i = 0; i < this._verletPhysicsActors.Count; i++)
            {
                this._verletPhysicsActors[i].UpdateWorldValuesFromVerlets();
            }
        }

        /// <summary>
        /// An empty override: per-frame motion comes only from UpdatePhysics, which a caller must
        /// invoke.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
        }

        public override void WriteSpawn(OutgoingMessage om)
        {
            // Base spawn data is written first and then each network verlet, matching the read
            // order in ReadSpawn.
            base.WriteSpawn(om);
            for (var i = 0; i < this._networkVerlets.Count; i++)
            {
                this._networkVerlets[i].WriteSpawn(om);
            }
        }

        public override void ReadSpawn(IncomingMessage im)
        {
            base.ReadSpawn(im);
            for (var i = 0; i < this._networkVerlets.Count; i++)
            {
                this._networkVerlets[i].ReadSpawn(im);
            }
        }

        /// <summary>
        /// Update messages carry only the verlet nodes' data. Unlike the spawn methods, this does
        /// not call the base.
        /// </summary>
        public override void WriteUpdate(OutgoingMessage om)
        {
            for (var i = 0; i < this._networkVerlets.Count; i++)
            {
                this._networkVerlets[i].Write(om);
            }
        }

        public override void ReadUpdate(IncomingMessage im)
        {
            for (var i = 0; i < this._networkVerlets.Count; i++)
            {
                this._networkVerlets[i].Read(im);
            }
        }
    }
}
