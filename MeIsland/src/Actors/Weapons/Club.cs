/*
 * Runs a melee club for a Caveman: holding attack builds Charge from 0 to 1, and releasing it
 * starts a swing. UpdateInput changes State only on the server, and Update turns the first Swing
 * frame into a pending _attackPower. UpdateAttack then tests the club's circle collider against
 * every damageable physics actor once and applies knockback, damage and hit effects. Bind, Add and
 * Remove detach and reattach the node, and Add and Remove also attach and detach the collider on
 * the owner. State is sent as two bits, and Draw outlines the hit circle.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.Primitives;
using Microsoft.Xna.Framework;
using MeIsland.Animations;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Physics.Colliders;

namespace MeIsland.Actors.Weapons
{
    public class Club : Node, IWeapon, IPrimitive, ILoadContent
    {
        /// <summary>
        /// Charge captured when the swing starts. A nonzero value marks one hit still to be
        /// resolved, and UpdateAttack clears it.
        /// </summary>
        private float _attackPower;
        private INode _parent;
        private readonly CircleCollider _collider = new CircleCollider();

        public AnimationManager<ClubState> AttackAnimations { get; private set; }
        public IAnimation ChargeAnimation { get; private set; }
        public IAnimation SwingAnimation { get; private set; }
        public ClubState State { get; private set; }
        public float Charge { get; private set; }
        public Caveman Owner { get; private set; }

        public Club()
        {
            // The collider becomes a child of the owner in Add, so this offset and the radius of
            // 48 are relative to the caveman.
            _collider.Transform.Position = new Vector2(30, -20);
            _collider.Radius = 48;
        }
        public void LoadContent(IContentManager contentManager)
        {
            ChargeAnimation = contentManager.Load<Animation>("Animations/Weapons/Club/Charge", true);
            SwingAnimation = contentManager.Load<Animation>("Animations/Weapons/Club/Swing", true);

            AttackAnimations = new AnimationManager<ClubState>();
            AttackAnimations.Add(ClubState.Charge, ChargeAnimation);
            AttackAnimations.Add(ClubState.Swing, SwingAnimation);

            AttackAnimations[ClubState.Charge].PlayOnEnter = true;
            AttackAnimations[ClubState.Charge].ResetOnEnter = false;
            AttackAnimations[ClubState.Charge].BlendIn.Duration = 000;
            AttackAnimations[ClubState.Charge].BlendOut.Duration = 000;

            // The swing's blend-out keeps the manager's default.
            AttackAnimations[ClubState.Swing].BlendIn.Duration = 000;
        }

        public void Bind(Caveman owner)
        {
            Owner = owner;
            AttackAnimations.Bind(Owner);
            AttackAnimations.BindResetter(Owner.AnimationResetter);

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
            Owner.IgnoreInput = false;
            AttackAnimations.CurrentState = State = ClubState.None;
            AttackAnimations.Reset();
        }

        public void Interrupt()
        {
            Charge = 0;
            if (State == ClubState.Charge)
                State = ClubState.None;
        }

        public void UpdateInput(PlayerInput input)
        {
            if (Owner.NetworkGame.IsServer == false)
                return;

            var pressingAttack = input.FireA.IsPressed;
            
            if (State == ClubState.Swing)
            {
                // Keep swinging until the swing is over
                if (SwingAnimation.State == AnimationState.Stopped)
                {
                    // Returning to None lets a held button start a new charge on the next input
                    // update.
                    State = ClubState.None;
                }
            }
            else
            {
                // Being incapacitated, having no world, or sitting above the world's minimum Y
                // cancels a charge and blocks new input.
                if (Owner.IsStunned || Owner.IsDrowning || Owner.IsPanicking || Owner.World == null || Owner.Body.Position.Y < Owner.World.Bounds.Min.Y)
                {
                    State = ClubState.None;
                    return;
                }

                // Press the attack button to charge a swing
                if (State != ClubState.Swing && !Owner.IgnoreInput)
                {
                    if (pressingAttack)
                    {
                        State = ClubState.Charge;
                    }
                }

                // Fire a swing
                if (State == ClubState.Charge && !AttackAnimations[ClubState.Charge].BlendIn.IsBlending && !pressingAttack && !Owner.IsStomping && Charge > 0f)
                {
                    State = ClubState.Swing;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (State == ClubState.None)
            {
                Charge = 0;
            }
            else if (State == ClubState.Swing)
            {
                // Charge is nonzero only on the first Swing frame, so this arms exactly one hit
                // per swing.
                if (Charge > 0)
                {
                    _attackPower = Charge;
                    Charge = 0;
                }
            }
            else if (State == ClubState.Charge && !Owner.IsStomping && !AttackAnimations[ClubState.Charge].BlendIn.IsBlending)
            {
                // At 0.001 per millisecond charging takes one second to fill; a 16 ms frame adds
                // 0.016.
                Charge += (float) gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                if (Charge > 1)
                    Charge = 1;
            }

            ChargeAnimation.FrameTime = ChargeAnimation.FrameCount * Charge;
            // Stomping suppresses the club animation unless a swing is playing.
            if (Owner.IsStomping == true && State != ClubState.Swing)
            {
                AttackAnimations.CurrentState = ClubState.None;
                return;
            }
            
            AttackAnimations.CurrentState = State;
            AttackAnimations.Update(gameTime);
        }
        public void UpdateAttack(GameTime gameTime)
        {
            // Runs only while a hit is pending, and the reset at the end of this block stops later
            // frames of the same swing from hitting again.
            if (_attackPower > 0)
            {
                MainGame.Instance.SoundManager.PlayCue("swing");

                for (var i = 0; i < Owner.World.PhysicsActors.Count; i++)
                {
                    var actor = Owner.World.PhysicsActors[i];

                    // The owner and actors that cannot take damage are skipped, so a swing never
                    // hits its wielder.
                    if (actor == Owner || actor.CanTakeDamage == false)
                        continue;

                    var swingCircle = _collider.ToBoundingCircle();
                    var bounds = actor.Collider.ToBoundingCapsule();
                    // The hit test compares the swing circle with each actor's bounding capsule.
                    if (bounds.Intersects(swingCircle) == true)
                    {
                        var caveman = actor as Caveman;
                        // A helmet absorbs the blow: the server strips it, the target gets only
                        // the weakest knockback and takes no damage or hit effects.
                        if (caveman != null && caveman.HasHelmet == true)
                        {
                            if (caveman.NetworkGame.IsServer ==  true)
                                caveman.HasHelmet = false;

                            actor.Body.Velocity = Punch(0);
                        }
                        else
                        {
                            // Knockback grows with the stored charge, and a struck caveman loses
                            // its own charge, control and stomp and records the attacker's id.
                            actor.Body.Velocity = Punch(_attackPower);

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
                            }

                            // Damage is a flat 1; charge only changes the knockback.
                            actor.TakeDamage(Owner, 1f);
                            Owner.ImpactEmitter.Emit();
                        }
                    }
                }

                _attackPower = 0;
            }
        }
        private Vector2 Punch(float power)
        {
            // The impulse is a straight blend from a weak push (400 along the owner's rotation,
            // lifted 200) to a strong one (500, lifted 620). At power 0.5 that gives a rotational
            // length of 450 and a lift of 410. Facing left mirrors only X, so the lift always
            // stays upward.
            var from = new Polar2(400, Owner.Transform.WorldRotation).ToVector2() + new Vector2(0, -200);
            var to = new Polar2(500, Owner.Transform.WorldRotation).ToVector2() + new Vector2(0, -620);

            var impulse = from + (to - from) * power;
            if (Owner.RunDirection == RunDirection.Left) impulse.X = -impulse.X;
            return impulse;
        }

        public void WriteUpdate(OutgoingMessage om)
        {
            // Two bits hold values 0 to 3, which limits how many ClubState values can cross the
            // network.
            om.WriteBits((int) State, 2);
        }

        public void ReadUpdate(IncomingMessage im)
        {
            State = (ClubState) im.ReadBits(2);
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            // Draws the hit circle with a 6-wide green-yellow border inside its edge and no fill.
            var brush = new PrimitiveBrush
            {
                BorderAlignment = BorderAlignment.Inside,
                BorderThickness = 6f,
                BorderColor = Color.GreenYellow,
                FillColor = Color.Transparent
            };

            var circle = _collider.ToBoundingCircle();
            primitiveBatch.DrawCircle(circle.Center, circle.Radius, brush);
        }
    }
}
