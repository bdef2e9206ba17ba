// Part of the stand-in controller (a device stand-in, see Program.cs): the SYNC telegram core of the DDSelveZa, DDDorritor, DDUPA and TORROMEX stand-ins.
using System;
using System.Collections.Generic;

namespace Controller
{
    /// <summary>
    /// The SYNC telegram core of DDSelveZa, DDDorritor, DDUPA and TORROMEX: a request is
    /// 16 16 type [bytes] CRC, a reply 16 16 (type | 0x80) [bytes] CRC, the CRC being CRC-16/ARC
    /// over everything after the SYNC bytes, low byte first. A request ends where the line goes
    /// quiet; one with a bad CRC gets no reply, as on a real line.
    /// </summary>
    internal abstract class SyncTelegrams : Family
    {
        protected const byte Sync = 0x16;

        /// <summary>
        /// The reply bytes after the reply type for a request (type and the bytes after it,
        /// without the CRC), or null for no reply.
        /// </summary>
        protected abstract byte[] Answer(byte type, byte[] request);

        public override void Run(Line line)
        {
            while (true)
            {
                byte[] telegram = line.ReadUntilQuiet(Timeout, 30);
                if (telegram.Length == 0)
                {
                    Idle(line);
                    continue;
                }
                if (telegram.Length < 5 || telegram[0] != Sync || telegram[1] != Sync || Crc(telegram, 2, telegram.Length - 2) != 0)
                {
                    Unframed(line, telegram);
                    continue;
                }
                byte[] request = new byte[telegram.Length - 5];
                Array.Copy(telegram, 3, request, 0, request.Length);
                byte[] reply = Answer(telegram[2], request);
                if (reply != null)
                    Send(line, (byte)(telegram[2] | 0x80), reply);
            }
        }

        /// <summary>
        /// How long Run waits for a request before it calls Idle.
        /// </summary>
        protected virtual int Timeout
        {
            get { return 1000; }
        }

        /// <summary>
        /// Called when no request came for Timeout.
        /// </summary>
        protected virtual void Idle(Line line)
        {
        }

        /// <summary>
        /// Called with bytes that are no SYNC telegram (e.g. a flash-load transfer).
        /// </summary>
        protected virtual void Unframed(Line line, byte[] bytes)
        {
        }

        protected static void Send(Line line, byte type, byte[] data)
        {
            List<byte> telegram = new List<byte> { Sync, Sync, type };
            telegram.AddRange(data);
            ushort crc = Crc(telegram.ToArray(), 2, telegram.Count - 2);
            telegram.Add((byte)crc);
            telegram.Add((byte)(crc >> 8));
            line.Write(telegram.ToArray());
        }

        /// <summary>
        /// CRC-16/ARC: polynomial 0xA001 (reflected 0x8005), start 0.
        /// </summary>
        protected static ushort Crc(byte[] data, int offset, int count)
        {
            int crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }
    }
}
