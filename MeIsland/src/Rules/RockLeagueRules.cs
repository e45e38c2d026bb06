/*
 * Runs a team match in which rock balls that fall out of the bottom of the world score a point for
 * the team on whose side they fall. Blue and orange team totals are kept in fields and shown on
 * the score board. Each player's own score goes up or down depending on whether their last hit
 * helped their own team. A countdown of beeps followed by a whistle comes before each ball: the
 * server spawns the ball once the countdown reaches zero, and every goal that does not end the
 * match restarts the countdown. A win is reached through WinningScore or the clock, and it is held
 * in _winnerTeam, which freezes play. The new-match panel then counts down and, once ready, tears
 * the match down and reloads the world. LoadContent must run before Update or Draw, because it
 * creates the panels both of them use.
 */
using System;
using System.Linq;
using Bismuth.Framework.GameObjects;
using Bismuth.Framework.Net;
using Bismuth.Framework.Particles;
using Bismuth.Framework.SceneGraph;
using Bismuth.Framework.Sprites;
using MeIsland.Actors;
using MeIsland.Actors.Panels;
using MeIsland.Audio;
using MeIsland.Helpers;
using MeIsland.Net;
using MeIsland.Repositories;
using MeIsland.Scenes;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Rules {
    public class RockLeagueRules : IGameRules {
        #region Fields

        private readonly MainGame _game;
        private readonly BattleScene _scene;
        private readonly BattleWorld _world;
        private readonly NetworkGame _networkGame;

        private ScorePanel _scorePanel;
        private TeamScorePanel _teamScorePanel;
        private TimePanel _timePanel;
        private NewMatchPanel _newMatchPanel;
        /// <summary>
        /// Zero while the match is running; 1 after a blue win and 2 after an orange win. Any
        /// non-zero value stops player input, world updates and the clock.
        /// </summary>
        private byte _winnerTeam;
        private ScoreBoard _scoreBoard;
        private ActorFactory _rockBallFactory;
        /// <summary>
        /// Drives the ball countdown: each time it elapses, Update lowers _rockBallCountDown by
        /// one. DrawSpawnRockBallCountDown uses its elapsed fraction to animate the digit.
        /// </summary>
        private Timer _rockBallSpawnTimer = new Timer(1000, true);
        /// <summary>
        /// Runs 3, 2, 1, 0, then -1. The server spawns a ball at 0. At -1 the countdown no longer
        /// ticks and is no longer drawn, until Score sets it back to 3.
        /// </summary>
        private int _rockBallCountDown = 3;
        private readonly System.Collections.Generic.List<AI.CavemanAI> _aiPlayers = new System.Collections.Generic.List<AI.CavemanAI>();
        private readonly Timer _aiPlayerJoinTimer = new Timer(500, true);

        /// <summary>
        /// Team totals are changed only by Score and are not part of Write/Read.
        /// </summary>
        private int _scoreBlue;
        private int _scoreOrange;
        private IParticleLayer _pointUpLayer;
        private IParticleLayer _pointDownLayer;

        #endregion Fields

        /// <summary>
        /// Caches the scene's game, world and network game for all the later calls. This mode is
        /// always a team game.
        /// </summary>
        public RockLeagueRules(BattleScene scene) {
            _game = scene.Game;
            _scene = scene;
            _world = scene.World;
            _networkGame = scene.NetworkGame;

            IsTeamGame = true;
        }

        #region Properties

        public bool IsTeamGame { get; set; }
        public int WinningScore { get; set; }
        public int Time { get; set; }
        public int MaxPlayers { get; set; }
        public int AIPlayers { get; set; }
        public bool IsGameStarted { get; set; }

        #endregion Properties

        /// <summary>
        /// The particle layers and factories are looked up by name in the loaded world, so the
        /// world must be in place first. Time must already be set, because the clock is built from
        /// it as minutes: Time = 5 gives a 5-minute timer.
        /// </summary>
        public void LoadContent() {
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
            _timePanel.Timer = TimeSpan.FromMinutes(Time);
            _newMatchPanel = new NewMatchPanel(_game);
            _scoreBoard = NodeTree.Find<ScoreBoard>(_world);
            _rockBallFactory = NodeTree.Find<ActorFactory>(_world, "RockBallFactory");

        }

        public void Initialize() {

        }

        /// <summary>
        /// Sends the remaining clock time in milliseconds and the winner team. Read must take the
        /// same two values in the same order.
        /// </summary>
        public void Write(OutgoingMessage om) {
            om.Write(_timePanel.Timer.TotalMilliseconds);
            om.Write(_winnerTeam);
        }

        public void Read(IncomingMessage im) {
            _timePanel.Timer = TimeSpan.FromMilliseconds(im.ReadDouble());
            _winnerTeam = im.ReadByte();
        }

        /// <summary>
        /// Other is the player whose team gets the goal, and target is the player who last hit the
        /// ball. When other is null, no team scores and only the countdown is restarted. A goal
        /// that reaches WinningScore hands over to the network win and returns early, so the
        /// countdown is not restarted for a finished match.
        /// </summary>
        public void Score(NetworkPlayer target, NetworkPlayer other) {
            if (other != null) {
                if (other.Team == 1) {
                    _scoreBlue++;
                }
                if (other.Team == 2) {
                    _scoreOrange++;
                }

                _scorePanel.Sort();
                if (target != null) {
                    // A last hitter on the scoring team earns a point, while one from the other
                    // team loses a point. For example, an orange player whose ball drops on
                    // orange's side gives blue a goal and loses a point.
                    if (target.Team == other.Team) {
                        ScoreUp(target);
                    }
                    else {
                        ScoreDown(target);
                    }
                }

                if (WinningScore > 0) {
                    if (_scoreBlue >= WinningScore ||
                        _scoreOrange >= WinningScore) {
                        _networkGame.Winner(other.PlayerId);
                        return;
                    }
                }
            }
            _rockBallSpawnTimer.Reset();
            _rockBallCountDown = 3;
        }

        /// <summary>
        /// Plays the goal cue plus a fail cue, lowers the player's score by one, and shows the
        /// minus-point particles with a red glow on the player's caveman if one exists.
        /// </summary>
        private void ScoreDown(NetworkPlayer player) {
            MainGame.Instance.SoundManager.PlayCue("goal");
            MainGame.Instance.SoundManager.PlayCue("fail");
            player.Score -= 1;
            if (player.Caveman != null) {
                player.Caveman.PointEmitter.ParticleLayer = _pointDownLayer;
                player.Caveman.PointEmitter.Emit();
                player.Caveman.Sunshine.Glow(3000);
                player.Caveman.Sunshine.SetColor(new Color(255, 64, 64, 0));
            }
        }

        /// <summary>
        /// Mirror of ScoreDown: it plays the score cue, adds one point, and shows the plus-point
        /// particles with a green glow.
        /// </summary>
        private void ScoreUp(NetworkPlayer player) {
            MainGame.Instance.SoundManager.PlayCue("goal");
            MainGame.Instance.SoundManager.PlayCue("score");
            player.Score += 1;
            if (player.Caveman != null) {
                player.Caveman.PointEmitter.ParticleLayer = _pointUpLayer;
                player.Caveman.PointEmitter.Emit();
                player.Caveman.Sunshine.Glow(3000);
                player.Caveman.Sunshine.SetColor(new Color(64, 255, 64, 0));
            }
        }

        /// <summary>
        /// Stops sounds and camera tracking, records the winning team, and asks the network game to
        /// start a 20-second new-match announcement.
        /// </summary>
        public void Winner(NetworkPlayer target) {
            _scene.StopAllCues();
            _scene.ZoomManager.Actors.Clear();
            // A tie picks team 2. For example, 4–4 gives 2. The timed win in Update is only raised
            // when the scores differ, though.
            _winnerTeam = _scoreBlue > _scoreOrange ? (byte)1 : (byte)2;
            MusicNames.Play("Winner");
            MainGame.Instance.SoundManager.PlayCue("WhistleStop");
            // The next match is played on the same world, announced like in the other rules.
            _networkGame.NewMatch((byte)_game.Configuration.Rules.WorldId, 20);
        }

        /// <summary>
        /// Only the server assigns teams, and only to players not yet in team 1 or 2. Such a player
        /// is not counted, so blue 2 and orange 1 sends them to team 2. On equal teams, the team is
        /// drawn with RandomHelper.GetInt(1, 3).
        /// </summary>
        private void EnsureTeam(NetworkPlayer player) {
            if (_networkGame.IsServer) {
                if (player.Team != 1 && player.Team != 2) {
                    int blue = _networkGame.NetworkPlayers.Count(p => p.Team == 1);
                    int orange = _networkGame.NetworkPlayers.Count(p => p.Team == 2);
                    byte team;
                    if (blue < orange) {
                        team = 1;
                    }
                    else if (blue > orange) {
                        team = 2;
                    }
                    else {
                        team = (byte)RandomHelper.GetInt(1, 3);
                    }
                    _networkGame.ChangeTeam(player.PlayerId, team);
                }
            }
        }

        public void Spawn(INetworkActor actor) {
            Spawn((NetworkActor) actor);
        }

        public void Destroy(INetworkActor actor) {
            Destroy((NetworkActor) actor);
        }

        /// <summary>
        /// Every actor is given the world and initialized before being placed by type. RockBall
        /// also joins the camera tracking after whichever branch handled it.
        /// </summary>
        private void Spawn(NetworkActor actor) {
            actor.World = _world;
            GameObjectTree.Initialize(actor);
            if (actor is Caveman) {
                Caveman caveman = (Caveman) actor;
                NetworkPlayer player = _networkGame.FindPlayer(caveman.OwnerId);
                // A caveman of a player that is not known (any more) is left out of the world.
                if (player == null) {
                    return;
                }
                player.Caveman = caveman;
                caveman.Player = player;
                // Each caveman in this mode wears a helmet and starts out credited as hit by its
                // own owner.
                caveman.HasHelmet = true;
                caveman.SetHitBy(caveman.OwnerId);
                if (_networkGame.IsServer) {
                    caveman.WeaponIndex = _game.Configuration.Rules.DefaultWeapon;
                }
                // EnsureTeam runs before SetTeam, so a team is requested for an unassigned player
                // before the caveman takes the player's team.
                EnsureTeam(player);
                caveman.SetTeam(player.Team);
                caveman.Customizations.AddRange(player.Customizations);
                _scene.ZoomManager.Actors.Add(actor);
                // Cavemen and generic actors are placed on the first platform. Verlet-based actors
                // go through the world's own overload instead.
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
            else if (actor is Dax) {
                Dax dax = (Dax) actor;
                // A dax without a known player is still added to the world, just without the link.
                NetworkPlayer player = _networkGame.FindPlayer(dax.OwnerId);
                if (player != null) {
                    player.Dax = dax;
                    dax.Player = player;
                }
                _world.Add(actor);
            }
            else if (actor is VerletBasedActor) {
                _world.Add((VerletBasedActor) actor);
            }
            else {
                actor.Platform = _world.Platforms[0];
                _world.Add(actor);
            }
            if (actor is RockBall) {
                _scene.ZoomManager.Actors.Add(actor);
            }
        }

        /// <summary>
        /// Undoes the links Spawn made, choosing by actor type, and drops rock balls from camera
        /// tracking at the end.
        /// </summary>
        private void Destroy(NetworkActor actor) {
            if (actor is Caveman) {
                Caveman caveman = (Caveman) actor;
                // Spawn left a caveman without a player out of the world.
                if (caveman.Player == null) {
                    return;
                }
                caveman.Player.Caveman = null;
                _scene.ZoomManager.Actors.Remove(actor);
                // A caveman missing from the world's cavemen list is taken to be held by the
                // player's dax, so it is released through the dax instead.
                if (_world.Cavemen.Contains(caveman)) {
                    _world.Remove(actor);
                }
                else {
                    if (caveman.Player.Dax != null) {
                        caveman.Player.Dax.RemoveCaveman();
                    }
                }
            }
            else if (actor is Dax) {
                Dax dax = (Dax) actor;
                // The link is cleared only if the player still points at this dax, so a newer dax
                // assigned to the same player is kept.
                if (dax.Player != null && dax.Player.Dax == dax) {
                    dax.Player.Dax = null;
                }
                _world.Remove(actor);
            }
            else {
                _world.Remove(actor);
            }
            if (actor is RockBall) {
                _scene.ZoomManager.Actors.Remove(actor);
            }
        }

        public void NewMatch(byte worldId, int seconds) {
            _newMatchPanel.Show(worldId, seconds);
        }

        /// <summary>
        /// The first loop joins up to four local slots on a single press of FireA or Jump. A
        /// MaxPlayers of 0 means no limit. The second loop spawns or drives the players that have
        /// joined.
        /// </summary>
        private void UpdateLocalPlayers(GameTime gameTime) {
            for (int i = 0; i < 4; i++) {
                NetworkPlayer networkPlayer = _scene.LocalPlayers[i];
                if (!networkPlayer.HasJoined) {
                    if (networkPlayer.PlayerInput.FireA.IsPressedOnce ||
                        networkPlayer.PlayerInput.Jump.IsPressedOnce) {
                        if (MaxPlayers == 0 || _networkGame.NetworkPlayers.Count < MaxPlayers) {
                            networkPlayer.HasJoined = true;
                            _networkGame.Join(networkPlayer);
                        }
                        else {
                            _scene.MessagePanel.AddMessage("The game has reached the maximum number of players!", Color.Red);
                        }
                    }
                }
            }
            for (int i = 0; i < _networkGame.LocalPlayers.Count; i++) {
                NetworkPlayer networkPlayer = _networkGame.LocalPlayers[i];
                if (networkPlayer.Caveman == null) {
                    // Respawn happens while FireA or Stomp is held, or when the forced-respawn
                    // timer fires, and only once the world has platforms. The timer is reset so
                    // the next respawn waits a full period.
                    if ((networkPlayer.PlayerInput.FireA.IsPressed ||
                        networkPlayer.PlayerInput.Stomp.IsPressed ||
                        networkPlayer.ForceRespawn.Tick(gameTime)) &&
                        _world.Platforms.Count > 0) {
                        networkPlayer.ForceRespawn.Reset();
                        ActorFactory factory = _world.PlayerStarts[0];
                        Vector2 position = factory.Transform.WorldPosition + factory.SpawnPosition.GetValue();
                        // The dax and the caveman start at the same point of the first player
                        // start, and the dax is given an initial velocity of (0, 200).
                        _networkGame.Spawn(ActorType.Dax, networkPlayer.PlayerId, position, new Vector2(0, 200), 0);
                        _networkGame.Spawn(ActorType.Caveman, networkPlayer.PlayerId, position, Vector2.Zero, 0);
                    }
                }
                else if (networkPlayer.Dax == null) {
                    networkPlayer.Caveman.UpdateInput(networkPlayer.PlayerInput);
                }
                else {
                    networkPlayer.Dax.UpdateInput(networkPlayer.PlayerInput);
                }
            }
        }

        /// <summary>
        /// An actor counts as fallen once it is more than 100 units below the world's lower bound.
        /// Fallen network actors are destroyed through the network game, and others are removed
        /// locally.
        /// </summary>
        private void UpdateDestroy(PhysicsActor actor) {
            if (actor.Transform.Position.Y > _world.Bounds.Max.Y + 100) {
                if (actor is RockBall) {
                    RockBall rockBall = (RockBall) actor;
                    NetworkPlayer blueTeamPlayer = _networkGame.NetworkPlayers.Find(p => p.Team == 1);
                    NetworkPlayer orangeTeamPlayer = _networkGame.NetworkPlayers.Find(p => p.Team == 2);
                    byte otherPlayerId = 0;
                    // The goal goes to the team whose side the ball fell on: right of the world
                    // centre counts for blue and left for orange. With bounds 0..2000, a ball at x
                    // = 1400 scores for blue. Without a player in each team, id 0 is sent instead.
                    if (blueTeamPlayer != null && orangeTeamPlayer != null) {
                        NetworkPlayer other = rockBall.Transform.Position.X > _world.Bounds.Center().X ?
                            blueTeamPlayer : orangeTeamPlayer;
                        otherPlayerId = other.PlayerId;
                    }
                    _networkGame.Score(rockBall.LastHitByPlayerId, otherPlayerId);
                }
                if (actor is INetworkActor) {
                    _networkGame.Destroy(((INetworkActor)actor));
                }
                else {
                    _world.Remove(actor);
                }
            }
        }

        private void UpdateDestroy() {
            for (int i = 0; i < _world.PhysicsActors.Count; i++) {
                UpdateDestroy(_world.PhysicsActors[i]);
            }
        }

        /// <summary>
        /// Only the server runs this. The network game is handed to each actor factory before it
        /// spawns.
        /// </summary>
        private void UpdateServer(GameTime gameTime) {
            for (int i = 0; i < _world.ActorFactories.Count; i++) {
                _world.ActorFactories[i].NetworkGame = _networkGame;
                _world.ActorFactories[i].UpdateSpawn(gameTime);
            }
            // A ball is requested only while the countdown is at 0 and the spawn timer reports
            // elapsed. The lowering to -1 in Update then ends the spawning window.
            if (_rockBallCountDown == 0 && _rockBallSpawnTimer.HasElapsed) {
                _rockBallFactory.Spawn(0);
            }
            UpdateAI(gameTime);
        }

        private void UpdateAI(GameTime gameTime) {
            // AI players join one per half second until AIPlayers is reached, as in the other rules.
            if (_aiPlayers.Count < AIPlayers && _world.Platforms.Count > 0 && _aiPlayerJoinTimer.Tick(gameTime)) {
                // AI players are created with id count + 4, so the first is 4 and the second is 5.
                NetworkPlayer player = AI.AIPlayerFactory.Create(_aiPlayers.Count + 4);
                _aiPlayers.Add(new AI.CavemanAI(_world, player));
                player.HasJoined = true;
                _networkGame.Join(player);
            }
            for (int i = 0; i < _aiPlayers.Count; i++) {
                _aiPlayers[i].Update(gameTime);
            }
        }

        /// <summary>
        /// The score board always shows the team totals. The clock runs only in timed matches that
        /// nobody has won yet.
        /// </summary>
        private void UpdatePanels(GameTime gameTime) {
            _scorePanel.Update(gameTime);
            _scoreBoard.ScoreCounterBlue.Value = (_scoreBlue);
            _scoreBoard.ScoreCounterOrange.Value = (_scoreOrange);

            if (Time > 0 && _winnerTeam == 0) {
                _timePanel.Update(gameTime);
            }

            if (_newMatchPanel.IsVisible) {
                _newMatchPanel.Update(gameTime);
            }
        }

        /// <summary>
        /// Clears every leading flag, then marks a player only when exactly one has the highest
        /// positive score. Scores 3, 3, 1 mark nobody, and so do all zeros.
        /// </summary>
        private void UpdateLeadingPlayer() {
            int leadingScore = 0;

            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++) {
                NetworkPlayer np = _networkGame.NetworkPlayers[i];
                np.IsLeading = false;
                if (np.Score > leadingScore) {
                    leadingScore = np.Score;
                }
            }

            int count = 0;
            NetworkPlayer player = null;

            for (int i = 0; i < _networkGame.NetworkPlayers.Count; i++) {
                NetworkPlayer np = _networkGame.NetworkPlayers[i];
                if (np.Score > 0 && np.Score == leadingScore) {
                    count++;
                    player = np;
                }
            }

            if (count == 1) {
                player.IsLeading = true;
            }
        }

        public void Update(GameTime gameTime) {
            // Server work runs on every frame, even after a win.
            if (_networkGame.IsServer) {
                UpdateServer(gameTime);
            }
            if (_winnerTeam <= 0) {
                UpdateLocalPlayers(gameTime);
                NodeTree.Update(_world, gameTime);
                UpdateDestroy();
                UpdateLeadingPlayer();

                // The clock ends the match only when the scores differ. At a 2–2 time-out play
                // goes on, and the next goal breaks the tie.
                if (Time > 0 && _timePanel.Timer == TimeSpan.Zero &&
                    _scoreBlue != _scoreOrange) {
                    _networkGame.Winner(0);
                }
                _rockBallSpawnTimer.Tick(gameTime);
                // Each time the timer elapses, the countdown drops by one: 3→2 and 2→1 beep, 1→0
                // blows the whistle, and 0→-1 is silent.
                if (_rockBallCountDown >= 0 && _rockBallSpawnTimer.HasElapsed) {
                    _rockBallCountDown--;
                    if (_rockBallCountDown == 0) {
                        MainGame.Instance.SoundManager.PlayCue("WhistleGO");
                    }
                    else if (_rockBallCountDown > 0) {
                        MainGame.Instance.SoundManager.PlayCue("Beep");
                    }
                }
            }

            UpdatePanels(gameTime);

            // Once the new-match announcement is done, every actor and player is removed and the
            // configured world is loaded again.
            if (_newMatchPanel.IsReady) {
                _networkGame.DestroyAllActors();
                _networkGame.RemoveAllPlayers();
                _networkGame.ChangeWorld((byte)_game.Configuration.Rules.WorldId);
            }
        }

        /// <summary>
        /// Panels are drawn in a fixed order: scores, clock (timed matches only), ball countdown,
        /// winner text, and new-match panel on top.
        /// </summary>
        public void Draw(ISpriteBatch spriteBatch) {
            _scorePanel.Draw(spriteBatch);
            if (Time > 0) {
                _timePanel.Draw(spriteBatch);
            }

            if (_rockBallCountDown > -1 && _winnerTeam == 0) {
                DrawSpawnRockBallCountDown(spriteBatch);
            }

            if (_winnerTeam > 0) {
                DrawWinnerText(spriteBatch);
            }

            if (_newMatchPanel.IsVisible) {
                _newMatchPanel.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// The digit grows and fades over each timer interval. With 250 ms elapsed of a 1000 ms
        /// interval, c1 is 0.25, so the scale is FontScale × 2.5 and the alpha is 0.75.
        /// </summary>
        private void DrawSpawnRockBallCountDown(ISpriteBatch spriteBatch) {
            Vector2 center = _world.Bounds.Center();

            float c1 = (float)_rockBallSpawnTimer.ElapsedTime / _rockBallSpawnTimer.Interval;
            float scale = Globals.FontScale * MathHelper.Lerp(2f, 4f, c1);
            float alpha = 1f - c1;
            string rockText = _rockBallCountDown.ToString();
            Vector2 textSize = MainGame.Instance.FontBig.MeasureString(rockText) * scale;
            Vector2 textPosition = center;
            textPosition -= (textSize * 0.50f);

            // A half-opacity black copy, offset by 4 units, is drawn first as a drop shadow.
            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText, textPosition + new Vector2(4),
                Color.Black * 0.50f * alpha, scale);
            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText, textPosition,
                Color.White * alpha, scale);

        }

        /// <summary>
        /// Shows two lines centred 50 units above and below the middle of the virtual viewport. The
        /// team is chosen with the same comparison as Winner, so a tie shows the second team.
        /// Orange wins are labelled "Red Team" in OrangeRed.
        /// </summary>
        private void DrawWinnerText(ISpriteBatch spriteBatch) {
            Viewport vp = MainGame.Instance.ResolutionManager.VirtualViewport;
            Vector2 center = new Vector2(vp.Width, vp.Height) * 0.50f;
            Color teamColor = _scoreBlue > _scoreOrange ? Color.Blue : Color.OrangeRed;
            string rockText1 = _scoreBlue > _scoreOrange ? "Blue Team" : "Red Team";
            string rockText2 = "Wins";
            float scale = Globals.FontScale * 1.0f;
            Vector2 textSize = MainGame.Instance.FontBig.MeasureString(rockText1) * scale;
            Vector2 textPosition = center - new Vector2(0, 50);
            textPosition -= (textSize * 0.50f);

            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText1, textPosition + new Vector2(4),
                Color.Black * 0.50f, scale);
            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText1, textPosition,
                teamColor, scale);

            Vector2 textSize2 = MainGame.Instance.FontBig.MeasureString(rockText2) * scale;
            Vector2 textPosition2 = center + new Vector2(0, 50);
            textPosition2 -= (textSize2 * 0.50f);

            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText2, textPosition2 + new Vector2(4),
                Color.Black * 0.50f, scale);
            spriteBatch.DrawString(MainGame.Instance.FontBig, rockText2, textPosition2,
                teamColor, scale);
        }
    }
}
