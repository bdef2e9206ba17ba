/*
 * Implements a point-to-point framed link over a CommChannel. Outgoing payloads are wrapped as ESC
 * ST, frame type, destination, source, data, a 16-bit CRC and ESC EOT, with every ESC byte inside
 * doubled. Incoming bytes arrive through the channel's DataReceived event and drive a three-state
 * parser that unescapes them, checks the CRC and queues whole frames. Callers send with one of the
 * Send methods and then block in RxFrame, which drains the shared queue under a lock and waits on
 * an event that the parser sets. Open must come before any send, since TxFrame writes to the
 * channel it stores.
 */
#region Using

using System;
using System.Threading;
using System.Collections.Generic;

using Util;
using CommCore;

#endregion // Using

namespace CPComm
{
	public sealed class CP2P : IDisposable
	{
		#region Constants

		/// <summary>
		/// ESC marks control pairs: ESC ST starts a frame, ESC EOT ends it, and ESC ESC inside a
		/// frame stands for one literal ESC byte.
		/// </summary>
		public const byte ESC = 0x1B;
		public const byte ST = 0x02;
		public const byte EOT = 0x04;

		/// <summary>
		/// Frame type codes form the first body byte. Only DATA_WITH_ACK, DATA_WITHOUT_ACK, ACK and
		/// NACK are sent here; TOKEN and REJECT_TOKEN appear only in CPBusFrame.ToString.
		/// </summary>
		public const byte FRAME_TYPE_TOKEN = 0x01;
		public const byte FRAME_TYPE_REJECT_TOKEN = 0x02;
		public const byte FRAME_TYPE_DATA_WITH_ACK = 0x03;
		public const byte FRAME_TYPE_DATA_WITHOUT_ACK = 0x04;
		public const byte FRAME_TYPE_ACK = 0x05;
		public const byte FRAME_TYPE_NACK = 0x06;

		public const byte ADDRESS_BROADCAST = 0xFF;

		#endregion // Constants

		#region Fields

		/// <summary>
		/// m_txBuf holds the escaped wire frame and is twice the size because every byte may be
		/// doubled. m_txBufNoEscape holds the unescaped type, addresses and data for the CRC.
		/// m_rxBuf collects the unescaped body of the incoming frame, with its CRC.
		/// </summary>
		private readonly CommChannelBuffer m_txBuf, m_txBufNoEscape, m_rxBuf;
		/// <summary>
		/// Holds frames that passed the CRC check. The parser writes to it and RxFrame reads from
		/// it, both under a lock on this queue.
		/// </summary>
		private readonly Queue<CPBusFrame> m_rxQueue;
		private readonly Log m_log;

		private CommChannel m_channel;
		/// <summary>
		/// m_fromAddress is this node's own address: it fills the source field of every sent frame
		/// and is the only destination RxFrame accepts. m_toAddress is the peer that all data
		/// messages go to.
		/// </summary>
		private byte m_fromAddress, m_toAddress;

		/// <summary>
		/// These persist across DataReceived calls, so a frame may arrive split over any number of
		/// chunks.
		/// </summary>
		private ParseState m_rxParseState;
		private bool m_lastRXWasESC;

		/// <summary>
		/// RxFrame resets this under the queue lock only after finding the queue empty, so a frame
		/// enqueued afterwards always sets it again and is not missed.
		/// </summary>
		private readonly ManualResetEvent m_rxEvent = new ManualResetEvent(false);

		#endregion // Fields

		#region Methods

		public CP2P()
		{
			m_txBuf = new CommChannelBuffer(2 * 1024, false);
			m_txBufNoEscape = new CommChannelBuffer(1024, false);
			m_rxBuf = new CommChannelBuffer(1024, false);
			m_rxQueue = new Queue<CPBusFrame>();
			m_log = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// With the 1024-byte receive buffer this gives 1015. The parsed body holds five bytes
		/// besides the data: type, two addresses and two CRC bytes.
		/// </summary>
		public int MaxDataLength
		{
			get { return m_rxBuf.MaxLength - 9; }
		}

		public void Open(int fromAddress, int toAddress, CommChannel channel)
		{
			// toAddress is not range-checked here. Convert.ToByte throws for values outside 0–255,
			// and TxFrame rejects 251–254 later.
			if (fromAddress < 0 || fromAddress > 250) throw new ArgumentOutOfRangeException("fromAddress", "must be between 0 and 250 both included");
			if (channel == null) throw new ArgumentNullException("channel");

			m_fromAddress = Convert.ToByte(fromAddress);
			m_toAddress = Convert.ToByte(toAddress);
			m_channel = channel;
			m_channel.DataReceived += new CommChannel.DataEventHandler(m_channel_DataReceived);

			// Clearing the queue and resetting the parser keeps frames or partial bytes from an
			// earlier session from being taken as replies.
			m_rxQueue.Clear();
			m_rxParseState = ParseState.WaitStartESC;
		}

		public void Close()
		{
			if (m_channel != null)
			{
				// Delegate removal matches by target and method, so this new delegate instance
				// unhooks the one added in Open.
				m_channel.DataReceived -= new CommChannel.DataEventHandler(m_channel_DataReceived);
				m_channel = null;
			}
		}

		/// <summary>Send the message and wait for the response.</summary>
		/// <param name="txMsg">Holds the data without frame and crc.</param>
		/// <param name="rxMsg">Must be cleared before calling this method. Will be filled with the data without frame and crc.</param>
		public bool SendAndReceiveMsg(CommChannelBuffer txMsg, CommChannelBuffer rxMsg, int timeoutMs)
		{
			// Clears the queue so that frames left from earlier exchanges are not taken as the
			// reply.
			rxMsg.Clear();
			m_rxQueue.Clear();

			// The reply is whatever frame next arrives addressed to this node, whatever its type.
			TxFrame(FRAME_TYPE_DATA_WITHOUT_ACK, m_toAddress, txMsg);
			return ReceiveMsg(rxMsg, timeoutMs);
		}

		public bool ReceiveMsg(CommChannelBuffer rxMsg, int timeoutMs)
		{
			CPBusFrame rxFrame;
			if (RxFrame(out rxFrame, timeoutMs))
			{
				// The sender asked for confirmation, so a positive ACK goes back to the frame's
				// source before its data is appended to rxMsg, which is not cleared here.
				if (rxFrame.frameType == FRAME_TYPE_DATA_WITH_ACK) TxAck(rxFrame.fromAddress, true);
				rxMsg.AddBytes(rxFrame.data);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true only if the next frame addressed to this node is an ACK. A NACK or any
		/// other frame is logged and gives false, as does a timeout.
		/// </summary>
		public bool SendAckMsg(CommChannelBuffer txMsg, int timeoutMs)
		{
			m_rxQueue.Clear();

			TxFrame(FRAME_TYPE_DATA_WITH_ACK, m_toAddress, txMsg);
			return RxAck(timeoutMs);
		}

		public void SendNoAckMsg(CommChannelBuffer txMsg)
		{
			m_rxQueue.Clear();

			TxFrame(FRAME_TYPE_DATA_WITHOUT_ACK, m_toAddress, txMsg);
		}

		private void TxAck(byte toAddress, bool positive)
		{
			if (positive) TxFrame(FRAME_TYPE_ACK, toAddress);
			else TxFrame(FRAME_TYPE_NACK, toAddress);
		}

		private void TxFrame(byte frameType, byte toAddress)
		{
			TxFrame(frameType, toAddress, null);
		}

		/// <summary>
		/// Example: type 3 to address 0x1B from 5 with data {0x1B} goes out as 1B 02 03 1B 1B 05 1B
		/// 1B, then the two CRC bytes, then 1B 04. The CRC covers only 03 1B 05 1B.
		/// </summary>
		private void TxFrame(byte frameType, byte toAddress, CommChannelBuffer data)
		{
			// The broadcast address is allowed; 251–254 are rejected before anything is written.
			if (toAddress > 250 && toAddress != ADDRESS_BROADCAST) throw new ArgumentOutOfRangeException("toAddress", "must be between 0 and 250 both included or the broadcast address (0xFF)");

			m_txBuf.Clear();
			m_txBufNoEscape.Clear();

			m_txBuf.AddByte(ESC);
			m_txBuf.AddByte(ST);

			if (frameType == ESC)
			{
				m_txBuf.AddByte(ESC);
				m_txBuf.AddByte(ESC);
				m_txBufNoEscape.AddByte(ESC);
			}
			else
			{
				m_txBuf.AddByte(frameType);
				m_txBufNoEscape.AddByte(frameType);
			}
			if (toAddress == ESC)
			{
				m_txBuf.AddByte(ESC);
				m_txBuf.AddByte(ESC);
				m_txBufNoEscape.AddByte(ESC);
			}
			else
			{
				m_txBuf.AddByte(toAddress);
				m_txBufNoEscape.AddByte(toAddress);
			}
			if (m_fromAddress == ESC)
			{
				m_txBuf.AddByte(ESC);
				m_txBuf.AddByte(ESC);
				m_txBufNoEscape.AddByte(ESC);
			}
			else
			{
				m_txBuf.AddByte(m_fromAddress);
				m_txBufNoEscape.AddByte(m_fromAddress);
			}

			if (data != null)
			{
				for (int i = 0; i < data.Count; i++)
				{
					byte val = data[i];

					if (val == ESC)	m_txBuf.AddByte(ESC);
					m_txBuf.AddByte(val);
					m_txBufNoEscape.AddByte(val);
				}
			}

			// The CRC is sent high byte first, and each CRC byte is escaped as well, since a raw
			// 0x1B there would be read as a control pair.
			ushort crcVal = CalcCRC(m_txBufNoEscape, 0, m_txBufNoEscape.Count);
			if ((crcVal & 0xFF00) == (ESC << 8))
			{
				m_txBuf.AddByte(ESC);
				m_txBuf.AddByte(ESC);
			}
			else m_txBuf.AddByte(Convert.ToByte((crcVal >> 8) & 0x00FF));

			if ((crcVal & 0x00FF) == ESC)
			{
				m_txBuf.AddByte(ESC);
				m_txBuf.AddByte(ESC);
			}
			else m_txBuf.AddByte(Convert.ToByte(crcVal & 0x00FF));

			m_txBuf.AddByte(ESC);
			m_txBuf.AddByte(EOT);

			// Needs an open channel; after Close, m_channel is null.
			m_channel.Write(m_txBuf);
		}

		private bool RxAck(int timeoutMs)
		{
			bool result = false;

			CPBusFrame rxFrame;
			if (RxFrame(out rxFrame, timeoutMs))
			{
				result = rxFrame.frameType == FRAME_TYPE_ACK;
				if (!result) m_log.Warning("RxAck", rxFrame.ToString());
			}

			return result;
		}		

		/// <summary>
		/// Frames for other destinations are dequeued and dropped, including broadcasts, since 0xFF
		/// never equals an own address of at most 250. The loop ends on a matching frame, when time
		/// runs out, or when WaitOne times out.
		/// </summary>
		private bool RxFrame(out CPBusFrame rxFrame, int timeoutMs)
		{
			int tickCountStart = Environment.TickCount;
			int remainingMs = timeoutMs;
			do
			{
				rxFrame = null;
				lock (m_rxQueue)
				{
					while (m_rxQueue.Count > 0)
					{
						rxFrame = m_rxQueue.Dequeue();
						if (rxFrame.toAddress == m_fromAddress) return true;
					}

					m_rxEvent.Reset();
				}

				// Recomputed from the start tick: with timeoutMs 500 and 200 ms elapsed, the next
				// wait is 300 ms. Int subtraction keeps the elapsed time right across the
				// TickCount wrap.
				remainingMs = timeoutMs - (Environment.TickCount - tickCountStart);
			}
			while (remainingMs > 0 && m_rxEvent.WaitOne(remainingMs, false));
			return false;
		}

		private void ParseReceivedData(byte[] data)
		{
			// WaitStartESC skips bytes until an ESC arrives. WaitStartST expects ST and stays put
			// on repeated ESCs. In the Frame state, ESC ESC gives a literal ESC, ESC EOT ends the
			// frame, ESC ST restarts it, and ESC followed by anything else drops it.
			foreach (byte val in data)
			{
				switch (m_rxParseState)
				{
					case ParseState.WaitStartESC:
						if (val == ESC)	m_rxParseState = ParseState.WaitStartST;
						break;
					case ParseState.WaitStartST:
						if (val == ST)
						{
							m_rxParseState = ParseState.Frame;
							m_rxBuf.Clear();
							m_lastRXWasESC = false;
						}
						else if (val == ESC) m_log.Warning("ParseReceivedData", "Out of sync, ESC instead of ST received");
						else
						{
							m_rxParseState = ParseState.WaitStartESC;
							m_log.Warning("ParseReceivedData", String.Format("Out of sync, ST not received after ESC: 0x{0:X2}", val));
						}
						break;
					case ParseState.Frame:
						if (val == ESC)
						{
							if (m_lastRXWasESC)
							{
								m_rxBuf.AddByte(val);
								m_lastRXWasESC = false;
							}
							else m_lastRXWasESC = true;
						}
						else
						{
							if (m_lastRXWasESC)
							{
								m_lastRXWasESC = false;

								if (val == EOT)
								{
									m_rxParseState = ParseState.WaitStartESC;
									// A body needs at least type, two addresses and two CRC bytes.
									if (m_rxBuf.Count >= 5)
									{
										// The check relies on the CRC over the body, including its
										// own two trailing CRC bytes, coming out as zero; the
										// warning recomputes it without them.
										if (CalcCRC(m_rxBuf, 0, m_rxBuf.Count) == 0)
										{
											lock (m_rxQueue)
											{
												m_rxQueue.Enqueue(new CPBusFrame(m_rxBuf));
												m_rxEvent.Set();
											}
										}
										else m_log.Warning("ParseReceivedData", String.Format("CRC error, expected: 0x{0:X4}", CalcCRC(m_rxBuf, 0, m_rxBuf.Count - 2)));
									}
									else m_log.Warning("ParseReceivedData", "Invalid frame");
								}
								else if (val == ST)
								{
									// A new start pair inside a frame discards the partial body
									// but stays in the Frame state.
									m_rxBuf.Clear();
									m_lastRXWasESC = false;
									m_log.Warning("ParseReceivedData", "Out of sync, new frame detected");
								}
								else
								{
									m_rxParseState = ParseState.WaitStartESC;
									m_log.Warning("ParseReceivedData", "Out of sync, ESC + EOT not received");
								}
							}
							else
							{
								// A body longer than the buffer is dropped and the parser waits
								// for the next frame start.
								if (m_rxBuf.Count < m_rxBuf.MaxLength) m_rxBuf.AddByte(val);
								else
								{
									m_rxParseState = ParseState.WaitStartESC;
									m_log.Catastrophic("ParseReceivedData", "Buffer overrun");
								}
							}
						}
						break;
					default:
						m_rxParseState = ParseState.WaitStartESC;
						m_log.Catastrophic("ParseReceivedData", "Unhandle state: " + m_rxParseState);
						break;
				}
			}
		}

		#endregion // Methods

		#region CRC Routines

		/// <summary>
		/// Byte-wise CRC-16 using shifts and xors instead of a table, starting at 0 with no final
		/// xor. Sending and receiving both use it.
		/// </summary>
		private ushort CalcCRC(CommChannelBuffer buffer, int offset, int count)
		{
			ushort crcv = 0;

			for (int i = offset; i < offset + count; i++)
			{
				byte x;

				// Swap the high and low order 8 bits of crcv
				crcv = (ushort) (((crcv >> 8) & 0x00FF) + ((crcv << 8) & 0xFFFF)); 

				// xor' in the next data byte.
				crcv = (ushort) (crcv ^ buffer[i]);

				// xor-in the high half-byte (x) of the low order byte of crcv
				x = Convert.ToByte((crcv & 0x00FF) >> 4);
				crcv = (ushort) (crcv ^ x); 

				// solution for crcgen polynomial =
				// x16 + x12 + x5 + 1
				crcv = (ushort) (crcv ^ (((crcv << 8) << 4)));  
				crcv = (ushort) (crcv ^ ((((crcv & 0x00FF) << 4)) << 1));
			}

			return crcv;
		}

		#endregion // CRC Routines

		#region Events

		private void m_channel_DataReceived(byte[] data)
		{
			// The parser fields are touched only here, without a lock; only the queue handoff to
			// RxFrame is locked.
			m_channel.ClearReadBuffer();
			ParseReceivedData(data);
		}

		#endregion // Events

		#region CPBusFrame

		/// <summary>
		/// Data holds bytes 3 to Count−3, dropping the two CRC bytes: a 7-byte body gives 2 data
		/// bytes. Array.Copy into a new array keeps the frame intact when m_rxBuf is reused.
		/// </summary>
		private class CPBusFrame
		{
			public readonly byte frameType;
			public readonly byte toAddress, fromAddress;
			public readonly byte[] data;

			public CPBusFrame(CommChannelBuffer frameBuf)
			{
				if (frameBuf.Count >= 5)
				{
					this.frameType = frameBuf[0];
					this.toAddress = frameBuf[1];
					this.fromAddress = frameBuf[2];

					this.data = new byte[frameBuf.Count - 5];
					Array.Copy(frameBuf.Bytes, 3, this.data, 0, this.data.Length);
				}
				else throw new ArgumentOutOfRangeException("frameBuf", "must contain at least 5 bytes");
			}

			public override string ToString()
			{
				string frameTypeStr;
				switch (frameType)
				{
					case FRAME_TYPE_TOKEN: frameTypeStr = "TOKEN (" + FRAME_TYPE_TOKEN + ")"; break;
					case FRAME_TYPE_REJECT_TOKEN: frameTypeStr = "REJECT_TOKEN (" + FRAME_TYPE_REJECT_TOKEN + ")"; break;
					case FRAME_TYPE_DATA_WITH_ACK: frameTypeStr = "DATA_WITH_ACK (" + FRAME_TYPE_DATA_WITH_ACK + ")"; break;
					case FRAME_TYPE_DATA_WITHOUT_ACK: frameTypeStr = "DATA_WITHOUT_ACK (" + FRAME_TYPE_DATA_WITHOUT_ACK + ")"; break;
					case FRAME_TYPE_ACK: frameTypeStr = "ACK (" + FRAME_TYPE_ACK + ")"; break;
					case FRAME_TYPE_NACK: frameTypeStr = "NACK (" + FRAME_TYPE_NACK + ")"; break;

					default: frameTypeStr = String.Format("UNKNOWN {0}", frameType); break;
				}

				return String.Format("CPBusFrame: frameType={0}, toAddress={1}, fromAddress={2}, dataLength={3}", frameTypeStr, toAddress, fromAddress, data.Length);
			}
		}

		#endregion // CPBusFrame

		#region ParseState

		private enum ParseState
		{
			WaitStartESC,
			WaitStartST,
			Frame
		}

		#endregion // ParseState

		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}

		#endregion // IDisposable Members
	}
}
