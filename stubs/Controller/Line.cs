// Part of the stand-in controller (a device stand-in, see Program.cs): the controller's end of the serial line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Controller
{
    /// <summary>
    /// The controller's end of the serial line. A thread reads it into a queue, so reads can wait
    /// with a timeout. (Separate read and write streams: a single read-write FileStream of Mono
    /// writes back what it has read.)
    /// </summary>
    internal sealed class Line : IDisposable
    {
        private readonly FileStream m_in, m_out;
        private readonly Queue<byte> m_received = new Queue<byte>();
        private readonly Thread m_reader;

        public Line(string path)
        {
            m_in = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            m_out = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            m_reader = new Thread(ReadLine) { IsBackground = true };
            m_reader.Start();
        }

        /// <summary>
        /// The next byte, or -1 if none came within timeoutMs.
        /// </summary>
        public int ReadByte(int timeoutMs)
        {
            lock (m_received)
            {
                if (m_received.Count == 0)
                    Monitor.Wait(m_received, timeoutMs);
                return m_received.Count > 0 ? m_received.Dequeue() : -1;
            }
        }

        /// <summary>
        /// The bytes that follow until the line has been quiet for gapMs (at most one
        /// telegram, as the program writes each one at once); empty if nothing came within
        /// timeoutMs.
        /// </summary>
        public byte[] ReadUntilQuiet(int timeoutMs, int gapMs)
        {
            List<byte> bytes = new List<byte>();
            int b = ReadByte(timeoutMs);
            while (b >= 0)
            {
                bytes.Add((byte)b);
                b = ReadByte(gapMs);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Drops what has been received and not read.
        /// </summary>
        public void Discard()
        {
            lock (m_received)
                m_received.Clear();
        }

        public void Write(params byte[] data)
        {
            m_out.Write(data, 0, data.Length);
            m_out.Flush();
        }

        public void Dispose()
        {
            m_out.Dispose();
        }

        private void ReadLine()
        {
            byte[] data = new byte[1024];
            int count;
            while ((count = m_in.Read(data, 0, data.Length)) > 0)
            {
                lock (m_received)
                {
                    for (int i = 0; i < count; i++)
                        m_received.Enqueue(data[i]);
                    Monitor.PulseAll(m_received);
                }
            }
        }
    }
}
