/*
 * Moves a thrown boomerang: it flies out losing 20 speed per update, turns back once its speed
 * would drop below zero, homes on its owner gaining 20 per update, and is destroyed on reaching
 * the owner, whose hand weapon becomes visible in its Catch state. Only the server looks for a
 * target, after the arming timer elapses and at most once per throw; the hit flag and target id
 * travel through WriteUpdate and ReadUpdate, and every peer plays the hit effects the first time
 * it sees the flag set.
 */
using Bismuth.Framework;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Actors.Weapons
{
    public class Boomerang : NetworkActor
    {
        bool _isReturning;

        /// <summary>
        /// The boomerang stays hidden and cannot hit until this timer elapses.
        /// </summary>
        readonly Timer _isArmedTimer = new Timer(50);
        bool _hasHit;
        bool _prevHasHit;
        ushort _hitActorId;

        Caveman _owner;
        BoomerangHand _weapon;

        ParticleEmitter _hitEmitter;
        ParticleEmitter _impactEmitter;

        public Boomerang()
        {
            Body.IgnoreGravity = true;
            IsCollisionEnabled = false;
            UseGroundRotation = false;
            ShadowScale = 0.3f;
        }

        public override void LoadContent(IContentManager contentManager)
        {
            base.LoadContent(contentManager);

            _hitEmitter = NodeTree.Find<ParticleEmitter>(this, "HitEmitter");
            _impactEmitter = NodeTree.Find<ParticleEmitter>(this, "ImpactEmitter");
        }

        public override void Update(GameTime gameTime)
        {
            var delta = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Owner and hand are looked up once, on the first Update, from OwnerId, so the owner's
            // player must have a caveman by then.
            if (_owner == null)
            {
                _owner = NetworkGame.FindPlayer(OwnerId).Caveman;
                _weapon = _owner.Weapon as BoomerangHand;
            }

            // Spins 0.02 radians per millisecond, about 0.32 radians in a 16 ms frame.
            Transform.Rotation += delta * 0.02f;

            if (_isReturning)
            {
                // Returning
                var p = Polar2.CreateFromVector(_owner.Transform.WorldPosition - Transform.WorldPosition);
                // The heading is re-aimed at the owner each update while speed grows by 20, so a
                // boomerang returning at 300 moves at 320 on the next update.
                p.R = Body.Velocity.Length() + 20;
                Body.Velocity = p.ToVector2();
            }
            else
            {
                // Flying away
                var p = Polar2.CreateFromVector(Body.Velocity);
                // Speed drops by a fixed 20 per update, not per unit of time: thrown at 600 it
                // reaches 0 after 30 updates and turns on the 31st, and on that update its
                // velocity is left unchanged.
                p.R -= 20f;

                if (p.R < 0)
                    _isReturning = true;
                else
                    Body.Velocity = p.ToVector2();
            }

            var bc = Collider.ToBoundingCapsule();

            // The Boomerang hit the owner.
            // Reestablish the boomerang hand.
            if (_isReturning && bc.Intersects(_owner.Collider.ToBoundingCapsule()))
            {
                _weapon.IsVisible = true;
                _weapon.State = BoomerangHandState.Catch;

                NetworkGame.Destroy(this);
            }

            Vector2 velocity = Vector2.Zero;
            // Only the server searches, after arming and before any hit, so one throw strikes at
            // most one actor; on other peers velocity stays zero.
            if (_isArmedTimer.Tick(gameTime) && !_hasHit && NetworkGame.IsServer)
            {
                for (int i = 0; i < World.PhysicsActors.Count; i++)
                {
                    var a = World.PhysicsActors[i] as NetworkActor;

                    if (a != null &&
                        a != _owner &&
                        a.IsCollisionEnabled &&
                        bc.Intersects(a.Collider.ToBoundingCapsule()))
                    {
                        // The impact velocity is kept before stopping; the first match is the
                        // one hit.
                        velocity = Body.Velocity;
                        Body.Velocity = Vector2.Zero;
                        _isReturning = true;
                        _hasHit = true;

                        _hitActorId = a.NetworkId;
                        break;
                    }
                }
            }

            // _prevHasHit makes the effects run once per throw, on the server right after
            // detection and on other peers after ReadUpdate delivers the flag.
            if (_hasHit && !_prevHasHit)
            {
                _prevHasHit = true;
                _hitEmitter.Emit();
                _impactEmitter.Emit();
                MainGame.Instance.SoundManager.PlayCue("club_hit_player");

                var a = NetworkGame.Find(_hitActorId) as NetworkActor;
                if (a != null)
                {
                    var p = a as Caveman;

                    // A helmeted caveman only loses the helmet, on the server; no knockback or
                    // damage follows.
                    if (p != null && p.HasHelmet)
                    {
                        if (p.NetworkGame.IsServer)
                            p.HasHelmet = false;
                    }
                    else
                    {
                        if (p != null)
                        {
                            p.SetHitBy(_owner.OwnerId);
                            p.Weapon.Interrupt();
                            p.ControlFactor = 0;
                            p.IdleFactor = 1;
                            p.IsStomping = false;
                            MainGame.Instance.SoundManager.PlayCue("hurts");
                        }

                        // Knockback adds 70 percent of the impact velocity, which is zero on peers
                        // that did not detect the hit, and subtracts 400 from the vertical
                        // velocity.
                        a.Body.Velocity += velocity * 0.7f;
                        a.Body.VelocityY -= 400;

                        a.TakeDamage(_owner, 1f);
                    }
                }
            }

            IsVisible = _isArmedTimer.HasElapsed;
        }

        public override void WriteUpdate(OutgoingMessage om)
        {
            base.WriteUpdate(om);
            om.Write(_isReturning);
            om.Write(_hasHit);

            // The target id is written only with a set hit flag, and ReadUpdate reads the fields
            // in the same order, so both methods must change together.
            if (_hasHit)
                om.Write(_hitActorId);
        }

        public override void ReadUpdate(IncomingMessage im)
        {
            base.ReadUpdate(im);
            _isReturning = im.ReadBoolean();
            _hasHit = im.ReadBoolean();

            if (_hasHit)
                _hitActorId = im.ReadUInt16();
        }
    }
}
