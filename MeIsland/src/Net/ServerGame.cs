/*
 * Runs the host side of a networked match over a NetworkServer peer. Each frame, Begin answers
 * discovery and connection requests on the peer, then reads Join and Input messages from every
 * accepted client and drops clients whose connection has gone. End sends due actor updates before
 * ending the peer. Actors, client machines and players get ids from three separate pools and
 * return them when they leave. Spawns, destroys, joins, team changes, scores and world changes are
 * broadcast to every connection and also raised as local events, so the server acts on the same
 * changes its clients receive.
 */
using System;
using System.Collections.Generic;
using Bismuth.Framework;
using Bismuth.Framework.Net;
using MeIsland.Helpers;
using MeIsland.Rules;
using MeIsland.Repositories;

namespace MeIsland.Net
{
    public class ServerGame : NetworkGame
    {
        /// <summary>
        /// Actor ids: fetched in Spawn and returned in Destroy and DestroyAllActors.
        /// </summary>
        private readonly NetworkIdPool _networkIdPool = new NetworkIdPool(100);
        /// <summary>
        /// Holds one id per accepted client machine, returned when ReadMessages finds that client's
        /// connection disconnected. The server's own players use machine id 1 instead (see Join).
        /// </summary>
        private readonly NetworkIdPool _machineIdPool = new NetworkIdPool(10, 2);
        /// <summary>
        /// Player ids are shared by the server's own players (Join) and remote ones (ReadJoin).
        /// They are returned on disconnect and in RemoveAllPlayers.
        /// </summary>
        private readonly NetworkIdPool _playerIdPool = new NetworkIdPool(10, 1);
        /// <summary>
        /// Accepted clients, each paired with the players it has joined; ReadMessages walks this
        /// list to read per-client messages.
        /// </summary>
        private readonly List<ClientMachine> _clients = new List<ClientMachine>();
        /// <summary>
        /// Version of the executing assembly. It is sent in discovery replies and compared against
        /// every connection request.
        /// </summary>
        private readonly Version _version;

        public ServerGame(MainGame game)
            : base(game)
        {
            IsServer = true;
            Peer = new NetworkServer(game.NetworkAppName, game.Configuration.Network.Port);
            _version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Connection requests are handled first, so a client accepted here is already in _clients
        /// when ReadMessages runs in the same frame.
        /// </summary>
        public override void Begin()
        {
            Peer.Begin();
            HandleConnectionRequests();
            ReadMessages();
        }

        /// <summary>
        /// Due actor updates are queued before Peer.End, which closes the frame that Peer.Begin
        /// opened in Begin.
        /// </summary>
        public override void End()
        {
            SendActorUpdateForAll();
            Peer.End();
        }

        /// <summary>
        /// Drains every message waiting on the peer itself rather than on client connections. Only
        /// discovery and connection requests get answers; any other type is read and dropped.
        /// </summary>
        public void HandleConnectionRequests()
        {
            while (Peer.IsMessageAvailable) {
                var im = Peer.ReceiveMessage();
                var type = MessageHelper.ReadMessageType(im);
                if (type == MessageType.DiscoveryRequest) {
                    // Discovery reply layout is: type, version, server name, world id, current
                    // player count as a byte, then max players as a byte. The reader must follow
                    // this order.
                    var om = Peer.CreateMessage();
                    MessageHelper.Write(om, MessageType.DiscoveryResponse);
                    NetworkMessageHelper.Write(om, _version);
                    om.Write(Game.Configuration.Network.ServerName);
                    om.Write(Game.BattleScene.WorldId);
                    om.Write((byte)NetworkPlayers.Count);
                    om.Write((byte)Game.Configuration.Rules.MaxPlayers);
                    Peer.SendMessage(om, im.Sender);
                } else if (type == MessageType.ConnectionRequest) {
                    // Any exception in here, whether from a truncated or malformed version or from
                    // the accept steps, ends in the generic rejection below.
                    try {
                        var version = NetworkMessageHelper.ReadVersion(im);
                        if (version == _version) {
                            byte machineId = (byte)_machineIdPool.Fetch();
                            var om = Peer.CreateMessage();
                            MessageHelper.Write(om, MessageType.ConnectionAccepted);
                            om.Write(machineId);
                            om.Write(Game.BattleScene.WorldId);
                            Peer.SendMessage(om, im.Sender);
                            // The connection is registered and recorded before the catch-up
                            // messages. These all go ReliableOrdered: rules first, then every
                            // current player, then every actor.
                            Peer.AddConnection(im.Sender);
                            var connection = Peer.GetConnection(im.Sender);
                            _clients.Add(new ClientMachine(machineId, connection));
                            SendGameRules(connection);
                            SendAllPlayers(connection);
                            SendAllActors(connection);
                        } else {
                            var om = Peer.CreateMessage();
                            MessageHelper.Write(om, MessageType.ConnectionRejected);
                            om.Write("Wrong version");
                            Peer.SendMessage(om, im.Sender);
                        }
                    } catch {
                        var om = Peer.CreateMessage();
                        MessageHelper.Write(om, MessageType.ConnectionRejected);
                        om.Write("Invalid connection request");
                        Peer.SendMessage(om, im.Sender);
                    }
                }
            }
        }

        private void ReadMessages()
        {
            // An index loop is used because clients are removed in place. With clients [a, b, c],
            // removing b moves c to index 1, and the i-- makes the loop look at index 1 again
            // instead of skipping c.
            for (int i = 0; i < _clients.Count; i++) {
                var client = _clients[i];
                var connection = client.Connection;
                if (connection.Status == NetworkConnectionStatus.Disconnected) {
                    _clients.RemoveAt(i);
                    i--;
                    // Each player of a lost client is torn down in turn: its caveman is destroyed
                    // (which broadcasts its own ActorDestroy), it is removed from both lists,
                    // announced to everyone, raised locally, and its id is returned. The machine
                    // id is returned once all of that client's players are gone.
                    for (int j = 0; j < client.Players.Count; j++) {
                        var player = client.Players[j];
                        if (player.Caveman != null) Destroy(player.Caveman);
                        NetworkPlayers.Remove(player);
                        LocalPlayers.Remove(player);
                        SendPlayerDisconnected(player);
                        RaisePlayerDisconnected(player);
                        _playerIdPool.Release(player.PlayerId);
                    }
                    _machineIdPool.Release(client.MachineId);
                } else {
                    for (int j = 0; j < client.Players.Count; j++) {
                        client.Players[j].PlayerInput.ResetNetworkState();
                    }
                    while (connection.IsMessageAvailable) {
                        var im = connection.ReceiveMessage();
                        var type = MessageHelper.ReadMessageType(im);
                        switch (type) {
                            case MessageType.Join:
                                ReadJoin(im, client);
                                break;
                            case MessageType.Input:
                                ReadInput(im, client);
                                break;
                            // Any other message type from a client is read and ignored.
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An Input message holds one input block per player, in the order of client.Players. For
        /// example, if a client has two players but its message carries only one block, the first
        /// player's input is read and the read for the second ends in EndOfStreamException, which
        /// stops the loop.
        /// </summary>
        private void ReadInput(Bismuth.Framework.Net.IncomingMessage im, ClientMachine client)
        {
            // Read input of every player of the client
            try {
                for (int i = 0; i < client.Players.Count; i++) {
                    Input.InputHelper.Read(im, client.Players[i].PlayerInput);
                }
            } catch (System.IO.EndOfStreamException) {
                // Input written before the client's latest join lacks that player's block.
            }
        }

        private void SendAllPlayers(NetworkConnection connection)
        {
            for (int i = 0; i < NetworkPlayers.Count; i++) {
                SendPlayer(NetworkPlayers[i], connection);
            }
        }

        /// <summary>
        /// PlayerAdd carries the same fields in the same order as PlayerJoined, but it goes only to
        /// the one new connection as part of its catch-up.
        /// </summary>
        private void SendPlayer(NetworkPlayer player, NetworkConnection connection)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.PlayerAdd);
            om.Write(player.MachineId);
            om.Write(player.PlayerId);
            om.Write(player.PlayerIndex);
            om.Write(player.Team);
            om.Write(player.Name);
            NetworkMessageHelper.Write(om, player.GetCustomizationIds());
            om.Write(player.Score);
            connection.SendMessage(om, NetworkDeliveryMode.ReliableOrdered);
        }

        private void SendAllActors(NetworkConnection connection)
        {
            for (int i = 0; i < Actors.Count; i++) {
                SendActor(Actors[i], connection);
            }
        }

        /// <summary>
        /// Uses the same layout as the broadcast in Spawn: type, actor type, network id, owner id,
        /// then the actor's own spawn data.
        /// </summary>
        private void SendActor(INetworkActor actor, NetworkConnection connection)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ActorSpawn);
            ActorTypeHelper.Write(om, actor.Type);
            // networkId
            om.Write(actor.NetworkId);
            // playerId
            om.Write(actor.OwnerId);
            actor.WriteSpawn(om);
            connection.SendMessage(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// Adds a player on the server's own machine. Such players take machine id 1, while client
        /// machines get their ids from _machineIdPool.
        /// </summary>
        public override void Join(NetworkPlayer player)
        {
            LocalPlayers.Add(player);
            NetworkPlayers.Add(player);
            player.NetworkGame = this;
            player.MachineId = 1;
            player.PlayerId = (byte)_playerIdPool.Fetch();
            SendPlayerJoined(player);
            PlayerJoined(player);
        }

        /// <summary>
        /// The machine id in the message is read only to move past it. The player is given
        /// client.MachineId, the id the server assigned when it accepted the connection.
        /// </summary>
        private void ReadJoin(Bismuth.Framework.Net.IncomingMessage im, ClientMachine client)
        {
            // machineId
            var machineId = im.ReadByte();
            // playerIndex
            var playerIndex = im.ReadByte();
            // team
            var team = im.ReadByte();
            // name
            var name = im.ReadString();
            // customizationIds
            var ids = NetworkMessageHelper.ReadByteArray(im);
            // Ignore joins once the game is full
            if (Game.Configuration.Rules.MaxPlayers > 0 && NetworkPlayers.Count >= Game.Configuration.Rules.MaxPlayers) return;
            // Create NetworkPlayer
            var player = new NetworkPlayer(playerIndex, team, name, false, 0, false);
            player.NetworkGame = this;
            player.MachineId = client.MachineId;
            player.PlayerId = (byte)_playerIdPool.Fetch();
            // Remote input, filled from this client's Input messages in ReadInput.
            player.PlayerInput = Input.PlayerInput.CreateRemote();

            // Find customizations by ids and assign them
            player.Customizations = Game.CustomizationRepository.GetByIds(ids);
            // Add NetworkPlayer to client and world
            client.Players.Add(player);
            NetworkPlayers.Add(player);
            // Remote players also go into LocalPlayers on the server, alongside the server's own
            // players.
            LocalPlayers.Add(player);
            SendPlayerJoined(player);
            PlayerJoined(player);
        }

        private void SendPlayerJoined(NetworkPlayer player)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.PlayerJoined);
            om.Write(player.MachineId);
            om.Write(player.PlayerId);
            om.Write(player.PlayerIndex);
            om.Write(player.Team);
            om.Write(player.Name);
            NetworkMessageHelper.Write(om, player.GetCustomizationIds());
            om.Write(player.Score);
            // Goes to every connection, including the joining client's, which was added when it
            // was accepted.
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        private void SendPlayerDisconnected(NetworkPlayer player)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.PlayerDisconnected);
            om.Write(player.PlayerId);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// WinningScore and MaxPlayers are cut to a byte and Time to a ushort, and GameRules.Write
        /// adds the rule type's own data after them. ChangeWorld sends this same layout to
        /// everyone.
        /// </summary>
        private void SendGameRules(NetworkConnection connection)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.GameRules);
            GameRulesHelper.Write(om, GameRulesHelper.GetGameRulesType(GameRules));
            om.Write(GameRules.IsTeamGame);
            om.Write((byte)GameRules.WinningScore);
            om.Write((ushort)GameRules.Time);
            om.Write((byte)GameRules.MaxPlayers);
            GameRules.Write(om);
            connection.SendMessage(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// Ids are returned before the lists are cleared. Client machines keep their connections
        /// and machine ids, and clients are told with a single PlayerRemoveAll message rather than
        /// one per player.
        /// </summary>
        public override void RemoveAllPlayers()
        {
            for (int i = 0; i < NetworkPlayers.Count; i++) {
                _playerIdPool.Release(NetworkPlayers[i].PlayerId);
            }
            for (int i = 0; i < _clients.Count; i++) {
                _clients[i].Players.Clear();
            }
            LocalPlayers.Clear();
            NetworkPlayers.Clear();

            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.PlayerRemoveAll);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// The initializer runs before the actor is listed, raised and written, so whatever it sets
        /// is part of the spawn message.
        /// </summary>
        public override void Spawn(ActorType actorType, byte ownerId, Action<INetworkActor> initializer)
        {
            // Instatiate actor
            var actor = CreateActor(actorType);
            // Fetch id
            actor.NetworkId = _networkIdPool.Fetch();
            actor.OwnerId = ownerId;
            // Initialize actor with provided delegate
            initializer(actor);
            // Add actor to actors
            Actors.Add(actor);
            RaiseSpawn(actor);
            // Send actor
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ActorSpawn);
            ActorTypeHelper.Write(om, actorType);
            // networkId
            om.Write(actor.NetworkId);
            // playerId
            om.Write(actor.OwnerId);
            actor.WriteSpawn(om);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// The id goes back to the pool only after the destroy message that carries it has been
        /// queued.
        /// </summary>
        public override void Destroy(INetworkActor actor)
        {
            Actors.Remove(actor);
            RaiseDestroy(actor);
            // Send destroy message
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ActorDestroy);
            om.Write(actor.NetworkId);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Release network id
            _networkIdPool.Release(actor.NetworkId);
        }

        public override void DestroyAllActors()
        {
            // All ids are returned and clients are told with one ActorDestroyAll message; no
            // per-actor destroy event is raised here.
            for (int i = 0; i < Actors.Count; i++) _networkIdPool.Release(Actors[i].NetworkId);
            Actors.Clear();
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ActorDestroyAll);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        /// <summary>
        /// Each relevant actor counts End calls and is sent once the count passes UpdateFrequency.
        /// With UpdateFrequency 2, the count goes 1, 2, 3, sends at 3 and resets, giving one update
        /// every three frames; with 0 it sends every frame. Actors that are not relevant keep their
        /// count unchanged.
        /// </summary>
        private void SendActorUpdateForAll()
        {
            for (int i = 0; i < Actors.Count; i++) {
                var actor = Actors[i];
                // Send actor update if relevant
                if (actor.IsNetworkRelevant) {
                    actor.UpdateFrequencyValue++;
                    if (actor.UpdateFrequencyValue > actor.UpdateFrequency) {
                        SendActorUpdate(Actors[i]);
                        actor.UpdateFrequencyValue = 0;
                    }
                }
            }
        }

        private void SendActorUpdate(INetworkActor actor)
        {
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ActorUpdate);
            // networkId
            om.Write(actor.NetworkId);
            actor.WriteUpdate(om);
            // Actor updates are the only messages in this class sent Unreliable; every other
            // message goes ReliableOrdered.
            Peer.SendMessageToAll(om, NetworkDeliveryMode.Unreliable);
        }

        /// <summary>
        /// The world change is broadcast and raised locally before the rules are written, so the
        /// rules sent are whatever GameRules holds after the change handlers have run.
        /// </summary>
        public override void ChangeWorld(byte worldId)
        {
            // Send message to all
            var om = Peer.CreateMessage();
            // Write world id
            MessageHelper.Write(om, MessageType.ChangeWorld);
            om.Write(worldId);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Raise change world
            RaiseChangeWorld(worldId);

            // Send game rules
            om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.GameRules);
            GameRulesHelper.Write(om, GameRulesHelper.GetGameRulesType(GameRules));
            om.Write(GameRules.IsTeamGame);
            om.Write((byte)GameRules.WinningScore);
            om.Write((ushort)GameRules.Time);
            om.Write((byte)GameRules.MaxPlayers);
            GameRules.Write(om);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);
        }

        public override void ChangeTeam(byte playerId, byte team)
        {
            // Send message to all
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.ChangeTeam);
            om.Write(playerId);
            om.Write(team);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Raise event
            RaiseChangeTeam(playerId, team);
        }

        /// <summary>
        /// ChangeTeam, Score, Winner and NewMatch share one shape: broadcast the values to all
        /// connections, then raise the same change locally.
        /// </summary>
        public override void Score(byte targetPlayerId, byte otherPlayerId)
        {
            // Send message to all
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.Score);
            om.Write(targetPlayerId);
            om.Write(otherPlayerId);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Raise event
            RaiseScore(targetPlayerId, otherPlayerId);
        }

        public override void Winner(byte playerId)
        {
            // Send message to all
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.Winner);
            om.Write(playerId);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Raise winner
            RaiseWinner(playerId);
        }

        public override void NewMatch(byte worldId, int seconds)
        {
            // Send message to all
            var om = Peer.CreateMessage();
            MessageHelper.Write(om, MessageType.NewMatch);
            // Write where
            om.Write(worldId);
            // Write when
            om.Write(seconds);
            Peer.SendMessageToAll(om, NetworkDeliveryMode.ReliableOrdered);

            // Raise new match
            RaiseNewMatch(worldId, seconds);
        }
    }
}
