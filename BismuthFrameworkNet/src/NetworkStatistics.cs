namespace Bismuth.Framework.Net
{
    /// <summary>
    /// Counters of one connection. Packet sizes are those of the last NetworkPeer.End (sent) and of
    /// the datagrams received before it.
    /// </summary>
    public class NetworkStatistics
    {
        public int LastSentPacketSize { get; internal set; }
        public int LastReceivedPacketSize { get; internal set; }
        /// <summary>
        /// Smoothed round-trip time in milliseconds.
        /// </summary>
        public float Latency { get; internal set; }
        public int PacketsSent { get; internal set; }
        public int PacketsReceived { get; internal set; }
        public int PacketsLost { get; internal set; }
        public int PacketsDelayed { get; internal set; }
        public int PacketsReceivedTwice { get; internal set; }
        public int PacketsCorrupted { get; internal set; }
        public int ReliableOutgoingMessageCount { get; internal set; }
        public int ReliableIncomingMessageCount { get; internal set; }
        public int UnreliableOutgoingMessageCount { get; internal set; }
        public int UnreliableIncomingMessageCount { get; internal set; }
    }
}
