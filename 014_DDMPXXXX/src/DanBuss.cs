/*
 * Runs a master-side bus exchange over a CommChannel. Each transfer starts with two zero sync
 * bytes sent under space parity, then a call block (address, doubled length, CRC8) answered by a
 * two-byte answer block, then the CRC16-protected message and a one-byte acknowledgement.
 * SendAndReceiveMsg goes further: it polls with token call blocks until the master token is
 * granted, reads the reply whose length came in that token answer, acknowledges it and waits for
 * the bus-free byte. Every helper clears and reuses the same two 256-byte buffers, so calls must
 * not overlap, and Initialize must run first so the channel is set.
 */
using System;
using CommCore;
using CommRS232;
using Util;


namespace DDMPXXXX
{
    /// <summary>
    /// Concrete implementation of the Dan-Buss communication protocol for inter-processor
    /// communication.
    /// </summary>
    internal sealed class DanBuss
    {
        #region Constructor(s)
        public DanBuss()
        {
            m_txBuf = new CommChannelBuffer(256, false);
            m_rxBuf = new CommChannelBuffer(256, false);
            m_log = LogManager.GetLogger(GetType());
        }
        #endregion Constructor(s)

        #region Public Methods
        /// <summary>
        /// Initialize the communication protocol with the supplied communication channel.
        /// </summary>
        public bool Initialize(CommChannel channel)
        {
            // The channel is kept even when it is not RS-232, so transfers still run but without
            // parity switching; the return value only reports whether the RS-232 path is
            // available.
            m_channel = channel;
            if (channel is RS232CommChannel)
                m_rs232Channel = channel as RS232CommChannel;
            else
                m_rs232Channel = null;
            return (m_rs232Channel != null);
        }
        #endregion Public Methods

        #region Private Methods

        private void AddCRC8()
        {
            m_txBuf.AddByte(CRC.CRC8(m_txBuf.Bytes, m_txBuf.Count));
        }

        private void AddCRC16()
        {
            m_txBuf.AddUShort(CRC.CRC16(m_txBuf.Bytes, m_txBuf.Count));
        }

        private bool VerifyCRC8()
        {
            return CRC.CRC8(m_rxBuf.Bytes, m_rxBuf.Count - 1) == m_rxBuf.Bytes[m_rxBuf.Count - 1];
        }

        /// <summary>
        /// Takes the last two received bytes as the CRC16 and compares them with a CRC16 over the
        /// rest, e.g. for an 11-byte read the CRC covers bytes 0 to 8 and is read from offset 9.
        /// </summary>
        private bool VerifyCRC16()
        {
            UInt16 crc1 = CRC.CRC16(m_rxBuf.Bytes, m_rxBuf.Count - 2);
            UInt16 crc2 = m_rxBuf.GetUShort(m_rxBuf.Count - 2);
            return crc1 == crc2;
        }

        /// <summary>
        /// The two zero bytes go out with space parity, and the 5 ms and 10 ms pauses keep the
        /// parity change apart from the write; parity is then set to None, not to whatever it was
        /// before.
        /// </summary>
        private void TxSync()
        {
            if (m_rs232Channel != null)
                m_rs232Channel.Parity = Parity.Space;
            System.Threading.Thread.Sleep(5);
            m_txBuf.Clear();
            m_txBuf.AddByte(TOKEN_0);
            m_txBuf.AddByte(TOKEN_0);
            m_channel.Write(m_txBuf);
            System.Threading.Thread.Sleep(10);
            if (m_rs232Channel != null)
                m_rs232Channel.Parity = Parity.None;
        }

        /// <summary>
        /// The length byte carries twice the message length, e.g. a 9-byte telegram gives 18
        /// (0x12); Convert.ToByte throws OverflowException above 127 bytes, so longer messages
        /// cannot be dialled.
        /// </summary>
        private void TxCallBlock(byte slaveAddress, int messageLength)
        {
            m_txBuf.Clear();
            m_txBuf.AddByte(slaveAddress);
            m_txBuf.AddByte(Convert.ToByte(2 * messageLength));
            AddCRC8();
            m_channel.Write(m_txBuf);
        }

        private bool RxAck()
        {
            // Succeeds only if one byte arrives within the 2500 timeout and equals ACK_POSITIVE; a
            // negative ack and a timeout both give false.
            return m_channel.Read(m_rxBuf, 1, 2500) && m_rxBuf[0] == ACK_POSITIVE;
        }

        /// <summary>
        /// Reads the two-byte answer (value plus CRC8) and maps it to a local result code; 0 means
        /// read failure, bad CRC or an unknown selector. The first byte stays in m_rxBuf, which
        /// SendAndReceiveMsg relies on.
        /// </summary>
        private byte RxAnswerBlock(byte cmdAddr)
        {
            if (!m_channel.Read(m_rxBuf, 2, 1000) || !VerifyCRC8())
                return 0;

            if (cmdAddr == DIAL_0)
            {
                // Only the lowest bit counts for a dial: 0x03 gives RECEIVE_MSG, 0x02 gives
                // REJECT_MSG.
                if ((m_rxBuf[0] & DIAL_0) == DIAL_0)
                    return RECEIVE_MSG;
                else
                    return REJECT_MSG;
            }

            if (cmdAddr == TOKEN_0)
            {
                if (m_rxBuf[0] == TOKEN_0)
                    return RETURN_TOKEN;
                if (m_rxBuf[0] == 1)
                    return SEND_SLAVE;
                // Any answer other than 0 or 1 is taken as the master token, and that byte then
                // holds the doubled length of the reply.
                return SEND_MASTER;
            }

            return 0;
        }

        private bool WaitOnSendMasterToken()
        {
            // The pre-decrement makes this 99 attempts, each a full sync, an empty token call
            // block and an answer read, with 25 ms between failures.
            int retries = 100;
            int counter = 0;
            while (--retries > 0)
            {
                TxSync();
                TxCallBlock(TOKEN_0, 0);
                if (RxAnswerBlock(TOKEN_0) == SEND_MASTER)
                {
                    if (counter > 1)
                        m_log.Warning("WaitOnSendMasterToken", String.Format("SEND_MASTER token received after {0} retries", counter));
                    return true;
                }
                counter++;
                System.Threading.Thread.Sleep(25);
            }
            m_log.Error("WaitOnSendMasterToken", "SEND_MASTER token not received");
            return false;
        }

        private void TxAck(bool positive)
        {
            m_txBuf.Clear();
            m_txBuf.AddByte(positive ? ACK_POSITIVE : ACK_NEGATIVE);
            m_channel.Write(m_txBuf);
        }

        /// <summary>
        /// A zero byte within the 100 timeout means bus free; a nonzero byte is logged and fails; a
        /// timeout is only warned about and counts as success.
        /// </summary>
        private bool RxBusFree()
        {
            if (m_channel.Read(m_rxBuf, 1, 100))
            {
                if (m_rxBuf[0] == 0x00)
                    return true;
                m_log.Error("RxBusFree", String.Format("Illegal 'bus free' byte received: 0x{0:X2}", m_rxBuf[0]));
            }
            else
            {
                m_log.Warning("RxBusFree", "Timeout receiving bus free!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Send a message and receive a reply from the channel.
        /// </summary>
        /// <param name="txMsg">The message to send.</param>
        /// <param name="rxMsg">The message to receive.</param>
        /// <returns>True on success, false on failure.</returns>
        public bool SendAndReceiveMsg(CommChannelBuffer txMsg, CommChannelBuffer rxMsg)
        {
            bool status = false;

            // Cleared first so every early failure returns an empty reply; once the reply is
            // copied, a missing bus-free byte still returns false with data left in rxMsg.
            rxMsg.Clear();

            TxSync();                                               // Send Tx sync.
            TxCallBlock(DIAL_0, txMsg.Count);                      // Send call block.
            int msgRetVal = RxAnswerBlock(DIAL_0);
            if (msgRetVal == RECEIVE_MSG)                         // Rx. answer block.
            {
                m_txBuf.Clear();
                m_txBuf.Add(txMsg);
                AddCRC16();
                m_channel.Write(m_txBuf);                           // Send message.
                if (RxAck())                                        // Rx. message Ack pos.
                {
                    if (WaitOnSendMasterToken())                    // Rx. send master token.
                    {
                        TxAck(true);                                // Send ack.
                        // m_rxBuf[0] is still the token answer byte from WaitOnSendMasterToken;
                        // e.g. 0x12 gives 9 data bytes, and 11 bytes are read to include the
                        // CRC16.
                        int lengthRead = m_rxBuf[0] >> 1;             // Le={Li/2}
                        if (m_channel.Read(m_rxBuf, lengthRead + 2, 2500)) // Rx. message.
                        {
                            if (VerifyCRC16())                    // Compare CRC16 in message.
                            {
                                rxMsg.AddBytes(m_rxBuf.Bytes, 0, lengthRead);
                                TxAck(true);                                // Send ack.
                                if (RxBusFree())                            // Rx. bus free.
                                {
                                    status = true;
                                }
                                else
                                    m_log.Warning("SendAndReceiveMsg", "Bus free NOT received after TX ACK POSITIVE");
                            }
                            else
                            {
                                TxAck(false);                           // Send ack NOT.
                                m_log.Error("SendAndReceiveMsg", "CRC 16 error");
                                if (!RxBusFree())                       // Rx. bus free.
                                    m_log.Warning("SendAndReceiveMsg", "Bus free NOT received after TX ACK NEGATIVE");
                            }
                        }
                        else
                            m_log.Warning("SendAndReceiveMsg", "Timeout reading message");
                    }
                    else
                        m_log.Warning("SendAndReceiveMsg", "WaitOnAckToken failed");
                }
                else
                    m_log.Warning("SendAndReceiveMsg", "RxAck failed");
            }
            else
                m_log.Warning("SendAndReceiveMsg", String.Format("RxAnswerBlock FAILED, value={0}", msgRetVal));
            return status;
        }

        /// <summary>
        /// Sends the supplied message but do not await any reply.
        /// </summary>
        /// <param name="txMsg">The message to send.</param>
        /// <returns>True on success, false on failure.</returns>
        public bool SendAndReceiveAck(CommChannelBuffer txMsg)
        {
            bool status = false;

            TxSync();
            TxCallBlock(DIAL_0, txMsg.Count);
            if (RxAnswerBlock(DIAL_0) == RECEIVE_MSG)
            {
                m_txBuf.Clear();
                m_txBuf.Add(txMsg);
                AddCRC16();
                m_channel.Write(m_txBuf);
                status = RxAck();
            }
            else
                m_log.Warning("SendAndReceiveAck", "RxAnswerBlock FAILED");
            return status;
        }
        #endregion Private Methods

        #region Constants
        /// <summary>
        /// Each value serves twice: as the address byte of the call block and as the selector
        /// telling RxAnswerBlock how to read the answer.
        /// </summary>
        private const byte DIAL_0 = 0x01;
        private const byte TOKEN_0 = 0x00;

        // Token messages.
        private const byte RECEIVE_MSG = 1;
        /// <summary>
        /// Like RECEIVE_MSG above, these are codes returned by RxAnswerBlock and compared locally,
        /// not bytes sent on the bus; 0 is left for failure.
        /// </summary>
        private const byte REJECT_MSG = 2;
        private const byte RETURN_TOKEN = 3;
        private const byte SEND_MASTER = 4;
        private const byte SEND_SLAVE = 5;

        private const byte ACK_POSITIVE = 0x0F;
        private const byte ACK_NEGATIVE = 0xF0;
        #endregion Constants

        #region Fields
        private readonly CommChannelBuffer m_txBuf;
        private readonly CommChannelBuffer m_rxBuf;
        private readonly Log m_log;
        private CommChannel m_channel;
        private RS232CommChannel m_rs232Channel;
        #endregion Fields
    }
}
