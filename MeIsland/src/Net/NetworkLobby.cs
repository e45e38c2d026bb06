/*
 * Finds servers and opens a connection to one, using a single client peer whose Begin and End
 * bracket every update. While not connecting, Update sends a discovery request each time the
 * update timer fires. It records each discovery response in a list and an endpoint lookup, and
 * drops servers whose alive timer runs out, raising ServerAdded and ServerRemoved. ConnectToServer
 * switches Update to waiting for a ConnectionAccepted or ConnectionRejected reply until the
 * timeout fires. On acceptance the sender is added as a connection, and the peer, machine ID and
 * world ID go to ConnectionAccepted.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Bismuth.Framework.Net;
using Microsoft.Xna.Framework;

namespace MeIsland.Net
{
    public class NetworkLobby
    {
        private readonly List<ServerInfo> _servers = new List<ServerInfo>();
        /// <summary>
        /// Keyed by sender endpoint, so repeated responses from one server update one entry instead
        /// of adding another. It is kept in step with _servers on every add and remove.
        /// </summary>
        private readonly Dictionary<IPEndPoint, ServerInfo> _serverLookup = new Dictionary<IPEndPoint, ServerInfo>();
        private readonly Timer _updateTimer = new Timer(3000, true);
        private readonly Timer _timeout = new Timer(5000, true);
        private readonly Version _version;
        private readonly NetworkPeer _peer;

        private bool _isConnectingToServer;
        /// <summary>
        /// Time the latest discovery request was sent; each response's latency is measured from it.
        /// </summary>
        private DateTime _requestTime;
        private string _serverMessage;

        public event Action<ServerInfo> ServerAdded;
        public event Action<ServerInfo> ServerRemoved;
        public event Action<NetworkPeer, byte, byte> ConnectionAccepted;

        public NetworkLobby(string appName)
        {
            _version = Assembly.GetExecutingAssembly().GetName().Version;
            _peer = new NetworkClient(appName, 0);
        }

        public List<ServerInfo> Servers { get { return _servers; } }
        public bool IsConnectingToServer { get { return _isConnectingToServer; } }
        public string ServerMessage { get { return _serverMessage; } }

        public void Update(GameTime gameTime)
        {
            // Discovery stops while a connection attempt runs, so no servers are added or timed
            // out then.
            if (_isConnectingToServer)
            {
                UpdateConnectingToServer(gameTime);
            }
            else
            {
                UpdateServers(gameTime);
            }
        }

        public void ConnectToServer(ServerInfo server)
        {
            try
            {
                // Set before sending, so the lobby is in the connecting state even if sending
                // throws; the timeout reset below then bounds the attempt.
                _isConnectingToServer = true;

                OutgoingMessage om = _peer.CreateMessage();
                om.Write(MessageType.ConnectionRequest);
                // The request carries the executing assembly's version after the type byte.
                NetworkMessageHelper.Write(om, _version);
                _peer.SendMessage(om, server.EndPoint);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // set timeout
            _timeout.Reset();
        }

        public void ConnectToServer(string ipAddressString, int port)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(ipAddressString, out ipAddress))
            {
                // Only IPv4 addresses are accepted. Anything else, or a string that does not
                // parse, returns without trying to connect.
                if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ServerInfo server = new ServerInfo();
                    server.EndPoint = new IPEndPoint(ipAddress, port);
                    ConnectToServer(server);
                }
            }
        }

        private void UpdateConnectingToServer(GameTime gameTime)
        {
            _peer.Begin();

            // If the timeout fires, the attempt ends and the next Update goes back to discovery.
            if (_timeout.Tick(gameTime))
            {
                _isConnectingToServer = false;
            }
            else
            {
                while (_peer.IsMessageAvailable)
                {
                    IncomingMessage im = _peer.ReceiveMessage();
                    MessageType messageType = im.ReadMessageType();
                    if (messageType == MessageType.ConnectionAccepted)
                    {
                        byte machineId = im.ReadByte();
                        byte worldId = im.ReadByte();
                        // The accepting sender becomes the peer's connection.
                        _peer.AddConnection(im.Sender);

                        if (ConnectionAccepted != null)
                        {
                            ConnectionAccepted(_peer, machineId, worldId);
                        }
                    }
                    else if (messageType == MessageType.ConnectionRejected)
                    {
                        // The rejection reason is kept in ServerMessage and the attempt ends.
                        _serverMessage = im.ReadString();
                        _isConnectingToServer = false;
                    }
                }
            }

            _peer.End();
        }

        private void UpdateServers(GameTime gameTime)
        {
            _peer.Begin();

            if (_updateTimer.Tick(gameTime))
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " Sending discovery request.");

                OutgoingMessage om = _peer.CreateMessage();
                om.Write(MessageType.DiscoveryRequest);
                // The configured discovery address decides between a broadcast on port 55555 and a
                // direct send to that address on the same port.
                var discovery = IPAddress.Parse(MainGame.Instance.Configuration.Network.DiscoveryAddress);
                if (discovery.Equals(IPAddress.Broadcast))
                    _peer.BroadcastMessage(om, 55555);
                else
                    _peer.SendMessage(om, new IPEndPoint(discovery, 55555));

                _requestTime = DateTime.Now;
            }

            while (_peer.IsMessageAvailable)
            {
                IncomingMessage im = _peer.ReceiveMessage();
                MessageType messageType = im.ReadMessageType();
                if (messageType == MessageType.DiscoveryResponse)
                {
                    ServerInfo server;
                    if (!_serverLookup.TryGetValue(im.Sender, out server))
                    {
                        server = new ServerInfo();
                        server.EndPoint = im.Sender;
                        server.AliveTimer = new Timer(6000, true);
                        _servers.Add(server);
                        _serverLookup.Add(im.Sender, server);

                        if (ServerAdded != null)
                        {
                            ServerAdded(server);
                        }
                    }

                    // Latency is the milliseconds since the latest request was sent. Example: a
                    // request at 12.000 s answered at 12.045 s gives 45.
                    server.Latency = (DateTime.Now - _requestTime).TotalMilliseconds;
                    // Each response restarts the alive timer, so a server stays listed while it
                    // keeps answering discovery.
                    server.AliveTimer.Reset();
                    // Fields after the type byte are read in this order: version, name, world ID,
                    // player count, max players.
                    server.Version = NetworkMessageHelper.ReadVersion(im);
                    server.ServerName = im.ReadString();
                    server.WorldId = im.ReadByte();
                    server.Players = im.ReadByte();
                    server.MaxPlayers = im.ReadByte();
                }
            }

            for (int i = 0; i < _servers.Count; i++)
            {
                ServerInfo server = _servers[i];
                if (server.AliveTimer.Tick(gameTime))
                {
                    _servers.Remove(server);
                    _serverLookup.Remove(server.EndPoint);

                    if (ServerRemoved != null)
                    {
                        ServerRemoved(server);
                    }
                    // Stepping back after a removal stops the next server, which has shifted into
                    // index i, from being skipped. With [A, B, C] and A expired at i 0, B is
                    // checked next at index 0.
                    i--;
                }
            }

            _peer.End();
        }
    }
}
