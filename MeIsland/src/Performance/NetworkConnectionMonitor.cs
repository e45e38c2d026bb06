/*
 * Takes one sent and one received packet size from a network connection on each Update into two
 * rolling windows of fixed length. From each window it works out an average throughput and a peak
 * packet size. Draw only reads what Update left behind: two bar charts, then text lines of the
 * connection's raw statistics. The throughput figure holds only if Update runs once per frame at
 * the assumed rate. Because the windows start as zeros, averages stay low until 320 real samples
 * have replaced them.
 */
using Bismuth.Framework.Net;
using Bismuth.Framework.Sprites;
using MeIsland.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeIsland.Performance
{
    /// <summary>
    /// Keeps the last 320 per-frame packet sizes per direction and charts them as a debug overlay.
    /// </summary>
    public class NetworkConnectionMonitor
    {
        private const int _packetSizesCapacity = 320;
        private const int _packetSizeScale = 4;

        private readonly MainGame _game;
        private readonly NetworkConnection _connection;
        private readonly CircularQueue<int> _sentPacketSizes = new CircularQueue<int>(_packetSizesCapacity);
        private readonly CircularQueue<int> _receivedPacketSizes = new CircularQueue<int>(_packetSizesCapacity);

        public NetworkConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// Auto-properties, so both read 0 until the first Update; after that each Update
        /// recomputes them.
        /// </summary>
        public int SentBytesPerSecond { get; private set; }
        public int ReceivedBytesPerSecond { get; private set; }

        /// <summary>
        /// Peaks are taken over the whole window, so one large packet keeps its value here until
        /// 320 later Updates have pushed it out.
        /// </summary>
        public int MaxSentPacketSize { get; private set; }
        public int MaxReceivedPacketSize { get; private set; }

        public NetworkConnectionMonitor(MainGame game, NetworkConnection connection)
        {
            _game = game;
            _connection = connection;
            // Both queues are filled with zeros so they stay exactly full; Update then always
            // dequeues one and enqueues one.
            for (int i = 0; i < _packetSizesCapacity; i++) {
                _sentPacketSizes.Enqueue(0);
                _receivedPacketSizes.Enqueue(0);
            }
        }

        public void Update(GameTime gameTime)
        {
            // Only one sample per direction is taken per call, whatever the statistics report at
            // that moment.
            _sentPacketSizes.Dequeue();
            _sentPacketSizes.Enqueue(_connection.Statistics.LastSentPacketSize);
            _receivedPacketSizes.Dequeue();
            _receivedPacketSizes.Enqueue(_connection.Statistics.LastReceivedPacketSize);
            // Each figure rescans all 320 samples, so every Update makes four full passes over the
            // windows.
            SentBytesPerSecond = ComputeBytesPerSecond(_sentPacketSizes);
            ReceivedBytesPerSecond = ComputeBytesPerSecond(_receivedPacketSizes);
            MaxSentPacketSize = ComputeMaxPacketSize(_sentPacketSizes);
            MaxReceivedPacketSize = ComputeMaxPacketSize(_receivedPacketSizes);
        }

        private int ComputeBytesPerSecond(CircularQueue<int> packetSizes)
        {
            var totalBytes = 0;
            for (int i = 0; i < packetSizes.Count; i++) {
                totalBytes += packetSizes[i];
            }
            // Assumes 60 updates per second: 320 frames holding 32000 bytes in total give 32000 *
            // 60 / 320 = 6000 bytes per second.
            return totalBytes * 60 / _packetSizesCapacity;
        }

        private int ComputeMaxPacketSize(CircularQueue<int> packetSizes)
        {
            // Starting from 0 means an all-zero window reports 0.
            var maxPacketSize = 0;
            for (int i = 0; i < packetSizes.Count; i++) {
                if (packetSizes[i] > maxPacketSize)
                    maxPacketSize = packetSizes[i];
            }
            return maxPacketSize;
        }

        public void Draw(ISpriteBatch spriteBatch, Vector2 position)
        {
            var graphPosition = position;
            // The charts sit 160 pixels below the text origin, and the received chart sits 60
            // pixels below the sent chart; the six text lines at 16 pixels each take up the first
            // 96 pixels.
            graphPosition.Y += 160;
            Draw(spriteBatch, _sentPacketSizes, graphPosition, Color.Lime);
            graphPosition.Y += 60;
            Draw(spriteBatch, _receivedPacketSizes, graphPosition, Color.HotPink);

            var text = "IP: " + _connection.RemoteEndPoint + " Ping: " + _connection.Statistics.Latency;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = _connection.LocalAckBitArray.ToString();
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = "PC: " + _connection.Statistics.PacketsCorrupted
                + " PD: " + _connection.Statistics.PacketsDelayed
                + " PL: " + _connection.Statistics.PacketsLost
                + " PR: " + _connection.Statistics.PacketsReceived
                + " PRT: " + _connection.Statistics.PacketsReceivedTwice
                + " PS: " + _connection.Statistics.PacketsSent;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = "ROM: " + _connection.Statistics.ReliableOutgoingMessageCount
                + " RIM: " + _connection.Statistics.ReliableIncomingMessageCount
                + " UOM: " + _connection.Statistics.UnreliableOutgoingMessageCount
                + " UIM: " + _connection.Statistics.UnreliableIncomingMessageCount;
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            // Dividing by 1000.0 gives decimal kilobytes, so 6000 bytes per second prints as 6.0
            // under the N1 format.
            text = string.Format("SPS Max: {0} bytes Avg: {1} KB/s", MaxSentPacketSize, (SentBytesPerSecond / 1000.0d).ToString("N1"));
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
            position.Y += 16;

            text = string.Format("RPS Max: {0} bytes Avg: {1} KB/s", MaxReceivedPacketSize, (ReceivedBytesPerSecond / 1000.0d).ToString("N1"));
            spriteBatch.DrawString(_game.DebugFont, text, position, Color.White);
        }

        /// <summary>
        /// Only the caller's Y is used and X is overwritten, so index 0 lands at x 319 and index
        /// 319 at x 0, whatever X the caller passed.
        /// </summary>
        private void Draw(ISpriteBatch spriteBatch, CircularQueue<int> packetSizes, Vector2 position, Color color)
        {
            // Bars are drawn right to left from x = Count, so the oldest sample sits at the right
            // edge and the newest near x = 0.
            position.X = packetSizes.Count;
            for (int i = 0; i < packetSizes.Count; i++) {
                position.X--;
                if (packetSizes[i] > 0) {
                    // Heights are scaled down by 4, so a 400-byte packet draws a bar 100 pixels
                    // tall; packets under 4 bytes draw nothing.
                    var height = packetSizes[i] / _packetSizeScale;
                    // The destination is raised by the bar's height, so each bar grows upward from
                    // the baseline Y, one pixel wide, as the white pixel tinted with the chart
                    // colour.
                    spriteBatch.Draw(Texture2DHelper.WhitePixel, position - new Vector2(0, height), new Rectangle(0, 0, 1, height), color, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
                }
            }
        }
    }
}
