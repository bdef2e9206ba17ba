/*
 * Frames controller commands into telegrams and writes them to a serial channel. Each telegram is
 * two SYNC bytes, a message type, optional command and data bytes, and a CRC16. For request/reply
 * exchanges it also waits for a framed answer. The public SendAndReceiveTelegram builds the
 * telegram and hands it to the private retry loop, which resends up to three times, finds the
 * reply start through ReadSync and checks CRC and reply type; the reply payload is then copied
 * out. Both telegram buffers are reused by every call, so one exchange must finish before the next
 * starts, and Initialize must set the channel first.
 */
using System;
using CommCore;
using DDCore;
using Util;
using CommRS232;

namespace DDDorritor
{
	/// <summary>
	/// Describes one command: the message type byte, optional fixed command bytes sent after it,
	/// the message type expected in the reply, and how many payload bytes that reply carries
	/// between its type byte and its CRC.
	/// </summary>
	internal struct CommandStruct
	{
		public readonly byte m_messageType;
		public readonly byte [] m_command;
		public readonly byte m_replyCommand;
		public readonly int m_replyDataCount;
		internal CommandStruct(byte messageType, byte [] command, byte replyCommand, int replyDataCount)
		{
			m_messageType    = messageType;
			m_command        = command;
			m_replyCommand   = replyCommand;
			m_replyDataCount = replyDataCount;
		}
	}

	// The datalayer for communication with the Decos controller.
	internal class DECOSDataProtocol
	{
		private const byte SYNC = 0x16;
		private readonly CommChannelBuffer m_txTlg;
		private readonly CommChannelBuffer m_rxTlg;
		private readonly CRC16 m_crc16;
		private readonly Log m_log;
		private CommChannel m_channel;

		// Constructor
		public DECOSDataProtocol()
		{
			m_txTlg  = new CommChannelBuffer(256, true);
			m_rxTlg  = new CommChannelBuffer(256, true);
			m_crc16  = new CRC16();
			m_log    = LogManager.GetLogger(GetType());
		}

		// Public operations
		public bool Initialize(CommChannel channel)
		{
			m_channel = channel;
			return true;
		}


		public bool SendAndReceiveTelegram(CommandStruct commandStruct, CommChannelBuffer txData, CommChannelBuffer rxData)
		{
			m_txTlg.Clear();
			m_txTlg.AddByte(SYNC);
			m_txTlg.AddByte(SYNC);
			m_txTlg.AddByte(commandStruct.m_messageType);
			if (commandStruct.m_command != null)
				m_txTlg.AddBytes(commandStruct.m_command);
			if (txData != null)
				m_txTlg.Add(txData);
			// The CRC covers everything after the two SYNC bytes, so it starts at index 2; a
			// 3-byte command with 16 data bytes gives Count 22 and a CRC over 20 bytes.
			m_txTlg.AddUShort(CalculateCRC16(m_txTlg, 2, m_txTlg.Count - 2));
			if (SendAndReceiveTelegram(commandStruct.m_replyCommand, commandStruct.m_replyDataCount))
			{
				if (rxData != null)
				{
					rxData.Clear();
					// The reply buffer holds SYNC, SYNC, type, payload and CRC, so the payload
					// starts at index 3 and is exactly m_replyDataCount bytes long.
					rxData.AddBytes(m_rxTlg.Bytes, 3, commandStruct.m_replyDataCount);
				}
				return true;
			}
			return false;
		}

		public void SendTelegram(CommandStruct commandStruct, CommChannelBuffer txData)
		{
			m_txTlg.Clear();
			m_txTlg.AddByte(SYNC);
			m_txTlg.AddByte(SYNC);
			m_txTlg.AddByte(commandStruct.m_messageType);
			if (commandStruct.m_command != null)
				m_txTlg.AddBytes(commandStruct.m_command);
			if (txData != null)
				m_txTlg.Add(txData);
			m_txTlg.AddUShort(CalculateCRC16(m_txTlg, 2, m_txTlg.Count - 2));
			SendTelegram();
		}

		// Private operations
		private ushort CalculateCRC16(CommChannelBuffer data, int offset, int count)
		{
			return m_crc16.Calculate(data.Bytes, offset, count);
		}

		private bool ReadSync()
		{
			const int READ_TIMEOUT = 750;
			int syncCount = 0;
			int startTime = Environment.TickCount;
			int timeout   = READ_TIMEOUT;

			do
			{
				switch (syncCount)
				{
				case 0:
					if (m_channel.Read(m_rxTlg, 1, timeout))
					{
						if (m_rxTlg[0] == SYNC)
							++syncCount;
						else
							m_log.Warning("ReadSync", string.Format("First byte not SYNC: 0x{0:X2}", m_rxTlg[0]));
					}
					break;
				case 1:
					// The byte is then checked at index 1, so this read lands behind the first
					// SYNC; a mismatch restarts the search, and the next read fills index 0 again.
					if (m_channel.Read(m_rxTlg, 1, timeout, true))
					{
						if (m_rxTlg[1] == SYNC)
							return true;
						else
						{
							syncCount = 0;
							m_log.Warning("ReadSync", string.Format("Second byte not SYNC: 0x{0:X2}", m_rxTlg[1]));
						}
					}
					break;
				}

				// Each read gets only the time still left of the 750 ms: 300 ms after the start
				// the timeout is 450, and once 750 ms have passed the loop ends with false.
				timeout = READ_TIMEOUT - (Environment.TickCount - startTime);
			} while (timeout > 0);

			return false;
		}

		private bool SendAndReceiveTelegram(byte replyMessageType, int replyDataCount)
		{
			const int READ_TIMEOUT = 1500;
			const int TRY_CNT      = 3;

			for (int i = 1; i <= TRY_CNT; ++i)
			{
				m_channel.Write(m_txTlg);
				if (ReadSync())
				{
					// Reads type, payload and CRC behind the SYNC pair: with 4 payload bytes that
					// is 7 bytes, leaving 9 in the buffer.
					if (m_channel.Read(m_rxTlg, 1 + replyDataCount + 2, READ_TIMEOUT, true))
					{
						// The reply is accepted when the CRC over type, payload and the received
						// CRC together comes out zero.
						if (CalculateCRC16(m_rxTlg, 2, m_rxTlg.Count - 2) == 0)
						{
							if (m_rxTlg[2] == replyMessageType)
								return true;
							m_log.Warning("SendAndReceiveTelegram", string.Format("Try {0}: Invalid message type received: 0x{1:X2}, expected: 0x{2:X2}", i, m_rxTlg[2], replyMessageType));
						}
						else
							m_log.Warning("SendAndReceiveTelegram", string.Format("Try {0}: Invalid CRC16, txMsgType 0x{1:X2}", i, m_txTlg[2]));
					}
					else
						m_log.Warning("SendAndReceiveTelegram", string.Format("Try {0}: Timeout reading telegram, txMsgType: 0x{1:X2}", i, m_txTlg[2]));
				}
				else
					m_log.Warning("SendAndReceiveTelegram", string.Format("Try {0}: 2 x SYNC not recevied, txMsgType 0x{1:X2}", i, m_txTlg[2]));
			}

			m_log.Error("SendAndReceiveTelegram", string.Format("No reply, txMsgType: 0x{0:X2}", m_txTlg[2]));
			return false;
		}

		private void SendTelegram()
		{
			m_channel.Write(m_txTlg);
		}
	}
}
