/*
 * Hammer weapon for a caveman, driven by a state machine over HammerState. UpdateInput runs only
 * on the server and picks the next State from fire input and from when animations stop. Clients
 * receive State through ReadUpdate, written by WriteUpdate in 3 bits. Update advances the charge,
 * feeds State to AttackAnimations and locks the owner's input during attacks. UpdateAttack applies
 * the hits. LoadContent must run before Bind, because Bind uses the AttackAnimations that
 * LoadContent creates. Bind detaches the hammer and its swing effect from the scene. Add and
 * Remove then attach and detach those nodes together with the owner-side helper nodes.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Animations;
using MeIsland.Earthquakes;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Physics.Colliders;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors.Weapons
{
    public class Hammer : Node, IWeapon, ILoadContent, IPrimitive
    {
        #region Fields

        /// <summary>
        /// Knockback reference points, attached to the owner by Add. Swing hits derive velocities
        /// from their world positions relative to the hammer's world position.
        /// </summary>
        private readonly Node _vectorMin = new Node();
        private readonly Node _vectorMax = new Node();

        /// <summary>
        /// Hit circle for the charged hammer blow, found in the hammer's own subtree by LoadContent
        /// and also drawn by Draw. _collider is the separate swing circle, with radius 60 and
        /// offset (40, -20), attached to the owner.
        /// </summary>
        private CircleCollider _hitCollider;
        private readonly CircleCollider _collider = new CircleCollider();

        private INode _parent;
        private INode _swingEffect;
        private INode _swingEffectParent;

        /// <summary>
        /// Wind-up time in milliseconds. _chargeToCharge counts up to it while in Charge. Releasing
        /// fire once it is exactly reached gives a Hammer blow instead of a Swing, and only after
        /// it is reached does Charge start to fill.
        /// </summary>
        private float _chargeToChargeTime = 300;
        private float _chargeToCharge;

        /// <summary>
        /// Strength of the current attack. A swing sets it to 0.5, and a hammer blow takes the
        /// accumulated Charge. UpdateInput compares it with 0.5 to choose between the airborne end
        /// animations.
        /// </summary>
        private float _attackPower;
        /// <summary>
        /// One-shot flag. Update sets it when a Swing or Hammer begins, and the attack methods
        /// consume it, so a swing sweeps for hits once and the swing sound plays once.
        /// </summary>
        private bool _attackTrigger;

        private ParticleEmitter _hitEmitter = new ParticleEmitter();
        private ParticleEmitter _smashEmitter;

        /// <summary>
        /// Actors already struck during the current hammer hit window, so that each actor takes at
        /// most one hit per window.
        /// </summary>
        private readonly List<PhysicsActor> _hasBeenHit = new List<PhysicsActor>(16);

        /// <summary>
        /// State seen on the previous UpdateHammerHitGround call, used to detect transitions out of
        /// Hammer.
        /// </summary>
        private HammerState _prevState;

        #endregion

        #region Constructors

        public Hammer()
        {
            _vectorMin.Transform.Position = new Vector2(200, -200);
            _vectorMax.Transform.Position = new Vector2(600, -600);

            _collider.Transform.Position = new Vector2(40, -20);
            _collider.Radius = 60;
        }

        #endregion

        #region Properties

        public AnimationManager<HammerState> AttackAnimations { get; set; }

        public IAnimation ChargeAnimation { get; set; }
        public IAnimation SwingAnimation { get; set; }
        public IAnimation HammerAnimation { get; set; }
        public IAnimation HammerEndAirAnimation { get; set; }
        public IAnimation HammerEndGroundAnimation { get; set; }
        public IAnimation HammerEndRollAnimation { get; set; }

        public HammerState State { get; set; }

        public float Charge { get; private set; }

        public Caveman Owner { get; private set; }

        #endregion

        #region Methods

        public void Bind(Caveman owner)
        {
            Owner = owner;

            // Requires LoadContent to have created AttackAnimations.
            AttackAnimations.Bind(Owner);
            AttackAnimations.BindResetter(Owner.AnimationResetter);

            // The hammer and the swing effect are removed from their parents here and kept with
            // those parents, so Add can put them back in the same place.
            _parent = Parent;
            _parent.Children.Remove(this);

            _smashEmitter = NodeTree.Find<ParticleEmitter>(Owner, "HammerSmashEmitter");
            _swingEffect = NodeTree.Find(Owner, "HammerSwingEffect");
            _swingEffectParent = _swingEffect.Parent;
            _swingEffectParent.Children.Remove(_swingEffect);
        }

        public void Add()
        {
            _parent.Children.Add(this);

            _swingEffectParent.Children.Add(_swingEffect);

            Owner.Children.Add(_vectorMin);
            Owner.Children.Add(_vectorMax);
            Owner.Children.Add(_collider);
        }

        public void Remove()
        {
            _parent.Children.Remove(this);

            _swingEffectParent.Children.Remove(_swingEffect);

            Owner.Children.Remove(_vectorMin);
            Owner.Children.Remove(_vectorMax);
            Owner.Children.Remove(_collider);
        }

        public void LoadContent(IContentManager contentManager)
        {
            _hitCollider = NodeTree.Find<CircleCollider>(this);

            ChargeAnimation = contentManager.Load<Animation>("Animations/Weapons/Hammer/Charge", true);
            SwingAnimation = contentManager.Load<IAnimation>("Animations/Weapons/Hammer/Swing", true);
            HammerAnimation = contentManager.Load<Animation>("Animations/Weapons/Hammer/Hammer", true);
            HammerEndAirAnimation = contentManager.Load<Animation>("Animations/Weapons/Hammer/HammerEndAir", true);
            HammerEndGroundAnimation = contentManager.Load<Animation>("Animations/Weapons/Hammer/HammerEndGround", true);
            HammerEndRollAnimation = contentManager.Load<Animation>("Animations/Weapons/Hammer/HammerEndRoll", true);

            AttackAnimations = new AnimationManager<HammerState>();
            AttackAnimations.Add(HammerState.Charge, ChargeAnimation);
            AttackAnimations.Add(HammerState.Swing, SwingAnimation);
            AttackAnimations.Add(HammerState.Hammer, HammerAnimation);
            AttackAnimations.Add(HammerState.HammerEndAir, HammerEndAirAnimation);
            AttackAnimations.Add(HammerState.HammerEndGround, HammerEndGroundAnimation);
            AttackAnimations.Add(HammerState.HammerEndRoll, HammerEndRollAnimation);

            // Swing starts with no blend-in. The end animations also start instantly but blend out
            // over 300 ms. Update keeps the owner's input ignored while any of those blend-outs
            // runs.
            AttackAnimations[HammerState.Swing].BlendIn.Duration = 0;

            AttackAnimations[HammerState.Hammer].BlendIn.Duration = 100;
            AttackAnimations[HammerState.Hammer].BlendOut.Duration = 0.001f;

            AttackAnimations[HammerState.HammerEndAir].BlendIn.Duration = 0;
            AttackAnimations[HammerState.HammerEndAir].BlendOut.Duration = 300;
            AttackAnimations[HammerState.HammerEndGround].BlendIn.Duration = 0;
            AttackAnimations[HammerState.HammerEndGround].BlendOut.Duration = 300;
            AttackAnimations[HammerState.HammerEndRoll].BlendIn.Duration = 0;
            AttackAnimations[HammerState.HammerEndRoll].BlendOut.Duration = 300;
        }

        public void Reset()
        {
            Owner.IgnoreInput = false;

            // Clears the input lock and puts both the weapon and its animation manager back to
            // None.
            State = AttackAnimations.CurrentState = HammerState.None;
            AttackAnimations.Reset();
        }

        /// <summary>
        /// Used on a weapon whose owner is hit. It drops any stored charge and cancels only a
        /// charge in progress; Swing and Hammer states continue.
        /// </summary>
        public void Interrupt()
        {
            Charge = 0;
            _chargeToCharge = 0;
            if (State == HammerState.Charge)
            {
                State = HammerState.None;
            }
        }

        public void UpdateInput(PlayerInput input)
        {
            // Only the server decides state changes; clients get State from ReadUpdate.
            if (!Owner.NetworkGame.IsServer)
                return;

            bool fireDown = input.FireA.IsPressed;

            // Swing, Hammer and the three end states each hold until their animation stops, and
            // fire input is ignored meanwhile. Their checks return before the disabling conditions
            // and charge logic below.
            if (State == HammerState.Swing)
            {
                if (SwingAnimation.State == AnimationState.Stopped)
                {
                    State = HammerState.None;
                }
                return;
            }

            if (State == HammerState.Hammer)
            {
                if (HammerAnimation.State == AnimationState.Stopped)
                {
                    // On the ground the blow ends in EndGround. In the air, power above 0.5 gives
                    // EndRoll and anything else gives EndAir. For example, Charge 0.8 when
                    // airborne gives EndRoll, and full wind-up with 0.5 gives EndAir.
                    State = Owner.IsOnGround ? HammerState.HammerEndGround : (_attackPower > 0.5f ? HammerState.HammerEndRoll : HammerState.HammerEndAir);
                }
                return;
            }

            if (State == HammerState.HammerEndAir)
            {
                if (HammerEndAirAnimation.State == AnimationState.Stopped)
                {
                    State = HammerState.None;
                }
                return;
            }

            if (State == HammerState.HammerEndGround)
            {
                if (HammerEndGroundAnimation.State == AnimationState.Stopped)
                {
                    State = HammerState.None;
                }
                return;
            }

            if (State == HammerState.HammerEndRoll)
            {
                if (HammerEndRollAnimation.State == AnimationState.Stopped)
                {
                    State = HammerState.None;
                }
                return;
            }

            // A stunned, drowning or panicking owner, one with no world, or one whose body Y is
            // below the world bounds' minimum Y, cannot start or keep charging.
            if (Owner.IsStunned || Owner.IsDrowning || Owner.IsPanicking || Owner.World == null || Owner.Body.Position.Y < Owner.World.Bounds.Min.Y)
            {
                State = HammerState.None;
                return;
            }

            // Releasing fire ends the charge. A completed wind-up (clamped to exactly 300) gives
            // Hammer, and an earlier release gives Swing.
            if (State == HammerState.Charge && !fireDown)
            {
                if (_chargeToCharge == _chargeToChargeTime)
                {
                    State = HammerState.Hammer;
                    return;
                }

                State = HammerState.Swing;
                return;
            }

            // Holding fire from None starts a charge and keeps State at Charge while fire stays
            // pressed.
            if (fireDown)
            {
                State = HammerState.Charge;
            }
        }

        public override void Update(GameTime gameTime)
        {
            switch (State)
            {
                // Outside an attack, any leftover charge and wind-up are discarded.
                case HammerState.None:

                    Charge = 0;
                    _chargeToCharge = 0;
                    break;

                case HammerState.Charge:

                    // The wind-up is clamped to _chargeToChargeTime so the equality test in
                    // UpdateInput can match. After it, Charge fills at 0.0005 per ms once the
                    // Charge blend-in has finished, which means 2000 ms from 0 to the cap of 1.
                    if (_chargeToCharge < _chargeToChargeTime)
                    {
                        _chargeToCharge += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                        if (_chargeToCharge > _chargeToChargeTime)
                            _chargeToCharge = _chargeToChargeTime;
                    }
                    else if (!AttackAnimations[HammerState.Charge].BlendIn.IsBlending)
                    {
                        Charge += (float)gameTime.ElapsedGameTime.TotalMilliseconds * .0005f;
                        if (Charge > 1)
                            Charge = 1;
                    }

                    break;

                case HammerState.Swing:

                    // _chargeToCharge is still non-zero only on the first Update after entering
                    // Swing or Hammer. Zeroing it makes this setup run once per attack: it sets
                    // the power, arms the trigger and clears the hit list.
                    if (_chargeToCharge > 0)
                    {
                        _chargeToCharge = 0;
                        _attackPower = 0.5f;
                        Charge = 0;

                        _attackTrigger = true;
                        _hasBeenHit.Clear();
                    }

                    break;

                case HammerState.Hammer:

                    if (_chargeToCharge > 0)
                    {
                        _chargeToCharge = 0;
                        _attackPower = Charge;
                        Charge = 0;

                        _attackTrigger = true;
                        _hasBeenHit.Clear();
                    }

                    break;
            }

            // Scrubs the charge animation by charge instead of playing it; with a 20-frame
            // animation, Charge 0.5 shows frame 10.
            if (State == HammerState.Charge && !AttackAnimations[HammerState.Charge].BlendIn.IsBlending)
            {
                ChargeAnimation.FrameTime = ChargeAnimation.FrameCount * Charge;
            }

            AttackAnimations.CurrentState = State;
            AttackAnimations.Update(gameTime);

            // Movement input stays locked through the attack and end states and through the 300 ms
            // end blend-outs after them.
            Owner.IgnoreInput = State == HammerState.Swing
                                || State == HammerState.Hammer
                                || State == HammerState.HammerEndAir
                                || State == HammerState.HammerEndGround
                                || State == HammerState.HammerEndRoll
                                || AttackAnimations[HammerState.HammerEndAir].BlendOut.IsBlending
                                || AttackAnimations[HammerState.HammerEndGround].BlendOut.IsBlending
                                || AttackAnimations[HammerState.HammerEndRoll].BlendOut.IsBlending;
        }

        /// <summary>
        /// Swing hits are applied in a single sweep. Otherwise the ground-smash check runs before
        /// the hammer hit test, because the check records _prevState.
        /// </summary>
        public void UpdateAttack(GameTime gameTime)
        {
            if (State == HammerState.Swing)
            {
                UpdateSwingAttack();
            }
            else
            {
                UpdateHammerHitGround();
                UpdateHammerAttack();
            }
        }

        #region Private Methods

        /// <summary>
        /// Runs its hit sweep only on the Update that armed the trigger. Every other damageable
        /// actor whose capsule meets the swing circle is affected.
        /// </summary>
        private void UpdateSwingAttack()
        {
            if (_attackTrigger)
            {
                _attackTrigger = false;

                MainGame.Instance.SoundManager.PlayCue("swing");

                for (int i = 0; i < Owner.World.PhysicsActors.Count; i++)
                {
                    PhysicsActor physicsActor = Owner.World.PhysicsActors[i];
                    if (physicsActor != Owner && physicsActor.CanTakeDamage)
                    {
                        BoundingCircle boundingCircle = _collider.ToBoundingCircle();
                        if (physicsActor.Collider.ToBoundingCapsule().Intersects(boundingCircle))
                        {
                            var caveman = physicsActor as Caveman;

                            // A helmet absorbs the swing. The server removes it, the actor is
                            // pushed along the _vectorMin offset scaled by its inverse mass, and
                            // no damage is dealt.
                            if (caveman != null && caveman.HasHelmet)
                            {
                                if (caveman.NetworkGame.IsServer)
                                    caveman.HasHelmet = false;

                                Vector2 force = _vectorMin.Transform.WorldPosition - Transform.WorldPosition;
                                physicsActor.Body.Velocity = force * physicsActor.Body.InverseMass;

                                Owner.ImpactEmitter.Emit();

                                continue;
                            }

                            // Blends 30% of the near offset with 70% of the far offset. If the
                            // hammer sits at the owner's origin and the owner is unrotated and
                            // unscaled, this gives (60, -60) + (420, -420) = (480, -480).
                            const float p = .7f;

                            Vector2 vectorMin = _vectorMin.Transform.WorldPosition - Transform.WorldPosition;
                            Vector2 vectorMax = _vectorMax.Transform.WorldPosition - Transform.WorldPosition;
                            physicsActor.Body.Velocity = vectorMin * (1 - p) + vectorMax * p;

                            if (caveman != null)
                            {
                                caveman.SetHitBy(Owner.OwnerId);
                                caveman.Weapon.Interrupt();

                                caveman.ControlFactor = 0;
                                caveman.IdleFactor = 1;

                                MainGame.Instance.SoundManager.PlayCue("club_hit_player");
                                MainGame.Instance.SoundManager.PlayCue("hurts");

                                caveman.IsStomping = false;
                                caveman.HitEmitter.Emit();
                                Owner.ImpactEmitter.Emit();
                            }
                            physicsActor.TakeDamage(Owner, 1);
                        }
                    }
                }

                _attackPower = 0;
            }
        }

        /// <summary>
        /// The charged blow deals damage over a window of animation frames rather than on one
        /// frame. _hasBeenHit limits each actor to one hit per window.
        /// </summary>
        private void UpdateHammerAttack()
        {
            if (_attackTrigger)
            {
                _attackTrigger = false;
                MainGame.Instance.SoundManager.PlayCue("swing");
            }

            HammerState state = AttackAnimations.CurrentState;

            // Active frames: Hammer after frame time 6, EndAir before 4, and EndRoll before 8.
            // EndGround is not listed; the ground smash handles that case instead.
            if (state == HammerState.Hammer && HammerAnimation.FrameTime > 6 ||
                state == HammerState.HammerEndAir && HammerEndAirAnimation.FrameTime < 4 ||
                state == HammerState.HammerEndRoll && HammerEndRollAnimation.FrameTime < 8)
            {
                for (int i = 0; i < Owner.World.PhysicsActors.Count; i++)
                {
                    PhysicsActor physicsActor = Owner.World.PhysicsActors[i];
                    if (physicsActor != Owner && physicsActor.CanTakeDamage && !_hasBeenHit.Contains(physicsActor))
                    {
                        BoundingCircle boundingCircle = _hitCollider.ToBoundingCircle();
                        if (physicsActor.Collider.ToBoundingCapsule().Intersects(boundingCircle))
                        {
                            _hasBeenHit.Add(physicsActor);

                            _hitEmitter.ParticleLayer = Owner.ImpactEmitter.ParticleLayer;
                            _hitEmitter.Transform.Position = (physicsActor.Transform.WorldPosition + boundingCircle.Center)*0.5f;
                            _hitEmitter.Emit();

                            MainGame.Instance.SoundManager.PlayCue("club_hit_player");
                            
                            // Launch speed. It drops to 10 for a helmeted caveman, who loses the
                            // helmet on the server but is not stunned or hurt by the sound and
                            // stun steps.
                            float speed = 900;

                            var caveman = physicsActor as Caveman;
                            if (caveman != null)
                            {
                                if (caveman.HasHelmet)
                                {
                                    if (caveman.NetworkGame.IsServer)
                                        caveman.HasHelmet = false;

                                    speed = 10;
                                }
                                else
                                {
                                    MainGame.Instance.SoundManager.PlayCue("hurts");

                                    caveman.SetHitBy(Owner.OwnerId);
                                    caveman.Weapon.Interrupt();

                                    caveman.ControlFactor = 0;
                                    caveman.IdleFactor = 1;

                                    caveman.IsStomping = false;

                                    caveman.DoStun();
                                }
                            }

                            physicsActor.IsOnGround = false;
                            
                            // The direction runs from the owner to the target, raised by 100 units
                            // in -Y before normalizing. For a target 100 units to the right at
                            // equal height: (100, -100) normalized times 900 gives about (636,
                            // -636).
                            Vector2 velocity = physicsActor.Body.Position - Owner.Body.Position;
                            velocity.Y -= 100;
                            velocity.Normalize();

                            physicsActor.Body.Velocity = velocity * speed;

                            physicsActor.TakeDamage(Owner, 1);
                            
                        }
                    }
                }
            }
            else
            {
                // Clearing between windows lets the next blow hit the same actors again.
                if (_hasBeenHit.Count > 0)
                    _hasBeenHit.Clear();
            }
        }

        private void UpdateHammerHitGround()
        {
            // A blow that lands on the ground triggers the smash. One that ends in the air only
            // plays a release sound.
            if (_prevState == HammerState.Hammer && State == HammerState.HammerEndGround)
            {
                HammerHitGround();
            }

            if (_prevState == HammerState.Hammer && State == HammerState.HammerEndAir)
            {
                MainGame.Instance.SoundManager.PlayCue("club_swing_release");
            }

            _prevState = State;
        }

        private void HammerHitGround()
        {
            // The smash affects only verlet platforms; on other platforms nothing happens.
            var verletPlatform = Owner.Platform as VerletPlatform;
            if (verletPlatform == null)
                return;

            _smashEmitter.ParticleLayer = NodeTree.Find<ParticleLayer>(verletPlatform, "HammerSmashLayer");
            _smashEmitter.ParticleLayer.ParticleSystem.Pool = MainGame.Instance.Pool;
            _smashEmitter.Emit();

            MainGame.Instance.BattleScene.EarthquakeManager.Push(new EarthquakeY(20));
            MainGame.Instance.SoundManager.PlayCue("HammerSmash");

            // Splits a downward push of 1000 between the platform's two ends by where the owner
            // stands. Factor 0 puts all of it on MinVerlet. Factor 0.25 gives MinVerlet +750 and
            // MaxVerlet +250.
            float positionFactor = ComputeGroundPositionFactor(Owner.Body.Position);
            var verticalForce = new Vector2(0, 1000);
            verletPlatform.MinVerlet.Body.VelocityY += (verticalForce*(1 - positionFactor)).Y;
            verletPlatform.MaxVerlet.Body.VelocityY += (verticalForce*positionFactor).Y;

            for (int i = 0; i < Owner.World.PhysicsActors.Count; i++)
            {
                PhysicsActor physicsActor = Owner.World.PhysicsActors[i];
                // Every other damageable actor standing on the same platform instance is thrown up
                // by 800 and marked airborne. The owner bounces up by 400.
                if (physicsActor != Owner && physicsActor.CanTakeDamage && physicsActor.IsOnGround && ReferenceEquals(physicsActor.Platform, verletPlatform))
                {
                    physicsActor.Body.VelocityY -= 800;
                    physicsActor.IsOnGround = false;
                }
            }

            Owner.Body.VelocityY -= 400;
            Owner.IsOnGround = false;
        }

        /// <summary>
        /// Returns the owner's X position as a fraction along the platform, measured from the
        /// platform's Min end. The value is not clamped, so positions past either end fall outside
        /// 0 to 1.
        /// </summary>
        private float ComputeGroundPositionFactor(Vector2 position)
        {
            CapsuleCollider colliderA = Owner.Collider;
            CapsuleCollider colliderB = Owner.Platform.Collider;

            // Height of the owner's collider center above the platform's axis. It adds the owner
            // capsule's scaled radius and half height, its local Y offset, and the platform
            // capsule's scaled radius.
            float height = (colliderA.Radius + colliderA.Height*0.5f)*colliderA.Transform.WorldScale
                + colliderA.Transform.Position.Y + colliderB.Radius*colliderB.Transform.WorldScale;

            BoundingCapsule2 boundingCapsule = colliderB.ToBoundingCapsule();

            Vector2 diff = boundingCapsule.Max - boundingCapsule.Min;

            // Shifts the Min end by that height along MathUtil.Skew of the reversed axis,
            // normalized. The owner's X is then measured from there. For example, shifted Min X
            // 100, diff.X 400 and owner X 300 give 0.5.
            Vector2 offset = Vector2.Normalize(MathUtil.Skew(-diff))*height;

            float x = position.X - (boundingCapsule.Min + offset).X;

            return x/diff.X;
        }
        
        /// <summary>
        /// 3 bits carry values 0 to 7. ReadUpdate must read the same bit count in the same position
        /// of the message.
        /// </summary>
        public void WriteUpdate(OutgoingMessage om)
        {
            NetworkMessageHelper.WriteBits(om, (int)State, 3);
        }
        public void ReadUpdate(IncomingMessage im)
        {
            State = (HammerState)NetworkMessageHelper.ReadBits(im, 3);
        }
        #endregion

        /// <summary>
        /// Debug outline of the hammer's hit circle.
        /// </summary>
        public void Draw(PrimitiveBatch primitiveBatch)
        {
            var primitiveBrush = new PrimitiveBrush
                                 {
                                     BorderAlignment = BorderAlignment.Outside,
                                     BorderThickness = 6,
                                     BorderColor = Color.GreenYellow,
                                     FillColor = Color.Transparent,
                                 };

            BoundingCircle boundingCircle = _hitCollider.ToBoundingCircle();
            primitiveBatch.DrawCircle(boundingCircle.Center, boundingCircle.Radius, primitiveBrush);
        }

        #endregion
    }
}
