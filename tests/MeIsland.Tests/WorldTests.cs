/*
 * Runs the real game to check that each actor type can be created and each battle world brings its
 * players onto ground, then updates a kicker and a water node on their own.
 */
using System;
using MeIsland.Actors;
using MeIsland.Liquids;
using MeIsland.Repositories;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    /// <summary>
    /// The battle world and actor assets, played in the real game (needs a display: Xvfb here).
    /// </summary>
    public class WorldTests
    {
        [Fact]
        public void EveryActorLoadsAndEveryBattleWorldGetsItsPlayersOntoItsGround()
        {
            using (var game = GameTests.NewGame())
            {
                game.RunOneFrame();
                // Each ActorType except None must create an actor reporting that type.
                foreach (ActorType type in Enum.GetValues(typeof(ActorType)))
                {
                    if (type != ActorType.None)
                        Assert.Equal(type, game.ActorRepository.Create(type).Type);
                }

                game.Configuration.Network.Port = 55613;
                game.Configuration.Network.DiscoveryAddress = "127.0.0.1";
                // Two AI players, so each world should hold two cavemen.
                game.Configuration.Rules.AIPlayers = 2;
                game.Host(0);
                // World 0 is the hosted one; for ids 1 to 6, actors and players are cleared before
                // the world changes.
                for (byte id = 0; id < 7; id++)
                {
                    if (id > 0)
                    {
                        var networkGame = game.BattleScene.NetworkGame;
                        networkGame.DestroyAllActors();
                        networkGame.RemoveAllPlayers();
                        networkGame.ChangeWorld(id);
                    }
                    var world = game.BattleScene.World;
                    // Waits, with a limit of 900, until both cavemen are on ground.
                    GameTests.RunUntil(game, () => world.Cavemen.Count == 2 && world.Cavemen.TrueForAll(c => c.IsOnGround), 900);
                    Assert.NotEmpty(world.Platforms);
                }
            }
        }

        [Fact]
        public void KickerAndWaterUpdateBeforeTheirWorldAndContent()
        {
            // Passes if neither Update throws without a world or content.
            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
            new Kicker { Radius = 50f, Force = 500f }.Update(frame);
            new WaterNode().Update(frame);
        }
    }
}
