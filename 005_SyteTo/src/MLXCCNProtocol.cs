using System;
using System.Diagnostics;
using System.Threading;
using CommCore;
using DDCore;
using Interfaces;
using Util;

namespace SyteTo
{
    #region Class MLXCCNProtocol

    /// <summary>
    /// Class running the Carrier ML1 protocol
    /// </summary>
    internal sealed class MLXCCNProtocol
    {
        #region Enums

        /// <summary>
        /// Device addresses, we are only interested of the Carrier controller.
        /// </summary>
        public enum Address
        {
            Controller = 0,
            DataCorder
        }

        /// <summary>
        /// Requests that can be sent to the device.
        /// </summary>
        private enum Request
        {
            ReadTable = 0,
            WriteTable = 1,
        }

        /// <summary>
        /// The most recent response status of the most recent request.
        /// </summary>
        public enum ResponseStatus
        {
            /// <summary>
            /// Request accepted, no problems.
            /// </summary>
            Accepted = 0,

            /// <summary>
            /// Request denied because command not (yet) implemented.
            /// </summary>
            NotImplemented,

            /// <summary>
            /// Request denied because Modbus table not defined.
            /// </summary>
            TableNotDefined,

            /// <summary>
            /// Request denied because access to Modbus table denied.
            /// </summary>
            AccessDenied,

            /// <summary>
            /// Request denied because CRC failed.
            /// </summary>
            InvalidCRC,

            /// <summary>
            /// Request denied because of unknown reasons.
            /// </summary>
            Unknown,
        }

        /// <summary>
        /// The most recent response of the most recent request.
        /// </summary>
        public enum Response
        {
            /// <summary>
            /// Request accepted.
            /// </summary>
            Acknowledge,

            /// <summary>
            /// Request not accepted.
            /// </summary>
            NotAcknowledge,

            /// <summary>
            /// Request rejected.
            /// </summary>
            Rejected,

            /// <summary>
            /// No response received.
            /// </summary>
            NoReply,

            /// <summary>
            /// Unknown response received like a reply to a different request than expected, or a wrong device to device communication.
            /// </summary>
            Unknown,

            /// <summary>
            /// A fatal error happened.
            /// </summary>
            FatalError,
        }

        #endregion Enums

        #region Constants

        // Carrier ML1 machines ID bytes.
        private const byte ADDR_PSION = 0x02;
        /// <summary>
        /// Destination byte placed in the header for Address.Controller; MakePacketHeader maps the
        /// enum to this value.
        /// </summary>
        private const byte ADDR_CARRIER_CONTROLLER = 0x24;
        /// <summary>
        /// Destination byte placed in the header for Address.DataCorder.
        /// </summary>
        private const byte ADDR_CARRIER_DATACORDER = 0x30;
        /// <summary>
        /// Command bytes sent in header byte 7; replies carry CMD_ACK, CMD_NACK or CMD_REJECTED in
        /// the same position.
        /// </summary>
        private const byte CMD_READ_TABLE = 11;
        private const byte CMD_WRITE_TABLE = 12;
        private const byte CMD_ACK = 6;
        private const byte CMD_NACK = 15;
        private const byte CMD_REJECTED = 21;

        #endregion Constants

        #region Private members

        /// <summary>
        /// Trace messages.
        /// </summary>
        private readonly Log m_log;

        /// <summary>
        /// Data buffers for communication.
        /// </summary>
        private readonly CommChannelBuffer m_txBuf;
        private readonly CommChannelBuffer m_rxBuf;
        private readonly CRC16 m_crc16;

        /// <summary>
        /// TX and RX packet header.
        /// </summary>
        private Header m_txHeader, m_rxHeader;
        
        /// <summary>
        /// Communication channel to use.
        /// </summary>
        private CommChannel m_channel;

        /// <summary>
        /// Response statuses.
        /// </summary>
        private Response m_response;
        private ResponseStatus m_responseStatus;

        /// <summary>
        /// The time the last TX was made (in milliseconds).
        /// Needed for timing control.
        /// </summary>
        private int m_lastTX;

        #endregion Private members

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public MLXCCNProtocol()
        {
            m_log = LogManager.GetLogger(GetType());
            // Both buffers hold 512 bytes; a packet is an 8-byte header, at most 255 data bytes
            // (dataLength is one byte) and a 2-byte CRC, so 265 at most.
            m_txBuf = new CommChannelBuffer(512, true);
            m_rxBuf = new CommChannelBuffer(512, true);
            m_crc16 = new CRC16();
            m_txHeader = new Header();
            m_rxHeader = new Header();
            m_response = Response.Unknown;
            m_responseStatus = ResponseStatus.Unknown;
            // Starting from the current tick makes the first request also wait out the 25 ms gap.
            m_lastTX = Environment.TickCount;
        }

        #endregion Constructor

        #region public properties

        /// <summary>
        /// Gets the last response.
        /// </summary>
        public Response LastResponse
        {
            get{ return m_response; }
        }

        /// <summary>
        /// Gets the reason in case the last response was negative.
        /// </summary>
        public ResponseStatus LastResponseStatus
        {
            get{ return m_responseStatus; }
        }

        #endregion public properties

        #region Public methods

        /// <summary>
        /// Initialize the protocol with the serial port to use.
        /// </summary>
        /// <param name="channel">The channel for communication.</param>
        /// <returns>True if successful.</returns>
        public bool Initialize(CommChannel channel)
        {
            m_channel = channel;
            return true;
        }

        /// <summary>
        /// Reads a Modbus table from the Carrier ML1 Controller.
        /// </summary>
        /// <param name="address">Address we talk to, either the ML1 Controller or the DataCorder.</param>
        /// <param name="tableNo">Address of the table to read.</param>
        /// <param name="tableBlock">Address of the table block to read (server dependent).</param>
        /// <param name="table">The table data.</param>
        /// <returns>True if successful.</returns>
        public bool ReadTable(Address address, ushort tableNo, byte tableBlock, CommChannelBuffer table)
        {
            // The output is cleared first so a failed read leaves it empty rather than holding
            // stale data.
            table.Clear();
            // Data length 3 covers the two table-number bytes and the block byte; the reply
            // repeats these three before the table data.
            MakePacketHeader(address, Request.ReadTable, 3);
            // Table number goes out big-endian, high byte first.
            m_txBuf.AddByte(Convert.ToByte(tableNo >> 8));
            m_txBuf.AddByte(Convert.ToByte(tableNo & 0xff));
            m_txBuf.AddByte(tableBlock);

            if(SendAndReceivePacket())
            {
                // Verify data.
                if(m_rxHeader.dataLength >= 3)
                {
                    // Reply data starts at offset 8, straight after the 8-byte header, with the
                    // table number big-endian at 8..9 and the block at 10.
                    ushort rxTableNo = Convert.ToUInt16((m_rxBuf[8] << 8) + m_rxBuf[9]);
                    byte rxTableBlock = m_rxBuf[10];
                    // A reply for another table or block is treated as fatal, so data meant for a
                    // different request is never copied out.
                    if(tableNo == rxTableNo && tableBlock == rxTableBlock)
                    {
                        // Table data starts at offset 11; for example dataLength 35 gives 32 table
                        // bytes.
                        table.AddBytes(m_rxBuf.Bytes, 11, m_rxHeader.dataLength - 3);
                    }
                    else
                    {
                        m_log.Error("ReadTable", string.Format("Invalid table no./block={0}/{1} received, expected table no./block={2}/{3}", rxTableNo, rxTableBlock, tableNo, tableBlock));
                        m_response = Response.FatalError;
                    }
                }
                else
                {
                    m_log.Error("ReadTable", "Not enough data received");
                    m_response = Response.FatalError;
                }
            }

            // Acknowledge is only left standing when the reply passed the checks above, since each
            // failure overwrites it.
            return (m_response == Response.Acknowledge ? true : false);
        }

        /// <summary>
        /// Writes a Modbus table to the Carrier ML1 Controller.
        /// </summary>
        /// <param name="address">Address we talk to, either the ML1 Controller or the DataCorder.</param>
        /// <param name="tableNo">Address of the table to write.</param>
        /// <param name="tableBlock">Address of the table block to write (server dependent).</param>
        /// <param name="table">The table data.</param>
        /// <returns>True if successful.</returns>
        public bool WriteTable(Address address, ushort tableNo, byte tableBlock, CommChannelBuffer table)
        {
            // Convert.ToByte throws OverflowException when table.Count is above 252, because the
            // length field is one byte.
            MakePacketHeader(address, Request.WriteTable, Convert.ToByte(3 + table.Count));
            m_txBuf.AddByte(Convert.ToByte(tableNo >> 8));
            m_txBuf.AddByte(Convert.ToByte(tableNo & 0xff));
            m_txBuf.AddByte(tableBlock);
            m_txBuf.Add(table);

            SendAndReceivePacket();

            // Unlike ReadTable, success here also requires the status Accepted.
            return (m_response == Response.Acknowledge && m_responseStatus == ResponseStatus.Accepted ? true : false);
        } 
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Calculates the CRC of the first count bytes in buf.
        /// </summary>
        /// <param name="buf">CommChannelBuffer object containing data.</param>
        /// <param name="count">Number of bytes to use for calculation.</param>
        /// <returns>The CRC.</returns>
        private ushort CalculateCRC(CommChannelBuffer buf, int count)
        {
            // Covers bytes 0..count-1, so a trailing received CRC can be left out of the sum.
            return m_crc16.Calculate(buf.Bytes, 0, count);
        }

        /// <summary>
        /// Calculates the CRC of buf.
        /// </summary>
        /// <param name="buf">CommChannelBuffer object containing data.</param>
        /// <returns>The CRC.</returns>
        private ushort CalculateCRC(CommChannelBuffer buf)
        {
            // Covers the whole buffer; used on the TX buffer before its CRC is appended.
            return m_crc16.Calculate(buf.Bytes, 0, buf.Count);
        }

        /// <summary>
        /// Creates the packet header in the TX buffer.
        /// </summary>
        /// <param name="destAddr">Destination address for this request.</param>
        /// <param name="request">The request.</param>
        /// <param name="dataLength">Length of the packet.</param>
        private void MakePacketHeader(Address destAddr, Request request, byte dataLength)
        {
            // An Address value outside the enum is rejected here, before anything is written to
            // the TX buffer.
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
            m_txHeader.destBus = 0x00;
            m_txHeader.sourceAddr = ADDR_PSION;
            m_txHeader.sourceBus = 0x00;
            m_txHeader.dataLength = dataLength;
            m_txHeader.dummy1 = 0x00;
            m_txHeader.dummy2 = 0x00;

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

            // ToBuffer clears m_txBuf, so the header must be built before any payload bytes are
            // added.
            m_txHeader.ToBuffer(m_txBuf);
        }

        /// <summary>
        /// Converts a status received from the ML1 Controller to its ResponseStatus enum.
        /// </summary>
        /// <param name="status">The status value to convert.</param>
        /// <returns>The response status.</returns>
        private ResponseStatus GetResponseStatus(byte status)
        {
            // Status byte taken from reply offset 8, the first data byte after the header.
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

        #region Communication methods
        /// <summary>
        /// Sends a request to the device, and wait for a reply.
        /// </summary>
        /// <returns>True if successful.</returns>
        private bool SendAndReceivePacket()
        {
            // Initial states.
            m_response = Response.Unknown;
            m_responseStatus = ResponseStatus.Unknown;

            // Wait 25ms since last TX (if any) on this bus before sending next request.
            int dt = Environment.TickCount - m_lastTX;
            // The 25 ms gap applies only while 0 <= dt < 25; a negative dt from TickCount wrapping
            // skips the wait instead of sleeping too long.
            if(dt >= 0 && dt < 25)
            {
                Thread.Sleep(25 - dt);
            }

            // Append CRC.
            m_txBuf.AddUShort(CalculateCRC(m_txBuf));

            // Transmit.
            int tryCount = 1;
            do
            {
                // The same buffer, CRC included, is resent on each retry, so it must not be
                // changed inside this loop.
                m_channel.Write(m_txBuf);

                // Look for a reply.
                // Read bytes (until data is being received) until we find one which is not a 0x00.
                // This is the must be the start byte of a packet.
                do
                {
                    // Reads one byte with a 500 ms timeout; a timeout leaves m_rxBuf empty, which
                    // is what makes the outer loop resend.
                    if(m_channel.Read(m_rxBuf, 1, 500) == false)
                    {
                        // Up to three transmissions in all; the third timeout gives up with
                        // NoReply.
                        if(++tryCount <= 3)
                        {
                            m_log.Warning("SendAndReceivePacket", string.Format("TX try {0}, cmd was 0x{1:X2}", tryCount, m_txHeader.command));
                            break;      // Try again from start.
                        }
                        else
                        {
                            m_log.Warning("SendAndReceivePacket", string.Format("Timeout reading first byte of HEADER, cmd was 0x{0:X2}", m_txHeader.command));
                            m_response = Response.NoReply;
                            return false;
                        }
                    }
                    else if (m_rxBuf[0] == 0x00)
                    {
                        // Leading zero bytes are dropped so the first non-zero byte is taken as
                        // the start of the header.
                        m_rxBuf.Clear();     // Discard this character, we do not need it.
                    }
                } while(m_rxBuf.Count == 0);
            } while(m_rxBuf.Count == 0);     // Try again from start.

            // Read rest of re-transmitted header (7 bytes).
            if(m_channel.Read(m_rxBuf, 7, 500, true))
            {
                m_rxHeader.FromBuffer(m_rxBuf);
                // A reply is only taken as ours when it is addressed to the sender of the request.
                if(m_txHeader.sourceAddr == m_rxHeader.destAddr && m_txHeader.sourceBus == m_rxHeader.destBus)
                {
                    // Read response data plus CRC.
                    if(m_channel.Read(m_rxBuf, m_rxHeader.dataLength + 2, 2500, true))
                    {
                        // Verify CRC.
                        ushort calculatedCRC = CalculateCRC(m_rxBuf, m_rxBuf.Count - 2);
                        // Received CRC is the last two bytes; GetUShort must read them in the same
                        // byte order AddUShort wrote them.
                        ushort rxCRC = m_rxBuf.GetUShort(m_rxBuf.Count - 2);
                        if(calculatedCRC == rxCRC)
                        {
                            // Analyze response.
                            switch (m_rxHeader.command)
                            {
                                case CMD_ACK:
                                    m_response = Response.Acknowledge;
                                    m_responseStatus = ResponseStatus.Accepted;
                                    break;
                                case CMD_NACK:
                                    m_response = Response.NotAcknowledge;
                                    // NACK and REJECTED carry their reason in the first data byte,
                                    // offset 8.
                                    m_responseStatus = GetResponseStatus(m_rxBuf[8]);
                                    break;
                                case CMD_REJECTED:
                                    m_response = Response.Rejected;
                                    m_responseStatus = GetResponseStatus(m_rxBuf[8]);
                                    break;
                                // An unknown command leaves m_response at Unknown, so the request
                                // counts as failed.
                                default:
                                    m_log.Error("SendAndReceivePacket", string.Format("Unknown command received: 0x{0:X2}", m_rxHeader.command));
                                    break;
                            }
                        }
                        else
                        {
                            m_log.Warning("SendAndReceivePacket", string.Format("CRC error: rx CRC=0x{0:X4}, calculated CRC=0x{1:X4}", m_rxBuf.GetUShort(m_rxBuf.Count - 2), calculatedCRC));
                            // A CRC error is reported as NoReply rather than as a separate
                            // outcome.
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
                    m_log.Warning("SendAndReceivePacket", string.Format("Source / distination mismatch, tx=0x{0:X2}/0x{1:X2}, rx=0x{2:X2}/0x{3:X2}", m_txHeader.sourceAddr, m_txHeader.sourceBus, m_rxHeader.destAddr, m_rxHeader.destBus));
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
                case Response.NoReply:
                        break;
                default:
                        m_log.Warning("SendAndReceivePacket", string.Format("Request failed: response={0}, responseStatus={1}", m_response, m_responseStatus));
                    break;
            }
            // Updated after the reply, not after the write, so the 25 ms gap is counted from the
            // end of the exchange.
            m_lastTX = Environment.TickCount;

            return (m_response == Response.Acknowledge ? true : false);
        }
        #endregion Communication methods
        #endregion Private methods

        #region Structures

        /// <summary>
        /// Packet header.
        /// </summary>
        private struct Header
        {
            // Packet header.
            public byte destAddr;
            public byte destBus;
            public byte sourceAddr;
            public byte sourceBus;
            public byte dataLength;
            public byte dummy1;
            public byte dummy2;
            public byte command;

            /// <summary>
            /// Fills the header fields by values from a buffer.
            /// </summary>
            /// <param name="buf">The buffer with the header values</param>
            internal void FromBuffer(CommChannelBuffer buf)
            {
                // Exactly 8 bytes are required; the caller must have read header bytes only, with
                // no data yet.
                if(buf.Count == 8)
                {
                    destAddr = buf[0];
                    destBus = buf[1];
                    sourceAddr = buf[2];
                    sourceBus = buf[3];
                    dataLength = buf[4];
                    dummy1 = buf[5];
                    dummy2 = buf[6];
                    command = buf[7];
                }
                else
                {
                    throw new ArgumentOutOfRangeException("buf must contain exactly 8 bytes");
                }
            }

            /// <summary>
            /// Writes the header fields to a buffer.
            /// </summary>
            /// <param name="buf">The buffer to receive the header values</param>
            internal void ToBuffer(CommChannelBuffer buf)
            {
                // Clears the buffer first, so the header always starts at offset 0 and any earlier
                // content is lost.
                buf.Clear();
                buf.AddByte(destAddr);
                buf.AddByte(destBus);
                buf.AddByte(sourceAddr);
                buf.AddByte(sourceBus);
                buf.AddByte(dataLength);
                buf.AddByte(dummy1);
                buf.AddByte(dummy2);
                buf.AddByte(command);
            }
        }
        #endregion Structures
    }
    #endregion Class MLXCCNProtocol
}
