/*
 * Extension methods that write values to an outgoing message and read them back from an incoming
 * one: single bits, byte arrays with a one-byte length prefix, and four-part versions. Each writer
 * has a reader that must take the same fields in the same order, or every later read from that
 * message lands on the wrong bytes.
 */
using System;
using Bismuth.Framework.Net;

namespace MeIsland.Net
{
    public static class NetworkMessageHelper
    {
        /// <summary>
        /// Writes one Boolean for each bit index from 0 to numberOfBits-1 of a BitArray built from
        /// value. ReadBits must be given the same count to take them back off.
        /// </summary>
        public static void WriteBits(this OutgoingMessage om, int value, int numberOfBits)
        {
            var bitArray = new BitArray(value);
            for (int i = 0; i < numberOfBits; i++) {
                om.Write(bitArray[i]);
            }
        }

        public static int ReadBits(this IncomingMessage im, int numberOfBits)
        {
            var bitArray = new BitArray(0);
            for (int i = 0; i < numberOfBits; i++) {
                bitArray[i] = im.ReadBoolean();
            }
            return bitArray.ToInt32();
        }

        /// <summary>
        /// The length goes out as a single byte, so the prefix runs from 0 to 255. ReadByteArray
        /// reads that byte first to size its array.
        /// </summary>
        public static void Write(this OutgoingMessage om, byte[] array)
        {
            om.Write((byte)array.Length);
            for (int i = 0; i < array.Length; i++) {
                om.Write(array[i]);
            }
        }

        public static byte[] ReadByteArray(this IncomingMessage im)
        {
            var length = im.ReadByte();
            var ids = new byte[length];
            for (int i = 0; i < length; i++) {
                ids[i] = im.ReadByte();
            }
            return ids;
        }

        /// <summary>
        /// Four Int32 fields, read back in the same order by ReadVersion; an unset build or
        /// revision goes as -1.
        /// </summary>
        public static void Write(this OutgoingMessage om, Version version)
        {
            om.Write(version.Major);
            om.Write(version.Minor);
            om.Write(version.Build);
            om.Write(version.Revision);
        }

        public static Version ReadVersion(this IncomingMessage im)
        {
            int major = im.ReadInt32(), minor = im.ReadInt32(), build = im.ReadInt32(), revision = im.ReadInt32();
            // Negative fields rebuild a shorter Version, because System.Version rejects negative
            // parts. For example, 1,2,-1,-1 gives 1.2, and 1,2,3,-1 gives 1.2.3.
            if (build < 0) return new Version(major, minor);
            return revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);
        }
    }
}
