/*
 * Converts ushort, int, float and double to and from little-endian bytes at a given offset in a
 * byte array, so the byte order on the wire does not depend on the machine. Inside this namespace
 * the class name hides System.BitConverter.
 */
using System;
using System.Buffers.Binary;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// Little-endian conversions that write into and read from a caller's buffer.
    /// </summary>
    public static class BitConverter
    {
        public static void GetBytes(ushort value, byte[] buffer, int index)
        {
            // Writes 2 bytes starting at index, so 0x1234 becomes 0x34, 0x12. The span runs from
            // index to the end of the buffer, and it throws if fewer bytes than needed remain.
            BinaryPrimitives.WriteUInt16LittleEndian(buffer.AsSpan(index), value);
        }

        public static void GetBytes(int value, byte[] buffer, int index)
        {
            // Writes 4 bytes, lowest first.
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(index), value);
        }

        public static void GetBytes(float value, byte[] buffer, int index)
        {
            // Writes the 4 bytes of the IEEE single-precision value, little-endian.
            BinaryPrimitives.WriteSingleLittleEndian(buffer.AsSpan(index), value);
        }

        public static void GetBytes(double value, byte[] buffer, int index)
        {
            // Writes 8 bytes, lowest first.
            BinaryPrimitives.WriteDoubleLittleEndian(buffer.AsSpan(index), value);
        }

        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            // Reads 2 bytes from startIndex. It throws if fewer remain, which callers parsing
            // datagrams rely on to catch short input.
            return BinaryPrimitives.ReadUInt16LittleEndian(value.AsSpan(startIndex));
        }

        public static int ToInt32(byte[] value, int startIndex)
        {
            // Reads 4 bytes, lowest first.
            return BinaryPrimitives.ReadInt32LittleEndian(value.AsSpan(startIndex));
        }

        public static float ToSingle(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadSingleLittleEndian(value.AsSpan(startIndex));
        }

        public static double ToDouble(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(value.AsSpan(startIndex));
        }
    }
}
