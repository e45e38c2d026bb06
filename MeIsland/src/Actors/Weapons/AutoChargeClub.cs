/*
 * Implements a club that charges by itself while fire is released and swings when fire is pressed,
 * driven by a three-state machine (None, Charge, Swing) that is sent over the network. UpdateInput
 * picks the state on the server from input and the owner's condition. Update follows State: it
 * builds Charge, latches it into the attack power when a swing starts, and drives the animations.
 * UpdateAttack then applies that power once to each damageable actor overlapping the club's
 * circle. LoadContent must run before Bind, and Bind before Add or Remove, because each uses what
 * the one before it sets.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.SceneGraph;
using MeIsland.Animations;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Physics.Colliders;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors.Weapons
{
    public class AutoChargeClub : Node, IWeapon, ILoadContent, IPrimitive
    {
        /// <summary>
        /// Hit area tested in UpdateAttack; Add parents it to the owner, not to the club node.
        /// </summary>
        private readonly CircleCollider _collider = new CircleCollider();
        /// <summary>
        /// Charge latched when a swing starts; UpdateAttack consumes it and zeroes it, so each
        /// swing hits only once.
        /// </summary>
        private float _attackPower;

        /// <summary>
        /// Node the club hung under before Bind detached it; Add and Remove attach and detach
        /// against it.
        /// </summary>
        private INode _parent;

        public AutoChargeClub()
        {
            _collider.Transform.Position = new Vector2(30f, -20f);
            _collider.Radius = 40f;
        }

        public AnimationManager<ClubState> AttackAnimations { get; private set; }
        public IAnimation ChargeAnimation { get; private set; }
        public IAnimation SwingAnimation { get; private set; }

        public ClubState State { get; private set; }
        /// <summary>
        /// Ranges from 0 to 1 and grows by one per second of charging.
        /// </summary>
        public float Charge { get; private set; }

        public Caveman Owner { get; private set; }

        public void LoadContent(IContentManager contentManager)
        {
            ChargeAnimation = contentManager.Load<Animation>("Animations/Weapons/AutoChargeClub/Charge", true);
            SwingAnimation = contentManager.Load<Animation>("Animations/Weapons/AutoChargeClub/Swing", true);

            AttackAnimations = new AnimationManager<ClubState>();
            AttackAnimations.Add(ClubState.Charge, ChargeAnimation);
            AttackAnimations.Add(ClubState.Swing, SwingAnimation);

            // Charge starts playing on entry and resumes instead of rewinding, and its frame is
            // set from Charge in Update anyway; the zero blend durations make the switch from
            // charging to swinging instant.
            AttackAnimations[ClubState.Charge].PlayOnEnter = true;
            AttackAnimations[ClubState.Charge].ResetOnEnter = false;
            AttackAnimations[ClubState.Charge].BlendOut.Duration = 0f;
            AttackAnimations[ClubState.Swing].BlendIn.Duration = 0f;
        }

        public void Bind(Caveman owner)
        {
            Owner = owner;
            AttackAnimations.Bind(Owner);
            AttackAnimations.BindResetter(Owner.AnimationResetter);

            // Parent must be set here, or _parent.Children throws; the club stays detached until
            // Add is called.
            _parent = Parent;
            _parent.Children.Remove(this);
        }

        public void Add()
        {
            _parent.Children.Add(this);
            Owner.Children.Add(_collider);
        }

        public void Remove()
        {
            _parent.Children.Remove(this);
            Owner.Children.Remove(_collider);
        }

        public void Reset()
        {
            // Returns to idle, clears the input lock that Update sets during a swing, and resets
            // the animation manager.
            Owner.IgnoreInput = false;
            AttackAnimations.CurrentState = State = ClubState.None;
            AttackAnimations.Reset();
        }

        public void Interrupt()
        {
            // Called on a caveman when it is hit (see UpdateAttack): it drops any built charge and
            // cancels charging, but a swing already under way carries on.
            Charge = 0f;
            if (State == ClubState.Charge)
            {
                State = ClubState.None;
            }
        }

        public void UpdateInput(PlayerInput input)
        {
            // State is decided only on the server; other machines take it from ReadUpdate.
            if (!Owner.NetworkGame.IsServer)
            {
                return;
            }

            bool isFirePressed = input.FireA.IsPressed;

            if (State == ClubState.Swing)
            {
                // A swing ends only once its animation has stopped and fire is released, so
                // holding fire does not chain swings; charging then starts again from zero,
                // because Update zeroed Charge when the swing began.
                if (SwingAnimation.State == AnimationState.Stopped && !isFirePressed)
                {
                    State = ClubState.Charge;
                }

                return;
            }

            // An owner that is stunned, drowning, panicking, without a world or with Y below the
            // world's minimum cannot charge or swing; None makes Update drop the charge.
            if (Owner.IsStunned || Owner.IsDrowning || Owner.IsPanicking || Owner.World == null || Owner.Body.Position.Y < Owner.World.Bounds.Min.Y)
            {
                State = ClubState.None;
                return;
            }

            // Charge builds while fire is released; pressing fire is what triggers the swing
            // below.
            if (State != ClubState.Swing && !Owner.IgnoreInput && !isFirePressed)
            {
                State = ClubState.Charge;
            }
            else if (State == ClubState.Charge && !AttackAnimations[ClubState.Charge].BlendIn.IsBlending)
            {
                // A swing needs the charge animation to have finished blending in, the owner not
                // stomping, and some charge; a press with zero charge is ignored.
                if (isFirePressed && !Owner.IsStomping && Charge > 0f)
                {
                    State = ClubState.Swing;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (State == ClubState.None)
            {
                Charge = 0f;
            }
            else if (State == ClubState.Swing)
            {
                if (Charge > 0f)
                {
                    // Latches only on the first Swing frame; zeroing Charge stops later frames of
                    // the same swing from latching again.
                    _attackPower = Charge;
                    Charge = 0f;
                }
            }
            else if (State == ClubState.Charge && !Owner.IsStomping && !AttackAnimations[ClubState.Charge].BlendIn.IsBlending)
            {
                // Adds the elapsed seconds, so full charge takes one second: a 16.7 ms frame adds
                // about 0.0167.
                Charge += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                if (Charge > 1f)
                {
                    Charge = 1f;
                }
            }

            // Sets the charge animation's frame from the charge: at 0.5 it shows the frame halfway
            // through.
            ChargeAnimation.FrameTime = ChargeAnimation.FrameCount * Charge;

            // While the owner is stomping, the club's animations are parked in None and not
            // advanced, unless a swing is under way.
            if (Owner.IsStomping && State != ClubState.Swing)
            {
                AttackAnimations.CurrentState = ClubState.None;
            }
            else
            {
                AttackAnimations.CurrentState = State;
                AttackAnimations.Update(gameTime);
            }

            // Owner input is locked exactly while swinging.
            Owner.IgnoreInput = (State == ClubState.Swing);
        }

        public void UpdateAttack(GameTime gameTime)
        {
            // Nothing to apply unless Update latched a charge since the last call.
            if (_attackPower <= 0f)
            {
                return;
            }

            MainGame.Instance.SoundManager.PlayCue("swing");

            for (int physicsActorsIndex = 0; physicsActorsIndex < Owner.World.PhysicsActors.Count; physicsActorsIndex++)
            {
                PhysicsActor physicsActor = Owner.World.PhysicsActors[physicsActorsIndex];
                if (physicsActor == Owner || !physicsActor.CanTakeDamage)
                {
                    continue;
                }

                var hit = _collider.ToBoundingCircle();

                if (physicsActor.Collider.ToBoundingCapsule().Intersects(hit))
                {
                    var caveman = physicsActor as Caveman;
                    // A helmet absorbs the hit: it is removed (on the server only), the target
                    // gets the zero-power knockback and takes no damage.
                    if (caveman != null && caveman.HasHelmet)
                    {
                        if (caveman.NetworkGame.IsServer)
                        {
                            caveman.HasHelmet = false;
                        }

                        physicsActor.Body.Velocity = Punch(0f);
                        continue;
                    }

                    physicsActor.Body.Velocity = Punch(_attackPower);

                    if (caveman != null)
                    {
                        // Credits the attacker, cancels the victim's own charge and zeroes its
                        // control before damage is applied.
                        caveman.SetHitBy(Owner.OwnerId);
                        caveman.Weapon.Interrupt();
                        caveman.ControlFactor = 0f;
                        caveman.IdleFactor = 1f;
                        MainGame.Instance.SoundManager.PlayCue("club_hit_player");
                        MainGame.Instance.SoundManager.PlayCue("hurts");
                        caveman.IsStomping = false;
                        caveman.HitEmitter.Emit();
                    }

                    physicsActor.TakeDamage(Owner, 1f);
                    Owner.ImpactEmitter.Emit();
                }
            }

            // Clearing the power makes each swing apply once, however many frames it lasts.
            _attackPower = 0f;
        }

        private Vector2 Punch(float power)
        {
            // Knockback blends linearly from a low push (length 400, vertical offset -200) at
            // power 0 to a high launch (length 500, offset -620) at power 1, so power 0.5 gives an
            // offset of -410; both vectors turn with the owner's rotation, and the result is
            // mirrored when the owner runs left.
            Vector2 down = new Polar2(400f, Owner.Transform.WorldRotation).ToVector2() + new Vector2(0f, -200f);
            Vector2 up = new Polar2(500f, Owner.Transform.WorldRotation).ToVector2() + new Vector2(0f, -620f);

            Vector2 velocity = down * (1f - power) + up * power;
            if (Owner.RunDirection == RunDirection.Left)
            {
                velocity.X = -velocity.X;
            }

            return velocity;
        }

        public void WriteUpdate(OutgoingMessage om)
        {
            // Two bits hold the ClubState value; ReadUpdate must read the same width at the same
            // point in the message.
            NetworkMessageHelper.WriteBits(om, (int)State, 2);
        }

        public void ReadUpdate(IncomingMessage im)
        {
            State = (ClubState)NetworkMessageHelper.ReadBits(im, 2);
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            // Outlines the club's hit circle.
            var brush = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Outside,
                BorderThickness = 6f,
                BorderColor = Color.GreenYellow,
                FillColor = Color.Transparent
            };

            var c = _collider.ToBoundingCircle();
            primitiveBatch.DrawCircle(c.Center, c.Radius, brush);
        }
    }
}
