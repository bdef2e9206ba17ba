/*
 * Frames commands for a serial device and exchanges them as request/reply pairs. A request is two
 * SYNC bytes, a 7-bit command, optional data and a CRC16 over command and data. SendAndReceiveMsg
 * builds it in m_txMsg, then SendAndReceiveMsgImpl writes it, waits for two SYNC bytes through
 * ReadSync and reads the fixed-length reply into m_rxMsg. A reply is accepted only if its CRC
 * checks and its command is the request command with the top bit set. Initialize must supply the
 * channel first, and both buffers are reused by every call, so exchanges must not overlap.
 */
using System;
using CommCore;
using CommRS232;
using DDCore;
using Util;

namespace DDUPA
{
	internal class UPADDataProtocol
	{
		const byte SYNC = 0x16;
		readonly CommChannelBuffer m_txMsg;
		readonly CommChannelBuffer m_rxMsg;
		readonly CRC16 m_crc16;
		readonly Log m_log;

		CommChannel m_channel;

		public UPADDataProtocol()
		{
			m_txMsg = new CommChannelBuffer(256, true);
			m_rxMsg = new CommChannelBuffer(256, true);
			m_crc16 = new CRC16();
			m_log = LogManager.GetLogger(GetType());
		}

		public bool Initialize(CommChannel channel)
		{
			m_channel = channel;

			return true;
		}

        public bool ChangeBaudRate(int baudSpeed)
        {
            RS232CommChannel channel = null;
            if (m_channel is RS232CommChannel)
            {
                channel = m_channel as RS232CommChannel;
                channel.BaudRate = baudSpeed;
                channel.Parity = Parity.None;
                channel.StopBits = StopBits.One;
            }
        
            return true;
        }

		public bool SendAndReceiveMsg(byte cmd, CommChannelBuffer txData, int rxDataCount, CommChannelBuffer rxData)
		{
			return SendAndReceiveMsg(cmd, txData, rxDataCount, rxData, 2);
		}

        public bool SendAndReceiveMsg(byte cmd, CommChannelBuffer txData, int rxDataCount, CommChannelBuffer rxData,
            int retries)
        {
            // The top bit is reserved for replies, which echo the command with 0x80 set, so a
            // request command must stay within 0x00 to 0x7F.
            if ((cmd & 0x80) != 0)
                throw new ArgumentOutOfRangeException("cmd", "cmd can only contain the lower 7 bits");

            if (cmd == SYNC)
                throw new ArgumentOutOfRangeException("cmd", "cmd cannot be equal to the SYNC character");

            m_txMsg.Clear();
            m_txMsg.AddByte(SYNC);
            m_txMsg.AddByte(SYNC);
            m_txMsg.AddByte(cmd);
            if (txData != null) m_txMsg.Add(txData);
            // The CRC skips the two SYNC bytes: with 4 data bytes the frame holds 2 + 1 + 4 = 7
            // bytes here, the CRC is taken over the last 5 and appended, giving 9.
            m_txMsg.AddUShort(CalculateCRC16(m_txMsg, 2, m_txMsg.Count - 2));

            return SendAndReceiveMsgImpl(cmd, rxDataCount, rxData, retries);
        }

		ushort CalculateCRC16(CommChannelBuffer data, int offset, int count)
		{
			return m_crc16.Calculate(data.Bytes, offset, count);
		}

		/// <summary>
		/// Waits for the two-byte SYNC preamble of a reply. Only timed-out 100 ms reads count
		/// toward the limit of 25; non-SYNC bytes before the first SYNC are logged and skipped
		/// without counting. Once the first SYNC arrives, the very next byte must also be SYNC or
		/// the attempt fails at once.
		/// </summary>
		bool ReadSync()
		{
			int state = 0;
			int count = 0;
			while (count < 25)
			{
				if (state == 0)
				{
					if (m_channel.Read(m_rxMsg, 1, 100))
					{
						if (m_rxMsg[0] == SYNC)
							state++;
						else
							m_log.Warning("ReadSync",
								string.Format("First byte not SYNC: 0x{0:X2}", m_rxMsg[0]));
					}
					else
						count++;
				}
				else if (state == 1)
				{
					// This read passes an extra true flag, and the check looks at index 1, the
					// position after the first SYNC byte.
					if (m_channel.Read(m_rxMsg, 1, 100, true))
					{
						if (m_rxMsg[1] == SYNC)
							return true;
							
						m_log.Error("ReadSync",
							string.Format("Second byte not SYNC: 0x{0:X2}", m_rxMsg[1]));
						return false;
					}
					
					m_log.Error("ReadSync", "Timeout reading second SYNC byte");
					return false;
				}
				else
				{
					throw new ArgumentOutOfRangeException("syncCount");
				}
			}
			return false;
		}

        /// <summary>
        /// With retries below 1 nothing is sent and false is returned. Each attempt resends the
        /// whole m_txMsg; a reply of rxDataCount data bytes is read as 1 command byte + data + 2
        /// CRC bytes, so 128 data bytes mean 131 bytes read, with up to 15 s allowed.
        /// </summary>
        bool SendAndReceiveMsgImpl(byte txCmd, int rxDataCount, CommChannelBuffer rxData, int retries)
        {
            // Cleared up front so a failed exchange leaves rxData empty rather than holding an
            // older reply.
            if (rxData != null)
                rxData.Clear();

            for (int i = 1; i <= retries; i++)
            {
                m_channel.Write(m_txMsg);

                if (ReadSync())
                {
                    if (m_channel.Read(m_rxMsg, 1 + rxDataCount /* cmd */ + 2 /* CRC */, 15000))
                    {
                        // The CRC over the command, the data and the received CRC itself comes out
                        // as zero for an intact frame, so no separate comparison is needed.
                        if (CalculateCRC16(m_rxMsg, 0, m_rxMsg.Count) == 0)
                        {
                            if ((m_rxMsg[0] & 0x80) != 0)
                            {
                                if (m_rxMsg[0] == (txCmd | 0x80))
                                {
                                    if (rxData != null)
                                        rxData.AddBytes(m_rxMsg.Bytes, 1 /* cmd offset */, rxDataCount);
                                    return true;
                                }
                                m_log.Warning("SendAndReceiveMsgImpl",
                                    string.Format("Try {0}: Wrong cmd received: 0x{1:X2}, expected: 0x{2:X2}", i,
                                    m_rxMsg[0], txCmd | 0x80));
                            }
                            else
                                m_log.Warning("SendAndReceiveMsgImpl",
                                    string.Format("Try {0}: Invalid reply cmd received: 0x{1:X2}, expected: 0x{2:X2}",
                                    i, m_rxMsg[0], txCmd | 0x80));
                        }
                        else
                            m_log.Warning("SendAndReceiveMsgImpl", 
                                string.Format("Try {0}: Invalid CRC16, txCmd: 0x{1:X2}", i, txCmd));
                    }
                    else
                        m_log.Warning("SendAndReceiveMsgImpl", 
                            string.Format("Try {0}: Timeout reading message, txCmd: 0x{1:X2}", i, txCmd));
                }
                else
                    m_log.Warning("SendAndReceiveMsgImpl", 
                        string.Format("Try {0}: 2 x SYNC not recevied, txCmd: 0x{1:X2}", i, txCmd));
            }
            m_log.Error("SendAndReceiveMsgImpl", string.Format("No reply, txCmd: 0x{0:X2}", txCmd));
            return false;
        }
	}
}
