// Part of the stand-in controller (a device stand-in, see Program.cs): stands in for the MP4000 controller (BELLETRO).
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// Stands in for a BELLETRO reefer controller (MP4000, hardware type 18) on the CP2P link:
    /// the reefer functionality (82 A7: container ID, trip start, probe temperatures and
    /// correction factors, unit serial and ID, calibration), the data logger (82 19: the
    /// all-in-one log, made up from its state, in chunks, classic 22 or with sequence numbers 26
    /// and resend 24) and the download format 01 (prolog 41, blocks 45 at the next address,
    /// epilog 42). Switches: --bootloader (runs its boot loader), --old-release (reports an
    /// application release older than the serial flash load, 10050100, instead of 10101801).
    /// </summary>
    internal sealed class MP4000 : CP2P
    {
        private string m_containerId = "MWCU1234565";
        private DateTime m_tripStart;
        /// <summary>
        /// Evaporator, supply, return and ambient probe: raw temperatures and correction factors
        /// in hundredths of a degree (the probes sit in iced water, so a calibration zeroes them).
        /// </summary>
        private readonly short[] m_raw = { 12, -5, 8, 20 };
        private readonly sbyte[] m_correction = { -10, 5, 0, 0 };
        private const sbyte MinCorrection = -100, MaxCorrection = 100;

        private byte[] m_log = new byte[0];
        private int m_logSent;
        private ushort m_sequence;
        private int m_chunk;
        private byte[] m_lastChunk;
        private uint m_flashAddress;
        private bool m_flashing;

        public MP4000(List<string> switches)
            : base(0x01)
        {
            new byte[] { 0x01, 0x05, 0x18, 0x01, 0x02, 0x03, 0x04, 0x05, 0x00, 0x12, 0x34, 0x56, 0xA5, 0x5A, 0x0F, 0xF0, 0x01 }.CopyTo(m_productInformation, 0);
            (switches.Contains("--old-release") ? new byte[] { 0x10, 0x05, 0x01, 0x00 } : new byte[] { 0x10, 0x10, 0x18, 0x01 }).CopyTo(m_productInformation, 17);
            BootLoader = switches.Contains("--bootloader");
            DateTime now = Clock;
            m_tripStart = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddDays(-3);
        }

        protected override byte[] Answer(byte[] request)
        {
            if (Is(request, 0x01))
                return Download(request);
            if (BootLoader)
                return null;
            if (Is(request, 0x82, 0xA7))
                return Reefer(request);
            if (Is(request, 0x82, 0x19))
                return DataLogger(request);
            return null;
        }

        private byte[] Reefer(byte[] request)
        {
            byte[] head = { 0x82, 0xA7, request.Length > 3 ? request[3] : (byte)0 };
            if (Is(request, 0x82, 0xA7, 0x10, 0x03))
                return Concat(head, Encoding.ASCII.GetBytes(m_containerId));
            if (Is(request, 0x82, 0xA7, 0x10, 0x04))
            {
                List<byte> info = new List<byte> { Bcd(m_tripStart.Year - 2000), Bcd(m_tripStart.Month), Bcd(m_tripStart.Day), Bcd(m_tripStart.Hour), Bcd(m_tripStart.Minute), 0 };
                for (int i = 0; i < 4; i++)
                    info.AddRange(LowFirst(m_raw[i] + m_correction[i], 2));
                info.Add(unchecked((byte)MinCorrection));
                info.Add((byte)MaxCorrection);
                foreach (sbyte factor in m_correction)
                    info.Add((byte)factor);
                return Concat(head, info.ToArray());
            }
            if (Is(request, 0x82, 0xA7, 0x10, 0x08))
                return Concat(head, new byte[12], Field("1234567890", 20), Field("UNIT-4711", 20));
            if (Is(request, 0x82, 0xA7, 0x80) && request.Length == 3 + 11)
            {
                m_containerId = Encoding.ASCII.GetString(request, 3, 11);
                return new byte[0];
            }
            if (Is(request, 0x82, 0xA7, 0x81))
            {
                DateTime now = Clock;
                m_tripStart = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                return new byte[0];
            }
            if (Is(request, 0x82, 0xA7, 0x82) || Is(request, 0x82, 0xA7, 0x83))
            {
                for (int i = 0; i < 4; i++)
                    m_correction[i] = request[2] == 0x82 ? (sbyte)0 : (sbyte)Math.Max(MinCorrection, Math.Min(MaxCorrection, -m_raw[i]));
                return new byte[0];
            }
            return null;
        }

        private byte[] DataLogger(byte[] request)
        {
            if (Is(request, 0x82, 0x19, 0x20, 0x00) && request.Length >= 6)
            {
                m_log = MakeLog();
                m_logSent = 0;
                m_sequence = 0;
                m_chunk = request[4] | request[5] << 8;
                return Concat(new byte[] { 0x82, 0x19, 0x21 }, LowFirst(m_log.Length, 4), Encoding.ASCII.GetBytes(m_containerId + ".AIO"), new byte[1]);
            }
            if (Is(request, 0x82, 0x19, 0x22) || Is(request, 0x82, 0x19, 0x26))
            {
                bool sequenced = request[2] == 0x26;
                int count = Math.Min(m_log.Length - m_logSent, sequenced ? m_chunk - 2 : m_chunk);
                byte[] data = new byte[count];
                Array.Copy(m_log, m_logSent, data, 0, count);
                m_logSent += count;
                byte[] sequence = count > 0 && sequenced ? LowFirst(m_sequence++, 2) : new byte[0];
                m_lastChunk = Concat(new byte[] { 0x82, 0x19, (byte)(request[2] + 1) }, LowFirst(m_logSent, 4), sequence, data);
                return m_lastChunk;
            }
            if (Is(request, 0x82, 0x19, 0x24) && m_lastChunk != null)
                return m_lastChunk;
            return null;
        }

        private byte[] Download(byte[] request)
        {
            byte[] ack = { 0x01, 0x06 };
            if (Is(request, 0x01, 0x41))
            {
                m_flashing = true;
                m_flashAddress = 0;
                return ack;
            }
            if (m_flashing && Is(request, 0x01, 0x45) && request.Length > 6 && (uint)(request[2] << 24 | request[3] << 16 | request[4] << 8 | request[5]) == m_flashAddress)
            {
                m_flashAddress += (uint)(request.Length - 6);
                return ack;
            }
            if (m_flashing && Is(request, 0x01, 0x42))
            {
                m_flashing = false;
                return ack;
            }
            return null;
        }

        /// <summary>
        /// The all-in-one log: the container's data, then a record per half hour since trip start
        /// with the supply and return temperature, and the trailing 0 the size counts.
        /// </summary>
        private byte[] MakeLog()
        {
            StringBuilder log = new StringBuilder();
            log.AppendFormat("All-in-one log\r\nContainer ID;{0}\r\nTrip start;{1:yyyy-MM-dd HH:mm}\r\n", m_containerId, m_tripStart);
            for (DateTime t = m_tripStart; t <= Clock; t = t.AddMinutes(30))
                log.AppendFormat("{0:yyyy-MM-dd HH:mm};{1:0.00};{2:0.00}\r\n", t, (m_raw[1] + m_correction[1]) / 100.0, (m_raw[2] + m_correction[2]) / 100.0);
            return Concat(Encoding.ASCII.GetBytes(log.ToString()), new byte[1]);
        }

        private static byte[] Field(string text, int length)
        {
            byte[] field = new byte[length];
            Encoding.ASCII.GetBytes(text).CopyTo(field, 0);
            return field;
        }
    }
}
