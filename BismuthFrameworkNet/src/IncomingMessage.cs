/*
 * Reads a received message's bytes in sequence with a cursor, using the little-endian
 * BitConverter. ReadFromBuffer loads one length-prefixed message and rewinds the cursor. Reset
 * clears the cursor and sender when the message goes back to the pool.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Xna.Framework;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// Reads values in the order they were written; reading past the end throws.
    /// </summary>
    public class IncomingMessage : NetworkMessage
    {
        private int _position;

        public IPEndPoint Sender { get; set; }

        public bool ReadBoolean()
        {
            return ReadByte() != 0;
        }

        public byte ReadByte()
        {
            // Advance checks the bounds and returns the offset before the read moves the cursor.
            return _data[Advance(1)];
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(_data, Advance(2));
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(_data, Advance(4));
        }

        public float ReadSingle()
        {
            return BitConverter.ToSingle(_data, Advance(4));
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(_data, Advance(8));
        }

        public string ReadString()
        {
            // A string is a 2-byte count of UTF-8 bytes, not characters, followed by those bytes.
            // An empty string is just the two zero bytes.
            int count = ReadUInt16();
            return Encoding.UTF8.GetString(_data, Advance(count), count);
        }

        public Vector2 ReadVector2()
        {
            // X is read into a local first so that it is consumed before Y.
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        /// <summary>
        /// Reads one message written by OutgoingMessage.WriteToBuffer and moves index past it.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer, ref int index)
        {
            // The 2-byte length prefix is read first. If fewer than 2 bytes remain, BitConverter
            // throws before the bounds check runs.
            int length = BitConverter.ToUInt16(buffer, index);
            if (index + 2 + length > buffer.Length)
                throw new InvalidDataException("Message runs past the buffer.");
            // _data only grows. A smaller message reuses the larger array, and Length marks how
            // much of it is valid.
            if (length > _data.Length)
                _data = new byte[length];
            Buffer.BlockCopy(buffer, index + 2, _data, 0, length);
            Length = length;
            _position = 0;
            // The index moves past the prefix and the body, so it points at whatever follows this
            // message.
            index += 2 + length;
        }

        internal override void Reset()
        {
            base.Reset();
            _position = 0;
            Sender = null;
        }

        private int Advance(int count)
        {
            // The check is against Length, not _data.Length, because a reused array can be longer
            // than the current message.
            if (_position + count > Length)
                throw new EndOfStreamException("Read past the end of the message.");
            _position += count;
            return _position - count;
        }
    }
}
