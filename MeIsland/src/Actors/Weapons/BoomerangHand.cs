/*
 * Runs a thrown-boomerang weapon for a Caveman as a state machine over BoomerangHandState, and
 * drives an animation manager from that state. LoadContent must run before Bind, because Bind
 * hooks up the AttackAnimations that LoadContent creates. Bind then detaches the node from its
 * scene parent; Add and Remove later reattach or detach it. UpdateInput makes the input-driven
 * transitions, but only on the server, and spawns the boomerang actor on release. Update grows
 * Charge, plays cues and copies State into the animations, and State crosses the network as three
 * bits.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.Sprites;
using Bismuth.Framework.SceneGraph;
using Microsoft.Xna.Framework;
using MeIsland.Animations;
using MeIsland.Input;
using MeIsland.Net;
using MeIsland.Repositories;

namespace MeIsland.Actors.Weapons
{
    public class BoomerangHand : Node, IWeapon, ILoadContent
    {
        /// <summary>
        /// Scene parent captured in Bind so Add and Remove can put this node back or take it out
        /// after Bind has detached it.
        /// </summary>
        private INode _parent;

        public AnimationManager<BoomerangHandState> AttackAnimations { get; private set; }
        public IAnimation ChargeAnimation { get; private set; }
        public IAnimation ThrowAnimation { get; private set; }
        public IAnimation EmptyHandedAnimation { get; private set; }
        public IAnimation CatchAnimation { get; private set; }
        public BoomerangHandState State { get; set; }
        public float Charge { get; set; }
        public Caveman Owner { get; private set; }

        public void LoadContent(IContentManager contentManager)
        {
            ChargeAnimation = contentManager.Load<IAnimation>("Animations/Weapons/Boomerang/Charge", true);
            ThrowAnimation = contentManager.Load<IAnimation>("Animations/Weapons/Boomerang/Throw2", true);
            EmptyHandedAnimation = contentManager.Load<IAnimation>("Animations/Weapons/Boomerang/EmptyHanded", true);
            CatchAnimation = contentManager.Load<IAnimation>("Animations/Weapons/Boomerang/Catch", true);

            AttackAnimations = new AnimationManager<BoomerangHandState>();
            AttackAnimations.Add(BoomerangHandState.Charge, ChargeAnimation);
            AttackAnimations.Add(BoomerangHandState.EmptyHanded, EmptyHandedAnimation);
            AttackAnimations.Add(BoomerangHandState.Throw, ThrowAnimation);
            AttackAnimations.Add(BoomerangHandState.Catch, CatchAnimation);

            // Charge does not reset on entry, and Update overwrites its frame time from Charge
            // every frame. Its 200 blend-in matters because charging and firing both wait until
            // the blend finishes.
            AttackAnimations[BoomerangHandState.Charge].PlayOnEnter = true;
            AttackAnimations[BoomerangHandState.Charge].ResetOnEnter = false;
            AttackAnimations[BoomerangHandState.Charge].BlendIn.Duration = 200;
            AttackAnimations[BoomerangHandState.Charge].BlendOut.Duration = 0;

            AttackAnimations[BoomerangHandState.Throw].BlendIn.Duration = 90;
            AttackAnimations[BoomerangHandState.Throw].BlendOut.Duration = 300;

            AttackAnimations[BoomerangHandState.EmptyHanded].BlendIn.Duration = 000;
            AttackAnimations[BoomerangHandState.EmptyHanded].BlendOut.Duration = 000;
            
            AttackAnimations[BoomerangHandState.Catch].BlendIn.Duration = 000;
            AttackAnimations[BoomerangHandState.Catch].BlendOut.Duration = 200;
        }
        
        /// <summary>
        /// The node must have a Parent here, and after this call it stays out of the scene until
        /// Add is called.
        /// </summary>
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
        }

        public void Remove()
        {
            _parent.Children.Remove(this);
        }

        public void Reset()
        {
            Owner.IgnoreInput = false;
            // Forcing the manager to None as well as State stops it from blending out of the
            // previous clip.
            AttackAnimations.CurrentState = State = BoomerangHandState.None;
            AttackAnimations.Reset();
        }

        public void UpdateInput(PlayerInput input)
        {
            // Clients skip the state machine and receive State through ReadUpdate instead.
            if (Owner.NetworkGame.IsServer == false)
                return;

            var pressingAttack = input.FireA.IsPressed;

            // Nothing in this method leaves EmptyHanded; it only ends when State is set from
            // outside.
            if (State == BoomerangHandState.EmptyHanded)
            {
                return;
            }
            else if (State == BoomerangHandState.Catch)
            {
                if (CatchAnimation.State == AnimationState.Stopped)
                {
                    State = BoomerangHandState.None;
                }
            }
            else if (State == BoomerangHandState.Throw)
            {
                // Keep calcing forward until the throw is over
                if (ThrowAnimation.State == AnimationState.Stopped)
                {
                    State = BoomerangHandState.EmptyHanded;
                }
            }
            else
            {
                // Being incapacitated, having no world, or sitting above the world's minimum Y
                // cancels any charge and blocks new input.
                if (Owner.IsStunned || Owner.IsDrowning || Owner.IsPanicking || Owner.World == null || Owner.Body.Position.Y < Owner.World.Bounds.Min.Y)
                {
                    State = BoomerangHandState.None;
                    return;
                }

                // Press the attack button to charge a throw
                if (State != BoomerangHandState.Throw && !Owner.IgnoreInput)
                {
                    if (pressingAttack)
                    {
                        State = BoomerangHandState.Charge;
                    }
                }

                // Fire a throw
                if (State == BoomerangHandState.Charge && !AttackAnimations[BoomerangHandState.Charge].BlendIn.IsBlending && !pressingAttack && !Owner.IsStomping && Charge > 0f)
                {
                    State = BoomerangHandState.Throw;
                    Throw();
                }
            }
        }

        public void Throw()
        {
            // Speed is 800 plus 500 times Charge along the owner's world rotation, so Charge 0.5
            // gives 1050 and full charge gives 1300; facing left flips the whole vector.
            var impulse = new Polar2(800 + (Charge * 500), Owner.Transform.WorldRotation).ToVector2();
            if (Owner.RunDirection == RunDirection.Left)
                impulse = -impulse;

            Owner.NetworkGame.Spawn(ActorType.Boomerang, Owner.OwnerId, Transform.WorldPosition, impulse, Transform.WorldRotation);
        }

        public override void Update(GameTime gameTime)
        {
            IsVisible = State != BoomerangHandState.EmptyHanded;

            if (State == BoomerangHandState.None)
            {
                Charge = 0;
            }
            else if (State == BoomerangHandState.Throw)
            {
                // Charge is still above zero only on the first Throw frame, so the swing cue plays
                // once per throw before Charge is cleared.
                if (Charge > 0)
                {
                    Charge = 0;
                    MainGame.Instance.SoundManager.PlayCue("swing");
                }
            }
            else if (State == BoomerangHandState.Charge && !Owner.IsStomping && !AttackAnimations[BoomerangHandState.Charge].BlendIn.IsBlending)
            {
                // At 0.0015 per millisecond a 16 ms frame adds 0.024, and charging from zero
                // reaches the cap after about 667 ms.
                Charge += (float) gameTime.ElapsedGameTime.TotalMilliseconds * 0.0015f;
                if (Charge > 1)
                    Charge = 1;
            }

            // The manager still shows EmptyHanded only on the first Update after State turns to
            // Catch, because CurrentState is copied later in this method, so the cue fires once.
            if (AttackAnimations.CurrentState == BoomerangHandState.EmptyHanded && State == BoomerangHandState.Catch)
            {
                MainGame.Instance.SoundManager.PlayCue("BoomerangCatch");
            }

            // Maps charge onto the clip's length: with 20 frames, Charge 0.5 sets frame time 10.
            ChargeAnimation.FrameTime = ChargeAnimation.FrameCount * Charge;

            // Stomping hides the weapon animation unless a throw is under way, and returns before
            // the animations advance.
            if (Owner.IsStomping == true && State != BoomerangHandState.Throw)
            {
                AttackAnimations.CurrentState = BoomerangHandState.None;
                return;
            }
            
            AttackAnimations.CurrentState = State;
            AttackAnimations.Update(gameTime);
        }
        public void UpdateAttack(GameTime gameTime)
        {
        }

        public void Interrupt() 
        {
            Charge = 0;
            if (State == BoomerangHandState.Charge)
                State = BoomerangHandState.None;
        }

        public void WriteUpdate(OutgoingMessage om)
        {
            // Three bits hold values 0 to 7, so every BoomerangHandState value must stay in that
            // range.
            om.WriteBits((int) State, 3);
        }

        public void ReadUpdate(IncomingMessage im)
        {
            State = (BoomerangHandState) im.ReadBits(3);
        }
    }
}
