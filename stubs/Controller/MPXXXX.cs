// Stand-in for the MP-XXXX reefer controller (family ddmpxxxx, driver 014_DDMPXXXX) on its
// DanBuss line: it answers the retriever telegrams and, in flash-load mode, the loader messages.
//
// Switches: --flashload  starts the controller in flash-load mode (as after power-up with 7+ESC
//                        held): only the loader messages are answered, until a load completes.
//           --other-eeprom  the controller reports an EEPROM compatibility code other than the
//                        one in the flash files the tests make (0x03), so the load asks whether
//                        to continue.
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// A retriever telegram is [L, command, data, checksum] with L the count before the checksum;
    /// its reply is [L, data, checksum] with L the whole count. The checksum makes the byte sum
    /// 0. A write is answered [4 'O' 'K' cs]; a command the controller does not know, or a
    /// telegram whose checksum is wrong, is refused on the bus (F0). The logs come as a first
    /// telegram and then one per "transmit next" (165).
    /// </summary>
    internal sealed class MPXXXX : DanBuss
    {
        private const byte FileEEPromCode = 0x03;

        private readonly byte[] m_eepromVersion = { 0x05, 0x11, 0x23, 0x02, 0x10, 0x00, 0x01 };
        private readonly byte[] m_corrections = { 5, 5, 5, 5 };
        /// <summary>Supply, return, evaporator and ambient as the sensors read them, in 0.1 °C.</summary>
        private readonly short[] m_raw = { 2, -1, 1, -2 };
        private readonly byte m_eepromCode;
        private readonly Queue<byte[]> m_next = new Queue<byte[]>();
        private TimeSpan m_clockOffset = TimeSpan.Zero;
        private DateTime m_tripStart;
        private string m_containerId = "MPXU1234567";
        private string m_text = "RTMSIN" + "REEFER 7".PadRight(11) + "".PadRight(57);
        private byte[] m_release = { 0x05, 0x11, 0x23, 0x01 };
        private bool m_flashLoad;
        private int m_nextBlock = -1;

        public MPXXXX(List<string> switches)
        {
            m_flashLoad = switches.Contains("--flashload");
            m_eepromCode = (byte)(switches.Contains("--other-eeprom") ? FileEEPromCode + 1 : FileEEPromCode);
            m_tripStart = Minute(Now.AddHours(-5));
        }

        private DateTime Now
        {
            get { return DateTime.UtcNow + m_clockOffset; }
        }

        protected override bool Answer(byte[] message, out byte[] reply)
        {
            reply = null;
            int sum = 0;
            foreach (byte b in message)
                sum += b;
            bool telegram = message.Length >= 3 && message[0] == message.Length - 1 && (sum & 0xFF) == 0;
            if (m_flashLoad)
                return !telegram && Loader(message, out reply);
            if (!telegram)
                return false;
            byte[] data = new byte[message.Length - 3];
            Array.Copy(message, 2, data, 0, data.Length);
            try
            {
                reply = Retriever(message[1], data);
            }
            catch (ArgumentException)
            {
                // A date the clock cannot hold.
            }
            return reply != null;
        }

        /// <summary>
        /// The reply to a retriever command, or null if the command is not known.
        /// </summary>
        private byte[] Retriever(byte command, byte[] data)
        {
            switch (command)
            {
                case 16:
                    return Reply(m_eepromVersion);
                case 8:
                    return Reply(Stamp(Now, Now.Second));
                case 1:
                    m_clockOffset = Date(data) - DateTime.UtcNow;
                    return Ok();
                case 13:
                    return Reply(Stamp(m_tripStart, 0));
                case 12:
                    m_tripStart = Date(data);
                    return Ok();
                case 11:
                    return Reply(Encoding.ASCII.GetBytes(m_containerId));
                case 10:
                    if (data.Length != 11)
                        return null;
                    m_containerId = Encoding.ASCII.GetString(data);
                    return Ok();
                case 5:
                    return Reply(Encoding.ASCII.GetBytes(m_text));
                case 4:
                    m_text = Encoding.ASCII.GetString(data);
                    return Ok();
                case 40:
                    // A fifth slot the driver does not read.
                    return Reply(m_corrections[0], m_corrections[1], m_corrections[2], m_corrections[3], 5);
                case 39:
                    Array.Copy(data, m_corrections, 4);
                    return Ok();
                case 41:
                    // The readings with the stored correction taken off; a fifth word unused.
                    List<byte> words = new List<byte>();
                    for (int i = 0; i < 5; i++)
                    {
                        int tenths = i < 4 ? m_raw[i] - (m_corrections[i] - 5) : 0;
                        words.Add((byte)(tenths >> 8));
                        words.Add((byte)tenths);
                    }
                    return Reply(words.ToArray());
                case 37:
                    byte[] info = new byte[106];
                    Encoding.ASCII.GetBytes("SER4400123").CopyTo(info, 0);
                    Encoding.ASCII.GetBytes("UNIT-0042-XA").CopyTo(info, 94);
                    return Reply(info);
                case 35:
                    return Start(TemperatureLog());
                case 33:
                    return Start(EventLog());
                case 26:
                    return Start(PTILog());
                case 165:
                    return m_next.Count > 0 ? m_next.Dequeue() : null;
            }
            return null;
        }

        /// <summary>
        /// The huge temperature log, newest record first: a header telegram (record count, time
        /// of the newest record), then blocks of seven 16-byte slots, each a 10-byte record of
        /// flags (bit 2: the first record of the trip, bits 4..3 = 0: half-hour interval) and
        /// supply, return and ambient air in 0.1 °C, then a block that marks the end (top bits
        /// 111).
        /// </summary>
        private List<byte[]> TemperatureLog()
        {
            const int records = 21;
            DateTime newest = Minute(Now).AddMinutes(-(Now.Minute % 30));
            List<byte[]> telegrams = new List<byte[]>();
            List<byte> header = new List<byte> { 0, 0, 0, records };
            header.AddRange(Stamp(newest, -1));
            telegrams.Add(Reply(header.ToArray()));
            int tripRecord = (int)((newest - m_tripStart).TotalMinutes / 30);
            for (int block = 0; block <= records / 7; block++)
            {
                byte[] data = new byte[116];
                data[0] = (byte)(block >> 8);
                data[1] = (byte)block;
                for (int slot = 0; slot < 7; slot++)
                {
                    int record = block * 7 + slot, at = 4 + slot * 16;
                    if (record >= records)
                    {
                        data[at] = 0xE0;
                        continue;
                    }
                    data[at] = (byte)(record == tripRecord ? 0x04 : 0x00);
                    short[] temperatures = { (short)(-180 + slot), (short)(-175 + slot), 250 };
                    for (int t = 0; t < 3; t++)
                    {
                        data[at + 1 + 2 * t] = (byte)(temperatures[t] >> 8);
                        data[at + 2 + 2 * t] = (byte)temperatures[t];
                    }
                }
                telegrams.Add(Reply(data));
            }
            return telegrams;
        }

        /// <summary>
        /// The event log: the event count, the index of the newest event, then 147 slots of one
        /// event each (time, code), unused ones FF: trip start (0x10) and power on (0x01).
        /// </summary>
        private List<byte[]> EventLog()
        {
            List<byte[]> telegrams = new List<byte[]> { Reply(0, 2), Reply(0, 0) };
            for (int slot = 0; slot < 147; slot++)
            {
                List<byte> data = new List<byte> { (byte)slot };
                if (slot == 0)
                    data.AddRange(Stamp(m_tripStart, -1));
                else if (slot == 1)
                    data.AddRange(Stamp(Minute(Now.AddHours(-6)), -1));
                else
                    data.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                data.Add((byte)(slot == 0 ? 0x10 : slot == 1 ? 0x01 : 0xFF));
                telegrams.Add(Reply(data.ToArray()));
            }
            return telegrams;
        }

        /// <summary>
        /// The PTI log: the step count, then each step (number, 'P' passed, time) of the last
        /// pre-trip inspection, run just before the trip started.
        /// </summary>
        private List<byte[]> PTILog()
        {
            List<byte[]> telegrams = new List<byte[]> { Reply(5) };
            for (int step = 1; step <= 5; step++)
            {
                List<byte> data = new List<byte> { (byte)step, (byte)'P' };
                data.AddRange(Stamp(m_tripStart.AddMinutes(step - 10), -1));
                telegrams.Add(Reply(data.ToArray()));
            }
            return telegrams;
        }

        private byte[] Start(List<byte[]> telegrams)
        {
            m_next.Clear();
            for (int i = 1; i < telegrams.Count; i++)
                m_next.Enqueue(telegrams[i]);
            return telegrams[0];
        }

        /// <summary>
        /// The flash loader: equipment ID [08 00 03]; start [A1 00 09 release mb pb]; block
        /// [A2 00 length number data], number low byte first, answered [A2 FF 05 number] (flag 00
        /// for a block out of order); stop [A3 00 0C release crcs 00], which gets only the bus
        /// acknowledgement, after which the controller runs the loaded software.
        /// </summary>
        private bool Loader(byte[] message, out byte[] reply)
        {
            reply = null;
            if (message.Length == 3 && message[0] == 0x08 && message[2] == 0x03)
            {
                List<byte> id = new List<byte> { 0x08, 0xFF, 17, 0x4A, 0x01, 0x02, 0x01, m_eepromCode, 0x01 };
                id.AddRange(m_release);
                id.AddRange(new byte[] { 0x01, 0x00, 0x00, 0x00 });
                reply = id.ToArray();
            }
            else if (message.Length == 9 && message[0] == 0xA1)
            {
                m_nextBlock = 0;
                reply = new byte[] { 0xA1, 0xFF, 0x03 };
            }
            else if (message.Length > 5 && message[0] == 0xA2 && m_nextBlock >= 0)
            {
                bool next = (message[3] | message[4] << 8) == m_nextBlock;
                if (next)
                    m_nextBlock++;
                reply = new byte[] { 0xA2, (byte)(next ? 0xFF : 0x00), 0x05, message[3], message[4] };
            }
            else if (message.Length == 12 && message[0] == 0xA3 && m_nextBlock > 0)
            {
                Array.Copy(message, 3, m_release, 0, 4);
                Console.WriteLine("flash load complete: {0} blocks", m_nextBlock);
                m_nextBlock = -1;
                m_flashLoad = false;
            }
            else
                return false;
            return true;
        }

        private static byte[] Reply(params byte[] data)
        {
            byte[] reply = new byte[data.Length + 2];
            reply[0] = (byte)reply.Length;
            data.CopyTo(reply, 1);
            int sum = 0;
            for (int i = 0; i < reply.Length - 1; i++)
                sum += reply[i];
            reply[reply.Length - 1] = (byte)-sum;
            return reply;
        }

        private static byte[] Ok()
        {
            return Reply((byte)'O', (byte)'K');
        }

        /// <summary>
        /// YY MM DD hh mm (year - 2000), and the seconds if not negative.
        /// </summary>
        private static byte[] Stamp(DateTime time, int seconds)
        {
            List<byte> stamp = new List<byte> { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute };
            if (seconds >= 0)
                stamp.Add((byte)seconds);
            return stamp.ToArray();
        }

        private static DateTime Date(byte[] stamp)
        {
            return new DateTime(2000 + stamp[0], stamp[1], stamp[2], stamp[3], stamp[4], 0);
        }

        private static DateTime Minute(DateTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
        }
    }
}
