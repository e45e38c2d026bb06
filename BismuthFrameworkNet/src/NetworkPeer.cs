/*
 * Runs one UDP endpoint that receives datagrams, routes them by a two-byte key that starts each
 * datagram, and keeps pooled message queues and a list of connections. Callers frame each tick
 * with Begin and End. Begin drains the socket: connected-key datagrams go to the matching
 * NetworkConnection, and unconnected-key datagrams are parsed here into the incoming queue. End
 * flushes every connection, drops disconnected ones, and returns all messages made by
 * CreateMessage to their pool. The receive buffer is also used to build unconnected sends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Bismuth.Framework.Net
{
    public class NetworkPeer
    {
        /// <summary>
        /// The list and the dictionary hold the same connections; the add and remove methods update
        /// both.
        /// </summary>
        private readonly List<NetworkConnection> _connections = new List<NetworkConnection>();
        private readonly Dictionary<IPEndPoint, NetworkConnection> _connectionLookup = new Dictionary<IPEndPoint, NetworkConnection>();
        /// <summary>
        /// The two keys always differ by one modulo 65536. For example, a hash of 0x1FFFF gives
        /// 0xFFFF for unconnected, and 0x20000 truncates to 0 for connected.
        /// </summary>
        private readonly ushort _hashConnected;
        private readonly ushort _hashUnconnected;
        /// <summary>
        /// A 32 KB scratch buffer shared by receiving in Begin and by BroadcastMessage and
        /// SendMessage, so a send overwrites the last received datagram.
        /// </summary>
        private readonly byte[] _buffer = new byte[1024 * 32];
        private EndPoint _remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
        private readonly Queue<OutgoingMessage> _outgoingMessages = new Queue<OutgoingMessage>();
        private readonly Queue<IncomingMessage> _incomingMessages = new Queue<IncomingMessage>();
        private readonly MessagePool<OutgoingMessage> _outgoingMessagePool = new MessagePool<OutgoingMessage>();
        private readonly MessagePool<IncomingMessage> _incomingMessagePool = new MessagePool<IncomingMessage>();

        public NetworkPeer(string appName)
            : this(appName, new UdpSocket())
        {
        }

        public NetworkPeer(string appName, ISocket socket)
        {
            if (appName == null)
                throw new ArgumentNullException("appName");

            this.AppName = appName;
            this.Socket = socket;
            this.Statistics = new NetworkStatistics();
            this._hashConnected = (ushort) (NetworkUtil.GetSafeHashCode(appName) + 1);
            this._hashUnconnected = (ushort) NetworkUtil.GetSafeHashCode(appName);
        }

        public string AppName { get; private set; }

        public ISocket Socket { get; private set; }

        public List<NetworkConnection> Connections
        {
            get { return _connections; }
        }

        public NetworkStatistics Statistics { get; private set; }

        public MessagePool<OutgoingMessage> OutgoingMessagePool
        {
            get { return _outgoingMessagePool; }
        }

        public MessagePool<IncomingMessage> IncomingMessagePool
        {
            get { return _incomingMessagePool; }
        }

        public bool IsMessageAvailable
        {
            get { return _incomingMessages.Count > 0; }
        }

        /// <summary>
        /// Dictionary.Add throws if the endpoint is already present, and it does so after the list
        /// has received the new connection.
        /// </summary>
        public void AddConnection(IPEndPoint remoteEndPoint)
        {
            NetworkConnection networkConnection = new NetworkConnection(this, remoteEndPoint);
            _connections.Add(networkConnection);
            _connectionLookup.Add(remoteEndPoint, networkConnection);
        }

        public NetworkConnection GetConnection(IPEndPoint remoteEndPoint)
        {
            NetworkConnection networkConnection = null;
            _connectionLookup.TryGetValue(remoteEndPoint, out networkConnection);
            return networkConnection;
        }

        public void RemoveConnection(IPEndPoint remoteEndPoint)
        {
            NetworkConnection networkConnection = GetConnection(remoteEndPoint);
            if (networkConnection != null)
            {
                _connections.Remove(networkConnection);
                _connectionLookup.Remove(remoteEndPoint);
            }
        }

        public void RemoveConnection(NetworkConnection connection)
        {
            _connections.Remove(connection);
            _connectionLookup.Remove(connection.RemoteEndPoint);
        }

        /// <summary>
        /// Datagrams shorter than two bytes, with an unknown key, or with the connected key from an
        /// endpoint that has no connection are dropped.
        /// </summary>
        public void Begin()
        {
            while (this.Socket.Available > 0)
            {
                if (this.Socket.Poll())
                {
                    try
                    {
                        int size = this.Socket.ReceiveFrom(_buffer, ref _remoteEndPoint);

                        IPEndPoint remoteEndPoint = _remoteEndPoint as IPEndPoint;
                        if (remoteEndPoint != null && size >= 2)
                        {
                            ushort key = BitConverter.ToUInt16(_buffer, 0);

                            if (key == _hashConnected) {

                                NetworkConnection networkConnection = GetConnection(remoteEndPoint);
                                if (networkConnection != null)
                                {
                                    networkConnection.Receive(_buffer, size);
                                }

                            } else if (key == _hashUnconnected) {

                                Receive(_buffer, size, remoteEndPoint);
                            }
                        }
                    }
                    catch (SocketException e)
                    {
                        // A SocketException is logged, and the loop goes on to the next pending
                        // datagram.
                        Console.WriteLine("ERROR: " + e.Message);
                    }
                }
            }

        }


        /// <summary>
        /// Parses every message packed after the two-byte key. It works all or nothing: if any read
        /// throws or runs past size, every message fetched for this datagram, including the failed
        /// one, goes back to the pool and none are queued.
        /// </summary>
        private void Receive(byte[] buffer, int size, IPEndPoint remoteEndPoint)
        {
            List<IncomingMessage> messages = new List<IncomingMessage>();
            int index = 2;
            try
            {
                while (index < size)
                {
                    IncomingMessage incomingMessage = this.IncomingMessagePool.Fetch();
                    incomingMessage.Sender = remoteEndPoint;
                    messages.Add(incomingMessage);

                    incomingMessage.ReadFromBuffer(buffer, ref index);
                    // ReadFromBuffer advances index. An index beyond size means the message
                    // claimed more bytes than the datagram held.
                    if (index > size)
                        throw new Exception("Corrupted message!");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
                for (int i = 0; i < messages.Count; i++)
                {
                    this.IncomingMessagePool.Release(messages[i]);
                }
                return;
            }

            for (int i = 0; i < messages.Count; i++)
            {
                _incomingMessages.Enqueue(messages[i]);
            }
        }


        public void End()
        {
            // Each connection sends before the disconnected ones are removed.
            for (int i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send();
            }
            for (int i = 0; i < _connections.Count; i++)
            {
                if (_connections[i].Status == NetworkConnectionStatus.Disconnected)
                {
                    this.RemoveConnection(_connections[i]);
                    // RemoveConnection shifts the list left, so i is stepped back to avoid
                    // skipping the next connection.
                    i--;
                }
            }

            // Every message from CreateMessage is released here, so callers must not keep using
            // one after End.
            while (_outgoingMessages.Count > 0)
            {
                this.OutgoingMessagePool.Release(_outgoingMessages.Dequeue());
            }
        }

        public OutgoingMessage CreateMessage()
        {
            OutgoingMessage message = this.OutgoingMessagePool.Fetch();
            _outgoingMessages.Enqueue(message);
            return message;
        }

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException when the queue is empty. Check
        /// IsMessageAvailable first.
        /// </summary>
        public IncomingMessage ReceiveMessage()
        {
            return _incomingMessages.Dequeue();
        }

        public void BroadcastMessage(OutgoingMessage message, int serverPort)
        {
            message.DeliveryStatus = MessageDeliveryStatus.Pending;

            // The unconnected key fills bytes 0 and 1, which Begin checks on the receiving side.
            // The message body is written from index 2, and index ends as the total datagram
            // length.
            BitConverter.GetBytes(_hashUnconnected, _buffer, 0);

            int index = 2;
            message.WriteToBuffer(_buffer, ref index);
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, serverPort);
            this.Socket.Broadcast(this._buffer, index, endPoint);
        }

        public void SendMessage(OutgoingMessage message, IPEndPoint receiver)
        {
            message.DeliveryStatus = MessageDeliveryStatus.Pending;

            BitConverter.GetBytes(_hashUnconnected, _buffer, 0);

            int index = 2;
            message.WriteToBuffer(_buffer, ref index);
            this.Socket.SendTo(this._buffer, index, receiver);
        }

        /// <summary>
        /// Delivery is left to each connection's SendMessage with the given mode. No framing is
        /// done here.
        /// </summary>
        public void SendMessageToAll(OutgoingMessage message, NetworkDeliveryMode deliveryMode)
        {
            message.DeliveryStatus = MessageDeliveryStatus.Pending;

            for (int i = 0; i < _connections.Count; i++)
            {
                _connections[i].SendMessage(message, deliveryMode);
            }
        }
    }
}
