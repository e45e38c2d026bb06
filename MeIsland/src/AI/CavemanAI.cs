/*
 * Turns bot decisions into network input for one player, once per Update call. BeginInput clears
 * the player's network input state and the local flags. Update then sets the flags and EndInput
 * writes them into Player.PlayerInput, so every path through Update ends in EndInput. With no
 * caveman it holds fire. While Player.Dax is set it alternates fire and holds stomp. Otherwise it
 * keeps the caveman near its platform's X position and jumps at random. It also aims attacks at
 * nearby opponents, but only when the weapon is an AutoChargeClub.
 */
using Bismuth.Framework;
using MeIsland.Actors;
using MeIsland.Actors.Weapons;
using MeIsland.Net;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.AI
{
    public class CavemanAI
    {
        private enum Behavior
        {
            IslandCenter
        }

        /// <summary>
        /// Button flags for the current frame. BeginInput clears them and EndInput pushes them to
        /// the player's input, so a flag not set during Update is sent as released.
        /// </summary>
        private bool _up;
        private bool _down;
        private bool _left;
        private bool _right;
        private bool _fireA;
        private bool _jump;
        private bool _stomp;

        /// <summary>
        /// While this timer runs, the bot holds jump. Once it has elapsed, each Update has a small
        /// random chance to reset it and start a new jump.
        /// </summary>
        private Timer _jumpTimer = new Timer(1000, false);

        public CavemanAI(BattleWorld world, NetworkPlayer player)
        {
            World = world;
            Player = player;
        }

        public BattleWorld World { get; private set; }
        public NetworkPlayer Player { get; private set; }

        private void BeginInput()
        {
            Player.PlayerInput.ResetNetworkState();
            _up = _down = _left = _right = _fireA = _jump = _stomp = false;
        }

        private void EndInput()
        {
            Player.PlayerInput.Up.UpdateNetworkState(_up);
            Player.PlayerInput.Down.UpdateNetworkState(_down);
            Player.PlayerInput.Left.UpdateNetworkState(_left);
            Player.PlayerInput.Right.UpdateNetworkState(_right);
            Player.PlayerInput.FireA.UpdateNetworkState(_fireA);
            Player.PlayerInput.Jump.UpdateNetworkState(_jump);
            Player.PlayerInput.Stomp.UpdateNetworkState(_stomp);
        }

        public void Update(GameTime gameTime)
        {
            BeginInput();

            Caveman caveman = Player.Caveman;
            
            if (caveman == null)
            {
                _fireA = true;

                EndInput();
                return;
            }

            // Fire is held only when it is not already pressed, so it toggles between Update
            // calls, while stomp stays held.
            if (Player.Dax != null)
            {
                _fireA = !Player.PlayerInput.FireA.IsPressed;
                _stomp = true;

                EndInput();
                return;
            }

            if (caveman.IsOnGround)
            {
                // Writes stomp as released straight away on landing, before the rest of the
                // decision logic runs. EndInput still writes _stomp at the end.
                Player.PlayerInput.Stomp.UpdateNetworkState(false);
            }

            // Hysteresis around the platform's X. The bot starts moving left only when it is more
            // than 100 units right of the platform. Once Left is pressed, it keeps going until
            // within 20 units. Example with platform X 0: at 150 it starts left, at 30 it
            // continues (20 < 30), and at 15 it stops.
            if (Player.PlayerInput.Left.IsPressed)
            {
                _left = caveman.Platform.Transform.WorldPosition.X + 20 < caveman.Transform.WorldPosition.X;
            }
            else
            {
                _left = caveman.Platform.Transform.WorldPosition.X + 100 < caveman.Transform.WorldPosition.X;
            }
            if (Player.PlayerInput.Right.IsPressed)
            {
                _right = caveman.Platform.Transform.WorldPosition.X - 20 > caveman.Transform.WorldPosition.X;
            }
            else
            {
                _right = caveman.Platform.Transform.WorldPosition.X - 100 > caveman.Transform.WorldPosition.X;
            }

            _jumpTimer.Tick(gameTime);
            if (_jumpTimer.HasElapsed)
            {
                // Only a draw of 0 resets the timer, so this gives roughly a one-in-300 chance per
                // Update once the timer has elapsed.
                if (RandomHelper.Next(0, 300) == 0)
                {
                    _jumpTimer.Reset();
                }
            }
            else
            {
                _jump = true;
            }

            var autoChargeClub = caveman.Weapon as AutoChargeClub;
            if (autoChargeClub != null)
            {
                foreach (Caveman otherCaveman in World.Cavemen)
                {
                    if (otherCaveman != caveman)
                    {
                        // A caveman counts as an opponent in any non-team game, and otherwise only
                        // when it is on a different team.
                        if (!caveman.Player.NetworkGame.GameRules.IsTeamGame || caveman.Player.Team != otherCaveman.Player.Team)
                        {
                            // 60*60 compares squared distances, so the test means closer than 60
                            // units. A helmeted opponent is hit at any charge. An unhelmeted one
                            // is hit only at full charge of 1.
                            if (Vector2.DistanceSquared(otherCaveman.Transform.WorldPosition, caveman.Transform.WorldPosition) < 60*60)
                            {
                                if (otherCaveman.HasHelmet)
                                {
                                    _fireA = true;
                                }
                                else if (autoChargeClub.Charge == 1)
                                {
                                    _fireA = true;
                                }
                            }

                            // The probe points sit 50 units to either side along the caveman's
                            // rotation. An opponent near one of them steers the bot toward it.
                            // These checks run per opponent, so a later opponent in World.Cavemen
                            // can override the direction set by an earlier one.
                            Vector2 targetLeft = caveman.Transform.WorldPosition + new Polar2(-50, caveman.Transform.WorldRotation).ToVector2();
                            if (Vector2.DistanceSquared(otherCaveman.Transform.WorldPosition, targetLeft) < 60*60)
                            {
                                _left = true;
                                _right = false;
                            }

                            Vector2 targetRight = caveman.Transform.WorldPosition + new Polar2(50, caveman.Transform.WorldRotation).ToVector2();
                            if (Vector2.DistanceSquared(otherCaveman.Transform.WorldPosition, targetRight) < 60*60)
                            {
                                _left = false;
                                _right = true;
                            }

                            // The point lies 150 units along +Y from the caveman. An opponent near
                            // it while the bot is airborne makes the bot drop the jump and stomp
                            // instead.
                            Vector2 targetStomp = caveman.Transform.WorldPosition + new Vector2(0, 150);
                            if (!caveman.IsOnGround)
                            {
                                if (Vector2.DistanceSquared(otherCaveman.Transform.WorldPosition, targetStomp) < 60 * 60)
                                {
                                    _jump = false;
                                    _stomp = true;
                                }
                            }
                        }
                    }
                }
            }
            
            EndInput();
        }
    }
}
