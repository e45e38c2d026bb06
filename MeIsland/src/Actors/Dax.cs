/*
 * A flying carrier that lifts a player's caveman and later drops it back into the world. While
 * grabbing, the first Update that finds Player.Caveman moves it out of the world under the Grip
 * node, so it travels with the Dax. The drop timer, or a fire or stomp press handled on the
 * server, clears _grabCaveman. The next Update then returns the caveman to the world at the grip's
 * position and clears Player.Dax. After the release the Dax rises and destroys itself above the
 * world.
 */
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.Content;
using Bismuth.Framework.Net;
using Bismuth.Framework.SceneGraph;
using MeIsland.Input;
using MeIsland.Net;
using Microsoft.Xna.Framework;

namespace MeIsland.Actors
{
    public class Dax : NetworkActor
    {
        private Animation _flyingAnimation;

        private INode _grip;
        private Caveman _caveman;
        /// <summary>
        /// Starts true, so the caveman is picked up on the first Update that finds one.
        /// </summary>
        private bool _grabCaveman = true;
        private readonly Timer _dropTimer = new Timer(4000, true);

        public NetworkPlayer Player
        {
            get;
            set;
        }

        public bool AllowDrop
        {
            get;
            set;
        }

        public Dax()
        {
            Body.IgnoreGravity = true;
            AirEnvironment = new EnvironmentInfo { Damping = 0.999f, MaxVelocity = 10000 };
            IsCollisionEnabled = false;
            CanTakeDamage = false;
            UpdateFrequency = 0;
            AllowDrop = true;
        }

        public override void LoadContent(IContentManager contentManager)
        {
            // Animations.
            _flyingAnimation = contentManager.Load<Animation>("Animations/Dax/Flying", true);
            _flyingAnimation.Bind(this);
            _flyingAnimation.Play();

            _grip = NodeTree.Find(this, "Grip");
        }

        public override void Update(GameTime gameTime)
        {
            _flyingAnimation.Update(gameTime);

            var bounds = World.Bounds;

            // Removed once 200 above the top of the world bounds.
            if (Body.Position.Y < bounds.Min.Y - 200)
            {
                NetworkGame.Destroy(this);
            }

            if (_grabCaveman)
            {
                // While holding, downward speed decays by 1.5 per frame and any upward speed is
                // zeroed, so the Dax slows to a hover. Horizontal speed loses 1% per frame.
                if (Body.VelocityY > 0)
                    Body.VelocityY -= 1.5f;

                if (Body.VelocityY < 0)
                    Body.VelocityY = 0;

                Body.VelocityX *= 0.99f;
            }
            else
            {
                // Once released, it gains 10 of upward speed per frame until the −200 clamp.
                Body.VelocityY -= 10;
            }

            if (Body.VelocityY > 200) Body.VelocityY = 200;
            if (Body.VelocityY < -200) Body.VelocityY = -200;
            if (Body.VelocityX > 300) Body.VelocityX = 300;
            if (Body.VelocityX < -300) Body.VelocityX = -300;

            // Kept 100 inside the left and right world edges, and stopped there.
            if (Body.PositionX < bounds.Min.X + 100)
            {
                Body.PositionX = bounds.Min.X + 100;
                Body.VelocityX = 0;
            }

            if (Body.PositionX > bounds.Max.X - 100)
            {
                Body.PositionX = bounds.Max.X - 100;
                Body.VelocityX = 0;
            }


            // Drop caveman after a few moments.
            if (AllowDrop && _dropTimer.Tick(gameTime))
            {
                _grabCaveman = false;
            }

            // Handle caveman.
            if (_grabCaveman)
            {
                // Player must be assigned before Update runs while grabbing, since its Caveman is
                // read here.
                if (_caveman == null && Player.Caveman != null)
                {
                    // Fly caveman upwards.
                    _caveman = Player.Caveman;
                    _caveman.ZoomBox = new BoundingBox2(-250, -250, 250, 600); // Center caveman more on screen while flying.
                    // Zeroed so that, once parented to the grip, the caveman sits at the grip's
                    // origin.
                    _caveman.SetPosition(Vector2.Zero);
                    World.Remove(_caveman);

                    _grip.Children.Add(_caveman);
                    _caveman.IsPanicking = true;
                    // Not sent over the network while carried.
                    _caveman.IsNetworkRelevant = false;
                }
            }
            else
            {
                if (_caveman != null)
                {
                    // Drop caveman.
                    MainGame.Instance.SoundManager.PlayCue("spawn");
                    _caveman.ZoomBox = new BoundingBox2(-250, 250); // Spawn caveman back to normal.
                    // Taken off the grip before being re-added to the world, then placed at the
                    // grip's world position.
                    _grip.Children.Remove(_caveman);
                    World.Add(_caveman);
                    _caveman.SetPosition(_grip.Transform.WorldPosition);
                    // FlipX true means facing right (see UpdateInput), so the caveman runs off in
                    // the Dax's direction.
                    if (Transform.FlipX) _caveman.RunDirection = RunDirection.Right;
                    _caveman.IsPanicking = false;
                    _caveman.AttackCooldown(300);
                    _caveman.IsNetworkRelevant = true;
                    _caveman.CanStomp = true;
                    _caveman = null;
                    // Clears the player's link so this Dax is no longer treated as the player's
                    // carrier.
                    Player.Dax = null;
                }
            }
        }

        /// <summary>
        /// Removes caveman without dropping it.
        /// </summary>
        public void RemoveCaveman()
        {
            if (_caveman != null)
                _grip.Children.Remove(_caveman);

            _caveman = null;
            _grabCaveman = false;
        }

        public void UpdateInput(PlayerInput input)
        {
            // A drop can be requested only while the Dax is not falling faster than 100, and only
            // the server acts on it; clients see the result through the replicated _grabCaveman.
            if (AllowDrop && Body.VelocityY < 100f)
            {
                if (input.FireA.IsPressedOnce || input.Stomp.IsPressedOnce)
                {
                    if (NetworkGame.IsServer)
                    {
                        // A stomp drop zeroes the caveman's control factor, once the Dax holds its caveman.
                        if (input.Stomp.IsPressed && _caveman != null)
                        {
                            _caveman.ControlFactor = 0;
                        }

                        _grabCaveman = false;
                    }
                }
            }

            // Reset on every call, so releasing both keys stops the push.
            Body.ForceX = 0;

            if (input.Left.IsPressed)
            {
                Body.ForceX = -1;
                Transform.FlipX = false;
            }
            else if (input.Right.IsPressed)
            {
                Body.ForceX = 1;
                Transform.FlipX = true;
            }
        }

        public override void WriteUpdate(OutgoingMessage om)
        {
            base.WriteUpdate(om);
            // Write order must match ReadUpdate: grab flag, then facing.
            om.Write(_grabCaveman);
            om.Write(Transform.FlipX);
        }

        public override void ReadUpdate(IncomingMessage im)
        {
            base.ReadUpdate(im);
            _grabCaveman = im.ReadBoolean();
            Transform.FlipX = im.ReadBoolean();
        }
    }
}
