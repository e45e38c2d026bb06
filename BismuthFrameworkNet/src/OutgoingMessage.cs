/*
 * Builds the byte payload of an outgoing message. Each Write appends a value by first calling
 * Reserve, which grows Length and, when needed, the backing array, and then filling the reserved
 * tail. WriteToBuffer later copies the payload, behind its 2-byte length, into a send buffer.
 * Reset empties the message for reuse but keeps the array it has grown.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Net
{
    public class OutgoingMessage : NetworkMessage
    {
        public MessageDeliveryStatus DeliveryStatus { get; set; }

        public void Write(bool value)
        {
            // A bool takes one whole byte, 1 for true and 0 for false.
            Write(value ? (byte)1 : (byte)0);
        }

        public void Write(byte value)
        {
            // Reserve runs before the index is read, so Length already counts the new byte.
            // Indexing the array Reserve returns matters because Reserve may have replaced _data
            // with a larger one.
            Reserve(1)[Length - 1] = value;
        }

        public void Write(ushort value)
        {
            // Arguments are evaluated left to right, so Reserve(2) grows Length first and Length -
            // 2 is the offset of the two reserved bytes.
            BitConverter.GetBytes(value, Reserve(2), Length - 2);
        }

        public void Write(int value)
        {
            BitConverter.GetBytes(value, Reserve(4), Length - 4);
        }

        public void Write(float value)
        {
            BitConverter.GetBytes(value, Reserve(4), Length - 4);
        }

        public void Write(double value)
        {
            BitConverter.GetBytes(value, Reserve(8), Length - 8);
        }

        /// <summary>
        /// UTF-8 bytes after a 2-byte byte count; null is sent as "".
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue)
                throw new ArgumentException("String too long.", "value");
            // The prefix is the UTF-8 byte count, not the char count. For example, "hé" gives 3,
            // so the message grows by 2 + 3 = 5 bytes.
            Write((ushort)bytes.Length);
            Buffer.BlockCopy(bytes, 0, Reserve(bytes.Length), Length - bytes.Length, bytes.Length);
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>
        /// Writes the 2-byte length and the message bytes at index and moves index past them.
        /// </summary>
        public void WriteToBuffer(byte[] buffer, ref int index)
        {
            // Nothing is checked here: the caller must leave 2 + Length bytes free in buffer from
            // index on.
            BitConverter.GetBytes((ushort)Length, buffer, index);
            Buffer.BlockCopy(_data, 0, buffer, index + 2, Length);
            index += 2 + Length;
        }

        internal override void Reset()
        {
            base.Reset();
            DeliveryStatus = MessageDeliveryStatus.None;
        }

        /// <summary>
        /// Grows the message by count bytes and returns the (possibly new) data array.
        /// </summary>
        private byte[] Reserve(int count)
        {
            // The limit is 65535 because the length prefix written by WriteToBuffer is a ushort.
            if (Length + count > ushort.MaxValue)
                throw new InvalidOperationException("Message too long.");
            // Doubling keeps resizes rare, and Max covers a single large write. For example, with
            // Length 60 and a 64-byte array, Reserve(8) resizes to Max(128, 68) = 128.
            if (Length + count > _data.Length)
                Array.Resize(ref _data, Math.Max(_data.Length * 2, Length + count));
            Length += count;
            return _data;
        }
    }
}
