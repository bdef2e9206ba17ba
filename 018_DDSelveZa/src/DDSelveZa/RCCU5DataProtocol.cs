/*
 * Frames, sends and checks telegrams on a channel. An outgoing telegram is two SYNC bytes, the
 * message type, any command and data bytes, and a CRC16. The reply is found by hunting for two
 * SYNC bytes; then its type, the expected number of data bytes and its CRC are read and checked,
 * with up to three tries. Initialize must run first to set the channel, and the two telegram
 * buffers are reused by every call, so one exchange must end before the next begins.
 */
using System;
using System.Threading;

using CommCore;
using DDCore;
using Util;

namespace DDSelveZa
{
    internal class RCCU5DataProtocol
    {
        #region --- Constants -------------------------------------------------

        private const byte SYNC = 0x16;

        #endregion Constants
        #region --- Members ---------------------------------------------------

        private readonly CommChannelBuffer m_txTlg;
        private readonly CommChannelBuffer m_rxTlg;
        private readonly CRC16 m_crc16;
        private readonly Log m_log;
        private CommChannel m_channel;

        #endregion Members
        #region --- Construction ----------------------------------------------

        public RCCU5DataProtocol()
        {
            m_txTlg = new CommChannelBuffer(256, true);
            m_rxTlg = new CommChannelBuffer(256, true);

            m_crc16 = new CRC16();
            m_log = LogManager.GetLogger(this.GetType());
        } //RCCU5DataProtocol

        #endregion Construction
        #region --- Interface -------------------------------------------------

        public bool Initialize(CommChannel channel)
        {
            m_channel = channel;
            return true;
        } //Initialize

        /// <summary>
        /// Builds the telegram in m_txTlg and hands it to the private overload. On success it
        /// copies just the ReplyDataCount data bytes, which start at index 3 after the SYNC pair
        /// and the type byte, into rxData; with rxData null the reply is checked but dropped.
        /// </summary>
        public bool SendAndReceiveTelegram(CommandStruct commandStruct, CommChannelBuffer txData, CommChannelBuffer rxData)
        {
            m_txTlg.Clear();
            m_txTlg.AddByte(SYNC);
            m_txTlg.AddByte(SYNC);
            m_txTlg.AddByte(commandStruct.MessageType);
            if (commandStruct.Command != null)
            {
                m_txTlg.AddBytes(commandStruct.Command);
            } //if
            if (txData != null)
            {
                m_txTlg.Add(txData);
            } //if
            // The CRC starts at index 2, so it covers type, command and data but not the SYNC
            // pair; with no command or data it spans a single byte.
            m_txTlg.AddUShort(CalculateCRC16(m_txTlg, 2, (m_txTlg.Count - 2)));

            if (this.SendAndReceiveTelegram(commandStruct.ReplyCommand, commandStruct.ReplyDataCount))
            {
                if (rxData != null)
                {
                    rxData.Clear();
                    rxData.AddBytes(m_rxTlg.Bytes, 3, commandStruct.ReplyDataCount);
                }

                return true;
            }
            return false;

        } //SendAndReceiveTelegram

        #endregion Interface
        #region --- Auxiliary Methods -----------------------------------------

        private ushort CalculateCRC16(CommChannelBuffer data, int offset, int count)
        {
            return m_crc16.Calculate(data.Bytes, offset, count);
        } //CalculateCRC16

        /// <summary>
        /// Waits at most 6000 ms in all for two SYNC bytes in a row, giving each read only the time
        /// still left. A stray first byte is skipped and the hunt goes on; a stray second byte
        /// sends it back to looking for a first one.
        /// </summary>
        private bool ReadSync()
        {
            int start = Environment.TickCount;
            int timeout = 6000;
            int step = 0;

            do
            {
                if (step == 0)
                {
                    if (m_channel.Read(m_rxTlg, 1, timeout))
                    {
                        if (m_rxTlg[0] == SYNC)
                        {
                            step++;
                        }
                        else
                        {
                            m_log.Warning("ReadSync", String.Format("First byte not SYNC: 0x{0:X2}", m_rxTlg[0]));
                        } //else
                    } //if
                }
                else if (step == 1)
                {
                    // The extra true argument puts this byte at index 1 behind the first SYNC,
                    // which the check below and the later body read depend on.
                    if (m_channel.Read(m_rxTlg, 1, timeout, true))
                    {
                        if (m_rxTlg[1] == SYNC)
                        {
                            return true;
                        }
                        else
                        {
                            step = 0;
                            m_log.Warning("ReadSync", String.Format("Second byte not SYNC: 0x{0:X2}", m_rxTlg[1]));
                        } //else
                    } //if
                } //if
                // Example: 4500 ms after start the next read may wait 1500 ms; once the budget is
                // spent the loop ends and false is returned.
                timeout = 6000 - (Environment.TickCount - start);
            } while (timeout > 0);

            return false;
        } //ReadSync

        /// <summary>
        /// Writes the same telegram up to three times. Each try needs the SYNC pair, then 1 +
        /// replyDataCount + 2 bytes (type, data, CRC) within 1000 ms, a passing CRC and the
        /// expected type. For 84 data bytes that is 87 bytes after the SYNC pair.
        /// </summary>
        private bool SendAndReceiveTelegram(byte replyMessageType, int replyDataCount)
        {
            for (int retry = 1; retry <= 3; retry++)
            {
                m_channel.Write(m_txTlg);

                if (ReadSync())
                {
                    if (m_channel.Read(m_rxTlg, (1 + replyDataCount + 2), 1000, true))
                    {
                        // The reply's own CRC bytes are inside the range, and the reply is
                        // accepted only when the result comes out zero.
                        if ((CalculateCRC16(m_rxTlg, 2, (m_rxTlg.Count - 2))) == 0)
                        {
                            if (m_rxTlg[2] == replyMessageType)
                            {
                                return true;
                            }
                            else
                            {
                                m_log.Warning("SendAndReceiveTelegram", String.Format("Try {0}: Invalid message type received: 0x{1:X2}, expected: 0x{2:X2}", retry, m_rxTlg[2], replyMessageType));
                            }
                        }
                        else
                        {
                            m_log.Warning("SendAndReceiveTelegram", String.Format("Try {0}: Invalid CRC16, txMsgType 0x{1:X2}", retry, m_txTlg[2]));
                        }
                    }
                    else
                    {
                        m_log.Warning("SendAndReceiveTelegram", String.Format("Try {0}: Timeout reading telegram, txMsgType: 0x{1:X2}", retry, m_txTlg[2]));
                    }
                }
                else
                {
                    m_log.Warning("SendAndReceiveTelegram", String.Format("Try {0}: 2 x SYNC not received, txMsgType 0x{1:X2}", retry, m_txTlg[2]));
                    Thread.Sleep(100);
                }
            }

            m_log.Error("SendAndReceiveTelegram", String.Format("No reply, txMsgType: 0x{0:X2}", m_txTlg[2]));
            Thread.Sleep(500);
            return false;
        } //SendAndReceiveTelegram
        #endregion Auxiliary Methods
    } //RCCU5DataProtocol
} //DDSelveZa
