/*
 * Puts a three-byte header (data format, functionality, command) in front of CP2P messages and
 * checks that header on replies. Each instance serves one format/functionality pair and reuses its
 * own send and receive buffers, sized to CP2P.MaxDataLength, so it handles one exchange at a time.
 */
#region Using


using CommCore;

#endregion // Using

namespace CPComm
{
	public class CPDataFormatFunctionalityCmdProtocol
	{
		private readonly CP2P m_cp2p;
		private readonly byte m_dataFormat, m_functionality;
		private readonly CommChannelBuffer m_txBuf, m_rxBuf;

		public CPDataFormatFunctionalityCmdProtocol(CP2P cp2p, byte dataFormat, byte functionality)
		{
			m_cp2p = cp2p;
			m_dataFormat = dataFormat;
			m_functionality = functionality;

			m_txBuf = new CommChannelBuffer(m_cp2p.MaxDataLength, false);
			m_rxBuf = new CommChannelBuffer(m_cp2p.MaxDataLength, false);
		}

		public int MaxDataLength
		{
			// The three header bytes come off: 1015 − 3 = 1012.
			get { return m_rxBuf.MaxLength - 3; }
		}

		public bool SendAndReceiveMsg(byte txCmd, byte rxCmd, CommChannelBuffer rxData, int timeoutMs)
		{
			return SendAndReceiveMsg(txCmd, rxCmd, null, rxData, timeoutMs);
		}

		public bool SendAndReceiveMsg(byte txCmd, byte rxCmd, CommChannelBuffer txData, CommChannelBuffer rxData, int timeoutMs)
		{
			if (rxData != null) rxData.Clear();

			m_txBuf.Clear();
			m_txBuf.AddByte(m_dataFormat);
			m_txBuf.AddByte(m_functionality);
			m_txBuf.AddByte(txCmd);
			if (txData != null) m_txBuf.Add(txData);

			if (m_cp2p.SendAndReceiveMsg(m_txBuf, m_rxBuf, timeoutMs))
			{
				// A reply counts only if it echoes format and functionality and carries rxCmd.
				// Otherwise the result is false, even when a frame arrived. rxData may be null.
				if (m_rxBuf.Count >= 3)
				{
					if (m_rxBuf[0] == m_dataFormat && m_rxBuf[1] == m_functionality && m_rxBuf[2] == rxCmd)
					{
						if (m_rxBuf.Count > 3 && rxData != null) rxData.AddBytes(m_rxBuf.Bytes, 3, m_rxBuf.Count - 3);
						return true;
					}
				}
			}

			return false;
		}

		public bool SendAndReceiveAck(byte txCmd, int timeoutMs)
		{
			return SendAndReceiveAck(txCmd, null, timeoutMs);
		}

		public bool SendAndReceiveAck(byte txCmd, CommChannelBuffer txData, int timeoutMs)
		{
			m_txBuf.Clear();
			m_txBuf.AddByte(m_dataFormat);
			m_txBuf.AddByte(m_functionality);
			m_txBuf.AddByte(txCmd);
			if (txData != null) m_txBuf.Add(txData);

			// No reply header is checked here: success means the peer answered with an ACK frame.
			if (m_cp2p.SendAckMsg(m_txBuf, timeoutMs)) return true;
			else return false;
		}
	}
}
