/*
 * Wraps a CP2P link so that each outgoing message is framed as one data-format byte, one command
 * byte and an optional payload. A reply is accepted only when its first two bytes repeat the data
 * format and the expected reply command. All send methods rebuild the same per-instance transmit
 * buffer, and replies arrive in one per-instance receive buffer. Each call therefore overwrites
 * the previous frame, and the caller's rxData holds the only copy of a reply's payload.
 */
using CommCore;

namespace CPComm
{
    public class CPDataFormatCmdProtocol
    {
        readonly CP2P m_cp2p;
        readonly byte m_dataFormat;
        readonly CommChannelBuffer m_txBuf;
        readonly CommChannelBuffer m_rxBuf;

        public CPDataFormatCmdProtocol(CP2P cp2p, byte dataFormat)
        {
            m_cp2p = cp2p;
            m_dataFormat = dataFormat;
            // Both buffers are sized to the link's MaxDataLength, so a payload plus the two header
            // bytes must fit within that length.
            m_txBuf = new CommChannelBuffer(m_cp2p.MaxDataLength, false);
            m_rxBuf = new CommChannelBuffer(m_cp2p.MaxDataLength, false);
        }

        public int MaxDataLength
        {
            get
            {
                return m_rxBuf.MaxLength - 2; // deduct data format and request code
            }
        }

        public bool SendAck(byte txCmd, CommChannelBuffer txData, int timeOutMs)
        {
            // Clearing first is what lets one buffer serve every send; without it the previous
            // frame would stay in front of this one.
            m_txBuf.Clear();
		    m_txBuf.AddByte(m_dataFormat);
		    m_txBuf.AddByte(txCmd);
		    if (txData != null)
			m_txBuf.Add(txData);

            return m_cp2p.SendAckMsg(m_txBuf, timeOutMs);

        }

        public void SendNoAck(byte txCmd)
        {
            SendNoAck(txCmd, null);
        }

	    public void SendNoAck(byte txCmd, CommChannelBuffer txData)
        {
            m_txBuf.Clear();
            m_txBuf.AddByte(m_dataFormat);
            m_txBuf.AddByte(txCmd);

            if (txData != null)
                m_txBuf.Add(txData);

            m_cp2p.SendNoAckMsg(m_txBuf);
        }

        public bool SendAndReceiveMsg(byte txCmd, byte rxCmd, int timeoutMs)
        {
            return SendAndReceiveMsg(txCmd, rxCmd, null, null, timeoutMs);
        }

        public bool SendAndReceiveMsg(byte txCmd, byte rxCmd, CommChannelBuffer rxData, int timeoutMs)
        {
            return SendAndReceiveMsg(txCmd, rxCmd, null, rxData, timeoutMs);
        }

        public bool SendAndReceiveMsg(byte txCmd, byte rxCmd, CommChannelBuffer txData, CommChannelBuffer rxData, int timeoutMs)
        {
            // Cleared up front so that on any failure the caller sees an empty buffer rather than
            // payload from an earlier reply.
            if (rxData != null)
                rxData.Clear();

            this.m_txBuf.Clear();
            this.m_txBuf.AddByte(m_dataFormat);
            this.m_txBuf.AddByte(txCmd);

            if (txData != null)
                this.m_txBuf.Add(txData);

            // The reply is rejected if the link exchange fails, if it is shorter than two bytes,
            // or if the header differs; with format 0x02 and rxCmd 0x04 the reply must start 0x02
            // 0x04.
            if (this.m_cp2p.SendAndReceiveMsg(m_txBuf, m_rxBuf, timeoutMs) == true &&
                m_rxBuf.Count >= 2 &&
                m_rxBuf[0] == m_dataFormat &&
                m_rxBuf[1] == rxCmd)
            {
                // Only bytes after the two header bytes are copied; a reply of exactly two bytes
                // still counts as success, with rxData left empty.
                if (m_rxBuf.Count > 2 && rxData != null)
                    rxData.AddBytes(m_rxBuf.Bytes, 2, m_rxBuf.Count - 2);

                return true;
            }

            return false;
        }
    }
}
