/*
 * Implements a club weapon held by a caveman: input sets a pressed flag, Update runs a two-state
 * swing machine and drives the swing animation, and UpdateAttack applies one round of hits at the
 * start of each locally started swing. LoadContent must run before Bind, which uses
 * AttackAnimations; Bind records the parent and detaches the node, and Add and Remove then attach
 * or detach it together with three helper nodes on the owner. Only the swing flag travels over the
 * network.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Primitives;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;

using MeIsland.Animations;
using MeIsland.Input;
using MeIsland.Physics.Colliders;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MeIsland.Actors.Weapons
{
    public class Bone : Node, IWeapon, ILoadContent, IPrimitive
    {
        public AnimationManager<BoneState> AttackAnimations { get; private set; }
        public IAnimation SwingAnimation { get; private set; }

        public BoneState State { get; private set; }
        public Caveman Owner { get; private set; }

        private INode _parent;

        /// <summary>
        /// Hit area placed at offset (30, -20) from the owner with radius 40.
        /// </summary>
        private readonly CircleCollider _collider = new CircleCollider();
        /// <summary>
        /// Helper nodes whose world offsets from the club become knockback velocities: _vectorMin
        /// for helmeted targets, _vectorMax for a full-power hit.
        /// </summary>
        private readonly INode _vectorMin = new Node();
        private readonly INode _vectorMax = new Node();
        private float _attackPower;
        private bool _isPressed;

        public Bone()
        {
            _vectorMin.Transform.Position = new Vector2(200, -200);
            _vectorMax.Transform.Position = new Vector2(600, -600);

            _collider.Transform.Position = new Vector2(30, -20);
            _collider.Radius = 40;
        }

        public void Bind(Caveman owner)
        {
            Owner = owner;
            AttackAnimations.Bind(Owner);
            AttackAnimations.BindResetter(Owner.AnimationResetter);

            _parent = Parent;
            // The node stays off the tree until Add runs, and Add and Remove rely on the parent
            // stored here.
            _parent.Children.Remove(this);
        }

        public void Add()
        {
            _parent.Children.Add(this);
            Owner.Children.Add(_vectorMin);
            Owner.Children.Add(_vectorMax);
            Owner.Children.Add(_collider);
        }

        public void Remove()
        {
            _parent.Children.Remove(this);
            Owner.Children.Remove(_vectorMin);
            Owner.Children.Remove(_vectorMax);
            Owner.Children.Remove(_collider);
        }

        public void LoadContent(IContentManager contentManager)
        {
            SwingAnimation = contentManager.Load<Animation>("Animations/Weapons/Bone/Swing", true);

            AttackAnimations = new AnimationManager<BoneState>();
            AttackAnimations.Add(BoneState.Swing, SwingAnimation);
            // The swing starts with no blend-in time.
            AttackAnimations[BoneState.Swing].BlendIn.Duration = 0;
        }

        public void Reset()
        {
            Owner.IgnoreInput = false;
            // Both the weapon state and the animation manager's state return to None, and the
            // owner's input is released.
            State = AttackAnimations.CurrentState = BoneState.None;

            AttackAnimations.Reset();
        }

        public void Interrupt()
        {
        }

        public void UpdateInput(PlayerInput input)
        {
            _isPressed = input.FireA.IsPressed;
        }

        public override void Update(GameTime gameTime)
        {
            // A swing runs until its animation stops; no new swing starts while one plays.
            if (State == BoneState.Swing)
            {
                if (SwingAnimation.State == AnimationState.Stopped)
                    State = BoneState.None;
            }
            else
            {
                // A stunned, drowning or panicking owner, an unbound owner with no World, or one
                // whose Y is less than World.Bounds.Min.Y cannot start a swing.
                if (Owner.IsStunned ||
                    Owner.IsDrowning ||
                    Owner.IsPanicking ||
                    Owner.World == null || // Happens when caveman unbinds
                    Owner.Body.Position.Y < Owner.World.Bounds.Min.Y)
                {
                    State = BoneState.None;
                }
                else
                {
                    if (!Owner.IgnoreInput && State != BoneState.Swing)
                    {
                        if (_isPressed)
                        {
                            State = BoneState.Swing;
                            // Only a swing started here raises the attack power; a swing received
                            // through ReadUpdate plays its animation but never hits in
                            // UpdateAttack.
                            _attackPower = 1f;
                        }
                    }
                }
            }

            AttackAnimations.CurrentState = State;
            AttackAnimations.Update(gameTime);

            // The owner ignores its other input for as long as State is Swing.
            Owner.IgnoreInput = State == BoneState.Swing;
        }

        public void UpdateAttack(GameTime gameTime)
        {
            // _attackPower is raised when a swing starts and cleared after one pass, so each swing
            // hits at most once.
            if (_attackPower > 0)
            {
                MainGame.Instance.SoundManager.PlayCue("swing");

                // Every physics actor other than the owner that can take damage and whose capsule
                // meets the club circle is hit in the same pass.
                for (int i = 0; i < Owner.World.PhysicsActors.Count; i++)
                {
                    var physicsActor = Owner.World.PhysicsActors[i];

                    if (physicsActor != Owner && physicsActor.CanTakeDamage)
                    {
                        var circle = _collider.ToBoundingCircle();
                        if (physicsActor.Collider.ToBoundingCapsule().Intersects(circle))
                        {
                            var p = physicsActor as Caveman;

                            // A helmet absorbs the hit: the server removes it, the target is
                            // pushed by the _vectorMin offset scaled by its inverse mass, so
                            // heavier targets move less, and no damage is dealt.
                            if (p != null && p.HasHelmet)
                            {
                                if (p.NetworkGame.IsServer)
                                    p.HasHelmet = false;

                                var dir = _vectorMin.Transform.WorldPosition - Transform.WorldPosition;
                                physicsActor.Body.Velocity = dir * physicsActor.Body.InverseMass;

                                Owner.ImpactEmitter.Emit();
                                continue;
                            }

                            // _attackPower is 1 whenever this runs, so the blend yields maxL
                            // fully: the target's velocity is replaced by the world offset of
                            // _vectorMax from the club.
                            float d = _attackPower;

                            var minL = _vectorMin.Transform.WorldPosition - Transform.WorldPosition;
                            var maxL = _vectorMax.Transform.WorldPosition - Transform.WorldPosition;
                            physicsActor.Body.Velocity = minL * (1f - d) + maxL * d;

                            // Caveman targets also record the owner's id through SetHitBy, have
                            // their weapon interrupted, lose control, stop stomping and emit hit
                            // particles.
                            if (p != null)
                            {
                                p.SetHitBy(Owner.OwnerId);
                                p.Weapon.Interrupt();
                                p.ControlFactor = 0f;
                                p.IdleFactor = 1f;
                                MainGame.Instance.SoundManager.PlayCue("club_hit_player");
                                MainGame.Instance.SoundManager.PlayCue("hurts");
                                p.IsStomping = false;
                                p.HitEmitter.Emit();

                                Owner.ImpactEmitter.Emit();
                            }

                            physicsActor.TakeDamage(Owner, 1);
                        }
                    }
                }

                _attackPower = 0;
            }
        }

        public void WriteUpdate(OutgoingMessage om)
        {
            // One boolean per update, whether a swing is in progress; ReadUpdate maps it back to
            // Swing or None.
            om.Write(State == BoneState.Swing);
        }

        public void ReadUpdate(IncomingMessage im)
        {
            State = BoneState.None;

            if (im.ReadBoolean())
                State = BoneState.Swing;
        }

        public void Draw(PrimitiveBatch primitiveBatch)
        {
            // Outlines the hit circle in green-yellow with an outside border and transparent fill.
            PrimitiveBrush pb = new PrimitiveBrush()
            {
                BorderAlignment = BorderAlignment.Outside,
                BorderThickness = 6,
                BorderColor = Color.GreenYellow,
                FillColor = Color.Transparent,
            };

            var circle = _collider.ToBoundingCircle();
            primitiveBatch.DrawCircle(circle.Center, circle.Radius, pb);
        }
    }
}
