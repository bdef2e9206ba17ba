using System;
using System.Threading;
using CommCore;
using DDCore;
using Util;

namespace SyteTo
{
	/// <summary>
	/// Defines the implementation of the DD CCN protocol.
	/// </summary>
	internal sealed class ML1CCNProtocol
	{
		#region Framing codes

		/// <summary>
		/// The Psion / communicator module address.
		/// </summary>
		private const byte ADDR_PSION = 0x02;

		/// <summary>
		/// The carrier controller address
		/// </summary>
		private const byte ADDR_CARRIER_CONTROLLER = 0x24;

		/// <summary>
		/// The runtime recorder address.
		/// </summary>
		private const byte ADDR_CARRIER_DATACORDER = 0x30;

		/// <summary>
		/// Command: Read a table.
		/// </summary>
		private const byte CMD_READ_TABLE = 11;

		/// <summary>
		/// Command: Write a table.
		/// </summary>
		private const byte CMD_WRITE_TABLE = 12;

		/// <summary>
		/// Command: unit correctly received message (positive acknowledgement).
		/// </summary>
		private const byte CMD_ACK = 6;

		/// <summary>
		/// Command: unit's attempt to satisfy request rejected (negative acknowledgement).
		/// </summary>
		private const byte CMD_NACK = 15;

		/// <summary>
		/// Command: request not received correctly.
		/// </summary>
		private const byte CMD_REJECTED = 21;

		#endregion

		#region Enumerations

		/// <summary>
		/// Enumerates the addresses.
		/// </summary>
		public enum Address
		{
			/// <summary>
			/// The Carrier controller ("thermo-strip") address.
			/// </summary>
			Controller,

			/// <summary>
			/// The Carrier's ancillary module address.
			/// </summary>
			DataCorder,
		}

		/// <summary>
		/// Enumerates the types of requests to issue.
		/// </summary>
		private enum Request
		{
			/// <summary>
			/// The request is to read a table.
			/// </summary>
			ReadTable,

			/// <summary>
			/// The request is to write a table.
			/// </summary>
			WriteTable,



		}

		/// <summary>
		/// Enumerates the possible responses.
		/// </summary>
		public enum Response
		{
			/// <summary>
			/// The request is accepted.
			/// </summary>
			Acknowledge,

			/// <summary>
			/// The request is not accepted with the reason defined elsewhere.
			/// </summary>
			NotAcknowledge,

			/// <summary>
			/// The request is rejected.
			/// </summary>
			Rejected,

			/// <summary>
			/// The other unit does not respond.
			/// </summary>
			NoReply,

			/// <summary>
			/// Unknown response.
			/// </summary>
			Unknown,

			/// <summary>
			/// Okay, total and hopeless cock-up. Unlikely to be recoverable.
			/// </summary>
			FatalError
		}

		/// <summary>
		/// Enumerates the possible response status.
		/// </summary>
		public enum ResponseStatus
		{
			/// <summary>
			/// The request is accepted.
			/// </summary>
			Accepted,

			/// <summary>
			/// Function is not implemented.
			/// </summary>
			NotImplemented,

			/// <summary>
			/// Table is not defined.
			/// </summary>
			TableNotDefined,

			/// <summary>
			/// Requested access is not permitted.
			/// </summary>
			AccessDenied,

			/// <summary>
			/// Bad CRC, not properly received
			/// </summary>
			InvalidCRC,

			/// <summary>
			/// Unknown response.
			/// </summary>
			Unknown

		}

		#endregion

		#region Nested types

		/// <summary>
		/// Represents the protocol header.
		/// </summary>
		private struct Header
		{
			/// <summary>
			/// Field order matches the eight wire bytes: destination, source, data length, two
			/// bridge codes and the command.
			/// </summary>
			public byte destAddr;
			public byte destBus;
			public byte sourceAddr;
			public byte sourceBus;

			public byte dataLength;
			public byte bridgeCode1;
			public byte bridgeCode2;
			public byte command;

			/// <summary>
			/// Reads the header from the specified buffer.
			/// </summary>
			/// <param name="buf">The buffer.</param>
			internal void FromBuffer(CommChannelBuffer buf)
			{
				// Takes exactly the eight header bytes; the buffer must be read before any data is
				// appended to it.
				if (buf.Count == 8)
				{
					destAddr = buf[0];
					destBus = buf[1];
					sourceAddr = buf[2];
					sourceBus = buf[3];

					dataLength = buf[4];
					bridgeCode1 = buf[5];
					bridgeCode2 = buf[6];
					command = buf[7];
					return;
				}
				throw new ArgumentOutOfRangeException("buf must contain exactly 8 bytes");
			}

			/// <summary>
			/// Writes the header into the specified buffer.
			/// </summary>
			/// <param name="buf">The buffer.</param>
			internal void ToBuffer(CommChannelBuffer buf)
			{
				// Clears the buffer first, so the header always occupies bytes 0 to 7 of the
				// packet.
				buf.Clear();
				buf.AddByte(destAddr);
				buf.AddByte(destBus);
				buf.AddByte(sourceAddr);
				buf.AddByte(sourceBus);

				buf.AddByte(dataLength);
				buf.AddByte(bridgeCode1);
				buf.AddByte(bridgeCode2);
				buf.AddByte(command);
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// The object used for logging.
		/// </summary>
		private readonly Log m_log;

		private readonly CommChannelBuffer m_txBuf;
		private readonly CommChannelBuffer m_rxBuf;
		private readonly CRC16 m_crc16;

		private Header m_txHeader;
		private Header m_rxHeader;

		private CommChannel m_channel;

		private ML1CCNProtocol.Response m_response;
		private ResponseStatus m_responseStatus;

		/// <summary>
		/// Tick of the last exchange, used to keep consecutive packets at least 25 ms apart.
		/// </summary>
		private int m_lastTX;

		#endregion

		#region Construction & Destruction


		/// <summary>
		/// Creates a new instance of the <see cref="ML1CCNProtocol"/> class.
		/// </summary>
		public ML1CCNProtocol()
		{
			m_log = LogManager.GetLogger(GetType());
			m_txBuf = new CommChannelBuffer(512, true);
			m_rxBuf = new CommChannelBuffer(512, true);
			m_crc16 = new CRC16();

			m_txHeader = new Header();
			m_rxHeader = new Header();

			m_response = Response.Unknown;
			m_responseStatus = ResponseStatus.Unknown;
			m_lastTX = Environment.TickCount;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the last reply status.
		/// </summary>
		public Response LastResponse
		{
			get { return m_response; }
		}

		/// <summary>
		/// Gets the response status of the last reply.
		/// </summary>
		public ResponseStatus LastResponseStatus
		{
			get { return m_responseStatus; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes the protocol with the specified communications channel.
		/// </summary>
		/// <param name="channel">The communications channel to use.</param>
		/// <returns><c>true</c> on success, <c>false</c> on failure.</returns>
		public bool Initialize(CommChannel channel)
		{
			m_channel = channel;
			return true;
		}

		/// <summary>
		/// Reads the table with the specified number.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="tableNo">The table number.</param>
		/// <param name="tableSize">Size of the table </param>
		/// <param name="table">On successful return the table.</param>
		/// <returns><c>true</c> when successful, <c>false</c> otherwise</returns>
		public bool ReadTable(Address address, byte tableNo, byte tableSize, CommChannelBuffer table)
		{
			// The output is cleared up front, so on failure the caller gets an empty table, not
			// stale data.
			table.Clear();

			// A data length of 3 covers the command byte plus table number and size.
			MakePacketHeader(address, Request.ReadTable, 3);

			m_txBuf.AddByte(tableNo);
			m_txBuf.AddByte(tableSize);

			if (SendAndReceivePacket())
			{
				// A reply needs the command byte plus table number and size. Anything beyond those
				// three bytes is table data, which starts at offset 11 after the 8-byte header and
				// 3 more bytes.
				if (m_rxHeader.dataLength >= 3)
				{
					byte replyTableNo = m_rxBuf.GetByte(9);
					byte replySize = m_rxBuf.GetByte(10);

					// The echoed table number and size must match the request; a mismatch is
					// treated as fatal even though the reply was acknowledged.
					if (tableNo == replyTableNo && tableSize == replySize)
					{
						table.AddBytes(m_rxBuf.Bytes, 11, m_rxHeader.dataLength - 3);
					}
					else
					{
						m_log.Error("ReadTable", string.Format("Invalid table no./block={0}/{1} received, expected table no./block={2}/{3}",
							replyTableNo, replySize, tableNo, tableSize));
						m_response = Response.FatalError;
					}
				}
				else
				{
					m_log.Error("ReadTable", "Not enough data received");
					m_response = Response.FatalError;
				}
			}

			return m_response == Response.Acknowledge;
		}

		/// <summary>
		/// Writes a table to the carrier.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="tableNo">The table number.</param>
		/// <param name="tableSize">Size of the table.</param>
		/// <param name="table">The table.</param>
		/// <returns>Whether the table is written.</returns>
		public bool WriteTable(Address address, byte tableNo, byte tableSize, CommChannelBuffer table)
		{
			// Data length is the command byte, table number and size, plus the payload.
			// Convert.ToByte throws if that sum exceeds 255.
			MakePacketHeader(address, Request.WriteTable, Convert.ToByte(1 + 2 + table.Count));

			m_txBuf.AddByte(tableNo);
			m_txBuf.AddByte(tableSize);
			m_txBuf.Add(table);

			SendAndReceivePacket();

			// A write also needs Accepted status; an acknowledged reply always sets Accepted in
			// SendAndReceivePacket.
			return m_response == Response.Acknowledge && m_responseStatus == ResponseStatus.Accepted;
		}
		#endregion

		#region Private methods

		private ushort CalculateCRC(CommChannelBuffer buf, int count)
		{
			return m_crc16.Calculate(buf.Bytes, 0, count);
		}

		private ushort CalculateCRC(CommChannelBuffer buf)
		{
			return m_crc16.Calculate(buf.Bytes, 0, buf.Count);
		}

		/// <summary>
		/// Makes the protocol packet header to be transmitted.
		/// </summary>
		/// <param name="destAddr"></param>
		/// <param name="request"></param>
		/// <param name="dataLength">The data length field.</param>
		/// <remarks>
		/// On successful return populates the transmit buffer with a valid protocol header based on the
		/// specified command and with the data length field set as specified.
		/// </remarks>
		private void MakePacketHeader(Address destAddr, Request request, byte dataLength)
		{
			switch (destAddr)
			{
				case Address.Controller:
					m_txHeader.destAddr = ADDR_CARRIER_CONTROLLER;
					break;
				case Address.DataCorder:
					m_txHeader.destAddr = ADDR_CARRIER_DATACORDER;
					break;
				default:
					throw new ArgumentOutOfRangeException("destAddr");
			}


			m_txHeader.sourceAddr = ADDR_PSION;
			m_txHeader.dataLength = dataLength;
			// The bridge codes are fixed at 4 and 1 for every request.
			m_txHeader.bridgeCode1 = 4;
			m_txHeader.bridgeCode2 = 1;
			switch (request)
			{
				case Request.ReadTable:
					m_txHeader.command = CMD_READ_TABLE;
					break;
				case Request.WriteTable:
					m_txHeader.command = CMD_WRITE_TABLE;
					break;
				default:
					throw new ArgumentOutOfRangeException("request");
			}

			m_txHeader.ToBuffer(m_txBuf);
		}

		/// <summary>
		/// Given an internal code this method returns an enumerated Response Status.
		/// </summary>
		/// <param name="status">The internal code</param>
		/// <returns></returns>
		private ResponseStatus GetResponseStatus(byte status)
		{
			// Codes with no entry here map to Unknown and are logged; they do not throw.
			switch (status)
			{
				case 0x01:
					return ResponseStatus.NotImplemented;
				case 0x04:
					return ResponseStatus.TableNotDefined;
				case 0x10:
					return ResponseStatus.AccessDenied;
				case 0x12:
					return ResponseStatus.InvalidCRC;
				default:
					m_log.Warning("GetResponseStatus", string.Format("Unknown response status: 0x{0:X2}", status));
					return ResponseStatus.Unknown;
			}

		}

		/// <summary>
		/// Transmits the packet in the transmit buffer and waits for a response.
		/// Upon return the <see cref="LastResponse"/> property indicates the result.
		/// </summary>
		/// <returns>Whether the reception is a success</returns>
		/// <remarks>
		/// Prior to calling this method the caller should populate
		/// the transmit packet with the required request bytes.
		/// The reply packet is also loaded into the buffer.
		/// </remarks>
		private bool SendAndReceivePacket()
		{
			const int ACK_TIMEOUT = 500;
			const int DATA_RESPONSE_TIMEOUT = 2500;

			m_response = Response.Unknown;
			m_responseStatus = ResponseStatus.Unknown;

			// If the tick counter wraps and makes the delta negative, or 25 ms or more has passed,
			// the send goes out without waiting.
			int tickCount = Environment.TickCount;
			int delta = tickCount - m_lastTX;
			if (delta >= 0 && delta < 25)
			{
				Thread.Sleep(25 - delta);
			}

			// The CRC covers the header and payload already in the buffer and is appended last.
			// Calling this twice on one buffer would append a second CRC.
			m_txBuf.AddUShort(CalculateCRC(m_txBuf));

			// Try up to three times.

			int retry = 1;
			do
			{
				m_channel.Write(m_txBuf);

				do
				{
					// Waits up to 500 ms for the first reply byte. Leading zero bytes are dropped
					// and reading starts again, which restarts the wait.
					if (m_channel.Read(m_rxBuf, 1, ACK_TIMEOUT))
					{
						if (m_rxBuf[0] == 0x00)
						{
							// remove 0 and try read again from the start;
							m_rxBuf.Clear();
						}
					}
					else
					{
						// Each timeout counts as an attempt, and the packet is resent on the
						// second and third tries. After the third timeout the call gives up with
						// NoReply.
						retry++;
						if (retry <= 3)
						{
							m_log.Warning("SendAndReceivePacket", string.Format("TX try {0}, cmd was 0x{1:X2}", retry, m_txHeader.command));
							break;
						}

						m_log.Warning("SendAndReceivePacket", string.Format("Timeout reading first byte of HEADER, cmd was 0x{0:X2}", m_txHeader.command));
						m_response = Response.NoReply;
						return false;
					}
				} while (m_rxBuf.Count == 0);
			} while (m_rxBuf.Count == 0);

			// Read rest of the packet header.

			if (m_channel.Read(m_rxBuf, 7, ACK_TIMEOUT, true))
			{
				m_rxHeader.FromBuffer(m_rxBuf);
				// The reply is accepted only if addressed back to this end's address and bus; a
				// reply meant for another node is reported as NoReply.
				if (m_txHeader.sourceAddr == m_rxHeader.destAddr && m_txHeader.sourceBus == m_rxHeader.destBus)
				{
					// Source address and bus are the same as the transmitted packet destination address and bus.

					if (m_channel.Read(m_rxBuf, m_rxHeader.dataLength + 2, DATA_RESPONSE_TIMEOUT, true))
					{
						// Read packet data and CRC.

						ushort rxCRCCalculated = CalculateCRC(m_rxBuf, m_rxBuf.Count - 2);
						// The CRC is checked over every byte before the last two, so the header is
						// covered as well as the data.
						ushort rxCRC = m_rxBuf.GetUShort(m_rxBuf.Count - 2);

						if (rxCRCCalculated == rxCRC)
						{
							// Received CRC is the correct CRC.

							switch (m_rxHeader.command)
							{
								case CMD_ACK:
									m_response = Response.Acknowledge;
									m_responseStatus = ResponseStatus.Accepted;
									break;
								case CMD_NACK:
									m_response = Response.NotAcknowledge;
									// The status code of a NACK or Rejected reply sits at byte 8,
									// the first byte after the header.
									m_responseStatus = GetResponseStatus(m_rxBuf.GetByte(8));
									break;
								case CMD_REJECTED:
									m_response = Response.Rejected;
									m_responseStatus = GetResponseStatus(m_rxBuf.GetByte(8));
									break;
								// An unknown command leaves the response as Unknown, so the call
								// fails and the failure is logged below.
								default:
									m_log.Error("SendAndReceivePacket", string.Format("Unknown command received: 0x{0:X2}", m_rxHeader.command));
									break;
							}
						}
						else
						{
							m_log.Warning("SendAndReceivePacket", string.Format(
								"CRC error: rx CRC=0x{0:X4}, calculated CRC=0x{1:X4}", m_rxBuf.GetUShort(m_rxBuf.Count - 2), rxCRCCalculated));
							m_response = Response.NoReply;
						}
					}
					else
					{
						m_log.Warning("SendAndReceivePacket", string.Format("Timeout reading DATA and CRC, expeced data length={0}", m_rxHeader.dataLength));
						m_response = Response.NoReply;
					}
				}
				else
				{
					m_log.Warning("SendAndReceivePacket", string.Format(
						"Source / distination mismatch, tx=0x{0:X2}/0x{1:X2}, rx=0x{2:X2}/0x{3:X2}",
							m_txHeader.sourceAddr, m_txHeader.sourceBus, m_rxHeader.destAddr, m_rxHeader.destBus));
					m_response = Response.NoReply;
				}
			}
			else
			{
				m_log.Warning("SendAndReceivePacket", "Timeout reading HEADER");
				m_response = Response.NoReply;
			}

			switch (m_response)
			{
				case Response.Acknowledge:
					break;
				// NoReply was already logged at the point of failure, so it is not logged twice.
				case Response.NoReply:
					break;
				default:
					m_log.Warning("SendAndReceivePacket", string.Format(
						"Request failed: response={0}, responseStatus={1}", m_response, m_responseStatus));
					break;
			}

			// The timestamp is taken after the reply, so the 25 ms gap runs from the end of the
			// last exchange.
			m_lastTX = Environment.TickCount;

			return m_response == Response.Acknowledge;
		}

		#endregion
	}
}
