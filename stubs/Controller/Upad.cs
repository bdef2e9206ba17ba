// Stands in for the Thermo King uP-A+ / uP-D controller (family "torromex"): a device, not rebuilt
// here. It answers the SYNC telegrams of the TORROMEX driver from its own state, and takes a flash
// load the way its kind does. Switch: --upd makes it a uP-D (.M20/.B20 loads); without it, it is a
// uP-A+ (Intel-HEX loads). Switch: --no-trips makes its trip area empty (no trip blocks in use).
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// The uP-A+ / uP-D controller: as the uP (74, 21, 17; the clock reply is the 8 clock bytes)
    /// plus 27 container ID write, 71 controller type, and the flash load of its kind. uP-A+: 09
    /// with the key 77 77 starts the boot loader, 19 writes a 128-byte block, 29 ends the load. uP-D:
    /// 35 global data table, 29 with the key 'M' 'D' starts the boot loader, 66 writes a 512-byte
    /// block, 39 ends the load, 77 enters (02) or leaves (03) factory configuration, where 36
    /// writes the table's user (80) or company (83) record. Block 0 holds the software version,
    /// the ID, the date and trip blocks in use and "MPD" for a uP-D.
    /// </summary>
    internal sealed class Upad : Upa
    {
        private const int DateBlocks = 1;
        private readonly int m_tripBlocks;

        private readonly bool m_upd;
        private readonly byte[] m_table = new byte[BlockSize];
        private bool m_bootLoader;
        private bool m_factory;

        public Upad(bool upd, bool noTrips)
        {
            m_upd = upd;
            m_tripBlocks = noTrips ? 0 : 2;
            m_table[11] = 3;
            m_table[41] = 7;
            Encoding.ASCII.GetBytes("FLEET").CopyTo(m_table, 15);
            Encoding.ASCII.GetBytes("TKING").CopyTo(m_table, 45);
        }

        protected override Dictionary<byte, int> Lengths
        {
            get
            {
                Dictionary<byte, int> lengths = new Dictionary<byte, int> { { 0x74, 4 }, { 0x21, 4 }, { 0x17, 8 }, { 0x27, 10 }, { 0x71, 6 }, { 0x29, 8 } };
                if (m_upd)
                {
                    lengths.Add(0x35, 8);
                    lengths.Add(0x66, 520);
                    lengths.Add(0x39, 8);
                    lengths.Add(0x77, 4);
                    lengths.Add(0x36, 14);
                }
                else
                {
                    lengths.Add(0x09, 8);
                    lengths.Add(0x19, 136);
                }
                return lengths;
            }
        }

        protected override byte[] Reply(byte type, byte[] request)
        {
            // The boot loader takes only the line speed and the load; the application not the load.
            bool load = type == 0x19 || type == 0x66 || type == 0x39 || (type == 0x29 && !m_upd);
            if (type != 0x74 && load != m_bootLoader)
                return null;
            switch (type)
            {
                case 0x17:
                    return Array.TrueForAll(request, b => b == 0) ? Clock() : base.Reply(type, request);
                case 0x27:
                    m_id = Encoding.ASCII.GetString(request);
                    return request;
                case 0x71:
                    return new byte[] { 0, 0, (byte)(m_upd ? 0x11 : 0x05), 0, 0, 0 };
                case 0x09:
                case 0x29:
                    if (load)
                        m_bootLoader = false;
                    else if (request[2] == (m_upd ? 'M' : 0x77) && request[3] == (m_upd ? 'D' : 0x77))
                        m_bootLoader = true;
                    else
                        return null;
                    return Fit(request, 16);
                case 0x19:
                case 0x66:
                    // The block is programmed; the reply echoes its address.
                    return Fit(request, 16);
                case 0x39:
                    m_bootLoader = false;
                    return Fit(request, 16);
                case 0x35:
                    return (byte[])m_table.Clone();
                case 0x77:
                    if (request[1] != 0xDE || request[2] != 'M' || request[3] != 'D' || (request[0] != 2 && request[0] != 3))
                        return null;
                    m_factory = request[0] == 2;
                    return request;
                case 0x36:
                    if (!m_factory || (request[1] != 0x80 && request[1] != 0x83))
                        return null;
                    int record = request[1] == 0x80 ? 11 : 41;
                    Array.Copy(request, 2, m_table, record, 2);
                    Array.Copy(request, 6, m_table, record + 4, 5);
                    return request;
            }
            return base.Reply(type, request);
        }

        /// <summary>
        /// Block 0, the log blocks 1..N, the date blocks from 0xD800 and the trip blocks from
        /// 0xE000 (hourly records); others are erased (0xFF).
        /// </summary>
        protected override byte[] Block(ushort n)
        {
            byte[] block = new byte[BlockSize];
            if (n == 0)
            {
                new byte[] { 0, 1, 0, 3, 1, LogSize >> 8, LogSize & 0xFF }.CopyTo(block, 0);
                new byte[] { 0x02, 0x10, 0x00, 0x05 }.CopyTo(block, 24);
                Encoding.ASCII.GetBytes(m_id).CopyTo(block, 32);
                new byte[] { DateBlocks, (byte)m_tripBlocks, 0xE0, (byte)(m_tripBlocks - 1) }.CopyTo(block, 54);
                Encoding.ASCII.GetBytes(m_upd ? "MPD" : "MPA").CopyTo(block, 58);
            }
            else if (n <= LogSize / BlockSize + 1 || (n >= 0xD800 && n < 0xD800 + DateBlocks) || (n >= 0xE000 && n < 0xE000 + m_tripBlocks))
                Records(block, 0, (n & 0xFF) * 16);
            else
                for (int i = 0; i < BlockSize; i++)
                    block[i] = 0xFF;
            return block;
        }

        private static byte[] Fit(byte[] data, int count)
        {
            byte[] fitted = new byte[count];
            Array.Copy(data, fitted, Math.Min(count, data.Length));
            return fitted;
        }
    }
}
