/*
 * Computes two checksums over byte buffers using the same bitwise long-division loop. One is an
 * 8-bit value taken from the top of a 16-bit register with polynomial 0xD980, and the other is a
 * 16-bit value using polynomial 0x1021. Both start from zero and feed each byte in
 * most-significant bit first.
 */
using System;

namespace DDMPXXXX
{
    class CRC
    {
        #region CRC8
        internal static byte CRC8(byte[] buf, int offset, int count)
        {
            if (buf == null)
            {
                throw new ArgumentNullException("buf");
            }
            // Only the upper end of the range is checked: for example, offset 4 and count 3 on a
            // 6-byte buffer throws.
            if (offset + count > buf.Length)
            {
                throw new ArgumentException("(offset + count) > buf.Length");
            }

            ushort dat = 0;
            for (ushort i = 0; i < count; i++)
            {
                // The byte enters the register's high half, so the eight shifts below move it out
                // bit by bit, and the polynomial is XORed in whenever the bit leaving at 0x8000 is
                // set.
                dat ^= (ushort)(buf[offset + i] << 8);
                for (ushort j = 0; j < 8; j++)
                {
                    if ((dat & 0x8000) != 0)
                    {
                        dat <<= 1;
                        dat ^= 0xD980;
                    }
                    else
                    {
                        dat <<= 1;
                    }
                }
            }
            // The checksum is the high byte of the final register, and the low byte is dropped.
            return (byte)(dat >> 8);
        }

        /// <summary>
        /// Covers the first count bytes starting at index zero, with the same checks.
        /// </summary>
        internal static byte CRC8(byte[] buf, int count)
        {
            return CRC8(buf, 0, count);
        }
        #endregion

        /// <summary>
        /// There is no null or range check here, so a count beyond buf.Length raises an index
        /// exception from the array access; the whole 16-bit register is returned.
        /// </summary>
        internal static ushort CRC16(byte[] buf, int count)
        {
            ushort result;
            int i;
            int j;

            result = 0;
            for (i = 0; i < count; i++)
            {
                result = (ushort)(result ^ (ushort)(buf[i] << 8));
                for (j = 0; j < 8; j++)
                {
                    if ((result & 0x8000) != 0)
                    {
                        result <<= 1;
                        result = (ushort)(result ^ 0x1021);
                    }
                    else
                    {
                        result <<= 1;
                    }
                }
            }
            return result;
        }
    }
}
