/*
 * Runs the real game in-process and drives it with RunOneFrame, or with direct scene updates, to
 * check scene flow, AI battles, settings, the pause menu and hosting through observable state.
 * NewGame resets two process-wide static fields before each MainGame, so several games can run one
 * after another in one test process. That shared state is also why parallel test runs are disabled
 * for the assembly. RunUntil and Tap advance frames until a condition holds and then assert it,
 * and HostBattle and RunToNextMatch build on them to start a battle and reach its next match.
 */
using System;
using System.Reflection;
using Bismuth.Framework;
using Bismuth.Framework.Sprites;
using MeIsland.Performance;
using MeIsland.Repositories;
using MeIsland.Scenes;
using MeIsland.Worlds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeIsland.Tests
{
    /// <summary>
    /// Runs the real game, created as Program creates it, frame by frame (needs a display: Xvfb here).
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// A new game as Program creates it. MonoGame 3.8.3's Game.Dispose shuts audio down without
        /// clearing its initialised state, and customisation ids count up per process: both are cleared for
        /// the next game of this process.
        /// </summary>
        internal static MainGame NewGame()
        {
            // Both fields are static, so the target object passed to SetValue is null.
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            var state = typeof(Microsoft.Xna.Framework.Audio.SoundEffect).GetField("_systemState", flags);
            // Enum.ToObject turns 0 into the field's own enum type, which avoids needing to know
            // its name or underlying type.
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
            // The boxed value must be a byte because reflection will not narrow a boxed int into a
            // byte field, and SetValue would throw.
            typeof(CustomizationItem).GetField("_idCounter", flags).SetValue(null, (byte)0);
            return new MainGame();
        }

        /// <summary>
        /// The condition is checked before each frame, so it runs zero frames if the condition
        /// already holds, and at most maxFrames otherwise. The final Assert evaluates the condition
        /// once more, so any side effects inside it, such as pumping a lobby, happen one extra
        /// time.
        /// </summary>
        internal static void RunUntil(MainGame game, Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                game.RunOneFrame();
            Assert.True(condition());
        }

        [Fact]
        public void StartShowsIntroThenTitle()
        {
            using (var game = NewGame())
            {
                // After one frame the intro scene is current, and it must give way to the title
                // scene within 600 frames.
                game.RunOneFrame();
                Assert.IsType<IntroScene>(game.SceneManager.CurrentScene);
                RunUntil(game, () => game.SceneManager.CurrentScene is TitleScene, 600);
            }
        }

        [Fact]
        public void TextureTrackerNamesDrawnAssets()
        {
            // A plain engine game: once a MainGame is disposed, MonoGame's audio stays shut down for the process.
            using (var game = new BismuthGame())
            {
                game.RunOneFrame();
                var font = game.ContentManager.Load<SpriteFont>("Fonts/SegoeUIMono10");
                var cursor = game.ContentManager.Load<Texture2D>("Textures/Cursor");
                var tracker = new TextureTracker(game.ContentManager);
                var batch = new SpriteBatchAnalyzer(new XnaSpriteBatch(game.GraphicsDevice), tracker);
                batch.Begin();
                batch.DrawString(font, "x", Vector2.Zero, Color.White);
                batch.Draw(cursor, Vector2.Zero, Color.White);
                batch.End();
                // The expected entries follow the draw order: the font appears under its asset
                // name with its glyph texture's size, and the cursor with its own size.
                Assert.Equal(new[] { $"Fonts/SegoeUIMono10 [{font.Texture.Width} x {font.Texture.Height}]", $"Textures/Cursor [{cursor.Width} x {cursor.Height}]" },
                    tracker.GetInfo());
            }
        }

        [Fact]
        public void TitleDemoMatchSpawnsFightingAICavemenAndDropsFallenOnes()
        {
            using (var game = NewGame())
            {
                RunUntil(game, () => game.SceneManager.CurrentScene is TitleScene, 600);
                // The counts below are read from this instance, so it has to be the same world the
                // title scene is updating.
                var world = game.ContentManager.Load<BattleWorld>("Worlds/TitleWorld");
                RunUntil(game, () => world.Cavemen.Count == 4, 400);
                // Every AI caveman starts with a helmet; one knocked off means a club swing hit.
                RunUntil(game, () => world.Cavemen.Exists(c => !c.HasHelmet), 1200);
                var fallen = world.Cavemen[0];
                // Placing the caveman 300 units below the world's lower bound makes it count as
                // fallen. It must be removed within 5 frames, and the match must then bring the
                // count back to four.
                fallen.SetPosition(new Vector2(640, world.Bounds.Max.Y + 300));
                RunUntil(game, () => !world.Cavemen.Contains(fallen), 5);
                RunUntil(game, () => world.Cavemen.Count == 4, 60);
            }
        }

        [Fact]
        public void LobbySavesEditedPlayersAndNamesEmptyOnesDistinctly()
        {
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Configuration.xml");
            // Deleting any saved file first makes the game start from default players. The finally
            // block deletes it again so later tests also start clean.
            System.IO.File.Delete(path);
            try
            {
                using (var game = NewGame())
                {
                    game.RunOneFrame();
                    var players = game.Configuration.Players;
                    players[0].Name = "Grok";
                    players[0].Team = 2;
                    // Bone Hair, Nose 1, Full Beard (hides the hair), Clothes01, Skull.
                    players[0].Customizations = new[] { 5, 20, 40, 45, 58 };
                    players[1].Name = "Bear";
                    // Players 2 and 3 get empty names, which the checks below require to come back
                    // as distinct, non-empty names.
                    players[2].Name = players[3].Name = "";
                    // LoadSettings reads the edited configuration into the lobby before the scene
                    // switch, so the lobby caveman is built with these customizations.
                    game.LobbyScene.LoadSettings();
                    game.SceneManager.ChangeScene("LobbyScene");
                    game.RunOneFrame();
                    var caveman = Bismuth.Framework.SceneGraph.NodeTree.Find<MeIsland.Actors.Caveman>(game.LobbyScene.World);
                    Assert.True(Bismuth.Framework.SceneGraph.NodeTree.Find<Bismuth.Framework.SceneGraph.INode>(caveman, "Beard6").IsVisible);
                    Assert.False(Bismuth.Framework.SceneGraph.NodeTree.Find<Bismuth.Framework.SceneGraph.INode>(caveman, "Hair8").IsVisible);
                    game.LobbyScene.SaveSettings();
                }

                var loaded = MeIsland.Settings.Configuration.Load();
                Assert.Equal("Grok", loaded.Players[0].Name);
                Assert.Equal(2, loaded.Players[0].Team);
                Assert.Equal(new[] { 5, 20, 40, 45, 58 }, loaded.Players[0].Customizations);
                Assert.Equal("Bear", loaded.Players[1].Name);
                Assert.All(loaded.Players, p => Assert.Equal(5, p.Customizations.Length));
                // All four saved names must differ, including the two that were empty.
                Assert.Equal(4, new System.Collections.Generic.HashSet<string>(Array.ConvertAll(loaded.Players, p => p.Name)).Count);
                Assert.DoesNotContain("", Array.ConvertAll(loaded.Players, p => p.Name));
            }
            finally
            {
                System.IO.File.Delete(path);
            }

            // The name list holds duplicates: a removed name is never handed out again.
            var names = new CavemanNameRepository();
            var given = new System.Collections.Generic.HashSet<string>();
            names.RemoveName("Bear");
            try
            {
                // This loop has no exit condition: it ends only when GetRandomName throws
                // ArgumentOutOfRangeException on an emptied list. Every name drawn before that
                // must be new, so RemoveName has to remove each copy of a duplicated name.
                for (var name = names.GetRandomName(); ; name = names.GetRandomName())
                {
                    Assert.True(given.Add(name), name);
                    names.RemoveName(name);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            Assert.DoesNotContain("Bear", given);
        }

        /// <summary>
        /// Taps a key through the window's key-down path (one frame down, one up) until the condition holds.
        /// </summary>
        static void Tap(MainGame game, Microsoft.Xna.Framework.Input.Keys key, Func<bool> condition)
        {
            // There are up to 60 taps of two frames each, so a key press is seen on one frame and
            // released on the next before it is tested again.
            for (int i = 0; i < 60 && !condition(); i++)
            {
                Bismuth.Framework.Input.InputState.KeyPressed(key);
                game.RunOneFrame();
                game.RunOneFrame();
            }
            Assert.True(condition());
        }

        [Fact]
        public void PauseMenuCutsPlayerInputUntilResumedAndQuitsToLobbyWhereHostingWorksAgain()
        {
            using (var game = NewGame())
            {
                game.RunOneFrame();
                game.Configuration.Network.Port = 55611;
                game.Configuration.Network.DiscoveryAddress = "127.0.0.1";
                game.Host(0);
                var scene = game.BattleScene;
                // Opening the pause menu swaps each local player's input for the shared
                // PlayerInput.Empty, which the next line checks by reference.
                Tap(game, Microsoft.Xna.Framework.Input.Keys.Escape, () => scene.PauseMenu.IsVisible);
                Assert.All(scene.LocalPlayers, p => Assert.Same(MeIsland.Input.PlayerInput.Empty, p.PlayerInput));
                Tap(game, Microsoft.Xna.Framework.Input.Keys.Down, () => scene.PauseMenu.SelectedIndex == 1);
                // Closing the menu with Escape, even with another item selected, has to hand back
                // the same input objects held in game.PlayerInputs.
                Tap(game, Microsoft.Xna.Framework.Input.Keys.Escape, () => !scene.PauseMenu.IsVisible);
                for (int i = 0; i < 4; i++)
                    Assert.Same(game.PlayerInputs[i], scene.LocalPlayers[i].PlayerInput);

                Tap(game, Microsoft.Xna.Framework.Input.Keys.Escape, () => scene.PauseMenu.IsVisible);
                Tap(game, Microsoft.Xna.Framework.Input.Keys.Up, () => scene.PauseMenu.SelectedIndex == 3);
                // Enter on the fourth item leaves the battle, which clears game.BattleScene.
                // Hosting again must then reach a new battle scene.
                Tap(game, Microsoft.Xna.Framework.Input.Keys.Enter, () => game.BattleScene == null);
                RunUntil(game, () => game.SceneManager.CurrentScene is LobbyScene, 120);
                game.Host(0);
                RunUntil(game, () => game.SceneManager.CurrentScene == game.BattleScene, 120);
            }
        }

        [Fact]
        public void HostWithEmptiedMaxPlayersBoxAcceptsARemotePlayer()
        {
            using (var game = NewGame())
            {
                game.RunOneFrame();
                game.Configuration.Network.Port = 55615;
                game.Configuration.Network.DiscoveryAddress = "127.0.0.1";
                // The host screen saves an emptied max players box as 0, shown as "No Limit".
                game.Configuration.Rules.MaxPlayers = 0;
                game.Host(0);
                var lobby = new MeIsland.Net.NetworkLobby(game.NetworkAppName);
                MeIsland.Net.ClientGame client = null;
                lobby.ConnectionAccepted += (peer, machineId, worldId) => client = new MeIsland.Net.ClientGame(game, peer, machineId);
                lobby.ConnectToServer("127.0.0.1", 55615);
                var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                // The lobby has no frame loop of its own, so it is updated inside the condition,
                // once per game frame.
                RunUntil(game, () => { lobby.Update(frame); return client != null; }, 300);
                // The remote player joins with an empty customization list.
                client.Join(new MeIsland.Net.NetworkPlayer(0, 0, "Remote", true, 0) { Customizations = game.CustomizationRepository.GetByIds(new byte[0]) });
                // The client peer is likewise pumped inside the condition, with Begin and End each
                // frame, until the server lists the player.
                RunUntil(game, () => { client.Peer.Begin(); client.Peer.End(); return game.BattleScene.NetworkGame.NetworkPlayers.Exists(p => p.Name == "Remote"); }, 300);
            }
        }

        /// <summary>
        /// Hosts a battle on the given world with two AI players (club: they walk and jump, never swing) and a winning score of 1.
        /// </summary>
        static BattleScene HostBattle(MainGame game, byte worldId, int port)
        {
            RunUntil(game, () => game.SceneManager.CurrentScene is TitleScene, 600);
            game.Configuration.Network.Port = port;
            game.Configuration.Network.DiscoveryAddress = "127.0.0.1";
            var rules = game.Configuration.Rules;
            rules.GameType = MeIsland.Rules.GameRulesType.MeIsland;
            (rules.AIPlayers, rules.WinningScore, rules.Time, rules.DefaultWeapon, rules.IsTeamGame, rules.WorldId) = (2, 1, 5, 1, false, worldId);
            game.Host(worldId);
            var scene = game.BattleScene;
            // The AI players ride in on their Dax and are dropped on the island.
            RunUntil(game, () => scene.NetworkGame.NetworkPlayers.Count == 2 && scene.NetworkGame.NetworkPlayers.TrueForAll(p => p.Caveman != null && p.Dax == null), 900);
            return scene;
        }

        /// <summary>
        /// Runs the battle in 100 ms steps through the new-match countdown until the next match's scene is loaded.
        /// </summary>
        static BattleScene RunToNextMatch(MainGame game, BattleScene scene)
        {
            // The scene is updated directly, with no drawing, for at most 300 steps of 100 ms,
            // which is 30 s of game time. The loop stops once game.BattleScene has been replaced,
            // and one real frame then loads the new scene.
            for (int i = 0; i < 300 && game.BattleScene == scene; i++)
                scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
            Assert.NotSame(scene, game.BattleScene);
            game.RunOneFrame();
            return game.BattleScene;
        }

        [Fact]
        public void FreeForAllKnockOutScoresForTheHitterAndTheWinningScoreStartsTheNextWorld()
        {
            using (var game = NewGame())
            {
                var scene = HostBattle(game, 0, 55691);
                var network = scene.NetworkGame;
                var players = network.NetworkPlayers;
                var (hitter, target) = (players[0], players[1]);
                // Shoes picked up and lost again leave the first ground speed.
                hitter.Caveman.HasShoes = true;
                game.RunOneFrame();
                hitter.Caveman.HasShoes = false;
                game.RunOneFrame();
                // After the shoes are lost, the ground speed must be back to 225 rather than
                // keeping the boosted value.
                Assert.Equal(225f, hitter.Caveman.GroundMovement.MaxSpeed);
                // A boulder in the air over no platform, with none assigned, and a caveman of an unknown player.
                var boulder = (MeIsland.Actors.PhysicsActor)game.ActorRepository.Create(ActorType.Boulder);
                boulder.World = scene.World;
                boulder.SetPosition(new Vector2(scene.World.Bounds.Min.X - 500, scene.World.Bounds.Min.Y));
                // These calls give the frames below three edge cases: a boulder outside the bounds
                // with no platform under it, and a caveman spawned for player id 200, which no
                // player has. The frame that follows must still run.
                boulder.FollowIsland(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
                network.Spawn(ActorType.Caveman, 200, Vector2.Zero, Vector2.Zero, 0f);
                game.RunOneFrame();

                // SetHitBy credits the hitter, so the target falling below the world scores for
                // the hitter and not for the target.
                target.Caveman.SetHitBy(hitter.PlayerId);
                target.Caveman.SetPosition(new Vector2(640, scene.World.Bounds.Max.Y + 300));
                RunUntil(game, () => hitter.Score == 1, 5);
                Assert.Equal(0, target.Score);
                // The winner alone is framed; the next match is on the next world.
                Assert.Equal(new MeIsland.Actors.PhysicsActor[] { hitter.Caveman }, scene.ZoomManager.Actors);
                var next = RunToNextMatch(game, scene);
                // World 0's match leads to world 1.
                Assert.Equal(1, next.WorldId);
                // A winner that cannot be found still leads to the next match, here a team game
                // with no winning score set, which a point does not end: the fallen caveman comes back.
                (game.Configuration.Rules.IsTeamGame, game.Configuration.Rules.WinningScore) = (true, 0);
                // Player id 200 belongs to no one, yet the next match still starts, on world 2.
                next.NetworkGame.Winner(200);
                var teamGame = RunToNextMatch(game, next);
                Assert.Equal(2, teamGame.WorldId);
                RunUntil(game, () => players.Count == 2 && players.TrueForAll(p => p.Caveman != null && p.Dax == null), 900);
                (hitter, target) = (players[0], players[1]);
                if (hitter.Team == target.Team)
                    network.ChangeTeam(target.PlayerId, (byte)(3 - hitter.Team));
                target.Caveman.SetHitBy(hitter.PlayerId);
                target.Caveman.SetPosition(new Vector2(640, teamGame.World.Bounds.Max.Y + 300));
                RunUntil(game, () => hitter.Score == 1, 5);
                // With a winning score of 0, a point does not end the match, so the target must
                // get a caveman again within 300 frames.
                RunUntil(game, () => target.Caveman != null, 300);
                scene.NetworkGame.Peer.Socket.Close();
            }
        }

        [Fact]
        public void RockLeagueTeamsAIGoalOnTheScoreBoardEndsTheMatchAndStartsTheNext()
        {
            using (var game = NewGame())
            {
                var scene = HostBattle(game, 5, 55692);
                var network = scene.NetworkGame;
                // World 5 selects RockLeagueRules, which is a team game.
                Assert.IsType<MeIsland.Rules.RockLeagueRules>(network.GameRules);
                Assert.True(network.GameRules.IsTeamGame);
                network.ChangeTeam(network.NetworkPlayers[0].PlayerId, 1);
                network.ChangeTeam(network.NetworkPlayers[1].PlayerId, 2);
                MeIsland.Actors.RockBall ball = null;
                // The assignment inside the lambda keeps the ball found on the frame the condition
                // first holds.
                RunUntil(game, () => (ball = (MeIsland.Actors.RockBall)network.Actors.Find(a => a is MeIsland.Actors.RockBall)) != null, 600);
                // A ball that falls off the right side is a goal for blue.
                ball.SetPosition(new Vector2(1500, scene.World.Bounds.Max.Y + 300));
                var board = Bismuth.Framework.SceneGraph.NodeTree.Find<MeIsland.Actors.ScoreBoard>(scene.World);
                RunUntil(game, () => board.ScoreCounterBlue.Value == 1, 5);
                Assert.Equal(0, board.ScoreCounterOrange.Value);
                // The next match keeps the same rules type.
                Assert.IsType<MeIsland.Rules.RockLeagueRules>(RunToNextMatch(game, scene).NetworkGame.GameRules);
                scene.NetworkGame.Peer.Socket.Close();
            }
        }
    }
}
