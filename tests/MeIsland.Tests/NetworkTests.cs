/*
 * Drives NetworkPeer over real loopback UDP: every value type in an unconnected message, reliable
 * ordered delivery with lost datagrams, rejection of malformed datagrams, and removal of
 * connections that time out. SendMessage queues data, and End puts it on the wire, so a sender's
 * End must run before the receiver is pumped. LoopbackSocket wraps UdpSocket and can lose chosen
 * sends by their running number. Pump runs Begin and End on each peer until a condition holds or
 * three seconds pass. Each test closes its peers' sockets at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bismuth.Framework.Net;
using Microsoft.Xna.Framework;
using Xunit;

namespace MeIsland.Tests
{
    /// <summary>
    /// Drives NetworkPeer as the game does, over real UDP sockets on 127.0.0.1 only.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Its hash heads every datagram; CorruptDatagramIsDroppedWhole builds those header bytes
        /// by hand.
        /// </summary>
        private const string AppName = "NetworkTests";

        /// <summary>
        /// A UdpSocket bound to 127.0.0.1 that silently drops the sends Drop picks (by send count).
        /// </summary>
        private class LoopbackSocket : ISocket
        {
            private readonly UdpSocket _socket = new UdpSocket();
            /// <summary>
            /// Running number of SendTo calls, counting dropped ones as well, starting at 0.
            /// </summary>
            private int _sends;

            /// <summary>
            /// Port 0 lets the system choose a free port; EndPoint reads back the one actually
            /// bound.
            /// </summary>
            public LoopbackSocket() { _socket.Bind(new IPEndPoint(IPAddress.Loopback, 0)); }

            public Func<int, bool> Drop { get; set; }
            public IPEndPoint EndPoint { get { return (IPEndPoint)_socket.Socket.LocalEndPoint; } }
            public int Available { get { return _socket.Available; } }
            public bool Poll() { return _socket.Poll(); }
            public void Bind(EndPoint localEP) { _socket.Bind(localEP); }
            public int ReceiveFrom(byte[] buffer, ref EndPoint remoteEP) { return _socket.ReceiveFrom(buffer, ref remoteEP); }
            /// <summary>
            /// Broadcast is not supported; these tests only send to known endpoints.
            /// </summary>
            public void Broadcast(byte[] buffer, int size, EndPoint remoteEP) { throw new NotSupportedException(); }
            public void Close() { _socket.Close(); }

            public void SendTo(byte[] buffer, int size, EndPoint remoteEP)
            {
                // _sends advances even when the datagram is dropped, so Drop sees one number per
                // send. With no Drop set, nothing is lost.
                if (Drop == null || !Drop(_sends++))
                    _socket.SendTo(buffer, size, remoteEP);
            }
        }

        private static NetworkPeer CreatePeer(out LoopbackSocket socket)
        {
            socket = new LoopbackSocket();
            return new NetworkPeer(AppName, socket);
        }

        /// <summary>
        /// Runs frames (Begin, End) of the peers until done or 3 seconds have passed.
        /// </summary>
        private static void Pump(Func<bool> done, params NetworkPeer[] peers)
        {
            var watch = Stopwatch.StartNew();
            // Pump returns quietly on timeout, so the asserts that follow each call catch a
            // condition that never became true. The short sleep lets datagrams arrive between
            // frames.
            while (!done() && watch.ElapsedMilliseconds < 3000)
            {
                foreach (var peer in peers)
                {
                    peer.Begin();
                    peer.End();
                }
                Thread.Sleep(2);
            }
        }

        private static void SendInt(NetworkPeer peer, int value, NetworkDeliveryMode mode)
        {
            var om = peer.CreateMessage();
            om.Write(value);
            // Always sends on the peer's first connection.
            peer.Connections[0].SendMessage(om, mode);
        }

        [Fact]
        public void UnconnectedMessageCarriesEveryValueType()
        {
            // Pins the hash to a fixed value, unlike string.GetHashCode, which .NET randomises per
            // process and which would then differ between peers.
            Assert.Equal(1637713398, NetworkUtil.GetSafeHashCode("MeIsland"));
            var a = CreatePeer(out var socketA);
            var b = CreatePeer(out var socketB);

            var om = a.CreateMessage();
            om.Write(true);
            om.Write((byte)200);
            om.Write((ushort)65000);
            om.Write(-123456);
            om.Write(1.5f);
            om.Write(-2.25);
            om.Write("Grüße");
            om.Write(new Vector2(3, -4));
            MeIsland.Net.NetworkMessageHelper.Write(om, new Version(1, 2));
            // Both a two-part and a three-part Version must read back equal, so the encoding keeps
            // whether Build is set.
            MeIsland.Net.NetworkMessageHelper.Write(om, new Version(1, 2, 3));
            om.Write("");
            // An unconnected send needs only an endpoint. It surfaces on the peer itself, not on a
            // connection.
            a.SendMessage(om, socketB.EndPoint);
            a.End();
            Pump(() => b.IsMessageAvailable, b);

            var im = b.ReceiveMessage();
            Assert.Equal(socketA.EndPoint, im.Sender);
            Assert.True(im.ReadBoolean());
            Assert.Equal(200, im.ReadByte());
            Assert.Equal(65000, im.ReadUInt16());
            Assert.Equal(-123456, im.ReadInt32());
            Assert.Equal(1.5f, im.ReadSingle());
            Assert.Equal(-2.25, im.ReadDouble());
            Assert.Equal("Grüße", im.ReadString());
            Assert.Equal(new Vector2(3, -4), im.ReadVector2());
            Assert.Equal(new Version(1, 2), MeIsland.Net.NetworkMessageHelper.ReadVersion(im));
            Assert.Equal(new Version(1, 2, 3), MeIsland.Net.NetworkMessageHelper.ReadVersion(im));
            Assert.Equal("", im.ReadString());
            // ServerGame relies on a truncated message throwing.
            Assert.Throws<EndOfStreamException>(() => im.ReadByte());
            Assert.False(b.IsMessageAvailable);
            a.Socket.Close();
            b.Socket.Close();
        }

        [Fact]
        public void ReliableOrderedSurvivesLossAndKeepsOrder()
        {
            var a = CreatePeer(out var socketA);
            var b = CreatePeer(out var socketB);
            a.AddConnection(socketB.EndPoint);
            b.AddConnection(socketA.EndPoint);
            var toB = b.Connections[0];
            // Loses the first datagram a sends and its sixth send.
            socketA.Drop = n => n == 0 || n == 5;

            // Datagram 0 (message 0 and an unreliable 100) is dropped; datagram 1 carries message 1.
            SendInt(a, 0, NetworkDeliveryMode.ReliableOrdered);
            SendInt(a, 100, NetworkDeliveryMode.Unreliable);
            a.End();
            SendInt(a, 1, NetworkDeliveryMode.ReliableOrdered);
            a.End();
            // Datagram 1 has arrived, but message 1 is held back while 0 is missing. The
            // unreliable 100 went with datagram 0 and is never resent, so it never appears in
            // received.
            Pump(() => toB.Statistics.PacketsReceived >= 1, b);
            Assert.False(toB.IsMessageAvailable);

            var received = new List<int>();
            int next = 2;
            // Each frame queues the next value until 9 and drains everything B can hand out, in
            // order.
            Pump(() =>
            {
                if (next < 10)
                    SendInt(a, next++, NetworkDeliveryMode.ReliableOrdered);
                while (toB.IsMessageAvailable)
                    received.Add(toB.ReceiveMessage().ReadInt32());
                return received.Count >= 10;
            }, a, b);
            // Extra frames: resends that cross the acks are not handed out twice.
            var watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds > 300, a, b);
            while (toB.IsMessageAvailable)
                received.Add(toB.ReceiveMessage().ReadInt32());

            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, received);
            // Latency above zero shows round trips were measured from acknowledgements.
            Assert.True(a.Connections[0].Statistics.Latency > 0);
            a.Socket.Close();
            b.Socket.Close();
        }

        [Fact]
        public void CorruptDatagramIsDroppedWhole()
        {
            var b = CreatePeer(out var socketB);
            using var raw = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            raw.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // B gets a connection for the raw socket, so connected datagrams from it are examined
            // rather than ignored.
            b.AddConnection((IPEndPoint)raw.LocalEndPoint);
            int hash = NetworkUtil.GetSafeHashCode(AppName);
            // Only the low 16 bits of the hash are used, little-endian. Connected datagrams are
            // marked with the hash plus one.
            byte lo = (byte)hash, hi = (byte)(hash >> 8), loConnected = (byte)(hash + 1), hiConnected = (byte)((hash + 1) >> 8);

            // Unconnected: a whole message 7, then one claiming 50 bytes with 3 present.
            raw.SendTo(new byte[] { lo, hi, 1, 0, 7, 50, 0, 1, 2, 3 }, socketB.EndPoint);
            raw.SendTo(new byte[] { lo, hi, 1, 0, 9 }, socketB.EndPoint);
            // Connected: an unknown delivery mode, then a message cut short after a whole one.
            var header = new byte[] { loConnected, hiConnected, 0, 0, 255, 255, 0, 0, 0, 0 };
            raw.SendTo(Concat(header, new byte[] { 9, 1, 0, 7 }), socketB.EndPoint);
            header[2] = 1;
            raw.SendTo(Concat(header, new byte[] { 0, 1, 0, 7, 0, 10, 0, 1 }), socketB.EndPoint);
            var connection = b.Connections[0];
            Pump(() => b.IsMessageAvailable && connection.Statistics.PacketsCorrupted >= 2, b);

            // Only the well-formed unconnected 9 gets through. Both connected datagrams count as
            // corrupt and release none of their messages.
            Assert.Equal(9, b.ReceiveMessage().ReadByte());
            Assert.False(b.IsMessageAvailable);
            Assert.Equal(2, connection.Statistics.PacketsCorrupted);
            Assert.False(connection.IsMessageAvailable);
            b.Socket.Close();
        }

        [Fact]
        public void SilentConnectionIsRemovedWhileALiveOneStays()
        {
            var a = CreatePeer(out var socketA);
            var b = CreatePeer(out var socketB);
            // Bound but never read, so a's connection to it gets no answers.
            using var silent = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            silent.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            a.AddConnection(socketB.EndPoint);
            a.AddConnection((IPEndPoint)silent.LocalEndPoint);
            b.AddConnection(socketA.EndPoint);
            foreach (var connection in new[] { a.Connections[0], a.Connections[1], b.Connections[0] })
                connection.Timeout = TimeSpan.FromSeconds(1);

            // Nothing but keep-alives flows between a and b.
            var watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds > 2500, a, b);

            // The timed-out connection is removed from the list, not just marked, while
            // keep-alives keep a and b connected.
            Assert.Single(a.Connections);
            Assert.Equal(socketB.EndPoint, a.Connections[0].RemoteEndPoint);
            Assert.Null(a.GetConnection((IPEndPoint)silent.LocalEndPoint));
            Assert.Equal(NetworkConnectionStatus.Connected, b.Connections[0].Status);
            a.Socket.Close();
            b.Socket.Close();
        }

        /// <summary>
        /// Returns a new array holding first followed by second.
        /// </summary>
        private static byte[] Concat(byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }
    }
}
