/*
 * Runs the client side of a networked match over one server connection, which is always taken as
 * Peer.Connections[0]. Each frame, Begin reads every queued server message and then sends the
 * local players' input. Each message starts with a type byte that picks a reader, and the readers
 * rebuild players, actors, rules and match events. End closes the peer's frame and reports a lost
 * server once no connections remain. Join adds a local player at once and asks the server to add
 * it; the server's later PlayerJoined message supplies the player ID the server assigned.
 */
using System.Collections.Generic;
using System.Linq;
using Bismuth.Framework.Net;
using MeIsland.Input;
using MeIsland.Repositories;
using MeIsland.Rules;

namespace MeIsland.Net
{
    public class ClientGame : NetworkGame
    {
        /// <summary>
        /// Machine ID received on connection. Every local player is tagged with it, and
        /// ReadPlayerJoined uses it to tell local players from remote ones.
        /// </summary>
        private readonly byte _machineId;

        public ClientGame(MainGame game, NetworkPeer peer, byte machineId) : base(game)
        {
            Peer = peer;
            _machineId = machineId;
        }

        public override void Begin()
        {
            // With no connection there is nothing to read from or send to, so the whole frame is
            // skipped.
            if (Peer.Connections.Count > 0)
            {
                Peer.Begin();
                // Reading comes first, so state from the server is applied before this frame's
                // input goes out.
                ReadMessages();
                SendInput();
            }
        }

        public override void End()
        {
            if (Peer.Connections.Count > 0)
            {
                Peer.End();

                // A count above zero before Peer.End and zero after it means the server connection
                // dropped during this frame. This is the only path that calls
                // ConnectionToServerLost.
                if (Peer.Connections.Count == 0)
                {
                    ConnectionToServerLost();
                }
            }
        }

        private void ReadMessages()
        {
            NetworkConnection serverConnection = Peer.Connections[0];
            // Drains every queued message in one pass. A type with no case below is skipped and
            // its body is left unread.
            while (serverConnection.IsMessageAvailable)
            {
                IncomingMessage im = serverConnection.ReceiveMessage();
                MessageType messageType = im.ReadMessageType();
                switch (messageType)
                {
                    case MessageType.PlayerDisconnected:
                        ReadPlayerDisconnected(im);
                        break;
                    case MessageType.PlayerJoined:
                        ReadPlayerJoined(im);
                        break;
                    // PlayerAdd has the same layout as PlayerJoined and is handled by the same
                    // reader.
                    case MessageType.PlayerAdd:
                        ReadPlayerJoined(im);
                        break;
                    case MessageType.PlayerRemoveAll:
                        ReadPlayerRemoveAll(im);
                        break;
                    case MessageType.ActorSpawn:
                        ReadActorSpawn(im);
                        break;
                    case MessageType.ActorUpdate:
                        ReadActorUpdate(im);
                        break;
                    case MessageType.ActorDestroy:
                        ReadActorDestroy(im);
                        break;
                    case MessageType.ActorDestroyAll:
                        ReadActorDestroyAll(im);
                        break;
                    case MessageType.ChangeWorld:
                        ReadChangeWorld(im);
                        break;
                    case MessageType.ChangeTeam:
                        ReadChangeTeam(im);
                        break;
                    case MessageType.Score:
                        ReadScore(im);
                        break;
                    case MessageType.Winner:
                        ReadWinner(im);
                        break;
                    case MessageType.GameRules:
                        ReadGameRules(im);
                        break;
                    case MessageType.NewMatch:
                        ReadNewMatch(im);
                        break;
                }
            }
        }

        private void SendInput()
        {
            NetworkConnection serverConnection = Peer.Connections[0];

            OutgoingMessage om = Peer.CreateMessage();
            // Layout is the Input type byte, then one input record per local player in
            // LocalPlayers order, so records map to players by position.
            om.Write(MessageType.Input);

            for (int i = 0; i < LocalPlayers.Count; i++)
            {
                InputHelper.Write(om, LocalPlayers[i].PlayerInput);
            }

            // Sent unreliably; a fresh input message goes out on every frame while connected.
            serverConnection.SendMessage(om, NetworkDeliveryMode.Unreliable);
        }

        // Called when something is requesting to join the network.
        public override void Join(NetworkPlayer player)
        {
            // The player joins the local list before the server answers. PlayerId stays unset
            // until ReadPlayerJoined finds this player by PlayerIndex.
            player.MachineId = _machineId;
            LocalPlayers.Add(player);

            OutgoingMessage om = Peer.CreateMessage();
            om.Write(MessageType.Join);

            // Written in this order: machine ID, player index, team, name, customization IDs.
            // ReadPlayerJoined expects a player ID after the machine ID and a score at the end.
            om.Write(player.MachineId);
            om.Write(player.PlayerIndex);
            om.Write(player.Team);
            om.Write(player.Name);
            NetworkMessageHelper.Write(om, player.GetCustomizationIds());

            // Without a connection the player is still kept locally, but nothing is sent.
            if (Peer.Connections.Count > 0)
            {
                Peer.Connections[0].SendMessage(om, NetworkDeliveryMode.ReliableOrdered);
            }
        }

        private void ReadPlayerJoined(IncomingMessage im)
        {
            // Read in this order: machine ID, player ID, player index, team, name, customization
            // IDs, score. Reading out of order would shift every later field.
            byte machineId = im.ReadByte();
            byte playerId = im.ReadByte();
            byte playerIndex = im.ReadByte();
            byte team = im.ReadByte();
            string name = im.ReadString();
            byte[] customizationIds = NetworkMessageHelper.ReadByteArray(im);
            int score = im.ReadInt32();

            NetworkPlayer player = null;

            // Check if this is a local player
            if (machineId == _machineId)
            {
                // A local player already exists from Join, so it is reused rather than created. It
                // is matched by PlayerIndex among LocalPlayers only.
                player = LocalPlayers.First(p => p.PlayerIndex == playerIndex);
            }
            else
            {
                // Remote players are built from the message with isLocal set to false and keep the
                // server's score. Their customizations are looked up from the received IDs.
                player = new NetworkPlayer(playerIndex, team, name, false, score);
                player.Customizations = Game.CustomizationRepository.GetByIds(customizationIds);
            }

            // Both branches set the same game, machine ID and server-assigned player ID before the
            // player enters NetworkPlayers.
            player.NetworkGame = this;
            player.MachineId = machineId;
            player.PlayerId = playerId;

            NetworkPlayers.Add(player);

            PlayerJoined(player);
        }

        private void ReadPlayerDisconnected(IncomingMessage im)
        {
            // Find the matching player
            byte playerId = im.ReadByte();
            NetworkPlayer player = FindPlayer(playerId);

            // Removes the player from NetworkPlayers only; LocalPlayers is not touched here.
            NetworkPlayers.Remove(player);
            RaisePlayerDisconnected(player);
        }

        private void ReadPlayerRemoveAll(IncomingMessage im)
        {
            // Clears local and remote players alike; nothing is read from the message.
            LocalPlayers.Clear();
            NetworkPlayers.Clear();
        }

        public void ReadGameRules(IncomingMessage im)
        {
            GameRulesType gameRulesType = im.ReadGameRulesType();
            // A new rules object is created for each message, so no setting from an earlier rules
            // message survives. The shared fields are read first, and GameRules.Read takes the
            // type-specific rest.
            GameRules = CreateGameRules(gameRulesType);
            GameRules.IsTeamGame = im.ReadBoolean();
            GameRules.WinningScore = im.ReadByte();
            GameRules.Time = im.ReadUInt16();
            GameRules.MaxPlayers = im.ReadByte();
            GameRules.Read(im);
        }

        private void ReadActorSpawn(IncomingMessage im)
        {
            ActorType actorType = im.ReadActorType();

            INetworkActor actor = CreateActor(actorType);
            // Spawn layout is actor type, 16-bit network ID, owner byte, then whatever the actor's
            // own ReadSpawn expects.
            actor.NetworkId = im.ReadUInt16();
            actor.OwnerId = im.ReadByte();
            actor.ReadSpawn(im);
            Actors.Add(actor);

            RaiseSpawn(actor);
        }

        private void ReadActorUpdate(IncomingMessage im)
        {
            ushort id = im.ReadUInt16();
            INetworkActor actor = Find(id);

            // Updates for an ID that is not in Actors are dropped.
            if (actor != null)
            {
                actor.ReadUpdate(im);
            }
        }

        private void ReadActorDestroy(IncomingMessage im)
        {
            ushort id = im.ReadUInt16();
            INetworkActor actor = Find(id);

            Actors.Remove(actor);
            RaiseDestroy(actor);
        }

        private void ReadActorDestroyAll(IncomingMessage im)
        {
            // Only the actor list is cleared; unlike ReadActorDestroy, no destroy event is raised
            // for each actor.
            Actors.Clear();
        }

        private void ReadChangeWorld(IncomingMessage im)
        {
            // read the new world id
            byte worldId = im.ReadByte();
            RaiseChangeWorld(worldId);
        }

        private void ReadChangeTeam(IncomingMessage im)
        {
            // read the id of the player to change teams
            byte playerId = im.ReadByte();
            // read the new team for that player
            byte team = im.ReadByte();
            RaiseChangeTeam(playerId, team);
        }

        private void ReadScore(IncomingMessage im)
        {
            byte targetPlayerId = im.ReadByte();
            byte otherPlayerId = im.ReadByte();
            // The two player IDs are passed on as read; no score is changed in this method.
            RaiseScore(targetPlayerId, otherPlayerId);
        }

        private void ReadWinner(IncomingMessage im)
        {
            byte playerId = im.ReadByte();
            RaiseWinner(playerId);
        }

        private void ReadNewMatch(IncomingMessage im)
        {
            byte worldId = im.ReadByte();
            int seconds = im.ReadInt32();
            RaiseNewMatch(worldId, seconds);
        }
    }

}
