// Part of the stand-in controller (a device stand-in, see Program.cs): stands in for the MLX DataCorder (SyteTo).
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// Stands in for the DataCorder (CCN address 0x30) of an ML2i controller (family syteto),
    /// software version 5000, over the CCN table protocol. A request is an 8-byte header (dest
    /// address, dest bus, source address, source bus, data length, 0, 0, command 11 read table /
    /// 12 write table), the data (table number high byte first, block, and for a write the table
    /// bytes) and a CRC-16/ARC over all of it, low byte first. The reply goes back to the source
    /// with command 6 ACK (a read echoes table number and block before the table bytes), 15 NACK
    /// or 21 REJECTED with the reason in its one data byte (04 table not defined, 12 CRC error,
    /// 01 not implemented). Requests to other addresses get no reply.
    /// Switch: --no-table T/B (repeatable) makes table T block B one this DataCorder lacks.
    /// </summary>
    internal sealed class Mlx : Family
    {
        private const byte DataCorder = 0x30, Ack = 6, Nack = 15, Rejected = 21;
        private const int HoursPerDay = 24, BytesPerHour = 4, BlockSize = 32;

        private readonly HashSet<int> m_missing = new HashSet<int>();
        private string m_id = "SYTU1234560";
        private readonly string m_serial = "DC052731";
        private const ushort Version = 5000;
        /// <summary>
        /// Controller clock = UTC + this.
        /// </summary>
        private TimeSpan m_clockOffset = TimeSpan.Zero;
        private readonly DateTime m_firstDay, m_tripStart;
        /// <summary>
        /// Probe readings and correction factors in table order: return air, supply air, ambient
        /// air, supply 2. The ambient probe is not in the ice bath.
        /// </summary>
        private readonly float[] m_temperatures = { 0.2f, -0.1f, 0.5f, 0.1f };
        private readonly float[] m_factors = { 0.0f, 0.1f, -0.1f, 0.0f };
        private byte m_selectedProbes;
        private readonly byte[] m_comment = new byte[128];
        private readonly byte[] m_thermistors = new byte[30];
        /// <summary>
        /// The day record that table 13 shows (0 none, -1 none for the requested date) and how
        /// often table 12 block 2 has been polled since it was chosen.
        /// </summary>
        private int m_dayRecord, m_polls;

        public Mlx(List<string> switches)
        {
            for (int i = switches.IndexOf("--no-table"); i >= 0 && i + 1 < switches.Count; i = switches.IndexOf("--no-table", i + 1))
            {
                string[] tb = switches[i + 1].Split('/');
                m_missing.Add(int.Parse(tb[0]) << 8 | int.Parse(tb[1]));
            }
            m_firstDay = Now.Date.AddDays(-9);
            m_tripStart = Now.Date.AddDays(-4).AddHours(8).AddMinutes(30);
            for (int i = 0; i < m_comment.Length; i++)
                m_comment[i] = i < 13 ? (byte)"TRIP 0815    "[i] : (byte)0xFF;
            for (int i = 0; i < m_thermistors.Length; i++)
                m_thermistors[i] = (byte)(0x40 + i);
        }

        private DateTime Now
        {
            get { return DateTime.UtcNow + m_clockOffset; }
        }

        /// <summary>
        /// Day records 1..DayCount, one per day from m_firstDay to today.
        /// </summary>
        private int DayCount
        {
            get { return (Now.Date - m_firstDay).Days + 1; }
        }

        public override void Run(Line line)
        {
            while (true)
            {
                int first = line.ReadByte(1000);
                if (first <= 0)
                    continue;
                List<byte> request = new List<byte> { (byte)first };
                if (!Read(line, request, 7) || !Read(line, request, request[4] + 2))
                    continue;
                if (request[0] != DataCorder)
                    continue;
                byte[] r = request.ToArray();
                if (Crc(r, r.Length) != 0)
                {
                    Reply(line, r, Nack, 0x12);
                    continue;
                }
                if ((r[7] != 11 && r[7] != 12) || r[4] < 3)
                {
                    Reply(line, r, Rejected, 0x01);
                    continue;
                }
                int key = r[8] << 16 | r[9] << 8 | r[10];
                byte[] data = new byte[r[4] - 3];
                Array.Copy(r, 11, data, 0, data.Length);
                byte[] content = m_missing.Contains(key) ? null : r[7] == 11 ? ReadTable(key) : Write(key, data);
                if (content == null)
                    Reply(line, r, Nack, 0x04);
                else if (r[7] == 11)
                {
                    byte[] reply = new byte[3 + content.Length];
                    Array.Copy(r, 8, reply, 0, 3);
                    content.CopyTo(reply, 3);
                    Reply(line, r, Ack, reply);
                }
                else
                    Reply(line, r, Ack);
            }
        }

        /// <summary>
        /// An empty array if the write was stored, null if the block cannot be written so.
        /// </summary>
        private byte[] Write(int key, byte[] data)
        {
            try
            {
                return WriteTable(key, data) ? new byte[0] : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Read(Line line, List<byte> bytes, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int b = line.ReadByte(500);
                if (b < 0)
                    return false;
                bytes.Add((byte)b);
            }
            return true;
        }

        /// <summary>
        /// The bytes of a table block, or null if there is none.
        /// </summary>
        private byte[] ReadTable(int key)
        {
            DateTime now = Now;
            switch (key)
            {
                case 0x0301: // clock: hour, minute, weekday (0 Sunday), month, day, year-2000
                    return new[] { (byte)now.Hour, (byte)now.Minute, (byte)now.DayOfWeek, (byte)now.Month, (byte)now.Day, (byte)(now.Year - 2000) };
                case 0x0501: // DataCorder serial, software version, container ID, ATM serial
                    byte[] info = new byte[42];
                    Encoding.ASCII.GetBytes(m_serial).CopyTo(info, 0);
                    BitConverter.GetBytes(Version).CopyTo(info, 8);
                    Encoding.ASCII.GetBytes(m_id).CopyTo(info, 10);
                    Encoding.ASCII.GetBytes("ATM04711").CopyTo(info, 22);
                    return info;
                case 0x0503: // trip begin, record count, first record date
                    byte[] trip = new byte[12];
                    Date(m_tripStart).CopyTo(trip, 0);
                    trip[3] = (byte)m_tripStart.Hour;
                    trip[4] = (byte)m_tripStart.Minute;
                    BitConverter.GetBytes((ushort)(DayCount - 1)).CopyTo(trip, 7);
                    Date(m_firstDay).CopyTo(trip, 9);
                    return trip;
                case 0x0505:
                    return m_thermistors;
                case 0x0509:
                    return m_comment;
                case 0x070C: // probe readings
                    return Floats(90, 74, 4, m_temperatures);
                case 0x0802: // correction factors
                    return Floats(54, 23, 9, m_factors);
                case 0x0C02: // day record status: 0 preparing, 1 ready, 255 no data for the date
                    return new[] { m_dayRecord < 0 ? (byte)255 : m_dayRecord == 0 || m_polls++ == 0 ? (byte)0 : (byte)1 };
            }
            List<byte[]> blocks = m_dayRecord > 0 && m_polls > 1 ? DayRecord(m_dayRecord) : null;
            if (key >> 8 == 13 && blocks != null && (key & 0xFF) >= 1 && (key & 0xFF) <= blocks.Count)
                return blocks[(key & 0xFF) - 1];
            return null;
        }

        /// <summary>
        /// Stores a table block write; false for a block that cannot be written.
        /// </summary>
        private bool WriteTable(int key, byte[] data)
        {
            switch (key)
            {
                case 0x0301:
                    DateTime time = new DateTime(2000 + data[5], data[3], data[4], data[0], data[1], 0);
                    m_clockOffset = time - DateTime.UtcNow;
                    return true;
                case 0x0509:
                    Array.Copy(data, m_comment, Math.Min(data.Length, m_comment.Length));
                    return true;
                case 0x0801: // calibration: 01 start, 03 mask select, 02 calibrate, 05 reset, 06 end
                    for (int i = 0; i < m_factors.Length; i++)
                    {
                        if ((m_selectedProbes & 4 << i) == 0)
                            continue;
                        if (data[0] == 2)
                            m_factors[i] = (float)Math.Round(-m_temperatures[i], 1);
                        else if (data[0] == 5)
                            m_factors[i] = 0;
                    }
                    if (data[0] == 3)
                        m_selectedProbes = data[1];
                    return true;
                case 0x0C01: // choose a day record: 00 M d yy 01 (first from that date) or 01 number 00 00
                    m_polls = 0;
                    if (data[0] == 0)
                    {
                        int day = (new DateTime(2000 + data[3], data[1], data[2]) - m_firstDay).Days;
                        m_dayRecord = day < DayCount ? Math.Max(day, 0) + 1 : -1;
                    }
                    else
                    {
                        int number = BitConverter.ToUInt16(data, 1);
                        m_dayRecord = number >= 1 && number <= DayCount ? number : -1;
                    }
                    return true;
                case 0x1208: // container ID, shown in table 5 block 1
                    m_id = Encoding.ASCII.GetString(data, 0, 11);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The table 13 blocks of a day record: 1 size, block count and date; 2 record number;
        /// 3 container ID and the data length; 4 set point; 5 probe count; then the hourly
        /// records (hour, supply, return and ambient air + 50 degC) in blocks of 32 bytes.
        /// </summary>
        private List<byte[]> DayRecord(int number)
        {
            DateTime day = m_firstDay.AddDays(number - 1);
            int hours = day == Now.Date ? Now.Hour : HoursPerDay;
            byte[] hourly = new byte[hours * BytesPerHour];
            for (int h = 0; h < hours; h++)
            {
                hourly[h * BytesPerHour] = (byte)h;
                hourly[h * BytesPerHour + 1] = (byte)(50 - 18 - h % 2);
                hourly[h * BytesPerHour + 2] = (byte)(50 - 17 + h % 3);
                hourly[h * BytesPerHour + 3] = (byte)(50 + 20 + h % 5);
            }
            List<byte[]> blocks = new List<byte[]> { new byte[6], new byte[4], new byte[15], BitConverter.GetBytes(-18.0f), new byte[] { 4 } };
            for (int i = 0; i < hourly.Length; i += BlockSize)
            {
                byte[] block = new byte[Math.Min(BlockSize, hourly.Length - i)];
                Array.Copy(hourly, i, block, 0, block.Length);
                blocks.Add(block);
            }
            int size = 0;
            blocks.ForEach(b => size += b.Length);
            BitConverter.GetBytes((ushort)size).CopyTo(blocks[0], 0);
            blocks[0][2] = (byte)blocks.Count;
            Date(day).CopyTo(blocks[0], 3);
            BitConverter.GetBytes((ushort)number).CopyTo(blocks[1], 2);
            Encoding.ASCII.GetBytes(m_id).CopyTo(blocks[2], 0);
            BitConverter.GetBytes((ushort)hourly.Length).CopyTo(blocks[2], 11);
            return blocks;
        }

        /// <summary>
        /// Month, day, year-2000.
        /// </summary>
        private static byte[] Date(DateTime date)
        {
            return new[] { (byte)date.Month, (byte)date.Day, (byte)(date.Year - 2000) };
        }

        /// <summary>
        /// A table of size bytes with the values as little-endian floats from offset on, step
        /// bytes apart.
        /// </summary>
        private static byte[] Floats(int size, int offset, int step, float[] values)
        {
            byte[] table = new byte[size];
            for (int i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(table, offset + i * step);
            return table;
        }

        private static void Reply(Line line, byte[] request, byte command, params byte[] data)
        {
            byte[] reply = new byte[8 + data.Length + 2];
            reply[0] = request[2];
            reply[1] = request[3];
            reply[2] = request[0];
            reply[3] = request[1];
            reply[4] = (byte)data.Length;
            reply[7] = command;
            data.CopyTo(reply, 8);
            ushort crc = Crc(reply, reply.Length - 2);
            reply[reply.Length - 2] = (byte)crc;
            reply[reply.Length - 1] = (byte)(crc >> 8);
            line.Write(reply);
        }

        /// <summary>
        /// CRC-16/ARC of the first count bytes.
        /// </summary>
        private static ushort Crc(byte[] data, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }
    }
}
