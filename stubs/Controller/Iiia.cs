// Part of the stand-in controller (a device stand-in, see Program.cs): stands in for the MMCC IIIA controller (DDMMCCIIIA).
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// Stands in for an MMCC IIIA controller (family ddmmcciiia). A request is a fixed 177-byte
    /// frame: STX, function, data padded with FF to byte 175, the byte sum of bytes 2..174, ETX.
    /// The controller answers ACK (06) or NACK (0F, also for an unknown function); a read function
    /// then gets 260-byte frames: STX, function, 256 data bytes, their byte sum, ETB (more follow)
    /// or ETX (last). The program ACKs each frame before the next is sent. The program's baud
    /// switch (19200, 4800) changes nothing on a pseudo-terminal.
    /// </summary>
    internal sealed class Iiia : Family
    {
        private const byte Stx = 0x02, Etx = 0x03, Etb = 0x17, Ack = 0x06, Nack = 0x0F;

        /// <summary>
        /// The container ID (function FB writes it, F1 reads it).
        /// </summary>
        private string m_id = "MMCU7654321";

        /// <summary>
        /// Hours of temperature records the controller has logged.
        /// </summary>
        private const int LoggedHours = 48;

        /// <summary>
        /// The controller's clock runs in UTC.
        /// </summary>
        private static DateTime Now
        {
            get { return DateTime.UtcNow; }
        }

        public override void Run(Line line)
        {
            while (true)
            {
                byte[] request = ReadRequest(line);
                if (request == null)
                    continue;
                byte sum = 0;
                for (int i = 2; i < 175; i++)
                    sum += request[i];
                List<byte[]> reply = sum == request[175] && request[176] == Etx ? Answer(request[1], request) : null;
                if (reply == null)
                {
                    line.Write(Nack);
                    continue;
                }
                line.Write(Ack);
                for (int i = 0; i < reply.Count; i++)
                {
                    SendFrame(line, request[1], reply[i], i == reply.Count - 1);
                    if (line.ReadByte(2000) != Ack)
                        break;
                }
            }
        }

        /// <summary>
        /// The 177 bytes of the next request, or null if it was cut short.
        /// </summary>
        private static byte[] ReadRequest(Line line)
        {
            int b;
            while ((b = line.ReadByte(1000)) != Stx)
            {
            }
            byte[] request = new byte[177];
            request[0] = Stx;
            for (int i = 1; i < request.Length; i++)
            {
                if ((b = line.ReadByte(500)) < 0)
                    return null;
                request[i] = (byte)b;
            }
            return request;
        }

        /// <summary>
        /// The data of the frames that answer a function (none for a write), or null for a
        /// function this controller does not know.
        /// </summary>
        private List<byte[]> Answer(byte function, byte[] request)
        {
            List<byte[]> frames = new List<byte[]>();
            switch (function)
            {
                case 0xF1: // identification
                    frames.Add(Data(Encoding.ASCII.GetBytes(m_id)));
                    break;
                case 0xFB: // write the container ID
                    m_id = Encoding.ASCII.GetString(request, 2, 11);
                    break;
                case 0xF6: // recorder data: ID, clock, logged hours
                    frames.Add(Data(Encoding.ASCII.GetBytes(m_id), Clock(Now), new[] { (byte)LoggedHours }));
                    break;
                case 0xF9: // temperature log: one record per hour, 32 per frame
                    List<byte> records = new List<byte>();
                    for (int h = LoggedHours; h > 0; h--)
                    {
                        DateTime at = Now.AddHours(-h);
                        records.AddRange(Clock(at));
                        records.Add((byte)(sbyte)(-180 + at.Hour % 4)); // supply air, 0.1 degC
                        records.Add((byte)(sbyte)(-175 + at.Hour % 3)); // return air, 0.1 degC
                        records.Add(0); records.Add(0);
                    }
                    for (int i = 0; i < records.Count; i += 256)
                        frames.Add(Data(records.GetRange(i, Math.Min(256, records.Count - i)).ToArray()));
                    break;
                case 0xF7: // PTI log: the last pre-trip inspection, passed
                    frames.Add(Data(Clock(Now.Date.AddDays(-3).AddHours(9)), new byte[] { 1, 0 }));
                    break;
                case 0xF4: // event log pointers: event count
                    frames.Add(Data(new byte[] { 3 }));
                    break;
                case 0xF0: // event log settings: set point -18.0 degC
                    frames.Add(Data(new byte[] { 0xFF, 0x4C }));
                    break;
                case 0xF2: // event log: power on, defrost, power off
                    frames.Add(Data(Clock(Now.AddHours(-30)), new byte[] { 1 }, Clock(Now.AddHours(-20)), new byte[] { 2 }));
                    frames.Add(Data(Clock(Now.AddHours(-2)), new byte[] { 3 }));
                    break;
                default:
                    return null;
            }
            return frames;
        }

        /// <summary>
        /// 256 data bytes: the parts, then FF.
        /// </summary>
        private static byte[] Data(params byte[][] parts)
        {
            List<byte> data = new List<byte>();
            foreach (byte[] part in parts)
                data.AddRange(part);
            while (data.Count < 256)
                data.Add(0xFF);
            return data.ToArray();
        }

        /// <summary>
        /// A time as year-2000, month, day, hour, minute.
        /// </summary>
        private static byte[] Clock(DateTime time)
        {
            return new[] { (byte)(time.Year - 2000), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute };
        }

        private static void SendFrame(Line line, byte function, byte[] data, bool last)
        {
            byte[] frame = new byte[260];
            frame[0] = Stx;
            frame[1] = function;
            Array.Copy(data, 0, frame, 2, 256);
            foreach (byte b in data)
                frame[258] += b;
            frame[259] = last ? Etx : Etb;
            line.Write(frame);
        }
    }
}
