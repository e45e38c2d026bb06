/*
 * Runs a scoring match. Local players join from input and spawn a caveman and a Dax. A point is
 * scored whenever a caveman falls below the world. The match ends when a player or team reaches
 * WinningScore, or when the timer runs out while one player leads. Update drives it each frame,
 * and on the server it also runs the actor factories and AI players. The winner id is the shared
 * end state: once it is nonzero, play stops and Winner frames the winner, rotates WorldId and
 * shows a countdown. When the countdown is ready, all actors and players are cleared and the next
 * world loads.
 */
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Actors;
using MeIsland.Actors.Panels;
using MeIsland.AI;
using MeIsland.Audio;
using MeIsland.Helpers;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Scenes;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;

namespace MeIsland.Rules
{
    public class MeIslandRules : IGameRules
    {
        private readonly MainGame _game;
        private readonly BattleScene _scene;
        private readonly BattleWorld _world;
        private readonly NetworkGame _networkGame;

        /// <summary>
        /// Holds one AI controller per joined AI player. UpdateAI compares its count with AIPlayers
        /// to decide whether to add another.
        /// </summary>
        private readonly List<CavemanAI> _aiPlayers = new List<CavemanAI>();
        /// <summary>
        /// Gates AddAI, so at most one AI joins each time this timer ticks.
        /// </summary>
        private readonly Timer _aiPlayerJoinTimer = new Timer(500, true);

        private ScorePanel _scorePanel;
        private TeamScorePanel _teamScorePanel;
        private TimePanel _timePanel;
        private NewMatchPanel _newMatchPanel;

        private Bismuth.Framework.Particles.IParticleLayer _pointUpLayer;
        private Bismuth.Framework.Particles.IParticleLayer _pointDownLayer;

        private Bismuth.Framework.Animations.Animation _winnerAnimation;
        private Bismuth.Framework.SceneGraph.INode _winnerNode;
        /// <summary>
        /// _winnerPlayerId is the match state carried by Write and Read. Update, UpdatePanels and
        /// Draw treat 0 as no winner, and 255 marks an unknown one. _winnerPlayer is set only by
        /// Winner, so it stays null on a side that has only read the id.
        /// </summary>
        private MeIsland.Net.NetworkPlayer _winnerPlayer = null;
        private byte _winnerPlayerId = 0;

        /// <summary>
        /// Only takes references from the scene. LoadContent must run before Update or Draw,
        /// because both use the panels it creates.
        /// </summary>
        public MeIslandRules(MeIsland.Scenes.BattleScene scene)
        {
            _game = scene.Game;
            _scene = scene;
            _world = scene.World;
            _networkGame = scene.NetworkGame;
        }

        public bool IsTeamGame { get; set; }
        public int WinningScore { get; set; }
        public int Time { get; set; }
        public int MaxPlayers { get; set; }
        public int AIPlayers { get; set; }

        public void LoadContent()
        {
            _pointUpLayer = _world.Find<Bismuth.Framework.Particles.IParticleLayer>("PointLayer");
            _pointDownLayer = _world.Find<Bismuth.Framework.Particles.IParticleLayer>("PointMinusLayer");

            _scorePanel = new ScorePanel(_game, _networkGame);
            _scorePanel.LoadContent();

            _teamScorePanel = new TeamScorePanel(_game, _networkGame);
            _teamScorePanel.LoadContent();

            _timePanel = new TimePanel(_game);
            _timePanel.Transform.Position = new Microsoft.Xna.Framework.Vector2(640.0f, 0.0f);
            _timePanel.Transform.Scale = 1.5f;
            _timePanel.BeepTime = 11;
            // Time is read here in minutes, so it must be set before LoadContent; for example,
            // Time 3 starts the panel at 3:00.
            _timePanel.Timer = System.TimeSpan.FromMinutes(Time);

            _newMatchPanel = new NewMatchPanel(_game);

            _winnerAnimation = _game.ContentManager.Load<Bismuth.Framework.Animations.Animation>("Animations/Winner", true);
            _winnerNode = _game.ContentManager.Load<Bismuth.Framework.SceneGraph.INode>("Actors/Winner");
            // Binding the animation, evaluating its timeline at 0 and playing it prepares the
            // winner pose now. Draw only shows it once a winner id exists.
            _winnerAnimation.Bind(_winnerNode);
            _winnerAnimation.Timeline.Update(0.0f);
            _winnerAnimation.Play();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Read must take these fields in the same order: a double of remaining milliseconds, then
        /// one byte for the winner id.
        /// </summary>
        public void Write(Bismuth.Framework.Net.OutgoingMessage om)
        {
            om.Write(_timePanel.Timer.TotalMilliseconds);
            om.Write(_winnerPlayerId);
        }

        public void Read(Bismuth.Framework.Net.IncomingMessage im)
        {
            _timePanel.Timer = System.TimeSpan.FromMilliseconds(im.ReadDouble());
            _winnerPlayerId = im.ReadByte();
        }

        /// <summary>
        /// target is the player whose score changes and other is the player it is scored against.
        /// Scoring against yourself, or against a team-mate in a team game, costs a point; anything
        /// else earns one. UpdateDestroy passes the fallen caveman's last hitter as target and its
        /// owner as other.
        /// </summary>
        public virtual void Score(MeIsland.Net.NetworkPlayer target, MeIsland.Net.NetworkPlayer other)
        {
            if (target.PlayerId != other.PlayerId)
                if (IsTeamGame && target.Team == other.Team)
                    ScoreDown(target);
                else
                    ScoreUp(target);
            else
                ScoreDown(target);
        }

        private void ScoreDown(MeIsland.Net.NetworkPlayer player)
        {
            // The score is clamped at zero, so a player at 0 stays at 0, yet the sound, panels and
            // message still run.
            player.Score -= 1;
            if (player.Score < 0)
                player.Score = 0;

            MainGame.Instance.SoundManager.PlayCue("fail");
            // Team totals are recomputed before sorting, so both panels order by the new scores.
            _teamScorePanel.UpdateTeamScore();
            _teamScorePanel.Sort();
            _scorePanel.Sort();

            _scene.MessagePanel.AddMessage(player.Name + " lost 1 point", new Microsoft.Xna.Framework.Color(255, 0, 0));

            if (player.Caveman != null)
            {
                player.Caveman.PointEmitter.ParticleLayer = _pointDownLayer;
                player.Caveman.PointEmitter.Emit();
                player.Caveman.Sunshine.Glow(3000);
                player.Caveman.Sunshine.SetColor(new Microsoft.Xna.Framework.Color(255, 64, 64, 0));
            }
        }

        private void ScoreUp(MeIsland.Net.NetworkPlayer player)
        {
            player.Score += 1;

            MainGame.Instance.SoundManager.PlayCue("score");
            _teamScorePanel.UpdateTeamScore();
            _teamScorePanel.Sort();
            _scorePanel.Sort();

            _scene.MessagePanel.AddMessage(player.Name + " scored 1 point", new Microsoft.Xna.Framework.Color(100, 255, 100));

            bool hasWinner = false;

            if (IsTeamGame)
            {
                // In a team game the win test uses the team total; as on the solo path, a
                // WinningScore of zero or less turns it off.
                var team = _teamScorePanel.GetTeamFor(player);
                hasWinner = WinningScore > 0 && team.Score >= WinningScore;
            }
            else if (WinningScore > 0)
                hasWinner = player.Score >= WinningScore;

            // With WinningScore 5 in a solo game, a player's fifth point reports the winner
            // through the network game and skips the point particles and green glow.
            if (hasWinner)
            {
                _networkGame.Winner(player.PlayerId);
            }
            else
            {
                if (player.Caveman != null)
                {
                    player.Caveman.PointEmitter.ParticleLayer = _pointUpLayer;
                    player.Caveman.PointEmitter.Emit();
                    player.Caveman.Sunshine.Glow(3000);
                    player.Caveman.Sunshine.SetColor(new Microsoft.Xna.Framework.Color(64, 255, 64, 0));
                }
            }
        }

        /// <summary>
        /// The winner is framed when it still has a caveman on screen; the world rotation and the
        /// new match run in every case.
        /// </summary>
        public void Winner(MeIsland.Net.NetworkPlayer target)
        {
            MusicNames.Play("Winner");
            _scene.StopAllCues();
            // Clearing the zoom actors first leaves only the winner's caveman in view, held in a
            // 280 by 280 box.
            _scene.ZoomManager.Actors.Clear();

            if (target != null)
            {
                if (target.Caveman != null)
                {
                    MainGame.Instance.SoundManager.PlayCue("victory_taunt");

                    target.Caveman.ZoomBox = new Bismuth.Framework.BoundingBox2(-140.0f, -140.0f, 140.0f, 140.0f);
                    _scene.ZoomManager.ActorBox = new Bismuth.Framework.BoundingBox2(-140.0f, -140.0f, 140.0f, 140.0f);
                    _scene.ZoomManager.Actors.Add(target.Caveman);
                }
                _winnerPlayer = target;
                _winnerPlayerId = target.PlayerId;
            }
            else
            {
                // When there is no known winner, a placeholder player with id 255 is used, so the
                // nonzero id still marks the match as over.
                _winnerPlayer = new MeIsland.Net.NetworkPlayer(255, 0, "Unknown", false, 0, false);
                _winnerPlayerId = 255;
            }

            // WorldId cycles from 0 to 4: 4 becomes 5, which wraps back to 0.
            _game.Configuration.Rules.WorldId += 1;
            if (_game.Configuration.Rules.WorldId > 4)
                _game.Configuration.Rules.WorldId = 0;
            // 20 is passed as the seconds value, which reaches NewMatch and the countdown panel.
            _networkGame.NewMatch((byte)_game.Configuration.Rules.WorldId, 20);
        }

        /// <summary>
        /// Only the server assigns teams, and a player already in team 1 or 2 keeps that team.
        /// Otherwise the player goes to the smaller team; for example, 2 against 3 gives team 1. A
        /// tie takes its team from RandomHelper.
        /// </summary>
        private void EnsureTeam(MeIsland.Net.NetworkPlayer player)
        {
            if (_networkGame.IsServer)
            {
                if (player.Team != 1 && player.Team != 2)
                {
                    var teamOneCount = _networkGame.NetworkPlayers.Count(p => p.Team == 1);
                    var teamTwoCount = _networkGame.NetworkPlayers.Count(p => p.Team == 2);

                    byte newTeam;
                    if (teamOneCount < teamTwoCount)
                        newTeam = 1;
                    else if (teamOneCount > teamTwoCount)
                        newTeam = 2;
                    else
                        newTeam = (byte)RandomHelper.GetInt(1, 3);
                    _networkGame.ChangeTeam(player.PlayerId, newTeam);
                }
            }
        }

        /// <summary>
        /// The cast means every actor passed to Spawn or Destroy must be a NetworkActor.
        /// </summary>
        public void Spawn(MeIsland.Net.INetworkActor actor)
        {
            Spawn((MeIsland.Actors.NetworkActor)actor);
        }

        public void Destroy(MeIsland.Net.INetworkActor actor)
        {
            Destroy((MeIsland.Actors.NetworkActor)actor);
        }

        /// <summary>
        /// Attaches and initializes the actor before sorting it by kind. Cavemen and Dax are linked
        /// both ways to their owning player, so Destroy and the update loop can find them from
        /// either side.
        /// </summary>
        private void Spawn(MeIsland.Actors.NetworkActor actor)
        {
            actor.World = _world;
            Bismuth.Framework.GameObjects.GameObjectTree.Initialize(actor);

            if (actor is MeIsland.Actors.Caveman)
            {
                var caveman = (MeIsland.Actors.Caveman)actor;
                var player = _networkGame.FindPlayer(caveman.OwnerId);
                // A caveman of a player that is not known (any more) is left out of the world.
                if (player == null)
                    return;
                player.Caveman = caveman;
                caveman.Player = player;
                caveman.HasHelmet = true;
                // Marking the owner as the last hitter makes a fall without any hit a self-score,
                // which costs the owner a point.
                caveman.SetHitBy(caveman.OwnerId);

                if (_networkGame.IsServer)
                    caveman.WeaponIndex = _game.Configuration.Rules.DefaultWeapon;

                // A team must be assigned before SetTeam below. On a client EnsureTeam does
                // nothing, and the player's current team is used.
                if (IsTeamGame)
                    EnsureTeam(player);

                caveman.SetTeam(player.Team);
                caveman.Customizations.AddRange(player.Customizations);
                _scene.ZoomManager.Actors.Add(actor);
                // New cavemen and plain actors start on the first platform, so the world needs a
                // platform by now. The spawn paths in UpdateLocalPlayers and UpdateAI check for
                // one.
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
            else if (actor is MeIsland.Actors.Dax)
            {
                var dax = (MeIsland.Actors.Dax)actor;
                var player = _networkGame.FindPlayer(dax.OwnerId);
                // A Dax is added to the world even when its owner is not found.
                if (player != null)
                {
                    player.Dax = dax;
                    dax.Player = player;
                }
                _world.Add(actor);
            }
            else if (actor is MeIsland.Actors.VerletBasedActor)
            {
                _world.Add((MeIsland.Actors.VerletBasedActor)actor);
            }
            else
            {
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
        }

        private void Destroy(MeIsland.Actors.NetworkActor actor)
        {
            if (actor is MeIsland.Actors.Caveman)
            {
                var caveman = (MeIsland.Actors.Caveman)actor;
                // Player is set on the caveman in Spawn, unless Spawn left it out of the world.
                if (caveman.Player == null)
                    return;
                caveman.Player.Caveman = null;
                _scene.ZoomManager.Actors.Remove(actor);

                // When the caveman is not among the world's cavemen, the owner's Dax is told to
                // remove it instead of the world.
                if (_world.Cavemen.Contains(caveman))
                    _world.Remove(actor);
                else
                {
                    if (caveman.Player.Dax != null)
                        caveman.Player.Dax.RemoveCaveman();
                }
            }
            else if (actor is MeIsland.Actors.Dax)
            {
                var dax = (MeIsland.Actors.Dax)actor;
                if (dax.Player != null)
                {
                    // The link is cleared only while it still points to this Dax, so a newer Dax
                    // of the same player stays linked.
                    if (dax.Player.Dax == dax)
                        dax.Player.Dax = null;
                }
                _world.Remove(actor);
            }
            else
                _world.Remove(actor);
        }

        public void NewMatch(byte worldId, int seconds)
        {
            _newMatchPanel.Show(worldId, seconds);
        }

        /// <summary>
        /// Lets each of the four local seats join on FireA or Jump, up to MaxPlayers, where 0 means
        /// no limit. Then each joined local player without a caveman respawns on input or when
        /// ForceRespawn ticks. A player with a Dax steers the Dax; otherwise input goes to the
        /// caveman.
        /// </summary>
        private void UpdateLocalPlayers(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Update all players
            for (int i = 0; i < 4; i++)
            {
                var player = _scene.LocalPlayers[i];

                if (!player.HasJoined)
                {
                    if (player.PlayerInput.FireA.IsPressedOnce || player.PlayerInput.Jump.IsPressedOnce)
                    {
                        if (MaxPlayers == 0 || _networkGame.NetworkPlayers.Count < MaxPlayers)
                        {
                            player.HasJoined = true;
                            _networkGame.Join(player);
                        }
                        else
                            _scene.MessagePanel.AddMessage("The game has reached the maximum number of players!", Microsoft.Xna.Framework.Color.Red);
                    }
                }
            }

            for (int i = 0; i < _networkGame.LocalPlayers.Count; i++)
            {
                var player = _networkGame.LocalPlayers[i];

                if (player.Caveman == null)
                {
                    if ((player.PlayerInput.FireA.IsPressed ||
                        player.PlayerInput.Stomp.IsPressed ||
                        player.ForceRespawn.Tick(gameTime)) &&
                        _world.Platforms.Count > 0)
                    {
                        // ForceRespawn is reset so its timing starts over after each respawn,
                        // whatever triggered it.
                        player.ForceRespawn.Reset();
                        // Both the caveman and the Dax spawn at the same point of the first player
                        // start.
                        var actorFactory = _world.PlayerStarts[0];

                        var position = actorFactory.Transform.WorldPosition + actorFactory.SpawnPosition.GetValue();
                        _networkGame.Spawn(ActorType.Caveman, player.PlayerId, position, new Vector2(0.0f, 200.0f), 0.0f);
                        _networkGame.Spawn(ActorType.Dax, player.PlayerId, position, Vector2.Zero, 0.0f);
                    }
                }
                else if (player.Dax == null)
                {
                    player.Caveman.UpdateInput(player.PlayerInput);
                }
                else
                {
                    player.Dax.UpdateInput(player.PlayerInput);
                }
            }
        }

        /// <summary>
        /// Removes an actor once it is more than 100 units past the world's maximum Y. For example,
        /// with Max.Y 720, anything beyond 820 goes. A caveman first scores its last hitter against
        /// its owner. Network actors are destroyed through the network game, and other actors are
        /// removed locally.
        /// </summary>
        private void UpdateDestroy(MeIsland.Actors.PhysicsActor actor)
        {
            if (actor.Transform.Position.Y > _world.Bounds.Max.Y + 100.0f)
            {
                if (actor is MeIsland.Actors.Caveman)
                {
                    var caveman = (MeIsland.Actors.Caveman)actor;
                    _networkGame.Score(caveman.LastHitByPlayerId, caveman.OwnerId);
                }

                if (actor is MeIsland.Net.INetworkActor)
                    _networkGame.Destroy((MeIsland.Net.INetworkActor)actor);
                else
                    _world.Remove(actor);
            }
        }

        private void UpdateDestroy()
        {
            for (int i = 0; i < _world.PhysicsActors.Count; i++)
                UpdateDestroy(_world.PhysicsActors[i]);
        }

        /// <summary>
        /// Factories are given the network game each frame before they spawn, so their spawns go
        /// through it.
        /// </summary>
        private void UpdateServer(Microsoft.Xna.Framework.GameTime gameTime)
        {
            for (int i = 0; i < _world.ActorFactories.Count; i++)
            {
                _world.ActorFactories[i].NetworkGame = _networkGame;
                _world.ActorFactories[i].UpdateSpawn(gameTime);
            }

            UpdateAI(gameTime);
        }

        private void UpdateAI(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // At most one AI is added per call, and only once the world has a platform.
            if (_aiPlayers.Count < AIPlayers && _world.Platforms.Count > 0 && _aiPlayerJoinTimer.Tick(gameTime))
                AddAI();

            for (int i = 0; i < _aiPlayers.Count; i++)
                _aiPlayers[i].Update(gameTime);
        }

        private void UpdatePanels(Microsoft.Xna.Framework.GameTime gameTime)
        {
            _scorePanel.Update(gameTime);

            if (IsTeamGame)
                _teamScorePanel.Update(gameTime);

            // The timer runs only while Time is positive and no winner is set, so it freezes once
            // a match is decided.
            if (Time > 0 && _winnerPlayerId == 0)
                _timePanel.Update(gameTime);

            if (_newMatchPanel.IsVisible)
                _newMatchPanel.Update(gameTime);
        }

        /// <summary>
        /// The glow is set again to the longest duration each frame, so the winner keeps shining
        /// until the next match.
        /// </summary>
        private void UpdateWinner(Microsoft.Xna.Framework.GameTime gameTime)
        {
            _winnerAnimation.Update(gameTime);
            if (_winnerPlayer != null && _winnerPlayer.Caveman != null)
            {
                _winnerPlayer.Caveman.Sunshine.SetColor(new Microsoft.Xna.Framework.Color(255, 222, 200, 100));
                _winnerPlayer.Caveman.Sunshine.Glow(int.MaxValue);
                _winnerPlayer.Caveman.Sunshine.Update(gameTime);
            }
        }

        /// <summary>
        /// Flags a leader only when exactly one player holds the highest positive score. Scores 3,
        /// 3, 1 give no leader, and scores 0, 0 give none because a score must be above zero. Every
        /// other player is cleared first.
        /// </summary>
        private void UpdateLeadingPlayer()
        {
            int top = 0;

            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
            {
                var player = _networkGame.NetworkPlayers[i];
                player.IsLeading = false;
                if (player.Score > top)
                    top = player.Score;
            }

            int playersWithTopScore = 0;
            MeIsland.Net.NetworkPlayer winner = null;
            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
            {
                var player = _networkGame.NetworkPlayers[i];
                if (player.Score > 0 && player.Score == top)
                {
                    playersWithTopScore++;
                    winner = player;
                }
            }
            if (playersWithTopScore == 1)
                winner.IsLeading = true;
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (_networkGame.IsServer)
                UpdateServer(gameTime);

            // Once a winner id is set, input and scoring stop. A side that learned the id through
            // Read has no _winnerPlayer yet, so it updates the world once and then runs Winner
            // itself.
            if (_winnerPlayerId > 0)
            {
                if (_winnerPlayer == null)
                {
                    NodeTree.Update(_world, gameTime);
                    Winner(_networkGame.FindPlayer(_winnerPlayerId));
                }

                UpdateWinner(gameTime);
            }
            else
            {
                UpdateLocalPlayers(gameTime);
                NodeTree.Update(_world, gameTime);
                UpdateDestroy();

                UpdateLeadingPlayer();

                // A run-out timer ends the match only through a single flagged leader. While
                // scores are tied the check repeats every frame at zero time.
                if (Time > 0 && _timePanel.Timer == System.TimeSpan.Zero)
                {
                    for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++)
                    {
                        var player = _networkGame.NetworkPlayers[i];
                        if (player.IsLeading)
                        {
                            _networkGame.Winner(player.PlayerId);
                            break; // If there are more players on top we have no winner
                        }
                    }
                }
            }

            UpdatePanels(gameTime);

            // When the countdown is ready, actors are destroyed, then players are removed, then
            // the world changes to the WorldId that Winner set.
            if (_newMatchPanel.IsReady)
            {
                _networkGame.DestroyAllActors();
                _networkGame.RemoveAllPlayers();
                _networkGame.ChangeWorld((byte)_game.Configuration.Rules.WorldId);
            }
        }

        public void Draw(Bismuth.Framework.Sprites.ISpriteBatch spriteBatch)
        {
            _scorePanel.Draw(spriteBatch);

            if (IsTeamGame)
                _teamScorePanel.Draw(spriteBatch);

            if (Time > 0)
                _timePanel.Draw(spriteBatch);

            // The winner pose is drawn with the game's XNA sprite batch, not the batch passed in.
            if (_winnerPlayerId > 0)
                _winnerNode.Draw(_game.XnaSpriteBatch);

            if (_newMatchPanel.IsVisible)
                _newMatchPanel.Draw(spriteBatch);
        }

        private void AddAI()
        {
            // The number passed to the factory starts at 4 and grows by one per AI, so the third
            // AI gets 6.
            var player = AIPlayerFactory.Create(_aiPlayers.Count + 4);
            _aiPlayers.Add(new CavemanAI(_world, player));
            // HasJoined is set before Join, as for local players in UpdateLocalPlayers.
            player.HasJoined = true;
            _networkGame.Join(player);
        }
    }
}
