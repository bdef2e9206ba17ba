/*
 * Turns container-ID, log-transfer and container-information requests into calls on one
 * IIIAProtocol, which frames them through IIIADataProtocol over the channel. The public interface
 * methods only hand a RequestType, the matching response event and an args object to AddRequest.
 * Request later switches on that RequestType and runs a ReqImpl method, which fills the args and
 * sets args.Result to Success only on the paths shown. Initialize must run before Connect or any
 * request, because it gives the protocol its channel. Connect finds the device by reading the
 * container ID at each baud rate in turn.
 */
using System;
using System.Collections.Generic;
using CommCore;
using CommRS232;
using DDCore;
using Interfaces;
using Util;

namespace DDMMCCIIIA
{
    /// <summary>
    /// Mitsubishi MMCC IIIA device driver class.
    /// </summary>
    public sealed class IIIADeviceDriver : DeviceDriver, IDeviceLog, IDeviceContainerID, IDeviceContainerInformation
    {
        #region Constants

        /// <summary>
        /// Number of retries when attempting a connection.
        /// </summary>
        private const int RETRY_COUNT = 2;

        #endregion

        #region Variables

        /// <summary>
        /// The log.
        /// </summary>
        private readonly Log m_log;

        /// <summary>
        /// Protocol
        /// </summary>
        private readonly IIIAProtocol m_protocol;
        

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public IIIADeviceDriver()
        {
            m_log = LogManager.GetLogger(GetType());

            // One protocol object, with its fixed transmit and receive buffers, serves every
            // request, so protocol calls from this driver must not overlap.
            m_protocol = new IIIAProtocol();
        }

        #endregion

        #region Overrides of DeviceDriver

        /// <summary>
        /// Answers if the driver is a genset controller or not.
        /// </summary>
        public override bool IsGensetController
        {
            get { return false; }
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        /// <returns>Returns true if successful.</returns>
        protected override bool Initialize()
        {
            // IIIADataProtocol.Initialize only stores the channel and returns true, so this cannot
            // fail, and an unset Channel shows up only on the first read or write.
            return m_protocol.Initialize(Channel);
        }

        /// <summary>
        /// Connection.
        /// </summary>
        /// <param name="pr">Reporter to update connection progress.</param>
        /// <param name="status">Status of the connect attempt.</param>
        /// <param name="message">Descriptive message in case of error.</param>
        protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
        {
            int[] baudRates;
            RS232CommChannel rs232Channel;

            // Rates are tried in this order, 19200 first, and the first rate at which the device
            // answers is kept on the channel.
            baudRates = new[] {19200, 4800};
            rs232Channel = null;

            // Attempt all baud rates
            if (Channel is RS232CommChannel)
            {
                rs232Channel = Channel as RS232CommChannel;
                // Even parity and two stop bits are set once, before the loop, and hold for every
                // baud rate tried.
                rs232Channel.Parity = Parity.Even;
                rs232Channel.StopBits = StopBits.Two;

                // This gives three steps for two rates; the loop advances one step per rate tried.
                pr.StepCount = (baudRates.Length + 1);

                // Try all baud rates
                foreach (int baudRate in baudRates)
                {
                    rs232Channel.BaudRate = baudRate;
                    pr.SetMessage(string.Format("Connecting {0}...", baudRate));
                    pr.IncrementStep();

                    // Give the device time to enter binary mode
                    System.Threading.Thread.Sleep(50);

                    m_log.Info("Connect", String.Format("Trying with baud rate {0}", rs232Channel.BaudRate));
                    // Succeeds when a container-ID request (function 241) is ACKed and a reply
                    // with STX, the right function and a matching checksum ends in ETX. Each try
                    // can wait up to two 1000 ms ACK timeouts, plus 1500 ms for the reply.
                    if (m_protocol.Connect())
                    {
                        // Only success changes status; if every rate fails, status and message
                        // stay as the caller passed them.
                        status = ConnectionStatus.Connected;
                        return;
                    }
                }
            }
            else
            {
                // A channel of any other type is only logged; status is left unchanged.
                m_log.Catastrophic("Connect", "Driver only supports RS232");
            }
        }

        /// <summary>
        /// Request.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="args">Arguments.</param>
        protected override void Request(object request, DeviceEventArgs args)
        {
            // Any other value does nothing, and each args cast must match the args type paired
            // with that RequestType in the public methods below.
            switch ((RequestType)request)
            {
                case RequestType.ContainerID:
                    // Read and write share RequestType.ContainerID; IsRead comes from the
                    // DeviceRequestType given when the args were built.
                    if (args.IsRead)
                        ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
                    else
                        ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
                    break;

                case RequestType.ReadAndSaveLog:
                    ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                    break;

                case RequestType.ReadContainerInformation:
                    ReqImplReadContainerInformation((DeviceContainerInformationEventArgs)args);
                    break;
            }
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Request container ID.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
        {
            int numTries = 0;
            String readContainerID = String.Empty;

            // With RETRY_COUNT 2, the post-increment runs the loop for numTries 1 and 2. If both
            // reads fail, neither ContainerID nor Result is set.
            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                // Retry reading
                while (numTries++ < RETRY_COUNT)
                {
                    pr.SetMessage(numTries, RETRY_COUNT, "Reading container ID...");
                    pr.IncrementStep();

                    if ( m_protocol.ReadContainerID(out readContainerID) )
                    {
                        args.ContainerID = readContainerID;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Container ID read.");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Request container ID.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
        {
            bool success = false;
            int numTries = 0;
            // WriteContainerID throws ArgumentOutOfRangeException unless the ID is exactly 11
            // characters, and this method does not catch it.
            string newContainerID = args.ContainerID;
            string currentContainerID = String.Empty;
            
            using( ProgressReporter pr = new ProgressReporter() )
            {
                // Retry writing until the written container ID is verified
                while( numTries++ < RETRY_COUNT )
                {
                    // 13 steps per try: one before writing, ten while waiting, one before reading
                    // back.
                    pr.StepCount = 13;
                    pr.SetMessage(numTries, RETRY_COUNT, "Writing container ID...");
                    pr.IncrementStep();

                    if( m_protocol.WriteContainerID(newContainerID) )
                    {
                        // Ten 100 ms sleeps give the device one second before the ID is read back.
                        for( int i = 0; i < 10; i++ )
                        {
                            System.Threading.Thread.Sleep(100);
                            pr.IncrementStep();
                        }

                        pr.SetMessage(numTries, RETRY_COUNT, "Reading container ID...");
                        pr.IncrementStep();

                        // The write counts as done only if this read succeeds and the first 10
                        // characters match. For example, written "ABCD1234567" and read
                        // "ABCD1234560" pass, because the 11th character is not compared.
                        success = m_protocol.ReadContainerID(out currentContainerID);

                        // Verify container ID (only the first 10 characters)
                        if (success)
                            success &= currentContainerID.Substring(0, 10).Equals(newContainerID.Substring(0, 10));
                        
                        if( success )
                        {
                            args.ContainerID = newContainerID;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New container ID written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Request container log.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
        {
            // Log types other than these three leave args.Result unset.
            switch (args.Log)
            {
                case DeviceLogType.TemperatureLog:
                    ReqImplReadAndSaveTemperatureLog(args);
                    break;

                case DeviceLogType.PTILog:
                    ReqImplReadAndSavePTILog(args);
                    break;

                case DeviceLogType.EventLog:
                    ReqImplReadAndSaveEventLog(args);
                    break;
            }
        }

        /// <summary>
        /// Read and save a temperature log.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadAndSaveTemperatureLog(DeviceLogEventArgs args)
        {
            String containerID;

            using (ProgressReporter pr = new ProgressReporter())
            {
                pr.SetMessage("Reading container ID...");
                // The container ID is read first because the log file is named from it, and the
                // transfer is skipped if the read fails.
                if (m_protocol.ReadContainerID(out containerID))
                {
                    args.ContainerID = containerID;
                    pr.SetMessage("Transferring temperature log...");
                    // Prefix 'M', log type 20. ReadAndWriteToFile writes the header, then the raw
                    // 260-byte frame for function 246, then every frame of the function 249 stream
                    // until one ends in ETX.
                    using (IIIATemperatureLogFile logFile = new IIIATemperatureLogFile(containerID))
                    {
                        if (logFile.ReadAndWriteToFile(pr, m_protocol))
                        {
                            pr.SetFinalMessage("Log transferred.");
                            args.Result = DeviceResult.Success;
                            args.FileName = logFile.FileName;

                            // Called only after the whole transfer succeeds. On any failure the
                            // file is disposed without it.
                            logFile.SetValid();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read and save a PTI log.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadAndSavePTILog(DeviceLogEventArgs args)
        {
            String containerID;

            using (ProgressReporter pr = new ProgressReporter())
            {
                pr.SetMessage("Reading container ID...");
                if (m_protocol.ReadContainerID(out containerID))
                {
                    args.ContainerID = containerID;
                    pr.SetMessage("Transferring PTI log...");
                    // Prefix 'O', log type 21: the header, the function 246 frame, then the
                    // function 247 stream, each frame written as 260 raw bytes.
                    using (IIIAPTILogFile logFile = new IIIAPTILogFile(containerID))
                    {
                        if (logFile.ReadAndWriteToFile(pr, m_protocol))
                        {
                            pr.SetFinalMessage("Log transferred.");
                            args.Result = DeviceResult.Success;
                            args.FileName = logFile.FileName;

                            logFile.SetValid();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read and save an event log.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadAndSaveEventLog(DeviceLogEventArgs args)
        {
            String containerID;

            using (ProgressReporter pr = new ProgressReporter())
            {
                pr.SetMessage("Reading container ID...");
                if (m_protocol.ReadContainerID(out containerID))
                {
                    args.ContainerID = containerID;
                    pr.SetMessage("Transferring event log...");
                    // Prefix 'N', log type 22: the header, the frame for 246, single frames for
                    // 244 and 240, then the 242 stream. Any failing step stops the transfer.
                    using (IIIAEventLogFile logFile = new IIIAEventLogFile(containerID))
                    {
                        if (logFile.ReadAndWriteToFile(pr, m_protocol))
                        {
                            pr.SetFinalMessage("Log transferred.");
                            args.Result = DeviceResult.Success;
                            args.FileName = logFile.FileName;

                            logFile.SetValid();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read container information.
        /// </summary>
        /// <param name="args">Request args values.</param>
        private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
        {
            String readContainerID;

            using ( ProgressReporter pr = new ProgressReporter() )
            {
                pr.SetMessage("Reading container ID...");
                // No StepCount is set here, unlike the container-ID retry loop.
                pr.IncrementStep();
                // A failed read stores null rather than the empty string ReadContainerID leaves
                // behind.
                if (!m_protocol.ReadContainerID(out readContainerID))
                {
                    readContainerID = null;
                }
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, readContainerID);
                
                // Success is reported even when the ID could not be read; callers must check the
                // stored value for null.
                args.Result = DeviceResult.Success;
                pr.SetFinalMessage("Container information read.");
            }
        }

        #endregion

        #region Implementation of IDeviceLog

        /// <summary>
        /// Log response event.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> LogResponse;

        /// <summary>
        /// Supported log types.
        /// </summary>
        public IList<DeviceLogType> SupportedLogTypes
        {
            get
            {
                // A new array is built on each get, so callers can change it without affecting the
                // driver.
                return new[]
                {
                    DeviceLogType.TemperatureLog,
                    DeviceLogType.EventLog,
                    DeviceLogType.PTILog
                };
            }
        }
        
        /// <summary>
        /// Read and save a log.
        /// </summary>
        /// <param name="log">The type of log to transfer.</param>
        /// <param name="filter">Filter to apply on the transferred log.</param>
        /// <returns>True if the request was accepted. False if not.</returns>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            // ReadAndSaveLog is paired with DeviceLogEventArgs, the type Request casts to for this
            // RequestType. The return value comes from AddRequest, not from the transfer.
            return AddRequest(RequestType.ReadAndSaveLog, LogResponse, new DeviceLogEventArgs(log, filter));
        }

        #endregion

        #region Implementation of IDeviceContainerID

        /// <summary>
        /// Container ID response event.
        /// </summary>
        public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;

        /// <summary>
        /// Read request.
        /// </summary>
        /// <returns></returns>
        public bool ReadContainerID()
        {
            return AddRequest(RequestType.ContainerID, ContainerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Write request.
        /// </summary>
        /// <param name="containerID"></param>
        /// <returns></returns>
        public bool WriteContainerID(string containerID)
        {
            // The ID's length is not checked here; an ID of the wrong length only throws when
            // ReqImplWriteContainerID runs.
            var args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
            args.ContainerID = containerID;

            return AddRequest(RequestType.ContainerID, ContainerIDResponse, args);
        }

        #endregion

        #region Implementation of IDeviceContainerInformation

        /// <summary>
        /// Container information event.
        /// </summary>
        public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse;

        /// <summary>
        /// Read request.
        /// </summary>
        /// <returns></returns>
        public bool ReadContainerInformation()
        {
            // Container information holds only the container ID, read by
            // ReqImplReadContainerInformation.
            return AddRequest(RequestType.ReadContainerInformation, ContainerInformationResponse, new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Request type.
        /// </summary>
        private enum RequestType
        {
            /// <summary>
            /// These values only pick the ReqImpl path in Request and are never sent to the device.
            /// </summary>
            ReadAndSaveLog,
            ContainerID,
            ReadContainerInformation
        }

        #endregion
    }
}
