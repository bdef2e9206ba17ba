// Part of the stand-in controller (a device stand-in, see Program.cs): stands in for the SG+ genset controller (SolvaBex).
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// Stands in for a SolvaBex genset controller (SG+, hardware type 84, address 01) on the CP2P
    /// link: the SG functionality (82 A6: the settings record E1/E0 with genset ID and unit
    /// serial, the settings and current fuel level of F0, timers 01 and their reset 03), the event
    /// log (82 19, 16 sequenced chunks made up from its state) and the boot loader's download
    /// format 01 (46 start boot loader, prolog 41, blocks 45, epilog 42 with the checksum of the
    /// image checked, 47 start application; the loaded release is then reported). Switch:
    /// --bootloader (runs its boot loader).
    /// </summary>
    internal sealed class SGPlus : CP2P
    {
        private string m_gensetId = "GEN00012345";
        private string m_unitSerial = "UNIT000042";
        /// <summary>
        /// Settings by number: 0C fuel tank size, 08 fuel level sensor present, 09 low fuel
        /// warning level, 18 options #3 (throttle solenoid present).
        /// </summary>
        private readonly Dictionary<byte, int> m_settings = new Dictionary<byte, int> { { 0x0C, 125 }, { 0x08, 1 }, { 0x09, 20 }, { 0x18, 0 } };
        /// <summary>
        /// Timers by number: 0 run hours, 1 and 2 hour meters, 3 engine off, 6 and 7 run hours at
        /// 50 and 60 Hz.
        /// </summary>
        private readonly Dictionary<byte, uint> m_timers = new Dictionary<byte, uint> { { 0, 1234 }, { 1, 321 }, { 2, 87 }, { 3, 45 }, { 6, 600 }, { 7, 634 } };
        private int m_eventChunk = 16;
        private byte[] m_prolog;
        private uint m_imageSum;
        private int m_imageCount;

        public SGPlus(List<string> switches)
            : base(0x01)
        {
            new byte[] { 0x01, 0x03, 0x84, 0x01, 0x04, 0x02, 0x01, 0x00, 0x00, 0x65, 0x43, 0x21, 0x12, 0x34, 0x56, 0x78, 0x02, 0x15, 0x06, 0x10, 0x01 }.CopyTo(m_productInformation, 0);
            BootLoader = switches.Contains("--bootloader");
        }

        protected override byte[] Answer(byte[] request)
        {
            if (Is(request, 0x01))
                return Download(request);
            if (BootLoader)
                return null;
            if (Is(request, 0x82, 0xA6, 0xE1))
            {
                byte[] record = new byte[43];
                Encoding.ASCII.GetBytes(m_gensetId).CopyTo(record, 1);
                Encoding.ASCII.GetBytes(m_unitSerial).CopyTo(record, 12);
                record[22] = 0x02;
                record[23] = 0x01;
                record[42] = 0x05;
                return Concat(new byte[] { 0x82, 0xA6, 0xE0 }, record);
            }
            if (Is(request, 0x82, 0xA6, 0xF0) && request.Length > 3)
                return Settings(request);
            if (Is(request, 0x82, 0xA6, 0x01) && request.Length == 4 && m_timers.ContainsKey(request[3]))
                return Concat(new byte[] { 0x82, 0xA6, 0x00, 0x00, request[3] }, LowFirst(m_timers[request[3]], 4));
            if (Is(request, 0x82, 0xA6, 0x03) && request.Length == 4 && m_timers.ContainsKey(request[3]))
            {
                m_timers[request[3]] = 0;
                return new byte[0];
            }
            if (Is(request, 0x82, 0x19, 0x02, 0x09))
            {
                m_eventChunk = 0;
                return new byte[] { 0x82, 0x19, 0x03, 16 };
            }
            if (Is(request, 0x82, 0x19, 0x02, 0xA5) && m_eventChunk < 16)
                return Concat(new byte[] { 0x82, 0x19, 0x03 }, EventChunk(m_eventChunk++));
            return null;
        }

        private byte[] Settings(byte[] request)
        {
            byte[] head = { 0x82, 0xA6, 0xF0 };
            byte sub = request[3];
            if (sub == 0x00 && request.Length == 4 + 11)
            {
                m_gensetId = Encoding.ASCII.GetString(request, 4, 11);
                return Concat(head, new byte[] { 0x01 });
            }
            if (sub == 0x04 && request.Length == 4 + 10)
            {
                m_unitSerial = Encoding.ASCII.GetString(request, 4, 10);
                return Concat(head, new byte[] { 0x05 });
            }
            if (sub == 0x0C && Is(request, 0x82, 0xA6, 0xF0, 0x0C, 0x00, 0x04))
            {
                // The current fuel level in 0.1 l (unit 1): 60 % of the tank, or "not applied"
                // (7FFE) without a sensor.
                int level = m_settings[0x08] != 0 ? m_settings[0x0C] * 6 : 0x7FFE;
                return Concat(head, new byte[] { 0x0D, 0x00, 0x04 }, LowFirst(level, 2), new byte[] { 0x00, 0x01 });
            }
            if (request.Length < 6 || !m_settings.ContainsKey(request[5]))
                return null;
            byte number = request[5];
            if (sub == 0x0A)
                return Concat(head, new byte[] { 0x0B, 0x00, number, request.Length > 6 ? request[6] : (byte)0 }, LowFirst(m_settings[number], 2));
            if (sub == 0x08 && request.Length > 7)
            {
                m_settings[number] = request[7] | (request.Length > 8 ? request[8] << 8 : 0);
                return Concat(head, new byte[] { 0x09 });
            }
            return null;
        }

        /// <summary>
        /// One of the 16 event log chunks: its length, 0, its number, then six events of 8 bytes
        /// (seconds since 2000 of the hours before now, event code, 0, run hours), low byte first.
        /// </summary>
        private byte[] EventChunk(int number)
        {
            List<byte> chunk = new List<byte> { 0, 0, (byte)number };
            for (int i = 0; i < 6; i++)
            {
                int hoursBack = 96 - (number * 6 + i);
                DateTime time = Clock.AddHours(-hoursBack);
                chunk.AddRange(LowFirst((long)(time - new DateTime(2000, 1, 1)).TotalSeconds, 4));
                chunk.Add((byte)(1 + (number * 6 + i) % 5));
                chunk.Add(0);
                chunk.AddRange(LowFirst(m_timers[0] - hoursBack, 2));
            }
            chunk[0] = (byte)chunk.Count;
            return chunk.ToArray();
        }

        private byte[] Download(byte[] request)
        {
            byte[] ack = { 0x01, 0x06 };
            if (Is(request, 0x01, 0x46) || Is(request, 0x01, 0x47))
            {
                BootLoader = request[1] == 0x46;
                return ack;
            }
            if (!BootLoader || request.Length < 2)
                return null;
            if (request[1] == 0x41 && request.Length == 13 && request[2] == m_productInformation[1] && request[3] == m_productInformation[2])
            {
                m_prolog = request;
                m_imageSum = 0;
                m_imageCount = 0;
                return ack;
            }
            if (request[1] == 0x45 && m_prolog != null && request.Length > 6)
            {
                for (int i = 6; i < request.Length; i++)
                    m_imageSum += request[i];
                m_imageCount += request.Length - 6;
                return ack;
            }
            if (request[1] == 0x42 && m_prolog != null && SameAfterCommand(request, m_prolog))
            {
                // The image checksum is the byte sum of whole 64 KiB banks, the bytes not sent
                // counting as FF.
                uint checksum = (uint)(request[4] << 24 | request[5] << 16 | request[6] << 8 | request[7]);
                for (int banks = 1; banks <= 16; banks++)
                {
                    if (checksum - m_imageSum == (uint)(banks * 65536 - m_imageCount) * 0xFF)
                    {
                        Array.Copy(request, 9, m_productInformation, 17, 4);
                        m_prolog = null;
                        return ack;
                    }
                }
            }
            return null;
        }

        private static bool SameAfterCommand(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 2; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }
    }
}
