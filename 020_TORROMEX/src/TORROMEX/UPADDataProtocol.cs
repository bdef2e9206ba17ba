/*
 * Frames commands for a request/reply link and checks the replies. A request is two SYNC bytes, a
 * command with bit 7 clear, optional data and a CRC-16 over the command and data. A reply must
 * start with two SYNC bytes, then echo the command with bit 7 set, then carry the expected number
 * of data bytes and a CRC. Initialize must supply the channel before any exchange.
 * SendAndReceiveMsg builds the frame in m_txMsg, and SendAndReceiveMsgImpl resends that same
 * buffer on each try, using ReadSync to find the start of the reply and m_rxMsg to hold it.
 */
using System;

using DDCore;
using CommCore;
using Util;

namespace TORROMEX
{
	/// <summary>
	/// Exchanges on one instance share both buffers and the CRC object, so an exchange started
	/// before another returns would overwrite the frame being resent.
	/// </summary>
	internal class UPADDataProtocol
	{
		public UPADDataProtocol()
		{
            m_txMsg = new CommChannelBuffer(600, true);
            m_rxMsg = new CommChannelBuffer(600, true);
            m_crc16 = new CRC16();
            m_log = LogManager.GetLogger(GetType()); // once
		}

		/// <summary>
		/// Only stores the channel and always returns true; it must run before any
		/// SendAndReceiveMsg call, which writes to and reads from m_channel.
		/// </summary>
		public bool Initialize(CommChannel channel)
		{
            m_channel = channel;

			return true;
		}

		/// <summary>
		/// Sets the port to the given rate with no parity and one stop bit only when the channel is
		/// an RS-232 channel. For any other channel, or no channel, it changes nothing. It returns
		/// true in every case, so callers cannot tell from the result whether the port changed.
		/// </summary>
		public bool ChangeBaudRate(int baudSpeed)
		{
            CommRS232.RS232CommChannel rs232Channel = null;
            // Only works for serial comm... :-(
            if (m_channel is CommRS232.RS232CommChannel)
            {
                rs232Channel = m_channel as CommRS232.RS232CommChannel;

                rs232Channel.BaudRate = baudSpeed;
                rs232Channel.Parity = CommRS232.Parity.None;
                rs232Channel.StopBits = CommRS232.StopBits.One;
            }

			return true;
		}

		public bool SendAndReceiveMsg(byte cmd, CommChannelBuffer txData, int rxDataCount, CommChannelBuffer rxData)
		{
			// Uses two tries.
			return SendAndReceiveMsg(cmd, txData, rxDataCount, rxData, 2);
		}

		public bool SendAndReceiveMsg(byte cmd, CommChannelBuffer txData, int rxDataCount, CommChannelBuffer rxData, int retries)
		{
            // Bit 7 is reserved for replies, which echo the command with that bit set.
            if ((cmd & 0x80) != 0)
            {
                throw new ArgumentOutOfRangeException("cmd", "cmd can only contain the lower 7 bits");
            }

            // 0x16 is the SYNC value that ReadSync scans for.
            if (cmd == SYNC)
            {
                throw new ArgumentOutOfRangeException("cmd", "cmd cannot be equal to the SYNC character");
            }

            //Create Message

            m_txMsg.Clear();
            m_txMsg.AddByte(SYNC);													// SYNC
            m_txMsg.AddByte(SYNC);													// SYNC
            m_txMsg.AddByte(cmd);													// CMD
            if (txData != null)
            {
                m_txMsg.Add(txData);												// DATA
            }
            // The CRC starts at offset 2, skipping both SYNC bytes. With four data bytes, the
            // frame before the CRC is 7 bytes, the CRC covers the 5 bytes from cmd on, and two CRC
            // bytes bring it to 9.
            m_txMsg.AddUShort(this.CalculateCRC16(m_txMsg, 2, m_txMsg.Count - 2));	// CRC

            // The frame stays in m_txMsg, so every retry resends it unchanged.
            return this.SendAndReceiveMsgImpl(cmd, rxDataCount, rxData, retries);
		}

        // Calculate CRC-16 used in serial HART communication

        private ushort CalculateCRC16(CommChannelBuffer data, int offset, int count)
        {
            // Serves both for the outgoing CRC and for checking replies, reading count bytes of
            // data.Bytes from offset.
            return m_crc16.Calculate(data.Bytes, offset, count);
        }

        /// <summary>
        /// Looks for two consecutive SYNC bytes that open a reply. Once a first SYNC is seen, the
        /// very next byte must also be SYNC; a different byte or a timeout returns false rather
        /// than starting the search over.
        /// </summary>
        private bool ReadSync()
        {
            int syncCount = 0;
            int timeoutCount = 0;

            // Only first-byte reads that time out, each with a timeout argument of 100, count
            // toward the limit of 25. Non-SYNC bytes are logged and skipped without using up that
            // budget.
            while (timeoutCount < 25)
            {
                if (syncCount == 0)
                {
                    if (m_channel.Read(m_rxMsg, 1, 100) == true)
                    {
                        if (m_rxMsg[0] == SYNC)
                        {
                            syncCount = 1;
                        }
                        else
                        {
                            m_log.Warning("ReadSync", String.Format("First byte not SYNC: 0x{0:X2}", m_rxMsg[0]));
                        }
                    }
                    else
                    {
                        timeoutCount++;
                    }
                }
                else if (syncCount == 1)
                {
                    // The second byte is checked at index 1, next to the first SYNC at index 0.
                    if (m_channel.Read(m_rxMsg, 1, 100, true) == true)
                    {
                        if (m_rxMsg[1] == SYNC)
                        {
                            return true;
                        }
                        else
                        {
                            m_log.Error("ReadSync", String.Format("Second byte not SYNC: 0x{0:X2}", m_rxMsg[1]));
                            return false;
                        }
                    }
                    else
                    {
                        m_log.Error("ReadSync", "Timeout reading second SYNC byte");
                        return false;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("syncCount");
                }
            }

            return false;
        }

		/// <summary>
		/// Clears rxData first, so a failed exchange leaves it empty. Each try writes the whole
		/// frame, waits for two SYNC bytes, then reads the command byte, rxDataCount data bytes and
		/// two CRC bytes with a timeout argument of 15000. A retries value of 0 or less sends
		/// nothing and returns false.
		/// </summary>
		private bool SendAndReceiveMsgImpl(byte txCmd, int rxDataCount, CommChannelBuffer rxData, int retries)
		{
            // clear rx buffer
			if (rxData != null)
			{
				rxData.Clear();
			}

			// Any failed check is logged and the frame is sent again. For txCmd 0x74, the reply
			// must start with 0xF4.
			for (int numOfTry = 1; numOfTry <= retries; ++numOfTry)
			{
                // transmit request
                m_channel.Write(m_txMsg);

                // perform bit sync (two times 0x16 read)...
				if (this.ReadSync())
				{
                    // ...read answer header
                    if (m_channel.Read(m_rxMsg, 1 + rxDataCount + 2, 15000))
					{
                        // The checks here treat m_rxMsg[0] as the echoed command and the whole
                        // buffer as command, data and CRC; for rxDataCount 4 that is 1 + 4 + 2 = 7
                        // bytes. The CRC is run over the trailing CRC bytes as well, and only a
                        // result of zero is accepted.
                        if ((this.CalculateCRC16(m_rxMsg, 0, m_rxMsg.Count) == 0))
                        {
                            // messages with set MSB are responses
                            if ((m_rxMsg[0] & 0x80) != 0)
                            {
                                if ((m_rxMsg[0] == (txCmd | 0x80)))
                                {
                                    if (rxData != null)
                                    {
                                        // Copies only the data bytes, skipping the command at
                                        // index 0 and the two CRC bytes at the end.
                                        rxData.AddBytes(m_rxMsg.Bytes, 1, rxDataCount);
                                    }
                                    return true;
                                }
                                else
                                {
                                    m_log.Warning("SendAndReceiveMsgImpl", String.Format("Try {0}: Wrong cmd received: 0x{1:X2}, expected: 0x{2:X2}", numOfTry, m_rxMsg[0], (txCmd | 0x80)));
                                }
                            }
                            else
                            {
                                m_log.Warning("SendAndReceiveMsgImpl", String.Format("Try {0}: Invalid reply cmd received: 0x{1:X2}, expected: 0x{2:X2}", numOfTry, m_rxMsg[0], (txCmd | 0x80)));
                            }
                        }
                        else
                        {
                            m_log.Warning("SendAndReceiveMsgImpl", String.Format("Try {0}: Invalid CRC16, txCmd: 0x{1:X2}", numOfTry, txCmd));
                        }
                    }
                    else
                    {
                        m_log.Warning("SendAndReceiveMsgImpl", String.Format("Try {0}: Timeout reading message, txCmd: 0x{1:X2}", numOfTry, txCmd));
                    }
                }
                else
                {
                    m_log.Warning("SendAndReceiveMsgImpl", String.Format("Try {0}: 2 x SYNC not recevied, txCmd: 0x{1:X2}", numOfTry, txCmd));
                }
			}

            m_log.Error("SendAndReceiveMsgImpl", String.Format("No reply, txCmd: 0x{0:X2}", txCmd));
			return false;
		}

        // DATA MEMBERS

        private const byte SYNC = 0x16; 

        /// <summary>
        /// Built by SendAndReceiveMsg and resent unchanged on every try.
        /// </summary>
        private readonly CommChannelBuffer m_txMsg;
        /// <summary>
        /// Holds the SYNC bytes and then the reply of the current try; the next exchange replaces
        /// its contents.
        /// </summary>
        private readonly CommChannelBuffer m_rxMsg;
        private readonly CRC16 m_crc16;
        private readonly Log m_log;

        /// <summary>
        /// Set by Initialize and null until then.
        /// </summary>
        private CommChannel m_channel;
	}
}
