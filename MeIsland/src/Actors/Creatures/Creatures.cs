/*
 * Flying creatures that drift between random points, get knocked down by a caveman's hit, and
 * share their death over the network. On the server, Update picks a fly zone the first time it
 * runs, picks a new target on a random timer and pushes the velocity toward that target. Once the
 * fly-away timer fires, the creature heads for an exit point and is destroyed when it is just
 * outside the world bounds. Death is carried by the killer's owner id: TakeDamage sets it on the
 * server and WriteUpdate/ReadUpdate copy it to clients. Every peer then detects the change to dead
 * to play a sound, emit particles and, for Creature, spawn a power-up for the killer. TinyMosquito
 * repeats this logic with a fixed fly box and a random off-screen exit instead of zones and
 * factories.
 */
using System;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Net;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace MeIsland.Actors.Creatures
{
    public class Creature : NetworkActor
    {
        /// <summary>
        /// Static scratch lists shared by every Creature instance; FindFlyZone fills them with
        /// search results and clears them right after use.
        /// </summary>
        private static readonly List<CreatureFlyZone> _flyZones = new List<CreatureFlyZone>();
        private static readonly List<ActorFactory> _factories = new List<ActorFactory>();

        public string Animation { get; set; }
        public bool FlipAccordingToDirection { get; set; }

        private CreatureFlyZone _flyZone;
        /// <summary>
        /// World-space box that random targets are drawn from: the chosen zone's bounds shifted by
        /// the zone's world position.
        /// </summary>
        private BoundingBox2 _flyBox;
        /// <summary>
        /// Exit point the creature steers to once it starts flying away.
        /// </summary>
        private Vector2 _flyAwayTarget;
        private readonly Timer _targetTimer;
        private readonly Timer _flyAwayTimer;
        private readonly Timer _destroyTimer;
        private Vector2 _targetPosition;
        private float _angularVelocity;
        private PowerUps.PowerUp _powerUp = new PowerUps.PowerUp();
        /// <summary>
        /// Power-up choice, drawn from RandomHelper.Next(0, 6) in the constructor and sent in the
        /// spawn message so every peer spawns the same power-up.
        /// </summary>
        private int _powerUpIndex;
        private bool _isDead;
        /// <summary>
        /// Last frame's death state; comparing it with _isDead finds the single frame on which
        /// death begins.
        /// </summary>
        private bool _prevIsDead;
        private bool _flyAway;
        private INode _drawGroup;
        private IAnimation _animation;
        /// <summary>
        /// Owner id of the caveman that landed the kill; zero means alive, and any nonzero value
        /// marks the creature dead.
        /// </summary>
        private byte _killedBy;
        private ParticleEmitter _destroyEmitter = new ParticleEmitter();

        public Creature()
        {
            ShadowScale = 0.35f;
            Body.IgnoreGravity = true;
            Body.Elasticity = 0.8f;
            Bounciness = 0.5f;
            GroundImpact = 0.5f;
            AirEnvironment = new EnvironmentInfo { Damping = 0.999f, MaxVelocity = 1500 };
            GroundEnvironment = new EnvironmentInfo { Damping = 0.95f, MaxVelocity = 1500 };
            WaterEnvironment = new EnvironmentInfo { Damping = 0.8f, MaxVelocity = 1000 };
            // Each instance gets random intervals: a retarget interval between 1000 and 6000 and a
            // fly-away delay between 15000 and 30000. Removal happens 4000 after death.
            _targetTimer = new Timer(RandomHelper.Next(1000, 6000), true);
            _flyAwayTimer = new Timer(RandomHelper.Next(15000, 30000), false);
            _destroyTimer = new Timer(4000, false);
            _powerUpIndex = RandomHelper.Next(0, 6);
        }

        public override void WriteSpawn(OutgoingMessage om)
        {
            base.WriteSpawn(om);
            // Appended after the base spawn data, so ReadSpawn must read it back at the same
            // point.
            om.Write((byte)_powerUpIndex);
        }

        public override void ReadSpawn(IncomingMessage im)
        {
            base.ReadSpawn(im);
            _powerUpIndex = im.ReadByte();
        }

        public override void Initialize()
        {
            base.Initialize();
            _destroyEmitter.ParticleLayer = NodeTree.Find<ParticleLayer>(World, "CavemanDestroyLayer");
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);
            _drawGroup = NodeTree.Find(this, "DrawGroup");
            // Animation holds the content name to load and must be set before LoadContent runs.
            _animation = contentManager.Load<IAnimation>(Animation, true);
            _animation.Bind(this);
            _animation.Play();
            _powerUp.LoadContent(contentManager);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
            // Death is recomputed every frame from the replicated byte, so clients learn of a kill
            // only through ReadUpdate.
            _isDead = _killedBy > 0;
            _animation.Update(gameTime);

            if (FlipAccordingToDirection)
                Transform.FlipX = Body.VelocityX > 0 && !_isDead;

            // Only the server steers, and it stops steering a dead creature.
            if (NetworkGame.IsServer && !_isDead)
            {
                if (_flyZone == null)
                    FindFlyZone();

                UpdateTarget(gameTime);
                UpdateMovement();
            }

            if (_isDead)
            {
                var elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // Spin follows horizontal speed: with VelocityX 200 and a 16 ms frame, rotation
                // grows by 200 × 0.03 × 16 × 0.001 = 0.096 per frame. Gravity is switched back on
                // so the body falls.
                _angularVelocity = Body.Velocity.X * 0.03f;
                _drawGroup.Transform.Rotation += _angularVelocity * elapsed * 0.001f;
                Body.IgnoreGravity = false;

                _animation.Stop();

                // Only the server removes the body, once the 4000 destroy timer has run out.
                if (NetworkGame.IsServer && _destroyTimer.Tick(gameTime))
                    NetworkGame.Destroy(this);
            }

            // Runs once per peer on the first frame death is seen, whether the kill was local or
            // arrived through ReadUpdate.
            if (_isDead && !_prevIsDead)
            {
                var player = NetworkGame.FindPlayer(_killedBy);

                // A power-up appears only if the killer's player and caveman can still be found.
                if (player != null && player.Caveman != null)
                    SpawnPowerUp(player.Caveman);

                MainGame.Instance.SoundManager.PlayCue("AnimalHit");

                _destroyEmitter.Transform.Position = Transform.WorldPosition;
                _destroyEmitter.Emit();
            }

            _prevIsDead = _isDead;
        }

        private void UpdateTarget(GameTime gameTime)
        {
            // While flying away, UpdateMovement keeps steering toward the exit point. The creature
            // is removed as soon as it leaves the world bounds while still within the 20 margin of
            // them.
            if (_flyAway)
            {
                var bounds = World.Bounds;

                if (!bounds.Contains(Body.Position) && bounds.Intersects(Body.Position + new BoundingBox2(-20f, 20f))) // Add margin
                {
                    NetworkGame.Destroy(this);
                }
            }
            else
            {
                // When the timer interval has elapsed..
                if (_targetTimer.Tick(gameTime))
                {
                    // The interval is drawn again on every firing, so retargeting never settles
                    // into a fixed rhythm.
                    _targetTimer.Interval = RandomHelper.Next(1000, 6000);
                    // Randomize new target location
                    _targetPosition = RandomHelper.Next(_flyBox.Min, _flyBox.Max);
                }

                // Checked only while not yet flying away, so the switch to the exit target happens
                // once.
                if (_flyAwayTimer.Tick(gameTime))
                {
                    _targetPosition = _flyAwayTarget;
                    _flyAway = true;
                }
            }
        }

        /// <summary>
        /// Needs at least one CreatureFlyZone and one ActorFactory whose ActorType equals this
        /// creature's Type in the scene tree; indexing an empty list throws. One of each is picked
        /// at random.
        /// </summary>
        private void FindFlyZone()
        {
            var root = NodeTree.GetRoot(this);
            NodeTree.FindAll(root, _flyZones);
            _flyZone = _flyZones[RandomHelper.Next(0, _flyZones.Count)];
            _flyZones.Clear();

            _flyBox = _flyZone.Transform.WorldPosition + _flyZone.Bounds;
            _targetPosition = RandomHelper.Next(_flyBox.Min, _flyBox.Max);

            NodeTree.FindAll(root, a => a.ActorType == Type, _factories);
            var factory = _factories[RandomHelper.Next(0, _factories.Count)];
            // The exit point is the chosen factory's world position plus its spawn offset.
            _flyAwayTarget = factory.Transform.WorldPosition + factory.SpawnPosition.GetValue();
            _factories.Clear();
        }

        /// <summary>
        /// Adds a fixed nudge per frame toward the target: 4 horizontally up to a speed of 250, and
        /// 10 vertically up to 200. Nothing slows the creature near the target, so it overshoots
        /// and swings back around it.
        /// </summary>
        private void UpdateMovement()
        {
            if (Body.PositionX > _targetPosition.X && Body.VelocityX > -250f)
                Body.VelocityX -= 4f;

            if (Body.PositionX < _targetPosition.X && Body.VelocityX < 250f)
                Body.VelocityX += 4f;

            if (Body.PositionY > _targetPosition.Y && Body.VelocityY > -200f)
                Body.VelocityY -= 10f;

            if (Body.PositionY < _targetPosition.Y && Body.VelocityY < 200f)
                Body.VelocityY += 10f;
        }

        /// <summary>
        /// Acts only on the server and only for caveman attackers. The first hit kills, later hits
        /// are ignored, and amount is not used.
        /// </summary>
        public override void TakeDamage(Actor by, float amount)
        {
            var attacker = by as Caveman;

            if (attacker != null && _killedBy == 0 && NetworkGame.IsServer)
            {
                _killedBy = attacker.OwnerId;
            }
        }

        /// <summary>
        /// Reuses the single _powerUp instance. Its fields must be set before Setup and before it
        /// is added to the world.
        /// </summary>
        private void SpawnPowerUp(Caveman target)
        {
            _powerUp.Index = _powerUpIndex;
            _powerUp.World = World;
            _powerUp.Target = target;
            _powerUp.Transform.Position = Transform.WorldPosition;
            _powerUp.Setup();
            World.Add(_powerUp);
        }

        public override void WriteUpdate(OutgoingMessage om)
        {
            base.WriteUpdate(om);
            // Appended after the base update data; ReadUpdate reads it at the same position.
            om.Write(_killedBy);
        }

        public override void ReadUpdate(IncomingMessage im)
        {
            base.ReadUpdate(im);
            _killedBy = im.ReadByte();
        }

        public override void Draw(PrimitiveBatch primitiveBatch)
        {
            base.Draw(primitiveBatch);

            var brush = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Outside,
                BorderThickness = 0,
                BorderColor = Color.Transparent,
                FillColor = Color.Yellow
            };

            // Marks the current steering target with a small yellow dot.
            primitiveBatch.DrawCircle(_targetPosition, 5f, brush);
        }

        public override void Destroyed()
        {
            base.Destroyed();
            // Emits the destruction burst at the final position on every removal, including a
            // fly-away exit.
            _destroyEmitter.Transform.Position = Transform.WorldPosition;
            _destroyEmitter.Emit();
        }
    }

    /// <summary>
    /// Behaves exactly as Creature; its overrides only call the base methods.
    /// </summary>
    public class Bat : Creature
    {
        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// Behaves exactly as Creature; its overrides only call the base methods.
    /// </summary>
    public class Bee : Creature
    {
        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// Scene node whose Bounds, in local space, give the area a Creature may wander in; Draw
    /// outlines it using the node's world matrix.
    /// </summary>
    public class CreatureFlyZone : Node, IPrimitive
    {
        public BoundingBox2 Bounds { get; set; }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            var brush = new PrimitiveBrush
            {
                BorderThickness = 4.0f,
                BorderColor = Color.Orange
            };

            primitiveBatch.DrawRectangle(Bounds, Vector2.Zero, brush, Transform.WorldMatrix);
        }
    }

    /// <summary>
    /// Works like Creature, but uses the FlyBox property instead of zones, spawns no power-up and
    /// sends no spawn data. Its exit point is chosen only when the fly-away timer fires.
    /// </summary>
    public class TinyMosquito : NetworkActor
    {
        public string Animation { get; set; }
        public BoundingBox2 FlyBox { get; set; }

        private readonly Timer _targetTimer;
        private readonly Timer _flyAwayTimer;
        private readonly Timer _destroyTimer;
        private Vector2 _targetPosition;
        private float _angularVelocity;
        private bool _isDead;
        private bool _prevIsDead;
        private bool _flyAway;
        private INode _drawGroup;
        private IAnimation _animation;
        private byte _killedBy;
        private ParticleEmitter _destroyEmitter = new ParticleEmitter();

        public TinyMosquito()
        {
            ShadowScale = 0.1f;
            Body.IgnoreGravity = true;
            Body.Elasticity = 0.8f;
            Bounciness = 0.5f;
            GroundImpact = 0.5f;
            AirEnvironment = new EnvironmentInfo { Damping = 0.999f, MaxVelocity = 1500 };
            GroundEnvironment = new EnvironmentInfo { Damping = 0.95f, MaxVelocity = 1500 };
            WaterEnvironment = new EnvironmentInfo { Damping = 0.8f, MaxVelocity = 1000 };
            FlyBox = new BoundingBox2(400, 180, 880, 300);
            // The first target is taken from this default box in the constructor, so changing
            // FlyBox later affects only later targets.
            _targetPosition = RandomHelper.Next(FlyBox.Min, FlyBox.Max);
            _targetTimer = new Timer(RandomHelper.Next(1000, 6000), true);
            // Leaves sooner than a Creature: the fly-away delay is between 8000 and 16000.
            _flyAwayTimer = new Timer(RandomHelper.Next(8000, 16000), false);
            _destroyTimer = new Timer(4000, false);
        }

        public override void Initialize()
        {
            base.Initialize();
            _destroyEmitter.ParticleLayer = NodeTree.Find<ParticleLayer>(World, "CavemanDestroyLayer");
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);
            _drawGroup = NodeTree.Find(this, "DrawGroup");
            _animation = contentManager.Load<IAnimation>(Animation, true);
            _animation.Bind(this);
            _animation.Play();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);
            _isDead = _killedBy > 0;
            _animation.Update(gameTime);

            if (NetworkGame.IsServer && !_isDead)
            {
                UpdateTarget(gameTime);
                UpdateMovement();
            }

            if (_isDead)
            {
                var elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                _angularVelocity = Body.Velocity.X * 0.03f;
                _drawGroup.Transform.Rotation += _angularVelocity * elapsed * 0.001f;
                Body.IgnoreGravity = false;

                _animation.Stop();

                if (NetworkGame.IsServer && _destroyTimer.Tick(gameTime))
                    NetworkGame.Destroy(this);
            }

            // Only a sound and particles here; a mosquito kill grants no power-up.
            if (_isDead && !_prevIsDead)
            {
                MainGame.Instance.SoundManager.PlayCue("AnimalHit");

                _destroyEmitter.Transform.Position = Transform.WorldPosition;
                _destroyEmitter.Emit();
            }

            _prevIsDead = _isDead;
        }

        private void UpdateTarget(GameTime gameTime)
        {
            if (_flyAway)
            {
                var bounds = World.Bounds;

                if (!bounds.Contains(Body.Position) && bounds.Intersects(Body.Position + new BoundingBox2(-20f, 20f))) // Add margin
                {
                    NetworkGame.Destroy(this);
                }
            }
            else
            {
                // When the timer interval has elapsed..
                if (_targetTimer.Tick(gameTime))
                {
                    _targetTimer.Interval = RandomHelper.Next(1000, 6000);
                    // Randomize new target location
                    _targetPosition = RandomHelper.Next(FlyBox.Min, FlyBox.Max);
                }

                if (_flyAwayTimer.Tick(gameTime))
                {
                    var bounds = World.Bounds;
                    // RandomHelper.Next() picks a side: with world X from 0 to 1280, the exit X is
                    // −100 or 1380. Y stays 100 below the top and 300 above the bottom.
                    _targetPosition.X = RandomHelper.Next() ? bounds.Min.X - 100 : bounds.Max.X + 100;
                    _targetPosition.Y = RandomHelper.Next(bounds.Min.Y + 100, bounds.Max.Y - 300);
                    _flyAway = true;
                }
            }
        }

        private void UpdateMovement()
        {
            if (Body.PositionX > _targetPosition.X && Body.VelocityX > -250f)
                Body.VelocityX -= 4f;

            if (Body.PositionX < _targetPosition.X && Body.VelocityX < 250f)
                Body.VelocityX += 4f;

            if (Body.PositionY > _targetPosition.Y && Body.VelocityY > -200f)
                Body.VelocityY -= 10f;

            if (Body.PositionY < _targetPosition.Y && Body.VelocityY < 200f)
                Body.VelocityY += 10f;
        }

        public override void TakeDamage(Actor by, float amount)
        {
            var attacker = by as Caveman;

            if (attacker != null && _killedBy == 0 && NetworkGame.IsServer)
            {
                _killedBy = attacker.OwnerId;
            }
        }

        public override void WriteUpdate(OutgoingMessage om)
        {
            base.WriteUpdate(om);
            om.Write(_killedBy);
        }

        public override void ReadUpdate(IncomingMessage im)
        {
            base.ReadUpdate(im);
            _killedBy = im.ReadByte();
        }

        public override void Draw(PrimitiveBatch primitiveBatch)
        {
            base.Draw(primitiveBatch);

            var brush = new PrimitiveBrush
                {
                    BorderAlignment = BorderAlignment.Outside,
                    BorderThickness = 0,
                    BorderColor = Color.Transparent,
                    FillColor = Color.Yellow
                };

            primitiveBatch.DrawCircle(_targetPosition, 5f, brush);
        }

        public override void Destroyed()
        {
            base.Destroyed();
            _destroyEmitter.Transform.Position = Transform.WorldPosition;
            _destroyEmitter.Emit();
        }
    }
}
