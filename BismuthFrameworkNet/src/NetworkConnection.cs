/*
 * Keeps the send and receive state for one remote end point over the peer's socket. SendMessage
 * queues copies of outgoing messages. Send packs due reliable resends and unreliable messages into
 * datagrams through Append and Flush, starting a new datagram when the next message would pass
 * MaxDatagramSize, and stamps each with the sequence and ack state. Receive validates a whole
 * datagram, updates the ack state through TrackSequence, retires acknowledged datagrams and
 * reliable messages through ProcessAck, and queues messages for ReceiveMessage. Send also decides
 * timeout, keep-alive and packet loss, so it must be called regularly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// One remote end point. Datagram: connected tag (2), sequence (2), ack = latest remote sequence
    /// (2), ack bits for the 32 sequences before it (4), then messages: delivery mode (1), reliable id
    /// (2, reliable modes only), length (2) and bytes. Reliable messages are resent until a datagram
    /// carrying them is acknowledged; ordered ones are handed out in id order.
    /// </summary>
    public class NetworkConnection
    {
        /// <summary>
        /// The header is tag (2) + sequence (2) + ack (2) + ack bits (4) = 10 bytes.
        /// </summary>
        private const int HeaderSize = 10;
        /// <summary>
        /// A new datagram is started before passing this size. A single larger message is still
        /// sent alone.
        /// </summary>
        private const int MaxDatagramSize = 1400;
        /// <summary>
        /// The limit on a message body. _buffer's 64 extra bytes hold the header, mode, id and
        /// length prefix on top of a body of this size.
        /// </summary>
        private const int MaxMessageSize = 16 * 1024;
        /// <summary>
        /// In milliseconds, like every time value here. This is the longest Send waits with nothing
        /// to send before flushing an empty datagram.
        /// </summary>
        private const double KeepAliveInterval = 100;
        private const double MinResendDelay = 100;
        /// <summary>
        /// A datagram left unacknowledged this long is counted as lost.
        /// </summary>
        private const double ForgetPacketTime = 2000;

        /// <summary>
        /// One monotonic clock shared by all connections, read in milliseconds through Now.
        /// </summary>
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        private readonly NetworkPeer _peer;
        private readonly ushort _tag;
        private readonly byte[] _buffer = new byte[MaxMessageSize + 64];
        /// <summary>
        /// Reliable messages stay here and are resent until ProcessAck sees a datagram carrying
        /// their id acknowledged.
        /// </summary>
        private readonly List<PendingMessage> _reliableMessages = new List<PendingMessage>();
        private readonly List<byte[]> _unreliableMessages = new List<byte[]>();
        /// <summary>
        /// Datagrams awaiting acknowledgement, each with the reliable ids it carried.
        /// </summary>
        private readonly List<SentPacket> _sentPackets = new List<SentPacket>();
        private readonly Queue<IncomingMessage> _incomingMessages = new Queue<IncomingMessage>();
        /// <summary>
        /// Reliable ids at or after _nextReliableId already received: the ordered message held back,
        /// or null for an unordered one already handed out.
        /// </summary>
        private readonly Dictionary<ushort, IncomingMessage> _heldMessages = new Dictionary<ushort, IncomingMessage>();

        private ushort _localSequence;
        /// <summary>
        /// This value is only meaningful once _hasRemoteSequence is true. Until then Flush sends an
        /// ack of 65535 with ack bits 0.
        /// </summary>
        private ushort _remoteSequence = ushort.MaxValue;
        /// <summary>
        /// Bit n set means remote sequence _remoteSequence - n - 1 has arrived.
        /// </summary>
        private uint _ackBits;
        private bool _hasRemoteSequence;
        /// <summary>
        /// Set when a received datagram carried messages, so that the next Send flushes even with
        /// nothing queued.
        /// </summary>
        private bool _isAckPending;
        /// <summary>
        /// The id for the next outgoing reliable message. It wraps after 65535.
        /// </summary>
        private ushort _nextLocalReliableId;
        /// <summary>
        /// The lowest incoming reliable id not yet handed out. Ids below it are treated as
        /// duplicates.
        /// </summary>
        private ushort _nextReliableId;
        private double _lastReceiveTime;
        /// <summary>
        /// double.MinValue makes the keep-alive check pass on the first Send.
        /// </summary>
        private double _lastSendTime = double.MinValue;
        private int _receivedBytes;

        public NetworkConnection(NetworkPeer peer, IPEndPoint remoteEndPoint)
        {
            _peer = peer;
            // Written at the start of every datagram by Flush. The +1 wraps within ushort.
            _tag = (ushort)(NetworkUtil.GetSafeHashCode(peer.AppName) + 1);
            RemoteEndPoint = remoteEndPoint;
            Statistics = new NetworkStatistics();
            Timeout = TimeSpan.FromSeconds(10);
            // The timeout clock starts at creation, so a peer that never answers is disconnected
            // after Timeout.
            _lastReceiveTime = Now;
        }

        public IPEndPoint RemoteEndPoint { get; private set; }

        public NetworkConnectionStatus Status { get; private set; }

        public NetworkStatistics Statistics { get; private set; }

        /// <summary>
        /// Silence after which the connection becomes Disconnected.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        public bool IsMessageAvailable
        {
            get { return _incomingMessages.Count > 0; }
        }

        /// <summary>
        /// Which of the 32 remote sequences before the latest one arrived (bit 0 = the one before).
        /// </summary>
        public BitArray LocalAckBitArray
        {
            // The cast keeps the bit pattern, so bit 31 becomes the int's sign bit.
            get { return new BitArray((int)_ackBits); }
        }

        private static double Now
        {
            get { return _clock.Elapsed.TotalMilliseconds; }
        }

        public IncomingMessage ReceiveMessage()
        {
            // Throws if the queue is empty, so check IsMessageAvailable first.
            return _incomingMessages.Dequeue();
        }

        /// <summary>
        /// Copies the message now, so the caller's message may be released at NetworkPeer.End.
        /// </summary>
        public void SendMessage(OutgoingMessage message, NetworkDeliveryMode deliveryMode)
        {
            if (message.Length > MaxMessageSize)
                throw new ArgumentException("Message too long.", "message");
            message.DeliveryStatus = MessageDeliveryStatus.Pending;
            // Two extra bytes hold the length prefix that WriteToBuffer writes. The stored bytes
            // are copied whole into datagrams and read back by ReadFromBuffer.
            byte[] data = new byte[message.Length + 2];
            int index = 0;
            message.WriteToBuffer(data, ref index);

            if (deliveryMode == NetworkDeliveryMode.Unreliable)
            {
                _unreliableMessages.Add(data);
                Statistics.UnreliableOutgoingMessageCount++;
            }
            else
            {
                // Each reliable message gets the next id. The ++ on a ushort wraps from 65535 to
                // 0.
                _reliableMessages.Add(new PendingMessage { Id = _nextLocalReliableId++, Mode = deliveryMode, Data = data });
                Statistics.ReliableOutgoingMessageCount++;
            }
        }

        /// <summary>
        /// Sends the queued messages and due resends; when there are none, an ack or keep-alive
        /// datagram if one is due. A connection silent for Timeout becomes Disconnected instead.
        /// </summary>
        public void Send()
        {
            double now = Now;
            // Bytes received since the previous Send are reported as the last received packet
            // size.
            Statistics.LastReceivedPacketSize = _receivedBytes;
            _receivedBytes = 0;
            Statistics.LastSentPacketSize = 0;
            // The timeout is checked before the status test. Nothing in this class sets Status
            // away from Disconnected, so once reached it stays.
            if (now - _lastReceiveTime > Timeout.TotalMilliseconds)
                Status = NetworkConnectionStatus.Disconnected;
            if (Status == NetworkConnectionStatus.Disconnected)
                return;

            // The loop runs backwards because LosePacket removes entries by index.
            for (int i = _sentPackets.Count - 1; i >= 0; i--)
            {
                if (now - _sentPackets[i].Time > ForgetPacketTime)
                    LosePacket(i);
            }

            // The resend delay is twice the smoothed latency, but never under 100 ms. For example,
            // a latency of 80 gives 160 ms, and a latency of 30 gives 100 ms.
            double resendDelay = Math.Max(MinResendDelay, 2 * Statistics.Latency);
            var ids = new List<ushort>();
            int index = HeaderSize;
            foreach (PendingMessage message in _reliableMessages)
            {
                // A new message's LastSendTime is MinValue, so it always goes out on its first
                // Send.
                if (now - message.LastSendTime < resendDelay)
                    continue;
                // ids is passed by ref because Append may flush and start a new list. The id is
                // added afterwards, so it lands in the list of the datagram that actually holds
                // the message.
                index = Append(index, ref ids, (byte)message.Mode, message.Id, message.Data, now);
                ids.Add(message.Id);
                message.LastSendTime = now;
            }
            foreach (byte[] data in _unreliableMessages)
            {
                index = Append(index, ref ids, (byte)NetworkDeliveryMode.Unreliable, 0, data, now);
            }
            // Unreliable messages are sent once and then discarded.
            _unreliableMessages.Clear();

            // A datagram is flushed when it holds messages, when an ack is owed, or when nothing
            // has been sent for KeepAliveInterval.
            if (index > HeaderSize || _isAckPending || now - _lastSendTime >= KeepAliveInterval)
                Flush(index, ids, now);
        }

        /// <summary>
        /// Parses a whole datagram (connected tag first) before using any of it: a datagram that
        /// does not parse is counted as corrupted and dropped.
        /// </summary>
        public void Receive(byte[] buffer, int size)
        {
            var messages = new List<(NetworkDeliveryMode Mode, ushort Id, IncomingMessage Message)>();
            ushort sequence, ack;
            uint ackBits;
            try
            {
                // Anything shorter than the 10-byte header is rejected.
                if (size < HeaderSize)
                    throw new InvalidDataException("Datagram too short.");
                // Parsing starts at offset 2; the tag in bytes 0 and 1 is not read here.
                sequence = BitConverter.ToUInt16(buffer, 2);
                ack = BitConverter.ToUInt16(buffer, 4);
                ackBits = (uint)BitConverter.ToInt32(buffer, 6);
                int index = HeaderSize;
                while (index < size)
                {
                    var mode = (NetworkDeliveryMode)buffer[index++];
                    // Only delivery modes from Unreliable to ReliableOrdered are accepted.
                    if (mode < NetworkDeliveryMode.Unreliable || mode > NetworkDeliveryMode.ReliableOrdered)
                        throw new InvalidDataException("Unknown delivery mode.");
                    ushort id = 0;
                    if (mode != NetworkDeliveryMode.Unreliable)
                    {
                        id = BitConverter.ToUInt16(buffer, index);
                        index += 2;
                    }
                    // The message is added to the list before it is filled, so a failed read still
                    // releases it back to the pool.
                    IncomingMessage message = _peer.IncomingMessagePool.Fetch();
                    messages.Add((mode, id, message));
                    message.Sender = RemoteEndPoint;
                    message.ReadFromBuffer(buffer, ref index);
                    // ReadFromBuffer checks against the whole buffer array, which can be longer
                    // than this datagram, so the bound is checked again against size.
                    if (index > size)
                        throw new InvalidDataException("Message runs past the datagram.");
                }
            }
            catch (Exception)
            {
                // Any failure here drops the whole datagram, including an exception thrown by
                // BitConverter on a truncated field, and none of its messages are used.
                Statistics.PacketsCorrupted++;
                Release(messages);
                return;
            }

            double now = Now;
            // Only a datagram that parses counts as activity for the timeout.
            _lastReceiveTime = now;
            _receivedBytes += size;
            bool isNewest;
            // Duplicates, and datagrams more than 32 sequences old, are dropped before their acks
            // or messages are used.
            if (!TrackSequence(sequence, out isNewest))
            {
                Release(messages);
                return;
            }
            Statistics.PacketsReceived++;
            // Only datagrams that carry messages make an ack owed, so keep-alives from both sides
            // do not trigger each other.
            _isAckPending |= messages.Count > 0;
            ProcessAck(ack, ackBits, now);

            foreach (var (mode, id, message) in messages)
            {
                if (mode != NetworkDeliveryMode.Unreliable)
                {
                    // Reliable messages are always kept, even from an older datagram.
                    // ReceiveReliable filters them by id.
                    ReceiveReliable(id, mode, message);
                }
                else if (isNewest)
                {
                    // Unreliable messages of a datagram overtaken by a newer one are stale.
                    Statistics.UnreliableIncomingMessageCount++;
                    _incomingMessages.Enqueue(message);
                }
                else
                {
                    // The message is returned to the pool because it is stale.
                    _peer.IncomingMessagePool.Release(message);
                }
            }
        }

        private void Release(List<(NetworkDeliveryMode Mode, ushort Id, IncomingMessage Message)> messages)
        {
            foreach (var entry in messages)
                _peer.IncomingMessagePool.Release(entry.Message);
        }

        /// <summary>
        /// Records a remote sequence in the ack state; false for a duplicate or one too old to ack.
        /// </summary>
        private bool TrackSequence(ushort sequence, out bool isNewest)
        {
            // The difference is wrap-aware through short. For example, sequence 2 after 65535
            // gives diff 3, and 65535 after 2 gives -3.
            int diff = (short)(sequence - _remoteSequence);
            isNewest = !_hasRemoteSequence || diff > 0;
            if (isNewest)
            {
                if (_hasRemoteSequence)
                    _ackBits = (diff >= 32 ? 0 : _ackBits << diff) | (diff <= 32 ? 1u << (diff - 1) : 0);
                _remoteSequence = sequence;
                _hasRemoteSequence = true;
                return true;
            }
            // It is a duplicate if it equals the latest sequence or its bit is already set.
            if (diff == 0 || (-diff <= 32 && (_ackBits & (1u << (-diff - 1))) != 0))
            {
                Statistics.PacketsReceivedTwice++;
                return false;
            }
            Statistics.PacketsDelayed++;
            // Sequences more than 32 behind cannot be recorded in the ack bits, so they are
            // counted as delayed but dropped.
            if (-diff > 32)
                return false;
            // A late arrival within range is recorded so the remote sees it acknowledged.
            _ackBits |= 1u << (-diff - 1);
            return true;
        }

        private void ProcessAck(ushort ack, uint ackBits, double now)
        {
            var ackedIds = new HashSet<ushort>();
            for (int i = _sentPackets.Count - 1; i >= 0; i--)
            {
                SentPacket packet = _sentPackets[i];
                // diff 0 means the remote's latest is this datagram. diff 1 to 32 tests the
                // matching ack bit.
                int diff = (short)(ack - packet.Sequence);
                if (diff == 0 || (diff >= 1 && diff <= 32 && (ackBits & (1u << (diff - 1))) != 0))
                {
                    float rtt = (float)(now - packet.Time);
                    // Latency is a moving average: the first sample is taken as it is, and later
                    // ones count for 10%. For example, 100 followed by a round trip of 200 gives
                    // 110.
                    Statistics.Latency = Statistics.Latency == 0 ? rtt : Statistics.Latency * 0.9f + rtt * 0.1f;
                    ackedIds.UnionWith(packet.ReliableIds);
                    _sentPackets.RemoveAt(i);
                }
                else if (diff > 32)
                {
                    LosePacket(i);
                }
            }
            if (ackedIds.Count > 0)
                _reliableMessages.RemoveAll(m => ackedIds.Contains(m.Id));
        }

        /// <summary>
        /// Hands out an unordered message at once and an ordered one when every lower id is in.
        /// </summary>
        private void ReceiveReliable(ushort id, NetworkDeliveryMode mode, IncomingMessage message)
        {
            // The comparison is wrap-aware. An id before _nextReliableId, or one already in
            // _heldMessages, is a duplicate and goes back to the pool.
            if ((short)(id - _nextReliableId) < 0 || _heldMessages.ContainsKey(id))
            {
                _peer.IncomingMessagePool.Release(message);
                return;
            }
            Statistics.ReliableIncomingMessageCount++;
            if (mode == NetworkDeliveryMode.Reliable)
            {
                _incomingMessages.Enqueue(message);
                // An unordered message is queued at once. Its id is held as null only to mark it
                // as seen and to let the ordered run advance.
                message = null;
            }
            _heldMessages[id] = message;

            IncomingMessage held;
            // The loop hands out the run of consecutive ids. For example, with _nextReliableId 5
            // and held {5: null, 6: message, 8: message}, 6 is queued and 8 waits for 7.
            while (_heldMessages.TryGetValue(_nextReliableId, out held))
            {
                _heldMessages.Remove(_nextReliableId++);
                if (held != null)
                    _incomingMessages.Enqueue(held);
            }
        }

        /// <summary>
        /// Appends one message at index, first sending the datagram so far if it would grow too big.
        /// </summary>
        private int Append(int index, ref List<ushort> ids, byte mode, ushort id, byte[] data, double now)
        {
            // The datagram is only split if it already holds a message. A message that alone
            // exceeds the limit still goes out in its own datagram.
            if (index + 3 + data.Length > MaxDatagramSize && index > HeaderSize)
            {
                Flush(index, ids, now);
                ids = new List<ushort>();
                index = HeaderSize;
            }
            // The layout is the mode byte, then a 2-byte id for reliable modes, then the
            // length-prefixed data.
            _buffer[index++] = mode;
            if (mode != (byte)NetworkDeliveryMode.Unreliable)
            {
                BitConverter.GetBytes(id, _buffer, index);
                index += 2;
            }
            Buffer.BlockCopy(data, 0, _buffer, index, data.Length);
            return index + data.Length;
        }

        private void Flush(int size, List<ushort> reliableIds, double now)
        {
            // The header is written at flush time, so every datagram, including resends, carries a
            // fresh sequence and the current ack state.
            BitConverter.GetBytes(_tag, _buffer, 0);
            BitConverter.GetBytes(_localSequence, _buffer, 2);
            BitConverter.GetBytes(_remoteSequence, _buffer, 4);
            BitConverter.GetBytes((int)_ackBits, _buffer, 6);
            _peer.Socket.SendTo(_buffer, size, RemoteEndPoint);

            // The sequence is used and then increased, wrapping after 65535.
            _sentPackets.Add(new SentPacket { Sequence = _localSequence++, Time = now, ReliableIds = reliableIds });
            Statistics.PacketsSent++;
            Statistics.LastSentPacketSize += size;
            _lastSendTime = now;
            // Every datagram carries the ack state, so sending one settles any owed ack.
            _isAckPending = false;
        }

        private void LosePacket(int index)
        {
            _sentPackets.RemoveAt(index);
            // Called both for datagrams older than ForgetPacketTime and for those too far behind
            // the remote's ack.
            Statistics.PacketsLost++;
        }

        /// <summary>
        /// An outgoing reliable message waiting for acknowledgement. Data already includes its
        /// length prefix.
        /// </summary>
        private class PendingMessage
        {
            public ushort Id;
            public NetworkDeliveryMode Mode;
            public byte[] Data;
            public double LastSendTime = double.MinValue;
        }

        /// <summary>
        /// A sent datagram awaiting acknowledgement, with the reliable ids it carried so an ack can
        /// retire them.
        /// </summary>
        private class SentPacket
        {
            public ushort Sequence;
            public double Time;
            public List<ushort> ReliableIds;
        }
    }
}
