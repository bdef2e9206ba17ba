using System;
using System.Text;

namespace DDMMCCIIIA
{
    /// <summary>
    /// Class implementing the Mitsubishi IIIA protocol.
    /// Datasheets/230551_CD_63368.pdf, chapter 12
    /// </summary>
    internal class IIIAProtocol
    {
        #region Variables

        /// <summary>
        /// Value step
        /// </summary>
        private const float PROBE_CORRECTION_FACTOR_VALUE_STEP = 0.1f;

        /// <summary>
        /// Minimum value
        /// </summary>
        private const float MIN_PROBE_CORRECTION_FACTOR_VALUE = -0.3f;

        /// <summary>
        /// Maximum value
        /// </summary>
        private const float MAX_PROBE_CORRECTION_FACTOR_VALUE =  0.3f;

        /// <summary>
        /// Log
        /// </summary>
        private readonly Util.Log m_log = null;

        /// <summary>
        /// Data protocol
        /// </summary>
        private readonly IIIADataProtocol m_dataProtocol = null;

        /// <summary>
        /// Transmitted data buffer
        /// </summary>
        private readonly CommCore.CommChannelBuffer m_txData = null;

        /// <summary>
        /// Received data buffer
        /// </summary>
        private readonly CommCore.CommChannelBuffer m_rxData = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public IIIAProtocol()
        {
            // The logger is keyed by the runtime type, so log entries are tagged with this class.
            m_log = Util.LogManager.GetLogger(GetType());

            m_dataProtocol = new IIIADataProtocol();

            // Payload buffers of 300 bytes; the data protocol frames them into its own 0x180 byte
            // buffers.
            m_txData = new CommCore.CommChannelBuffer(300, false);
            m_rxData = new CommCore.CommChannelBuffer(300, false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool Initialize(CommCore.CommChannel channel)
        {
            return m_dataProtocol.Initialize(channel);
        }

        /// <summary>
        /// Connect
        /// Verify that an IIIA MMCC is connected.
        /// </summary>
        /// <returns>Returns true if a device is connected.</returns>
        public bool Connect()
        {
            // The ID read serves only as a presence probe here; its value is thrown away.
            String readContainerID;
            if (ReadContainerID(out readContainerID))
            {
                m_log.Info("Connect", "Connected to Mitsubishi MMCC IIIA");

                return true;
            }           

            return false;
        }

        /// <summary>
        /// Read container ID
        /// </summary>
        /// <param name="readContainerID">The container ID</param>
        /// <returns>True if successful</returns>
        public bool ReadContainerID(out string readContainerID)
        {
            // Set before the exchange so the out value is an empty string on failure, never
            // unassigned.
            readContainerID = string.Empty;

            if (m_dataProtocol.SendAndReceiveMsg(241, m_rxData))
            {
                // Takes the first 11 payload bytes as the ID, the same length WriteContainerID
                // requires.
                readContainerID = m_rxData.GetString(0, 11);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Write container ID
        /// </summary>
        /// <param name="newContainerID">The new container ID</param>
        /// <returns>True if successful</returns>
        public bool WriteContainerID(string newContainerID)
        {
            // Only an 11 character ID is accepted; any other length throws rather than sending a
            // short or padded ID.
            if (newContainerID.Length == 11)
            {
                m_txData.Clear();
                m_txData.AddString(newContainerID);

                // Returns true once the device ACKs the send; the write is not confirmed by
                // reading back, so the caller has to verify it.
                return m_dataProtocol.SendMsg(251, m_txData);
            }
            else
                throw new ArgumentOutOfRangeException("containerID", "Must be 11 characters long");
        }

        /// <summary>
        /// Write RDR packet
        /// </summary>
        /// <param name="logFile"></param>
        /// <returns></returns>
        private bool WriteRDRPacket(IIIALogFile logFile)
        {
            // Every log transfer begins with this exchange, and its reply is the first record
            // written to the file.
            if (m_dataProtocol.SendAndReceiveMsg(246, m_rxData))
            {
                WriteReceivedMsg(logFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Write received message
        /// </summary>
        /// <param name="logFile"></param>
        private void WriteReceivedMsg(IIIALogFile logFile)
        {
            // Always writes exactly 260 bytes of the raw frame, STX, checksum and trailer
            // included, which is the fixed frame size ReceiveMsgImpl reads.
            logFile.WriteBytes(m_dataProtocol.LastReceivedMsg.Bytes, 0, 260);
        }

        /// <summary>
        /// Read temperature log
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="logFile"></param>
        /// <returns></returns>
        public bool ReadTemperatureLog(Util.ProgressReporter pr, IIIATemperatureLogFile logFile)
        {
            bool result = false;
            // If the opening exchange fails nothing further is sent and the method returns false.
            if (WriteRDRPacket(logFile))
            {
                pr.IndicateProgress();
                // The first frame comes back from send and receive together; later frames need
                // ReceiveMsg alone, because the request is sent only once.
                IIIADataProtocol.ReceiveMsgResult msgResult = m_dataProtocol.SendAndReceiveContinousMsg(249, m_rxData);
                pr.IndicateProgress();
                // Every frame is written, the last one (EndOfData) included. Unknown or NoReply
                // falls through the switch and ends the loop with nothing more written.
                do
                {
                    switch (msgResult)
                    {
                        case IIIADataProtocol.ReceiveMsgResult.EndOfData:
                            WriteReceivedMsg(logFile);
                            break;
                        case IIIADataProtocol.ReceiveMsgResult.MoreData:
                            WriteReceivedMsg(logFile);
                            msgResult = m_dataProtocol.ReceiveMsg(249, m_rxData);
                            // The frame that ends the stream (EndOfData) also ends the loop, so it is written here.
                            if (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData)
                                WriteReceivedMsg(logFile);
                            break;
                    }
                    pr.IndicateProgress();
                } while (msgResult == IIIADataProtocol.ReceiveMsgResult.MoreData);
                // Success only if the stream ended on an ETX frame; a timeout or bad frame in the
                // middle leaves a partial file and returns false.
                result = (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData);
            }

            return result;
        }

        /// <summary>
        /// Read PTI log
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="logFile"></param>
        /// <returns></returns>
        public bool ReadPTILog(Util.ProgressReporter pr, IIIAPTILogFile logFile)
        {
            bool result = false;
            if (WriteRDRPacket(logFile))
            {
                pr.IndicateProgress();
                // Same streaming pattern as the temperature log, with function 247 used both for
                // the request and for each following frame.
                IIIADataProtocol.ReceiveMsgResult msgResult = m_dataProtocol.SendAndReceiveContinousMsg(247, m_rxData);
                pr.IndicateProgress();
                do
                {
                    switch (msgResult)
                    {
                        case IIIADataProtocol.ReceiveMsgResult.EndOfData:
                            WriteReceivedMsg(logFile);
                            break;
                        case IIIADataProtocol.ReceiveMsgResult.MoreData:
                            WriteReceivedMsg(logFile);
                            msgResult = m_dataProtocol.ReceiveMsg(247, m_rxData);
                            // The frame that ends the stream (EndOfData) also ends the loop, so it is written here.
                            if (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData)
                                WriteReceivedMsg(logFile);
                            break;
                    }
                    pr.IndicateProgress();
                } while (msgResult == IIIADataProtocol.ReceiveMsgResult.MoreData);
                // False unless the last frame ended with ETX, so a partial PTI download is
                // reported as failed.
                result = (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData);
            }

            return result;
        }

        /// <summary>
        /// Read event log
        /// </summary>
        /// <param name="pr"></param>
        /// <param name="logFile"></param>
        /// <returns></returns>
        public bool ReadEventLog(Util.ProgressReporter pr, IIIAEventLogFile logFile)
        {
            bool result = false;
            if (WriteRDRPacket(logFile))
            {
                pr.IndicateProgress();
                // The event log is read in a fixed order, and each step runs only if the one
                // before it succeeded: the opening frame, the single 244 reply, the single 240
                // reply, then the 242 stream.
                if (m_dataProtocol.SendAndReceiveMsg(244, m_rxData))
                {
                    WriteReceivedMsg(logFile);
                    pr.IndicateProgress();
                    if (m_dataProtocol.SendAndReceiveMsg(240, m_rxData))
                    {
                        WriteReceivedMsg(logFile);
                        pr.IndicateProgress();
                        IIIADataProtocol.ReceiveMsgResult msgResult = m_dataProtocol.SendAndReceiveContinousMsg(242, m_rxData);
                        pr.IndicateProgress();
                        do
                        {
                            switch (msgResult)
                            {
                                case IIIADataProtocol.ReceiveMsgResult.EndOfData:
                                    WriteReceivedMsg(logFile);
                                    break;
                                case IIIADataProtocol.ReceiveMsgResult.MoreData:
                                    WriteReceivedMsg(logFile);
                                    msgResult = m_dataProtocol.ReceiveMsg(242, m_rxData);
                                    // The frame that ends the stream (EndOfData) also ends the loop, so it is written here.
                                    if (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData)
                                        WriteReceivedMsg(logFile);
                                    break;
                            }
                            pr.IndicateProgress();
                        } while (msgResult == IIIADataProtocol.ReceiveMsgResult.MoreData);
                        // As with the other logs, success needs the 242 stream to end on ETX; any
                        // earlier failure keeps the result false.
                        result = (msgResult == IIIADataProtocol.ReceiveMsgResult.EndOfData);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
