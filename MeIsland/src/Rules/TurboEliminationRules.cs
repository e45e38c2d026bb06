/*
 * Runs an elimination game mode in which every player rides in on a Dax, a spoken countdown
 * releases them, and rounds repeat until one player wins. Each frame, Update drives a round
 * through a drop-in countdown stored in _dropInAllowedCountDown: values above zero let players
 * without a caveman be spawned, zero says "GO!" and lets the Daxes drop, and -1 means the round is
 * live until at most one caveman is left. The server also runs actor factories and AI players,
 * while clients receive the timer, winner and countdown through Write and Read. A non-zero winner
 * id freezes play, shows the winner animation and queues the next world, which is loaded once the
 * new-match panel reports ready. LoadContent must run before Update, Draw, Write or Read, since it
 * creates the panels and animation they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework;
using Bismuth.Framework.Animations;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Input;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using Microsoft.Xna.Framework;
using MeIsland.Actors;
using MeIsland.Actors.Panels;
using MeIsland.AI;
using MeIsland.Helpers;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Scenes;
using MeIsland.Worlds;

namespace MeIsland.Rules
{
    public class TurboEliminationRules : IGameRules
    {
        /// <summary>
        /// Countdown start value, shared by every instance; Reset sets the countdown one above it,
        /// which means that players are still being dropped in.
        /// </summary>
        private static int _dropInAllowedCountDownMax = 4;
        private readonly MainGame _game;
        private readonly BattleScene _scene;
        private readonly BattleWorld _world;
        private readonly NetworkGame _networkGame;
        /// <summary>
        /// Scratch list refilled on each drop-in tick and cleared after one pick, so it holds
        /// nothing between frames.
        /// </summary>
        private readonly List<NetworkPlayer> _notDroppedYet = new List<NetworkPlayer>();
        private readonly ISuddenDeathRules _suddenDeathRules;
        private ScorePanel _scorePanel;
        private TeamScorePanel _teamScorePanel;
        private TimePanel _timePanel;
        private NewMatchPanel _newMatchPanel;

        /// <summary>
        /// Range is -1 (round live) through 0 (GO), 1 to 3 (spoken numbers), 4 (get ready) and 5
        /// (still spawning after Reset).
        /// </summary>
        private int _dropInAllowedCountDown = _dropInAllowedCountDownMax;
        /// <summary>
        /// Paces the countdown, one step per tick of 1000 ms.
        /// </summary>
        private Timer _dropInAllowedTimer = new Timer(1000, true);
        /// <summary>
        /// Paces drop-ins, so at most one player is spawned per tick of 222 ms.
        /// </summary>
        private Timer _dropInTimer = new Timer(222, true);

        private IParticleLayer _pointUpLayer;
        private IParticleLayer _pointDownLayer;

        private Animation _winnerAnimation;
        private INode _winnerNode;
        private NetworkPlayer _winnerPlayer;
        /// <summary>
        /// Zero means no winner yet and 255 means a draw; any other value is the winning player's
        /// id.
        /// </summary>
        private byte _winnerPlayerId;
        private readonly List<CavemanAI> _aiPlayers = new List<CavemanAI>();

        private readonly List<Dax> _daxes = new List<Dax>();

        public TurboEliminationRules(BattleScene scene)
        {
            _game = scene.Game;
            _scene = scene;
            _world = scene.World;
            _networkGame = scene.NetworkGame;

            // Sudden death is driven by these rules once the match time runs out, and they are
            // reset along with each round.
            _suddenDeathRules = new FireSuddenDeathRules(_world);
        }

        #region IGameRules Members

        public bool IsTeamGame { get; set; }
        public int WinningScore { get; set; }
        public int Time { get; set; }
        public int MaxPlayers { get; set; }
        public int AIPlayers { get; set; }

        public void LoadContent()
        {
            _pointUpLayer = NodeTree.Find<IParticleLayer>(_world, "PointLayer");
            _pointDownLayer = NodeTree.Find<IParticleLayer>(_world, "PointMinusLayer");

            _scorePanel = new ScorePanel(_game, _networkGame);
            _scorePanel.LoadContent();

            _teamScorePanel = new TeamScorePanel(_game, _networkGame);
            _teamScorePanel.LoadContent();

            _timePanel = new TimePanel(_game);
            _timePanel.Transform.Position = new Vector2(640, 0);
            _timePanel.Transform.Scale = 1.5f;
            _timePanel.BeepTime = 11;
            // Time is in seconds, so it must be set before LoadContent for the panel to start from
            // the right value.
            _timePanel.Timer = TimeSpan.FromSeconds(Time);

            _newMatchPanel = new NewMatchPanel(_game);

            _winnerAnimation = _game.ContentManager.Load<Animation>("Animations/Winner", true);
            _winnerNode = _game.ContentManager.Load<INode>("Actors/Winner");
            _winnerAnimation.Bind(_winnerNode);
            // Evaluating the timeline at zero poses the winner node before its first Update.
            _winnerAnimation.Timeline.Update(0);
            _winnerAnimation.Play();
        }

        public void Initialize()
        {
        }

        public void Write(OutgoingMessage om)
        {
            // The field order here must match Read exactly, since the message carries no field
            // tags.
            om.Write(_timePanel.Timer.TotalMilliseconds);
            om.Write(_winnerPlayerId);
            om.Write(_dropInAllowedTimer.ElapsedTime);
            // A live round's -1 is sent as byte 255; Read turns it back into -1 through sbyte.
            om.Write((byte)_dropInAllowedCountDown);
        }

        public void Read(IncomingMessage im)
        {
            // Overwrites local state with the server's copy, so the clients' timer, winner and
            // countdown follow the server.
            _timePanel.Timer = TimeSpan.FromMilliseconds(im.ReadDouble());
            _winnerPlayerId = im.ReadByte();
            _dropInAllowedTimer.ElapsedTime = im.ReadDouble();
            // Example: the byte 255 read as sbyte gives -1, and 4 stays 4, so every countdown
            // value from -1 to 5 survives the trip.
            _dropInAllowedCountDown = (sbyte)im.ReadByte();
        }

        /// <summary>
        /// The second player is ignored, so each score call gives the target exactly one point.
        /// </summary>
        public virtual void Score(NetworkPlayer target, NetworkPlayer other)
        {
            ScoreUp(target);
        }

        /// <summary>
        /// Takes one point away but never lets the score drop below zero, then re-sorts both panels
        /// and tints the caveman red.
        /// </summary>
        private void ScoreDown(NetworkPlayer player)
        {
            player.Score -= 1;
            if (player.Score < 0)
                player.Score = 0;

            MainGame.Instance.SoundManager.PlayCue("fail");

            _teamScorePanel.UpdateTeamScore();
            _teamScorePanel.Sort();
            _scorePanel.Sort();

            _scene.MessagePanel.AddMessage(player.Name + " lost 1 point", new Color(255, 0, 0));

            if (player.Caveman != null)
            {
                player.Caveman.PointEmitter.ParticleLayer = _pointDownLayer;
                player.Caveman.PointEmitter.Emit();
                player.Caveman.Sunshine.Glow(3000);
                player.Caveman.Sunshine.SetColor(new Color(255, 64, 64, 0));
            }
        }

        private void ScoreUp(NetworkPlayer player)
        {
            player.Score += 1;

            MainGame.Instance.SoundManager.PlayCue("score");

            _teamScorePanel.UpdateTeamScore();
            _teamScorePanel.Sort();
            _scorePanel.Sort();

            _scene.MessagePanel.AddMessage(player.Name + " scored 1 point", new Color(100, 255, 100));

            // Only free-for-all games with a positive WinningScore can be won here; team games and
            // a score of zero never trigger a win this way.
            var win = !IsTeamGame && WinningScore > 0 && player.Score >= WinningScore;
            if (win)
            {
                _networkGame.Winner(player.PlayerId);
                // Returning skips the green point effect, because the winner sequence takes over.
                return;
            }

            if (player.Caveman != null)
            {
                player.Caveman.PointEmitter.ParticleLayer = _pointUpLayer;
                player.Caveman.PointEmitter.Emit();
                player.Caveman.Sunshine.Glow(3000);
                player.Caveman.Sunshine.SetColor(new Color(64, 255, 64, 0));
            }
        }

        /// <summary>
        /// Shows the winner, or a draw when the target is null, and then cycles to the next world
        /// for a new match.
        /// </summary>
        public void Winner(NetworkPlayer target)
        {
            Audio.MusicNames.Play("Winner");
            _scene.StopAllCues();
            // Clearing the zoom targets makes the camera follow only the winning caveman, with a
            // fixed 280 by 280 box.
            _scene.ZoomManager.Actors.Clear();

            if (target != null)
            {
                if (target.Caveman != null)
                {
                    MainGame.Instance.SoundManager.PlayCue("victory_taunt");
                    target.Caveman.ZoomBox = new BoundingBox2(-140, -140, 140, 140);
                    _scene.ZoomManager.ActorBox = new BoundingBox2(-140, -140, 140, 140);
                    _scene.ZoomManager.Actors.Add(target.Caveman);
                }
                _winnerPlayer = target;
                _winnerPlayerId = target.PlayerId;
            }
            else
            {
                // A placeholder player keeps _winnerPlayer non-null, so Update does not call
                // Winner again on later frames.
                _winnerPlayer = new NetworkPlayer(255, 0, "Unknown", false, 0, false);
                _winnerPlayerId = 255; // playerid, means draw!
            }

            // Cycles WorldId through 0 to 4; for example 4 becomes 5, which wraps to 0.
            _game.Configuration.Rules.WorldId += 1;
            if (_game.Configuration.Rules.WorldId > 4)
                _game.Configuration.Rules.WorldId = 0;
            // The match starts again on the new world id with a count of 20 passed to NewMatch.
            _networkGame.NewMatch((byte)_game.Configuration.Rules.WorldId, 20);
        }

        /// <summary>
        /// Puts a player without a team onto the smaller team; only the server does this, and it
        /// sends the change through ChangeTeam.
        /// </summary>
        private void EnsureTeam(NetworkPlayer player)
        {
            if (!_networkGame.IsServer)
                return;

            if (player.Team == 1 || player.Team == 2)
                return;

            var teamOneCount = _networkGame.NetworkPlayers.Count(p => p.Team == 1);
            var teamTwoCount = _networkGame.NetworkPlayers.Count(p => p.Team == 2);

            byte team;
            // Example: team one has 2 players and team two has 3, so the new player joins team
            // one; on a tie the team is picked at random.
            if (teamOneCount < teamTwoCount) // assign team one
                team = 1;
            else if (teamOneCount > teamTwoCount) // assign team two
                team = 2;
            else // balanced, assign whatever
                team = (byte)Helpers.RandomHelper.GetInt(1, 3);

            _networkGame.ChangeTeam(player.PlayerId, team);
        }

        public void Spawn(INetworkActor actor)
        {
            Spawn((NetworkActor)actor);
        }

        public void Destroy(INetworkActor actor)
        {
            Destroy((NetworkActor)actor);
        }

        /// <summary>
        /// Places a spawned network actor into the world and links cavemen and Daxes to their
        /// owning player.
        /// </summary>
        private void Spawn(NetworkActor actor)
        {
            actor.World = _world;
            // The actor is initialized before it is added to the world or linked to a player.
            GameObjectTree.Initialize(actor);

            if (actor is Caveman)
            {
                var caveman = (Caveman)actor;
                var player = _networkGame.FindPlayer(caveman.OwnerId);
                // A caveman of a player that is not known (any more) is left out of the world.
                if (player == null)
                    return;
                player.Caveman = caveman;
                caveman.Player = player;
                // The caveman is marked as hit by its own owner.
                caveman.SetHitBy(caveman.OwnerId);

                if (_networkGame.IsServer)
                {
                    // Only the server hands out the catch-up equipment; clients get it through the
                    // actor's network state.
                    SetWeaponAndPowerUp(caveman);
                }

                if (IsTeamGame)
                {
                    EnsureTeam(player);
                }

                caveman.SetTeam(player.Team);
                caveman.Customizations.AddRange(player.Customizations);
                // The caveman starts on the first platform, so a world with no platforms would
                // throw here.
                _scene.ZoomManager.Actors.Add(actor);

                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
            else if (actor is Dax)
            {
                var dax = (Dax)actor;
                _daxes.Add(dax);
                // Daxes stay unable to drop until the countdown reaches zero and UpdateRules sets
                // AllowDrop.
                dax.AllowDrop = false;

                // HACK: Appears first dax spawn can arrive at client before actual player instance
                var player = _networkGame.FindPlayer(dax.OwnerId);
                if (player != null)
                {
                    player.Dax = dax;
                    dax.Player = player;
                }
                _world.Add(actor);
            }
            else if (actor is VerletBasedActor)
            {
                _world.Add((VerletBasedActor)actor);
            }
            else
            {
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
        }

        /// <summary>
        /// Reverses Spawn, clearing the player links before the actor leaves the world.
        /// </summary>
        private void Destroy(NetworkActor actor)
        {
            if (actor is Caveman)
            {
                var caveman = (Caveman)actor;
                // Spawn left a caveman without a player out of the world.
                if (caveman.Player == null)
                    return;
                caveman.Player.Caveman = null;
                _scene.ZoomManager.Actors.Remove(actor);
                // If the caveman is not in the world's Cavemen list, it is removed from the
                // player's Dax through RemoveCaveman instead.
                if (_world.Cavemen.Contains(caveman))
                {
                    _world.Remove(actor);
                }
                else if (caveman.Player.Dax != null)
                {
                    caveman.Player.Dax.RemoveCaveman();
                }
            }
            else if (actor is Dax)
            {
                var dax = (Dax)actor;
                _daxes.Remove(dax);
                // The player's link is cleared only while it still points to this Dax, so a newer
                // Dax is left alone.
                if (dax.Player != null && dax.Player.Dax == dax)
                    dax.Player.Dax = null;
                _world.Remove(actor);
            }
            else
            {
                _world.Remove(actor);
            }
        }

        public void NewMatch(byte worldId, int seconds)
        {
            _newMatchPanel.Show(worldId, seconds);
        }

        #endregion

        /// <summary>
        /// Gives a caveman handicaps based on how far its owner trails the top score, so players
        /// who are behind get more equipment.
        /// </summary>
        private void SetWeaponAndPowerUp(Caveman caveman)
        {
            caveman.HasHelmet = true;
            // Every piece of equipment is reset first, so earlier bonuses do not carry over into a
            // new life.
            caveman.HasShoes = false;
            caveman.HasJetPack = false;
            caveman.HasSwimRing = false;

            var highestScore = 0;
            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
            {
                var p = _networkGame.NetworkPlayers[i];
                if (p.Score > highestScore)
                    highestScore = p.Score;
            }

            int weapon = _game.Configuration.Rules.DefaultWeapon;
            // Example: the top score is 7 and this player has 2, so the offset is 5, which gives a
            // jet pack but no swim ring and keeps the default weapon.
            int offset = highestScore - caveman.Player.Score;
            if (offset >= 2 && offset < 4)
                caveman.HasSwimRing = true;
            if (offset >= 4)
                caveman.HasJetPack = true;
            // Weapon index 3 at an offset of 8 or more overrides index 4.
            if (offset >= 6)
                weapon = 4;
            if (offset >= 8)
                weapon = 3;

            caveman.WeaponIndex = weapon;
        }

        /// <summary>
        /// Lets up to four local input slots join, then sends each local player's input to their
        /// Dax or caveman.
        /// </summary>
        private void UpdateLocalPlayers(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                var player = _scene.LocalPlayers[i];
                if (!player.HasJoined)
                {
                    if (player.PlayerInput.FireA.IsPressedOnce || player.PlayerInput.Jump.IsPressedOnce)
                    {
                        // A MaxPlayers of zero means there is no player limit.
                        if (MaxPlayers == 0 || _networkGame.NetworkPlayers.Count < MaxPlayers)
                        {
                            player.HasJoined = true;
                            _networkGame.Join(player);
                        }
                        else
                        {
                            _scene.MessagePanel.AddMessage("The game has reached the maximum number of players!", Color.Red);
                        }
                    }
                }
            }

            for (int i = 0; i < _networkGame.LocalPlayers.Count; i++)
            {
                var player = _networkGame.LocalPlayers[i];
                if (player.Caveman != null)
                {
                    // While a Dax exists it takes the input instead of the caveman; players
                    // without a caveman get no input.
                    if (player.Dax != null)
                    {
                        player.Dax.UpdateInput(player.PlayerInput);
                    }
                    else
                    {
                        player.Caveman.UpdateInput(player.PlayerInput);
                    }
                }
            }
        }

        /// <summary>
        /// While the countdown is positive, spawns one random player who has no caveman on each
        /// drop-in tick, at the first player start.
        /// </summary>
        private void UpdateSpawnPlayers(GameTime gameTime)
        {
            if (_world.Platforms.Count > 0 && _dropInAllowedCountDown > 0 && _dropInTimer.Tick(gameTime))
            {
                for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
                {
                    var player = _networkGame.NetworkPlayers[i];
                    if (player.Caveman == null)
                        _notDroppedYet.Add(player);
                }

                if (_notDroppedYet.Count > 0)
                {
                    int index = Bismuth.Framework.RandomHelper.Next(0, _notDroppedYet.Count);
                    var player = _notDroppedYet[index];
                    _notDroppedYet.RemoveAt(index);
                    var actorFactory = _world.PlayerStarts[0];
                    var position = actorFactory.Transform.WorldPosition + actorFactory.SpawnPosition.GetValue();
                    // The Dax and caveman share the same position; the Dax gets a starting
                    // velocity of (0, 200) and the caveman none.
                    _networkGame.Spawn(ActorType.Dax, player.PlayerId, position, new Vector2(0, 200), 0);
                    _networkGame.Spawn(ActorType.Caveman, player.PlayerId, position, Vector2.Zero, 0);
                    _notDroppedYet.Clear();
                }
                else if (_dropInAllowedCountDown > _dropInAllowedCountDownMax)
                {
                    _dropInAllowedCountDown = _dropInAllowedCountDownMax;
                }
            }
        }

        /// <summary>
        /// Removes an actor that has moved more than 100 units past the world's Bounds.Max.Y.
        /// </summary>
        private void UpdateDestroy(PhysicsActor actor)
        {
            if (actor.Transform.Position.Y > _world.Bounds.Max.Y + 100)
            {
                if (actor is INetworkActor)
                {
                    // Network actors are destroyed through the network game so every peer removes
                    // them; other actors are removed only locally.
                    _networkGame.Destroy((INetworkActor)actor);
                }
                else
                {
                    _world.Remove(actor);
                }
            }
        }

        private void UpdateDestroy()
        {
            for (int i = 0; i < _world.PhysicsActors.Count; i++)
            {
                UpdateDestroy(_world.PhysicsActors[i]);
            }
        }

        /// <summary>
        /// Server only: factories are given the network game on every frame before they spawn, and
        /// then AI players are updated.
        /// </summary>
        private void UpdateServer(GameTime gameTime)
        {
            for (int i = 0; i < _world.ActorFactories.Count; i++)
            {
                _world.ActorFactories[i].NetworkGame = _networkGame;
                _world.ActorFactories[i].UpdateSpawn(gameTime);
            }
            UpdateAI(gameTime);
        }

        private void UpdateAI(GameTime gameTime)
        {
            // Adds at most one AI per frame, and none until the world has a platform.
            if (_aiPlayers.Count < AIPlayers && _world.Platforms.Count > 0)
            {
                AddAI();
            }

            for (int i = 0; i < _aiPlayers.Count; i++)
            {
                _aiPlayers[i].Update(gameTime);
            }
        }

        private void UpdatePanels(GameTime gameTime)
        {
            _scorePanel.Update(gameTime);

            if (IsTeamGame)
                _teamScorePanel.Update(gameTime);

            // The match timer stops once a winner id is set.
            if (Time > 0 && _winnerPlayerId == 0)
                _timePanel.Update(gameTime);

            if (_newMatchPanel.IsVisible)
            {
                _newMatchPanel.Update(gameTime);
            }
        }

        private void UpdateWinner(GameTime gameTime)
        {
            _winnerAnimation.Update(gameTime);

            if (_winnerPlayer != null && _winnerPlayer.Caveman != null)
            {
                _winnerPlayer.Caveman.Sunshine.SetColor(new Color(255, 222, 200, 100));
                // Makes the winner's glow last as long as possible, and sets it again on every
                // frame.
                _winnerPlayer.Caveman.Sunshine.Glow(int.MaxValue);
                _winnerPlayer.Caveman.Sunshine.Update(gameTime);
            }
        }

        /// <summary>
        /// Marks a player as leading only when exactly one player holds the top score and it is
        /// above zero; for example, scores 3, 3, 1 mark nobody.
        /// </summary>
        private void UpdateLeadingPlayer()
        {
            var score = 0;
            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
            {
                var player = _networkGame.NetworkPlayers[i];
                player.IsLeading = false;
                if (player.Score > score)
                    score = player.Score;
            }

            var count = 0;
            NetworkPlayer leadingPlayer = null;
            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
            {
                var player = _networkGame.NetworkPlayers[i];
                if (player.Score > 0 && player.Score == score)
                {
                    count++;
                    leadingPlayer = player;
                }
            }

            if (count == 1)
            {
                leadingPlayer.IsLeading = true;
            }
        }

        #region IGameRules Members

        public void Update(GameTime gameTime)
        {
            if (_networkGame.IsServer)
            {
                UpdateServer(gameTime);
            }

            // When a winner id arrives (locally or through Read) and Winner has not run yet, the
            // world is updated one more time and Winner runs once.
            if (_winnerPlayerId > 0)
            {
                if (_winnerPlayer == null)
                {
                    // ensure that _everything_ is updated once more after drax is done.
                    NodeTree.Update(_world, gameTime);
                    Winner(_networkGame.FindPlayer(_winnerPlayerId));
                }

                UpdateWinner(gameTime);
            }
            else
            {
                // The order matters: joins and drop-ins come first, then the world update, then
                // removal of fallen actors, and the round rules last, so they see this frame's
                // cavemen.
                UpdateLocalPlayers(gameTime);
                UpdateSpawnPlayers(gameTime);
                NodeTree.Update(_world, gameTime);
                UpdateDestroy();

                UpdateLeadingPlayer();
                UpdateRules(gameTime);
                _suddenDeathRules.Update(gameTime);

                // sudden death activation
                if (Time > 0 && _timePanel.Timer == TimeSpan.Zero)
                    _suddenDeathRules.Activate();
            }

            UpdatePanels(gameTime);

            // After the new-match panel finishes, all actors and players are removed and the world
            // chosen in Winner is loaded.
            if (_newMatchPanel.IsReady)
            {
                _networkGame.DestroyAllActors();
                _networkGame.RemoveAllPlayers();
                _networkGame.ChangeWorld((byte)_game.Configuration.Rules.WorldId);
            }
        }

        #endregion

        /// <summary>
        /// Moves the round forward: it counts down while two or more players are present, and after
        /// GO it ends the round when no Dax remains and fewer than two cavemen are left.
        /// </summary>
        private void UpdateRules(GameTime gameTime)
        {
            if (_dropInAllowedCountDown < 0)
            {
                if (_world.Cavemen.Count < 2 && _daxes.Count == 0)
                {
                    if (_world.Cavemen.Count == 1)
                    {
                        var caveman = _world.Cavemen[0];
                        // The last caveman standing scores a point and keeps playing, re-equipped
                        // for its new standing; if none are left, the round simply restarts.
                        _networkGame.Score(caveman.OwnerId, 0);
                        caveman.Squeeze(300);
                        if (_networkGame.IsServer)
                        {
                            SetWeaponAndPowerUp(caveman);
                        }
                    }

                    Reset();
                    return;
                }
            }
            else if (_networkGame.NetworkPlayers.Count > 1)
            {
                // The countdown is held at 5 until UpdateSpawnPlayers has dropped everyone in and
                // lowered it to 4.
                if (_dropInAllowedCountDown <= _dropInAllowedCountDownMax &&
                    _dropInAllowedTimer.Tick(gameTime))
                {
                    // Stepping from 0 to -1 on the next tick starts the live round checked in the
                    // branch above.
                    _dropInAllowedCountDown--;

                    if (_dropInAllowedCountDown == 0)
                    {
                        MainGame.Instance.SoundManager.PlayCue("Go");

                        for (int i = 0; i < _daxes.Count; i++)
                        {
                            _daxes[i].AllowDrop = true;
                        }
                    }
                    else if (_dropInAllowedCountDown > 0)
                    {
                        if (_dropInAllowedCountDown == 3)
                            MainGame.Instance.SoundManager.PlayCue("Three");
                        if (_dropInAllowedCountDown == 2)
                            MainGame.Instance.SoundManager.PlayCue("Two");
                        if (_dropInAllowedCountDown == 1)
                            MainGame.Instance.SoundManager.PlayCue("One");
                    }
                }
            }
            else
            {
                // With one player or none, the round is reset again on every frame, so play waits
                // for a second player.
                Reset();
            }
        }

        private void Reset()
        {
            // Setting the count to the maximum plus one (5) makes UpdateSpawnPlayers drop in
            // everyone who is missing a caveman before the countdown starts again.
            _dropInAllowedCountDown = _dropInAllowedCountDownMax + 1;
            _dropInAllowedTimer.Reset();
            _dropInTimer.Reset();
            _suddenDeathRules.Reset();
            _timePanel.Timer = TimeSpan.FromSeconds(Time);
        }

        #region Drawing

        public void Draw(ISpriteBatch spriteBatch)
        {
            _scorePanel.Draw(spriteBatch);

            if (IsTeamGame)
                _teamScorePanel.Draw(spriteBatch);

            if (Time > 0)
                _timePanel.Draw(spriteBatch);

            if (_winnerPlayerId > 0)
            {
                // The winner node is drawn with the game's XNA sprite batch instead of the one
                // that was passed in.
                SpriteTree.Draw(_winnerNode, _game.XnaSpriteBatch);
            }
            else
            {
                // Text is shown from 5 down to 0; once the round is live at -1 it is hidden, and
                // the join prompt is only shown while the count is above zero.
                if (_dropInAllowedCountDown > -1)
                {
                    DrawSpawnDropInCountDown(spriteBatch);
                }

                if (_dropInAllowedCountDown > 0)
                {
                    DrawPressAnyButtonToJoin(spriteBatch);
                }
            }

            if (_newMatchPanel.IsVisible)
            {
                _newMatchPanel.Draw(spriteBatch);
            }
        }

        private void AddAI()
        {
            // AI player indices start at 4 and go up by one for each AI added.
            var player = AIPlayerFactory.Create(_aiPlayers.Count + 4);
            _aiPlayers.Add(new CavemanAI(_world, player));
            player.HasJoined = true;
            _networkGame.Join(player);
        }

        /// <summary>
        /// Centers the countdown text on the virtual viewport: "GET READY..." at 4 or 5, then the
        /// number, then "GO!" at 0.
        /// </summary>
        private void DrawSpawnDropInCountDown(ISpriteBatch spriteBatch)
        {
            var viewPort = MainGame.Instance.ResolutionManager.VirtualViewport;
            var position = new Vector2(viewPort.Width, viewPort.Height) * 0.5f;

            var scale = 0.5f;
            var text = "GET READY...";
            if (_dropInAllowedCountDown < _dropInAllowedCountDownMax)
                text = _dropInAllowedCountDown.ToString();
            if (_dropInAllowedCountDown == 0)
                text = "GO!";

            // Half the scaled size is subtracted from the center so the text sits centered there.
            var textSize = MainGame.Instance.FontBig.MeasureString(text) * scale * 0.5f;
            var textPosition = position - textSize;

            // A translucent black copy, offset by 4 pixels, is drawn first as a drop shadow.
            spriteBatch.DrawString(MainGame.Instance.FontBig, text, textPosition + new Vector2(4), new Color(0, 0, 0, 150), scale);
            spriteBatch.DrawString(MainGame.Instance.FontBig, text, textPosition, Color.White, scale);
        }

        /// <summary>
        /// Draws the join prompt centered along the bottom edge, with a 2-pixel shadow.
        /// </summary>
        private void DrawPressAnyButtonToJoin(ISpriteBatch spriteBatch)
        {
            var viewPort = MainGame.Instance.ResolutionManager.VirtualViewport;
            var position = new Vector2(viewPort.Width * 0.5f, viewPort.Height);

            var scale = Globals.FontScale * 1.5f;
            var textSize = Globals.Font.MeasureString("(PRESS ANY BUTTON TO JOIN)") * scale;
            // Only the width is halved, so the full height is subtracted and the text ends 4
            // pixels above the bottom of the viewport.
            textSize.X = textSize.X * 0.5f;
            var textPosition = position - textSize;
            textPosition.Y = textPosition.Y - 4;

            spriteBatch.DrawString(Globals.Font, "(PRESS ANY BUTTON TO JOIN)", textPosition + new Vector2(2), new Color(0, 0, 0, 150), scale);
            spriteBatch.DrawString(Globals.Font, "(PRESS ANY BUTTON TO JOIN)", textPosition, Color.White, scale);
        }
        #endregion
    }
}
