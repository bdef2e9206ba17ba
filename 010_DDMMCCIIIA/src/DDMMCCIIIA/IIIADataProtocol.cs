using System;
using System.Linq;

namespace DDMMCCIIIA
{
    /// <summary>
    /// Serial data protocol class.
    /// </summary>
    internal class IIIADataProtocol
    {
        #region Variables

        /// <summary>
        /// Start of text
        /// </summary>
        private const byte STX = 0x02;

        /// <summary>
        /// End of text
        /// </summary>
        private const byte ETX = 0x03;

        /// <summary>
        /// End of text block
        /// </summary>
        private const byte ETB = 0x17;

        /// <summary>
        /// Acknowledge
        /// </summary>
        private const byte ACK = 0x06;

        /// <summary>
        /// Not acknowledge
        /// </summary>
        private const byte NACK = 0x0F;

        /// <summary>
        /// Receive message result
        /// </summary>
        public enum ReceiveMsgResult
        {
            /// <summary>
            /// The ETX trailer ends the last frame of a reply.
            /// </summary>
            EndOfData,
            /// <summary>
            /// The ETB trailer means more frames of the same function follow.
            /// </summary>
            MoreData,
            /// <summary>
            /// A frame was read but was bad (no STX, wrong checksum, wrong function or wrong
            /// trailer); a NACK is sent for it.
            /// </summary>
            Unknown,
            /// <summary>
            /// Timeout. Nothing is sent back, since no frame was received.
            /// </summary>
            NoReply
        }

        /// <summary>
        /// Transmitted data buffer
        /// </summary>
        private readonly CommCore.CommChannelBuffer m_txMsg = null;

        /// <summary>
        /// Received data buffer
        /// </summary>
        private readonly CommCore.CommChannelBuffer m_rxMsg = null;

        /// <summary>
        /// Log
        /// </summary>
        private readonly Util.Log m_log= null;

        /// <summary>
        /// Channel to communicate through.
        /// </summary>
        private CommCore.CommChannel m_channel = null;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public IIIADataProtocol()
        {
            // 0x180 is 384 bytes, which holds the 177 byte outgoing frame and the 260 byte
            // incoming frame.
            m_txMsg = new CommCore.CommChannelBuffer(0x180, true);
            m_rxMsg = new CommCore.CommChannelBuffer(0x180, true);

            m_log = Util.LogManager.GetLogger(GetType());
        }

        #endregion

       #region Methods

        /// <summary>
        /// Last received message
        /// </summary>
        public CommCore.CommChannelBuffer LastReceivedMsg
        {
            // Returns the internal frame buffer itself, so its contents are replaced by the next
            // receive.
            get { return m_rxMsg; }
        }

        /// <summary>
        /// Initialize the protocol with a communication channel.
        /// </summary>
        /// <param name="channel">The channel to communicate through.</param>
        /// <returns>Returns true if successful.</returns>
        public bool Initialize(CommCore.CommChannel channel)
        {
            // Must be called before any send or receive, which use m_channel without a null check.
            m_channel = channel;

            return true;
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <returns>Returns true if successful.</returns>
        public bool SendMsg(byte function)
        {
            return SendMsgImpl(function, null);
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="txData">The data to send. Call to this object is not thread safe.</param>
        /// <returns>Returns true if successful.</returns>
        public bool SendMsg(byte function, CommCore.CommChannelBuffer txData)
        {
            return SendMsgImpl(function, txData);
        }
        
        /// <summary>
        /// Receive a message
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="rxData">The received data. Call to this object is not thread safe.</param>
        /// <returns>Returns true if successful.</returns>
        public ReceiveMsgResult ReceiveMsg(byte function, CommCore.CommChannelBuffer rxData)
        {
            return ReceiveMsgImpl(function, rxData);
        }

        /// <summary>
        /// Send a message and receive the response
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="rxData">The received data. Call to this object is not thread safe.</param>
        /// <returns>Returns true if successful.</returns>
        public bool SendAndReceiveMsg(byte function, CommCore.CommChannelBuffer rxData)
        {
            // Only a single frame ending in ETX counts as success; a MoreData reply returns false
            // here.
            return SendMsgImpl(function, null) &&
                   ReceiveMsgImpl(function, rxData) == ReceiveMsgResult.EndOfData;
        }

        /// <summary>
        /// Send a message and receive all responses
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="rxData">The received data. Call to this object is not thread safe.</param>
        /// <returns>Returns true if successful.</returns>
        public ReceiveMsgResult SendAndReceiveContinousMsg(byte function, CommCore.CommChannelBuffer rxData)
        {
            if (SendMsgImpl(function, null))
            {
                // Returns the result of the first frame only; the caller fetches the rest with
                // ReceiveMsg while it gets MoreData.
                return ReceiveMsgImpl(function, rxData);
            }

            // A failed send also reports Unknown, so callers cannot tell it apart from a bad reply
            // frame.
            return ReceiveMsgResult.Unknown;
        }

        /// <summary>
        /// Calculate the checksum from a portion of a buffer.
        /// The checksum is the sum of the data bytes, modulo 256.
        /// </summary>
        /// <param name="data">The buffer.</param>
        /// <param name="offset">The start offset when checksumming.</param>
        /// <param name="count">Number of bytes to checksum.</param>
        /// <returns>The checksum.</returns>
        private byte CalculateChecksum(CommCore.CommChannelBuffer data, int offset, int count)
        {
            // The byte sum wraps modulo 256; for example 0xF0 + 0x20 gives 0x10.
            byte sum = 0;

            for (int i = 0; i < count; i++)
                sum = (byte)((sum + data[offset + i]) & 0xFF);

            return sum;
        }

        /// <summary>
        /// Send a message. When sending, empty byte stuffing is used to align to an SPI protocol that can be used between LogMan II and PTMMCC MMCC board.
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="data">The data to send. Call to this object is not thread safe.</param>
        /// <returns>Returns true if successful.</returns>
        private bool SendMsgImpl(byte function, CommCore.CommChannelBuffer data)
        {
            byte[] reply = new byte[1];
            int tryCount = 0;

            m_txMsg.Clear();

            // Add the buffer
            m_txMsg.AddByte(STX);
            m_txMsg.AddByte(function);
            if (data != null)
            {
                   m_txMsg.Add(data);
            }
            
            // Add empty stuffing in order to prepare for sending with SPI protocol between
            // LogMan II and PTMMCC MMCC board
            while (m_txMsg.Count < 175)
            {
                m_txMsg.AddByte(0xFF);
            }

            // The checksum covers everything after STX and the function byte, the 0xFF padding
            // included.
            m_txMsg.AddByte(CalculateChecksum(m_txMsg, 2, m_txMsg.Count - 2));

            m_txMsg.AddByte(ETX);

            // Two attempts at most. A NACK, an unknown reply byte or a 1000 ms timeout each use up
            // one attempt.
            while( tryCount++ < 2 )
            {
                // Attempt to write
                m_channel.Write(m_txMsg);

                // Attempt to receive ACK/NACK reply
                if( m_channel.Read(reply, 0, 1, 1000) )
                {
                    switch( reply[0] )
                    {
                        case ACK:
                            return true;

                        case NACK:
                            m_log.Warning("SendMsgImpl", String.Format("Try {0}: NACK received as reponse to function 0x{1:X2} request", tryCount, function));
                            break;

                        default:
                            m_log.Error("SendMsgImpl", String.Format("Try {0}: Unknown ACK/NACK byte 0x{1:X2} received as reponse to function {2:X2} request", tryCount, reply[0], function));
                            break;
                    }
                }
                else
                {
                    m_log.Warning("SendMsgImpl", String.Format("Try {0}: Timeout reading ACK/NACK for function 0x{1:X2}", tryCount, function));
                }
            }

            return false;
        }

        /// <summary>
        /// Receive a message
        /// </summary>
        /// <param name="function">The message function.</param>
        /// <param name="data">The received data</param>
        /// <returns>Returns true if successful.</returns>
        private ReceiveMsgResult ReceiveMsgImpl(byte function, CommCore.CommChannelBuffer data)
        {
            ReceiveMsgResult result = ReceiveMsgResult.Unknown;

            // The caller's buffer is cleared before reading, so it is empty after every failed
            // receive.
            data.Clear();
            result = ReceiveMsgResult.Unknown;

            // Manual timeout of 1.5s or until buffer is full, which is SPI transaction size 260 bytes.
            if (m_channel.Read(m_rxMsg, 260, 1500))
            {
                if (m_rxMsg[0] == STX)
                {
                    // The checksum covers the bytes between the function byte and the last two
                    // bytes, the checksum and the trailer, mirroring how frames are sent.
                    if (CalculateChecksum(m_rxMsg, 2, m_rxMsg.Count - 4) == m_rxMsg[m_rxMsg.Count - 2])
                    {
                        if (m_rxMsg[1] == function)
                        {
                            // The caller receives only the payload: STX, function, checksum and
                            // trailer are removed.
                            data.AddBytes(m_rxMsg.Bytes, 2, m_rxMsg.Count - 4 );
                            switch (m_rxMsg[m_rxMsg.Count - 1])
                            {
                                case ETX:
                                    result = ReceiveMsgResult.EndOfData;
                                    break;

                                case ETB:
                                    result = ReceiveMsgResult.MoreData;
                                    break;

                                default:
                                    m_log.Error("ReceiveMsgImpl", String.Format("Unknown 'last byte' received: 0x{0:X2}, function: 0x{1:X2}", m_rxMsg[m_rxMsg.Count - 1], function));
                                    result = ReceiveMsgResult.Unknown;
                                    break;
                            }
                        }
                        else
                            m_log.Error("ReceiveMsgImpl", String.Format("Wrong function received: 0x{0:X2}, expected: 0x{1:X2}", m_rxMsg[1], function));
                    }
                    else
                    {
                        m_log.Warning("ReceiveMsgImpl", String.Format("Invalid checksum, function: 0x{0:X2}", function));
                    }
                }
                else
                {
                    m_log.Error("ReceiveMsgImpl", String.Format("STX not received as the first byte, function: 0x{0:X2}", function));
                }
            }
            else
            {
                m_log.Warning("ReceiveMsgImpl", String.Format("Timeout reading message, function: 0x{0:X2}", function));
                result = ReceiveMsgResult.NoReply;
            }

            // ACK or NACK the received data
            switch (result)
            {
                case ReceiveMsgResult.EndOfData:
                case ReceiveMsgResult.MoreData:
                    m_channel.Write(new byte[] { ACK });
                    break;

                case ReceiveMsgResult.NoReply:
                    break;

                default:
                    m_channel.Write(new byte[] { NACK });
                    break;
            }

            return result;
        }
        #endregion
    }
}
