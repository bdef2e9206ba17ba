/*
 * Decodes the 128-byte block 0 of the device's data log: a header pointer at offset 0, a location
 * pointer at offset 2, a status byte at offset 4 and the log size at offset 5. It also keeps a
 * private copy of all 128 bytes.
 */
using System;
using CommCore;

namespace DDUPA
{
    internal sealed class UPADataLogBlock0
    {
        readonly ushort m_currentHeaderPointer;
        readonly ushort m_currentLocationPointer;
        readonly ushort m_status;
        readonly ushort m_logSize;
        readonly byte[] m_bytes;

        public UPADataLogBlock0(CommChannelBuffer buf)
        {
            // Any other length throws, so only a full block reply is accepted.
            if (buf.Count != 128)
                throw new ArgumentOutOfRangeException("buf.Count", "Must be 128, is " + buf.Count);

            m_currentHeaderPointer = buf.GetUShort(0);
            m_currentLocationPointer = buf.GetUShort(2);
            m_status = buf[4];
            m_logSize = buf.GetUShort(5);
            m_bytes = new byte[buf.Count];
            Array.Copy(buf.Bytes, 0, m_bytes, 0, m_bytes.Length);
        }

        public ushort CurrentHeaderPointer
        {
            get { return m_currentHeaderPointer; }
        }

        public ushort CurrentLocationPointer
        {
            get { return m_currentLocationPointer; }
        }

        public ushort LogSize
        {
            get { return m_logSize; }
        }

        public byte[] Bytes
        {
            get { return m_bytes; }
        }
    }
}
