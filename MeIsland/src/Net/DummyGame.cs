/*
 * Implements NetworkGame as a server that sends and receives no messages. Begin and End do
 * nothing, while joining, spawning and destroying change the local lists and raise the events
 * directly.
 */
using System;
using MeIsland.Actors;
using MeIsland.Repositories;

namespace MeIsland.Net
{
    public class DummyGame : NetworkGame
    {
        public DummyGame(MainGame game)
            : base(game)
        {
            IsServer = true;
        }

        public override void Begin()
        {
        }

        public override void End()
        {
        }

        public override void Join(NetworkPlayer player)
        {
            LocalPlayers.Add(player);
            NetworkPlayers.Add(player);

            player.NetworkGame = this;
            player.MachineId = 1;
            // Machine ID is always 1, and player IDs count up from 1 with each local join, so the
            // second player gets 2.
            player.PlayerId = (byte)LocalPlayers.Count;
        }

        public override void Spawn(ActorType actorType, byte ownerId, Action<INetworkActor> initializer)
        {
            INetworkActor actor = CreateActor(actorType);
            // Every actor gets network ID 0. The initializer runs before the actor is added and
            // announced.
            actor.NetworkId = 0;
            actor.OwnerId = ownerId;
            initializer(actor);
            Actors.Add(actor);

            RaiseSpawn(actor);
        }

        public override void Destroy(INetworkActor actor)
        {
            Actors.Remove(actor);
            RaiseDestroy(actor);
        }
    }
}
