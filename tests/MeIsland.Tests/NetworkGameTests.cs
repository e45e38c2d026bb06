using System;
using System.Net;
using System.Threading;
using MeIsland.Net;
using MeIsland.Scenes;
using MeIsland.Settings;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    /// <summary>
    /// The lobby and a hosting ServerGame on 127.0.0.1 only (MainGame needs a display: Xvfb here).
    /// </summary>
    public class NetworkGameTests
    {
        [Fact]
        public void LobbyListsAnsweringServerAndDropsItWhenSilent()
        {
            using (var game = GameTests.NewGame())
            {
                // Servers answer discovery on port 55555, the default port.
                const int port = 55555;
                game.Configuration = new Configuration();
                game.Configuration.Network.DiscoveryAddress = "127.0.0.1";
                game.Configuration.Network.Port = port;
                game.Configuration.Network.ServerName = "Test Server";

                var server = new ServerGame(game);
                game.BattleScene = new BattleScene(game, server, 3);
                var lobby = new NetworkLobby(game.NetworkAppName);
                ServerInfo added = null, removed = null;
                lobby.ServerAdded += s => added = s;
                lobby.ServerRemoved += s => removed = s;
                var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));

                // The lobby asks every 3 s of game time (30 frames here); the server answers.
                for (int i = 0; i < 100 && added == null; i++)
                {
                    lobby.Update(frame);
                    server.Begin();
                    server.End();
                    Thread.Sleep(2);
                }
                Assert.NotNull(added);
                Assert.Equal(new[] { added }, lobby.Servers);
                Assert.Equal(("Test Server", port, 3, 0, 4), (added.ServerName, added.EndPoint.Port, (int)added.WorldId, (int)added.Players, (int)added.MaxPlayers));

                // Once the server stops answering, the lobby drops it after 6 s.
                server.Peer.Socket.Close();
                for (int i = 0; i < 100 && removed == null; i++)
                    lobby.Update(frame);
                Assert.Same(added, removed);
                Assert.Empty(lobby.Servers);
            }
        }
    }
}
