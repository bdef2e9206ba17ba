// Part of the stand-in controller (a device stand-in, see Program.cs): the DanBuss bus core of the DDMPXXXX stand-in.
using System;
using System.Collections.Generic;

namespace Controller
{
    /// <summary>
    /// The DanBuss token bus as the slave sees it, the link that DDMPXXXX's DanBuss class masters.
    /// Every call from the PC starts with the sync bytes 00 00 (sent with space parity: on a
    /// pseudo-terminal the parity switch changes nothing, so they are plain bytes here) and a call
    /// block [address, 2 * length, CRC8]. A dial (address 01) is answered [01 CRC8], then the
    /// message and its CRC16 come and get 0F (taken) or F0 (refused). A token call (address 00)
    /// is answered [00 CRC8] while there is nothing to send, else [2 * length CRC8]; after the
    /// PC's 0F the reply and its CRC16 go out, the PC acknowledges, and 00 frees the bus.
    /// CRC8 is the high byte of a CRC-16 with polynomial 0xD980, start 0; CRC16 is
    /// CRC-16/XMODEM, high byte first.
    /// </summary>
    internal abstract class DanBuss : Family
    {
        private const byte Ack = 0x0F, Nak = 0xF0;
        /// <summary>How long the bytes the PC owes within an exchange may take (its own waits are 2.5 s).</summary>
        private const int Wait = 2500;

        /// <summary>
        /// Handles one message. False refuses it (F0); true takes it (0F), with the reply to
        /// send at the next token call, or null when the message wants only the 0F.
        /// </summary>
        protected abstract bool Answer(byte[] message, out byte[] reply);

        public override void Run(Line line)
        {
            List<byte> call = new List<byte>();
            byte[] pending = null;
            while (true)
            {
                int b = line.ReadByte(1000);
                if (b < 0)
                    continue;
                call.Add((byte)b);
                if (call.Count > 5)
                    call.RemoveAt(0);
                if (call.Count < 5 || call[0] != 0 || call[1] != 0 || call[2] > 1 || Crc8(call.GetRange(2, 2).ToArray()) != call[4])
                    continue;
                int length = call[3] >> 1;
                bool dial = call[2] == 1;
                call.Clear();
                if (dial)
                {
                    Send8(line, 0x01);
                    byte[] message = Read(line, length + 2);
                    if (message == null)
                        continue;
                    byte[] reply = null;
                    bool taken = Crc16(message, length) == (message[length] << 8 | message[length + 1]) && Answer(Take(message, length), out reply);
                    line.Write(taken ? Ack : Nak);
                    pending = taken ? reply : null;
                }
                else if (pending == null)
                    Send8(line, 0x00);
                else
                {
                    Send8(line, (byte)(2 * pending.Length));
                    if (line.ReadByte(Wait) != Ack)
                        continue;
                    ushort crc = Crc16(pending, pending.Length);
                    List<byte> reply = new List<byte>(pending) { (byte)(crc >> 8), (byte)crc };
                    pending = null;
                    line.Write(reply.ToArray());
                    line.ReadByte(Wait);
                    line.Write(0x00);
                }
            }
        }

        private static void Send8(Line line, byte b)
        {
            line.Write(b, Crc8(new byte[] { b }));
        }

        private static byte[] Read(Line line, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = line.ReadByte(Wait);
                if (b < 0)
                    return null;
                bytes[i] = (byte)b;
            }
            return bytes;
        }

        /// <summary>
        /// The first count bytes of data.
        /// </summary>
        protected static byte[] Take(byte[] data, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, part, count);
            return part;
        }

        private static byte Crc8(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0xD980) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return (byte)(crc >> 8);
        }

        private static ushort Crc16(byte[] data, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return (ushort)crc;
        }
    }
}
