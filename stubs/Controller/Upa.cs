// Stands in for the Thermo King uP / uP-A controller (family "ddupa"): a device, not rebuilt here.
// It answers the SYNC telegrams of the DDUPA driver from its own state: container ID, clock (kept
// in UTC), the text header the ID write sends, and a temperature log it makes up from that state.
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// The uP / uP-A controller: 74 line speed, 21 block read (block 0, the log blocks 1..N with
    /// the header block 1 first, the text header block 0x000D, the date and trip blocks 0xD000 and
    /// 0xE000), 22 text header write, 17 clock read (8 zero bytes) and write. Blocks are 128
    /// bytes, block numbers and sizes high byte first, clock fields BCD. A request it does not
    /// know, or of the wrong length, gets a NAK telegram (type 15) with the refused type.
    /// </summary>
    internal class Upa : SyncTelegrams
    {
        protected const int BlockSize = 128;
        protected const int LogSize = 300;
        private const byte Nak = 0x15;

        protected string m_id = "TKCU123456";
        protected readonly DateTime m_tripStart = DateTime.UtcNow.Date.AddDays(-2);
        private TimeSpan m_clockOffset = TimeSpan.Zero;
        private readonly byte[] m_textHeader = new byte[BlockSize];
        private Line m_line;

        public Upa()
        {
            // 4 marker bytes, the ID, 78 header bytes, 3 zeros, then 0xAA filler.
            new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }.CopyTo(m_textHeader, 0);
            Encoding.ASCII.GetBytes(m_id).CopyTo(m_textHeader, 4);
            Encoding.ASCII.GetBytes("MAGNUM SETPOINT -18.0C DEFROST 12H DEHUMIDIFY OFF AVL 25 CARGO FROZEN FISH ICE").CopyTo(m_textHeader, 14);
            for (int i = 95; i < BlockSize; i++)
                m_textHeader[i] = 0xAA;
        }

        public override void Run(Line line)
        {
            m_line = line;
            base.Run(line);
        }

        /// <summary>
        /// Request lengths by type: the requests this controller answers.
        /// </summary>
        protected virtual Dictionary<byte, int> Lengths
        {
            get { return new Dictionary<byte, int> { { 0x74, 4 }, { 0x21, 4 }, { 0x22, BlockSize }, { 0x17, 8 } }; }
        }

        protected override byte[] Answer(byte type, byte[] request)
        {
            int length;
            byte[] reply = Lengths.TryGetValue(type, out length) && request.Length == length ? Reply(type, request) : null;
            if (reply == null)
                Send(m_line, Nak, new byte[] { type });
            return reply;
        }

        /// <summary>
        /// The reply data to a request of the right length, or null to refuse it.
        /// </summary>
        protected virtual byte[] Reply(byte type, byte[] request)
        {
            switch (type)
            {
                case 0x74:
                    // The speed code is acknowledged; the pseudo-terminal needs no speed change.
                    return request;
                case 0x21:
                    return Block((ushort)(request[0] << 8 | request[1]));
                case 0x22:
                    request.CopyTo(m_textHeader, 0);
                    m_id = Encoding.ASCII.GetString(request, 4, 10);
                    return request;
                case 0x17:
                    if (Array.TrueForAll(request, b => b == 0))
                    {
                        byte[] reply = new byte[13];
                        Clock().CopyTo(reply, 3);
                        return reply;
                    }
                    return SetClock(request) ? request : null;
            }
            return null;
        }

        /// <summary>
        /// Block n: 0 holds the header pointer (block 1), the location pointer, the status and the
        /// log size; block 1 opens the log with a header (the ID at 32, the text header's 78
        /// bytes at 42); the other log blocks hold hourly records.
        /// </summary>
        protected virtual byte[] Block(ushort n)
        {
            byte[] block = new byte[BlockSize];
            if (n == 0)
                new byte[] { 0, 1, 0, 3, 1, LogSize >> 8, LogSize & 0xFF }.CopyTo(block, 0);
            else if (n == 0x0D)
                m_textHeader.CopyTo(block, 0);
            else if (n == 1)
            {
                Records(block, 0, 0);
                Encoding.ASCII.GetBytes(m_id).CopyTo(block, 32);
                Array.Copy(m_textHeader, 14, block, 42, 78);
            }
            else if (n <= LogSize / BlockSize + 1)
                Records(block, 0, (n - 1) * 16);
            else if (n == 0xD000 || n == 0xE000)
                Records(block, 0, n == 0xD000 ? 0 : 24);
            else
                for (int i = 0; i < BlockSize; i++)
                    block[i] = 0xFF;
            return block;
        }

        /// <summary>
        /// Fills the block from offset with 8-byte records an hour apart from the trip start:
        /// BCD month, day, hour, minute, then supply and return air in tenths of a degree.
        /// </summary>
        protected void Records(byte[] block, int offset, int number)
        {
            for (; offset + 8 <= block.Length; offset += 8, number++)
            {
                DateTime t = m_tripStart.AddHours(number);
                int supply = -180 + number % 5, ret = -170 + number % 7;
                new byte[] { Bcd(t.Month), Bcd(t.Day), Bcd(t.Hour), Bcd(t.Minute), (byte)(supply >> 8), (byte)supply, (byte)(ret >> 8), (byte)ret }.CopyTo(block, offset);
            }
        }

        /// <summary>
        /// The clock as the controller lays it out: hour, minute, 0, weekday (1 = Sunday), day,
        /// month, year in the century, 1; BCD.
        /// </summary>
        protected byte[] Clock()
        {
            DateTime t = DateTime.UtcNow + m_clockOffset;
            return new byte[] { Bcd(t.Hour), Bcd(t.Minute), 0, Bcd((int)t.DayOfWeek + 1), Bcd(t.Day), Bcd(t.Month), Bcd(t.Year % 100), 1 };
        }

        /// <summary>
        /// Sets the clock from the layout of Clock(); false if the fields form no date.
        /// </summary>
        protected bool SetClock(byte[] r)
        {
            try
            {
                m_clockOffset = new DateTime(2000 + Bin(r[6]), Bin(r[5]), Bin(r[4]), Bin(r[0]), Bin(r[1]), 0) - DateTime.UtcNow;
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        protected static byte Bcd(int value)
        {
            return (byte)(value / 10 << 4 | value % 10);
        }

        private static int Bin(byte bcd)
        {
            return (bcd >> 4) * 10 + (bcd & 0x0F);
        }
    }
}
