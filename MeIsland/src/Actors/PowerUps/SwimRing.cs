using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Graphics;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using Bismuth.Framework.Physics;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Worlds;
using Bismuth.Framework.SceneGraph;

namespace MeIsland.Actors.PowerUps
{
    /// <summary>
    /// Turns a Caveman's water environment on and off depending on whether he holds a ring. While
    /// owned, it floats him near the surface line, lets him swim after a short stay in the swim
    /// band, and takes the ring away after a jump out of the water or after 5000 ms spent in the
    /// band. A ring with no owner sinks and spins until it falls below the world bounds and removes
    /// itself. DropSwimRing clones the ring into the world at its world transform so that copy can
    /// sink.
    /// </summary>
    public class SwimRing : Actor, ILoadContent
    {
        /// <summary>
        /// Swimming only starts after 100 ms inside the swim band.
        /// </summary>
        private readonly Timer _swimTimer = new Timer(100, false);
        /// <summary>
        /// Advanced only while in the swim band, so this is 5000 ms of time in the water.
        /// </summary>
        private readonly Timer _durationTimer = new Timer(5000, false);

        private IAnimation _spawnAnimation;

        private bool _hasJumped;

        #region Properties

        public Caveman Owner { get; set; }
        
        public bool IsInSwimZone { get; set; }

        /// <summary>
        /// Taken from the owner while owned, or set by DropSwimRing on a clone; UpdateSink needs it
        /// for the bounds and removal.
        /// </summary>
        public BattleWorld World { get; private set; }

        #endregion

        #region Methods

        public void Reset()
        {
            _durationTimer.Reset();
            _spawnAnimation.Reset();
            _spawnAnimation.Play();

            _hasJumped = false;
        }

        public virtual void LoadContent(IContentManager contentManager)
        {
            _spawnAnimation = contentManager.Load<IAnimation>("Animations/SwimRing/Spawn", true);
            _spawnAnimation.Bind(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (Owner == null)
            {
                UpdateSink(gameTime);
                return;
            }

            // Ring holders get lighter water damping, 0.96 against 0.8.
            Owner.WaterEnvironment = Owner.HasSwimRing
                ? new EnvironmentInfo() { Damping = 0.96f, MaxVelocity = 1000f }
                : new EnvironmentInfo() { Damping = 0.8f, MaxVelocity = 1000f };

            if (!Owner.HasSwimRing)
                return;

            _spawnAnimation.Update(gameTime);

            World = Owner.World;

            if (World == null)
                return;

            // The swim band is Y between 580 and 640.
            IsInSwimZone = Owner.Body.Position.Y > 580f && Owner.Body.Position.Y < 640f;

            Owner.IsSwimming = IsInSwimZone && _swimTimer.HasElapsed;

            // Leaving the band restarts the 100 ms delay.
            if (!IsInSwimZone)
                _swimTimer.Reset();

            _swimTimer.Tick(gameTime);

            // When time runs out in the water the owner is kicked up by 500 and loses the ring.
            if (IsInSwimZone && _durationTimer.Tick(gameTime))
            {
                Owner.Body.VelocityY -= 500f;

                Owner.HasSwimRing = false;
            }

            UpdateInput();

            ApplyWaterPhysics();

            // A jump out of the water followed by leaving the band also takes the ring away.
            if (_hasJumped && !IsInSwimZone)
            {
                Owner.HasSwimRing = false;
            }
        }

        private void UpdateInput()
        {
            PlayerInput playerInput = Owner.Player.PlayerInput;
            
            if (playerInput == null)
                return;

            // A jump needs swimming, a fresh press, CanJump and a ControlFactor of at least 0.1.
            if (Owner.IsSwimming && playerInput.Jump.IsPressed && Owner.CanJump && Owner.ControlFactor >= 0.1f)
            {
                Owner.Body.VelocityY = -100;

                Owner.Jump();

                _hasJumped = true;
            }
        }

        private void ApplyWaterPhysics()
        {
            float blowingHoleY = 600f;
            float offset = 17f;

            // The surface line sits 17 above 600, at 583.
            blowingHoleY = blowingHoleY - offset;

            if (Owner.Body.PositionY > blowingHoleY)
            {
                Owner.IsStomping = false;

                // Below 583 the owner gets a steady lift of 20 plus 0.3 per unit of depth. At Y
                // 603 that is 6, so 26 in total this update.
                Owner.Body.VelocityY -= 20f;

                float force = (Owner.Body.Position.Y - blowingHoleY) * 0.3f;

                Owner.Body.VelocityY -= force;

                // Clearing ground and stomping keeps the owner floating instead of landing.
                Owner.IsOnGround = false;
            }
        }

        private void UpdateSink(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            Vector2 pos = Transform.Position;

            // Sinks at 0.16 units per ms, 160 per second, and turns 0.002 per ms.
            pos.Y += dt * 0.16f;

            Transform.Position = pos;

            Transform.Rotation += dt * 0.002f;

            // Removed once 100 below the world's bottom bound.
            if (Transform.Position.Y > World.Bounds.Max.Y + 100f)
            {
                World.Remove(this);
            }
        }

        public void DropSwimRing()
        {
            Owner.IsSwimming = false;

            var islandWorld = World as IslandWorld;
            // A splash at the owner's X happens only when the world is an IslandWorld.
            if (islandWorld != null)
                islandWorld.Splash(Owner.Body.Position.X, -50f);

            var ring = NodeTree.Clone<SwimRing>(this);
            Owner.World.Add(ring);

            // The clone gets this ring's world and its world transform values so that it appears
            // where the worn ring was.
            ring.World = this.World;
            ring.Transform.Position = this.Transform.WorldPosition;
            ring.Transform.Rotation = this.Transform.WorldRotation;
            ring.Transform.Scale = this.Transform.WorldScale;
            ring.Transform.FlipX = this.Transform.WorldFlipX;
            ring.Transform.FlipY = this.Transform.WorldFlipY;
            ring.IsVisible = true;
        }

        public override INode Clone()
        {
            // Creating a SwimRing here means the clone has this class's behaviour; CopyTo fills in
            // the rest from this node.
            INode node = new SwimRing();
            this.CopyTo(node);
            return node;
        }
        #endregion
    }
}
