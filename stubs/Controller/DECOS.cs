// Stands in for a DECOS IIIb controller of family DDDorritor on the SYNC telegrams: the software
// (type and temperatures) read, the header and ID read, the change set, the clock, the correction
// factors and the log pages of variant IIIb (trip starts, events, PTI, USDA, alarms, trips), whose
// entries it makes up from its clock and trip start. Its boot loader takes the flash-load mode
// change and block commands; --flashload starts it in the boot loader, where it answers only those.
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    internal sealed class DECOS : SyncTelegrams
    {
        /// <summary>
        /// Byte 62 of the software read: 02 is DECOS IIIb.
        /// </summary>
        private const byte Variant = 0x02;

        private string m_containerId = "DECU7654321";
        private TimeSpan m_clockOffset = TimeSpan.Zero;
        private readonly DateTime m_tripStart;
        /// <summary>
        /// One log entry a day from here on.
        /// </summary>
        private readonly DateTime m_logStart;
        /// <summary>
        /// PPS, PO and ECT probe temperatures, as (t + 5.0) * 10.
        /// </summary>
        private readonly byte[] m_temperatures = { 53, 47, 50 };
        /// <summary>
        /// PPS, PO, ECT and ambient correction factors, as (f + 1.0) * 10.
        /// </summary>
        private readonly int[] m_correctionFactors = { 11, 9, 10, 12 };
        private bool m_bootLoader;

        public DECOS(List<string> switches)
        {
            m_bootLoader = switches.Contains("--flashload");
            DateTime now = DateTime.UtcNow;
            m_logStart = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0).AddDays(-12);
            m_tripStart = m_logStart.AddDays(7).AddHours(2);
        }

        private DateTime Now
        {
            get { return DateTime.UtcNow + m_clockOffset; }
        }

        protected override byte[] Answer(byte type, byte[] request)
        {
            if (type == 0x37)
                return AnswerBootLoader(request);
            if (m_bootLoader)
                return null;
            byte[] reply;
            switch (type)
            {
                case 0x11:
                    reply = new byte[64];
                    reply[0] = 0x04;
                    Array.Copy(m_temperatures, 0, reply, 53, 3);
                    reply[62] = Variant;
                    return reply;
                case 0x05:
                    if (request.Length != 21)
                        return null;
                    if (request[20] == 0x01)
                        m_containerId = Encoding.ASCII.GetString(request, 0, 11);
                    return request;
                case 0x77:
                    return AnswerW(request);
                case 0x76:
                    return request.Length == 4 ? AnswerLog(request) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The clock (22 read, 21 write) and the correction factors (4F: FE read, FF FF reset,
        /// FF 05 write PPS, PO and ECT), packed as four 6-bit fields in reply bytes 1 to 3.
        /// </summary>
        private byte[] AnswerW(byte[] request)
        {
            byte[] reply = new byte[request[0] == 0x22 ? 10 : 4];
            reply[0] = request[0];
            if (request[0] == 0x22 && request.Length == 4)
            {
                DateTime now = Now;
                reply[4] = (byte)(now.Year - 2000);
                reply[5] = (byte)now.Month;
                reply[6] = (byte)now.Day;
                reply[7] = (byte)now.Hour;
                reply[8] = (byte)now.Minute;
                return reply;
            }
            if (request[0] == 0x21 && request.Length == 9)
            {
                m_clockOffset = new DateTime(2000 + request[4], request[5], request[6], request[7], request[8], 0) - DateTime.UtcNow;
                return reply;
            }
            if (request[0] != 0x4F || request.Length != 7)
                return null;
            if (request[2] == 0xFF && request[3] == 0xFF)
                for (int i = 0; i < 4; i++)
                    m_correctionFactors[i] = 10;
            else if (request[2] == 0xFF && request[3] == 0x05)
                for (int i = 0; i < 3; i++)
                    m_correctionFactors[i] = request[4 + i];
            else if (request[2] != 0xFE)
                return null;
            int[] f = m_correctionFactors;
            reply[1] = (byte)((f[0] << 2) | (f[1] >> 4));
            reply[2] = (byte)(((f[1] & 0x0F) << 4) | (f[2] >> 2));
            reply[3] = (byte)(((f[2] & 0x03) << 6) | f[3]);
            return reply;
        }

        /// <summary>
        /// The 'v' pages of a IIIb. The odd command of each pair asks for the data since the trip
        /// start; pointers (2 bytes, low first) and block numbers come back unchanged on the last
        /// page.
        /// </summary>
        private byte[] AnswerLog(byte[] request)
        {
            List<DateTime> days = new List<DateTime>();
            for (DateTime day = m_logStart; day <= Now; day = day.AddDays(1))
                days.Add(day);
            int sinceTrip = days.FindIndex(d => d >= m_tripStart);
            int first = (request[0] & 1) != 0 ? sinceTrip : 0;
            int pointer = request[1] | (request[2] << 8);
            byte[] reply;
            switch (request[0])
            {
                case 0x60:
                    reply = new byte[84];
                    Encoding.ASCII.GetBytes(m_containerId, 0, 11, reply, 4);
                    Encoding.ASCII.GetBytes("DECOS IIIb", 0, 10, reply, 15);
                    return reply;
                case 0x82:
                    // The previous trip began with the log, the current one at the trip start.
                    reply = Filled(127, 0x00);
                    PutPointer(reply, pointer);
                    PutDate(reply, 6, m_logStart, false);
                    PutDate(reply, 17, m_tripStart, false);
                    reply[21] = reply[24] = (byte)(sinceTrip >> 8);
                    reply[22] = reply[25] = (byte)sinceTrip;
                    return reply;
                case 0x70:
                case 0x71:
                    return Page(125, days, first, pointer, 17, 7, false);
                case 0x20:
                case 0x21:
                    return Page(123, days, first, pointer, 9, 13, true);
                case 0x50:
                    reply = Filled(111, 0xFF);
                    PutDate(reply, 4, m_tripStart.AddHours(-3), false);
                    reply[8] = 0x00;
                    return reply;
                case 0x12:
                case 0x13:
                    reply = Filled(125, 0xFF);
                    reply[4] = request[1];
                    for (int i = first; i < days.Count && i < 15; i++)
                        PutEntry(reply, 5 + 8 * (i - first), days[i], 8, true);
                    return reply;
                case 0x30:
                case 0x31:
                    // A high-temperature alarm on the previous trip and a probe alarm on this one.
                    reply = Filled(126, 0xFF);
                    reply[4] = request[1];
                    DateTime[] alarms = { m_logStart.AddDays(2), m_tripStart.AddDays(1) };
                    int skip = first == 0 ? 0 : 1;
                    for (int i = skip; i < alarms.Length; i++)
                        PutEntry(reply, 5 + 11 * (i - skip), alarms[i], 11, true);
                    return reply;
                default:
                    return null;
            }
        }

        /// <summary>
        /// One page of perPage entries of the given size from offset 6, one a day from
        /// days[first + pointer]; the next pointer follows while more are left.
        /// </summary>
        private byte[] Page(int length, List<DateTime> days, int first, int pointer, int perPage, int size, bool compact)
        {
            byte[] reply = Filled(length, 0xFF);
            int start = first + pointer;
            int count = Math.Max(0, Math.Min(perPage, days.Count - start));
            for (int i = 0; i < count; i++)
                PutEntry(reply, 6 + size * i, days[start + i], size, compact);
            PutPointer(reply, start + perPage < days.Count ? pointer + perPage : pointer);
            return reply;
        }

        /// <summary>
        /// An entry: its time, then the probe temperatures and zeros.
        /// </summary>
        private void PutEntry(byte[] reply, int offset, DateTime t, int size, bool compact)
        {
            int dateSize = PutDate(reply, offset, t, compact);
            for (int i = dateSize; i < size; i++)
                reply[offset + i] = i - dateSize < 3 ? m_temperatures[i - dateSize] : (byte)0;
        }

        /// <summary>
        /// The boot loader: mode 1 starts it, 2 asks whether it runs, 3 starts the application;
        /// 10 writes a block (address, length, 120 bytes).
        /// </summary>
        private byte[] AnswerBootLoader(byte[] request)
        {
            if (request.Length == 21 && request[0] == 0x20)
            {
                if (request[5] == 0x02)
                    return m_bootLoader ? new byte[69] : null;
                if (request[5] == 0x01)
                    m_bootLoader = true;
                else if (request[5] == 0x03)
                    m_bootLoader = false;
                return null;
            }
            if (m_bootLoader && request.Length == 125 && request[0] == 0x10 && request[4] <= 120)
                return new[] { request[1], request[2], request[3], request[4] };
            return null;
        }

        /// <summary>
        /// The 4-byte time (year, month - 1, then day - 1, hour and minute in 5, 5 and 6 bits) or
        /// the 3-byte compact one (year and month - 1 in one byte); returns its size.
        /// </summary>
        private static int PutDate(byte[] data, int offset, DateTime t, bool compact)
        {
            if (compact)
                data[offset++] = (byte)((((t.Year - 2000) & 0x0F) << 4) | (t.Month - 1));
            else
            {
                data[offset++] = (byte)(t.Year - 2000);
                data[offset++] = (byte)(t.Month - 1);
            }
            data[offset] = (byte)(((t.Day - 1) << 3) | (t.Hour >> 2));
            data[offset + 1] = (byte)(((t.Hour & 0x03) << 6) | t.Minute);
            return compact ? 3 : 4;
        }

        private static void PutPointer(byte[] reply, int pointer)
        {
            reply[4] = (byte)pointer;
            reply[5] = (byte)(pointer >> 8);
        }

        private static byte[] Filled(int length, byte value)
        {
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
                data[i] = value;
            return data;
        }
    }
}
