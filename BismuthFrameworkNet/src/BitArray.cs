/*
 * Wraps a 32-bit int so each bit can be read or set by index, and converted back to the int or to
 * a string of '0' and '1'.
 */
using System;
using System.Text;

namespace Bismuth.Framework.Net
{
    /// <summary>
    /// 32 bits held in an int; bit 0 is the lowest.
    /// </summary>
    public class BitArray
    {
        private int _value;

        public BitArray(int value)
        {
            _value = value;
        }

        public bool this[int index]
        {
            get { return (_value & Mask(index)) != 0; }
            // Only the chosen bit changes. For example, the value 5 with [1] set to true becomes
            // 7.
            set { _value = value ? _value | Mask(index) : _value & ~Mask(index); }
        }

        public int ToInt32()
        {
            return _value;
        }

        /// <summary>
        /// The 32 bits as '0'/'1', bit 0 first.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder(32);
            for (int i = 0; i < 32; i++)
            {
                // Bit 0 comes first, so the text reads in reverse of the usual binary form: 5
                // gives "10100…" followed by zeros.
                text.Append(this[i] ? '1' : '0');
            }
            return text.ToString();
        }

        private static int Mask(int index)
        {
            if (index < 0 || index >= 32)
                throw new ArgumentOutOfRangeException("index");
            // Index 31 gives the sign bit (int.MinValue), and it is handled like any other bit.
            return 1 << index;
        }
    }
}
