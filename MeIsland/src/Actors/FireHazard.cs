/*
 * A fire that, once activated, spreads inward from both ends of its parent platform's collider and
 * knocks back any caveman touching a burning part. Initialize finds the enclosing BattleWorld and
 * Platform and the named emitters; Update keeps calling it while no world has been found. Activate
 * and Reset toggle IsActive and restart the spread at Radius. While active, Update grows the
 * spread up to half the platform height, emits fire at evenly spaced points across the burning
 * ends, and tests each caveman against the burning fraction of the collider.
 */
using Bismuth.Framework;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class FireHazard : Actor, IPrimitive
    {
        private IParticleEmitter _fireEmitter;
        private IParticleEmitter _lightningEmitter;
        private BattleWorld _world;
        private Platform _platform;
        /// <summary>
        /// Length burning in from each end of the platform, between Radius and half the collider
        /// height.
        /// </summary>
        private float _spread;
        private float _timer;

        public float Radius
        {
            get;
            set;
        }

        public float SpreadSpeed
        {
            get;
            set;
        }

        public FireHazard()
        {
            Radius = 60;
            SpreadSpeed = 0.006f;
            _spread = Radius;
        }

        public override void Initialize()
        {
            // The hazard stays idle until Activate is called.
            IsActive = false;
            _world = NodeTree.FindParent<BattleWorld>(this);
            _platform = NodeTree.FindParent<Platform>(this);
            _fireEmitter = NodeTree.Find<IParticleEmitter>(this, "FireEmitter");
            _lightningEmitter = NodeTree.Find<IParticleEmitter>(this, "LightningEmitter");
            _spread = Radius;

            // Outside a BattleWorld the emitter binding is skipped, and Update retries Initialize
            // every frame.
            if (_world == null)
                return;

            ParticleEmitterTree.Bind(this, _world.ParticleLayerLookup);
        }

        public void Activate()
        {
            if (IsActive)
                return;

            IsActive = true;
            _spread = Radius;

            // Lightning strikes 60 inside each end: with a collider height of 400 it appears at
            // +140 and −140.
            float offset = _platform.Collider.Height * 0.5f - 60;

            _lightningEmitter.Transform.Position = new Vector2(offset, 0);
            _lightningEmitter.Emit();

            _lightningEmitter.Transform.Position = new Vector2(-offset, 0);
            _lightningEmitter.Emit();

            MainGame.Instance.SoundManager.PlayCue("Lightning");
        }

        public void Reset()
        {
            if (!IsActive)
                return;

            IsActive = false;
            _spread = Radius;

            MainGame.Instance.SoundManager.PlayCue("FireOff");
        }

        public override void Update(GameTime gameTime)
        {
            if (_world == null)
                Initialize();

            if (!IsActive)
                return;

            float halfHeight = _platform.Collider.Height * 0.5f;
            // At 0.006 per millisecond, growing from 60 to a half height of 200 takes about 23
            // seconds.
            _spread += (float)gameTime.ElapsedGameTime.TotalMilliseconds * SpreadSpeed;

            if (_spread > halfHeight)
                _spread = halfHeight;

            UpdateEmit(gameTime);

            var collider = _platform.Collider.ToBoundingCapsule();
            // Spread as a fraction of the full height, so it tops out at 0.5, where the two
            // burning halves meet.
            float normedSpread = _spread / _platform.Collider.Height;

            for (int i = 0; i < _world.Cavemen.Count; i++)
            {
                var caveman = _world.Cavemen[i];
                var cavemanCollider = caveman.Collider.ToBoundingCapsule();
                var distanceInfo = BoundingCapsule2.DistanceInfo(collider, cavemanCollider);

                // Location1 is the position of the contact along the platform capsule, from 0 to
                // 1. A caveman burns when it lies within the burning fraction of either end and
                // its distance is less than Radius.
                if (distanceInfo.Location1 > 0 && distanceInfo.Location1 < normedSpread ||
                    distanceInfo.Location1 < 1 && distanceInfo.Location1 > 1 - normedSpread)
                {
                    if (distanceInfo.Distance.LengthSquared() < Radius * Radius)
                    {
                        MainGame.Instance.SoundManager.PlayCue("hurts");

                        var push = new Vector2(400, -700);

                        // The sign of the horizontal push depends on which half of the platform
                        // the contact lies in.
                        if (distanceInfo.Location1 < 0.5)
                            push.X = -push.X;

                        caveman.Body.Velocity = push;
                        // The knocked-back caveman loses control, is made airborne, and has its
                        // stomp cancelled and disabled.
                        caveman.ControlFactor = 0;
                        caveman.IsOnGround = false;
                        caveman.IsStomping = false;
                        caveman.CanStomp = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds up frame time and emits once per EmitRate interval, several times on a long frame.
        /// An EmitRate of zero or less emits nothing.
        /// </summary>
        private void UpdateEmit(GameTime gameTime)
        {
            // Emit.
            if (_fireEmitter.EmitRate > 0)
            {
                _timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                while (_timer > _fireEmitter.EmitRate)
                {
                    _timer -= _fireEmitter.EmitRate;
                    Emit();
                }
            }
        }

        private void Emit()
        {
            float halfHeight = _platform.Collider.Height * 0.5f;
            // Example: Radius 60 and _spread 200 give numFires (int)(200 / 120) + 1 = 2 and
            // spreadPerFire 100. With a half height of 300 the fires sit at 240 and 140, mirrored
            // at −240 and −140.
            int numFires = (int)(_spread / (2 * Radius)) + 1;
            float spreadPerFire = _spread / numFires;

            for (int i = 0; i < numFires; i++)
            {
                float posX = halfHeight - spreadPerFire * i - Radius;
                EmitFireAt(posX);
                EmitFireAt(-posX);
            }
        }

        private void EmitFireAt(float positionX)
        {
            _fireEmitter.Transform.Position = new Vector2(positionX, 0);
            _fireEmitter.Emit();
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            var brush = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Inside,
                BorderThickness = 4,
                BorderColor = Color.Red * 0.8f,
                FillColor = Color.Transparent
            };

            var collider = _platform.Collider.ToBoundingCapsule();
            // Outlines two circles of Radius, each _spread in from an end of the capsule axis.
            var direction = Vector2.Normalize(collider.Max - collider.Min) * _spread;
            primitiveBatch.DrawCircle(collider.Min + direction, Radius, brush);
            primitiveBatch.DrawCircle(collider.Max - direction, Radius, brush);
        }
    }
}
