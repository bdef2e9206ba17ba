/*
 * Drives a reefer controller over a communication channel through two protocol objects: a
 * retriever protocol for normal reads and writes, and a flash-load protocol for loading firmware
 * images. Public calls in the other part of the class queue a RequestType together with matching
 * event arguments. When a queued request runs, Request casts it back and dispatches it to a
 * ReqImpl method. Each ReqImpl method talks to the controller, shows progress through a
 * ProgressReporter, and sets args.Result to Success only when the operation worked, so a failure
 * leaves Result as it was. Write operations are verified by reading the value back, and most
 * single-value operations retry up to RETRY_COUNT times.
 */
using System;
using System.Text;
using Util;
using Interfaces;
using CommCore;
using CommRS232;

namespace DDMPXXXX
{
    public sealed partial class MPXXXXDeviceDriver : DDCore.DeviceDriver, 
        IDeviceLog, IDeviceContainerID, IDeviceDateTime, IDeviceTripStart, IDevicePortOfLoadDischarge,
        IDeviceReeferUnitComment, IDeviceCorrectionFactor, IDeviceProbeCalibration,
        IDeviceFlashLoad, IDeviceContainerInformation
    {
        #region Constants

            /// <summary>
            /// This is a count of attempts, not of extra retries. In every retry loop the test
            /// `retryCount++ &lt; RETRY_COUNT` passes with retryCount 1 and 2, then fails when 2
            /// &lt; 2 is tested, so an operation is tried twice at most.
            /// </summary>
            private const int RETRY_COUNT = 2;

        #endregion

        #region Private Variables

            /// <summary>
            /// Queued with each request and read back in Request to pick the handler. The
            /// event-args type that the public methods pair with each value must match the cast
            /// used for it in Request's switch.
            /// </summary>
            private enum RequestType
            {
                ReadAndSaveLog,
                ContainerID,
                DateTime,
                TripStart,
                PortOfLoadDischarge,
                ReeferUnitComment,
                CorrectionFactor,
                ProbeCalibration,
                FlashLoad,
                ReadContainerInformation
            }

            /// <summary>
            /// The logger is obtained for the concrete type; in the code shown, only Connect writes
            /// to it.
            /// </summary>
            private readonly Log m_log;
            /// <summary>
            /// Used by every ReqImpl method except the flash load, for reads, writes, calibration
            /// and log transfers.
            /// </summary>
            private readonly JALBERIORetrieverProtocol m_protocol;
            /// <summary>
            /// Used only to detect flash-load mode in Connect and to run the flash load itself.
            /// </summary>
            private readonly JALBERIOFlashLoadProtocol m_flashLoadProtocol;

        #endregion

        #region Constructor

            public MPXXXXDeviceDriver()
            {
                m_log = LogManager.GetLogger(GetType());

                // Both protocols are created without a channel; they receive it only in
                // Initialize.
                m_protocol = new JALBERIORetrieverProtocol();
                m_flashLoadProtocol = new JALBERIOFlashLoadProtocol();
            }    

        #endregion

        #region IDevice Implementation

            /// <summary>
            /// These capability flags are forwarded from the retriever protocol rather than fixed
            /// by the driver.
            /// </summary>
            public bool CanTemperatureLogFromTripStart { get { return m_protocol.CanTemperatureLogFromTripStart; } }
            public bool CanTemperatureLogFromDate { get { return m_protocol.CanTemperatureLogFromDate; } }

            public override bool IsGensetController { get { return false; } }

            /// <summary>
            /// Initializes the device protocols on the channel.
            /// </summary>
            protected override bool Initialize()
            {
                // The && short-circuits, so the flash-load protocol is initialized only after the
                // retriever protocol succeeds, and a false from either makes the whole call false.
                return m_protocol.Initialize(Channel) && m_flashLoadProtocol.Initialize(Channel);
            }

            /// <summary>
            /// Connects to the reefer controller.
            /// </summary>
            /// <param name="pr">Progress reporter of connection</param>
            /// <param name="status">Reference to the ConnectionStatus that represents whether we connected or not</param>
            /// <param name="message">Reference to any additional message</param>
            protected override void Connect(ProgressReporter pr, ref DDCore.ConnectionStatus status, ref string message)
            {
                // Serial settings (19200 baud, space parity, two stop bits) are forced only on an
                // RS-232 channel; other channel types keep their own settings.
                if (Channel is RS232CommChannel)
                {
                    RS232CommChannel rs232 = Channel as RS232CommChannel;
                    rs232.BaudRate = 19200;
                    rs232.Parity = Parity.Space;
                    rs232.StopBits = StopBits.Two;
                }
                
                // Progress is bumped once before the protocol attempt, and once more only on the
                // flash-load fallback path.
                pr.IndicateProgress();

                // status is assigned only when both the connect and the date/time read succeed. If
                // Connect succeeds but the date read fails, status keeps the value passed in and
                // the flash-load check is skipped.
                if (m_protocol.Connect())
                {
                    DateTime dateTime;
                    if (m_protocol.ReadDateTime(out dateTime))
                    {
                        // The clock value just read goes to CheckConnectedControllerDateTime, and
                        // its result becomes the connection status.
                        status = CheckConnectedControllerDateTime(dateTime);
                    }
                }
                // If we were not connected in protocol mode, then check if we are in flash load mode.
                else
                {
                    pr.IndicateProgress();
                    // Reached only when the protocol Connect failed. If the flash-load protocol
                    // answers, status becomes ConnectedFlashLoadMode; otherwise status is left
                    // unchanged.
                    if (m_flashLoadProtocol.IsConnected())
                    {
                        m_log.Info("Connect", "MP-XXXX connected in flash load mode");
                        status = DDCore.ConnectionStatus.ConnectedFlashLoadMode;
                    }
                }
            }

            /// <summary>
            /// Runs one queued request. request must be a boxed RequestType, and args must be the
            /// type the public method paired with it; otherwise the cast throws
            /// InvalidCastException. A value with no case falls through without touching args.
            /// </summary>
            protected override void Request(object request, DeviceEventArgs args)
            {
                RequestType type = (RequestType)request;

                switch (type)
                {
                    case RequestType.ReadAndSaveLog:
                        ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                        break;

                    // Container ID
                    case RequestType.ContainerID:
                        // Read/write pairs choose their direction by args.IsRead, and each write
                        // reads the new value back before it reports success.
                        if (args.IsRead) ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
                        else ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
                        break;

                    // Date/Time
                    case RequestType.DateTime:
                        if (args.IsRead) ReqImplReadDateTime((DeviceDateTimeEventArgs)args);
                        else ReqImplWriteDateTime((DeviceDateTimeEventArgs)args);
                        break;

                    // Trip start
                    case RequestType.TripStart:

                        if (args.IsRead) ReqImplReadTripStart((DeviceTripStartEventArgs)args);
                        else ReqImplWriteTripStart((DeviceTripStartEventArgs)args);
                        break;

                    // Port of load/discharge
                    case RequestType.PortOfLoadDischarge:

                        if (args.IsRead) ReqImplReadPortOfLoadDischarge((DevicePortOfLoadDischargeEventArgs)args);
                        else ReqImplWritePortOfLoadDischarge((DevicePortOfLoadDischargeEventArgs)args);
                        break;

                    // Correction factor
                    case RequestType.CorrectionFactor:

                        if (args.IsRead) ReqImplReadCorrectionFactor((DeviceCorrectionFactorEventArgs)args);
                        else ReqImplWriteCorrectionFactor((DeviceCorrectionFactorEventArgs)args);
                        break;

                    // Probe calibration, flash load and container information do not look at
                    // IsRead. Probe calibration is routed further by its own
                    // ProbeCalibrationRequestType.
                    case RequestType.ProbeCalibration:
                        ReqImplProbeCalibration((DeviceProbeCalibationEventArgs)args);
                        break;

                    case RequestType.ReeferUnitComment:

                        if (args.IsRead) ReqImplReadReeferUnitComment((DeviceReeferUnitCommentEventArgs)args);
                        else ReqImplWriteReeferUnitComment((DeviceReeferUnitCommentEventArgs)args);
                        break;
                    case RequestType.FlashLoad:
                        ReqImplBeginFlashLoad((DeviceFlashLoadEventArgs)args);
                        break;
                    case RequestType.ReadContainerInformation:
                        ReqImplReadContainerInformation((DeviceContainerInformationEventArgs)args);
                        break;
                }
            }

            /// <summary>
            /// No per-driver cleanup is done; the protocol objects stay in their readonly fields.
            /// </summary>
            protected override void CleanUp()
            {
            }
        #endregion

        #region Private Methods

            #region Read And Save Log

                /// <summary>
                /// Routes by log type, and a type without a case returns with args.Result
                /// untouched. The three cases are the same ones listed in SupportedLogTypes.
                /// </summary>
                private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
                {
                    switch (args.Log)
                    {
                        case DeviceLogType.TemperatureLog:
                            ReqImplReadAndSaveTemperatureLog(args);
                            break;

                        case DeviceLogType.EventLog:
                            ReqImplReadAndSaveEventLog(args);
                            break;

                        case DeviceLogType.PTILog:
                            ReqImplReadAndSavePTILog(args);
                            break;
                    }
                }

                #region Temperatur Log

                    /// <summary>
                    /// Reads the container ID and then the EEPROM version, since the log file needs
                    /// both to be created. A failure in either read ends the method quietly with
                    /// Result unchanged.
                    /// </summary>
                    private void ReqImplReadAndSaveTemperatureLog(DeviceLogEventArgs args)
                    {
                        string containerID;
                        EEPromVersion epromVersion;
                        using (ProgressReporter pr = new ProgressReporter())
                        {
                            pr.SetMessage("Reading container ID...");
                            if (m_protocol.ReadContainerID(out containerID))
                            {
                                pr.SetMessage("Reading EEPROM version...");
                                if (m_protocol.ReadEEPromVersion(out epromVersion))
                                {
                                    // The file receives the negation of BeforeDec2000, so true
                                    // means the newer EEPROM. The request's log filter is passed
                                    // straight through.
                                    using (JALBERIOTemperatureLogFile logFile = new JALBERIOTemperatureLogFile(containerID, !epromVersion.BeforeDec2000, args.Filter))
                                    {
                                        // Older EEPROMs add a fixed 401 steps on top of the file's
                                        // header steps, while newer ones use the header count
                                        // alone. For example, a header count of 10 gives 411 steps
                                        // for an older EEPROM and 10 for a newer one.
                                        if (epromVersion.BeforeDec2000)
                                        {
                                            pr.StepCount = logFile.HeaderProgressStepCount + 401;
                                        }
                                        else
                                        {
                                            pr.StepCount = logFile.HeaderProgressStepCount;
                                        }
                                        // Only a complete transfer fills the result fields and
                                        // marks the file valid. On failure the using block
                                        // disposes the file without calling SetValid.
                                        if (logFile.ReadAndWriteToFile(pr, m_protocol))
                                        {
                                            pr.SetFinalMessage("Log transferred.");
                                            args.Result = DeviceResult.Success;
                                            args.FileName = logFile.FileName;
                                            args.ContainerID = containerID;
                                            logFile.SetValid();
                                        }
                                    }
                                }
                            }
                        }
                    }

                #endregion

                #region Event Log

                    /// <summary>
                    /// Follows the same sequence as the temperature log but skips the EEPROM
                    /// version: the event log file needs only the container ID, and the step count
                    /// is the header steps plus a fixed 149.
                    /// </summary>
                    private void ReqImplReadAndSaveEventLog(DeviceLogEventArgs args)
                    {
                        string containerID;
                        using (ProgressReporter pr = new ProgressReporter())
                        {
                            pr.SetMessage("Reading container ID...");
                            if (m_protocol.ReadContainerID(out containerID))
                            {
                                using (JALBERIOEventLogFile logFile = new JALBERIOEventLogFile(containerID))
                                {
                                    pr.StepCount = logFile.HeaderProgressStepCount + 149;
                                    if (logFile.ReadAndWriteToFile(pr, m_protocol))
                                    {
                                        pr.SetFinalMessage("Log transferred.");
                                        args.Result = DeviceResult.Success;
                                        args.FileName = logFile.FileName;
                                        args.ContainerID = containerID;
                                        logFile.SetValid();
                                    }
                                }
                            }
                        }
                    }

                #endregion

                #region PTI Log

                    /// <summary>
                    /// Transfers the PTI log using the event log pattern, with a fixed 6 extra
                    /// progress steps on top of the header count.
                    /// </summary>
                    private void ReqImplReadAndSavePTILog(DeviceLogEventArgs args)
                    {
                        string containerID;
                        using (ProgressReporter pr = new ProgressReporter())
                        {
                            pr.SetMessage("Reading container ID...");
                            if (m_protocol.ReadContainerID(out containerID))
                            {
                                using (JCIPTILogFile logFile = new JCIPTILogFile(containerID))
                                {
                                    pr.StepCount = logFile.HeaderProgressStepCount + 6;
                                    if (logFile.ReadAndWriteToFile(pr, m_protocol))
                                    {
                                        pr.SetFinalMessage("Log transferred.");
                                        args.Result = DeviceResult.Success;
                                        args.FileName = logFile.FileName;
                                        args.ContainerID = containerID;
                                        logFile.SetValid();
                                    }
                                }
                            }
                        }
                    }

                #endregion

            #endregion

            #region Container ID

                /// <summary>
                /// Tries the read up to RETRY_COUNT times, and the first success fills args and
                /// breaks out of the loop. The reporter is sized to RETRY_COUNT so each attempt
                /// advances one step. After two failures, args.Result is left as it was.
                /// </summary>
                private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    string containerID = string.Empty;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading container ID...", false);
                            pr.IncrementStep();
                            // The assignment inside the condition records this attempt's outcome
                            // in success.
                            if (success = m_protocol.ReadContainerID(out containerID))
                            {
                                args.ContainerID = containerID;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Container ID read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Uses write-then-verify. Each attempt writes the ID, reads it back, and accepts
                /// it only if the read-back string equals the requested one under String.Equals,
                /// which is ordinal and case-sensitive. A failed write, a failed read or a mismatch
                /// moves on to the next attempt.
                /// </summary>
                private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    string containerID = args.ContainerID;
                    string readBackContainerID = string.Empty;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing container ID...", false);
                            pr.IncrementStep();

                            // A failed write skips the read-back, and the attempt still counts
                            // toward RETRY_COUNT.
                            if (m_protocol.WriteContainerID(containerID))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading container ID...", false);
                                pr.IncrementStep();

                                if (success = m_protocol.ReadContainerID(out readBackContainerID))
                                {
                                    success = readBackContainerID.Equals(containerID);
                                }
                                if (success)
                                {
                                    args.ContainerID = containerID;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New container ID written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Date/Time

                /// <summary>
                /// Follows the same retry pattern as the container ID read. dateTime starts at
                /// MinValue, but it is copied into args only after a successful read.
                /// </summary>
                private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
                {
                    int retryCount = 0;
                    DateTime dateTime = DateTime.MinValue;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading date/time...", false);
                            pr.IncrementStep();
                            if (m_protocol.ReadDateTime(out dateTime))
                            {
                                args.DateTime = dateTime;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Date/time read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Uses write-then-verify for the controller clock. dateTime is passed by ref, so
                /// the comparison uses whatever value WriteDateTime leaves in it, and the caller
                /// receives the read-back value. DateTime.Equals compares ticks only, so a
                /// difference in Kind alone is not a mismatch.
                /// </summary>
                private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    DateTime dateTime = args.DateTime;
                    DateTime readBackDateTime = DateTime.MinValue;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing date/time...", false);
                            pr.IncrementStep();

                            // success is set from the write here but overwritten by the read-back
                            // below. If the write fails, the attempt ends and the loop tries
                            // again.
                            if ((success = m_protocol.WriteDateTime(ref dateTime)))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading date/time...", false);
                                pr.IncrementStep();

                                if (success = m_protocol.ReadDateTime(out readBackDateTime))
                                {
                                    success = dateTime.Equals(readBackDateTime);
                                }
                                if (success)
                                {
                                    args.DateTime = readBackDateTime;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New date/time written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Trip Start

                /// <summary>
                /// Follows the same retry pattern as the date/time read.
                /// </summary>
                private void ReqImplReadTripStart(DeviceTripStartEventArgs args)
                {
                    int retryCount = 0;
                    DateTime tripStart = DateTime.MinValue;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading trip start...", false);
                            pr.IncrementStep();
                            if (m_protocol.ReadTripStart(out tripStart))
                            {
                                args.TripStart = tripStart;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Trip start read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Uses the same write-then-verify as the date/time write. Because tripStart is
                /// passed by ref and not reset between attempts, a second attempt writes whatever
                /// the first WriteTripStart left in it.
                /// </summary>
                private void ReqImplWriteTripStart(DeviceTripStartEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    DateTime tripStart = args.TripStart;
                    DateTime readBackTripStart = DateTime.MinValue;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing trip start...", false);
                            pr.IncrementStep();

                            if (success = m_protocol.WriteTripStart(ref tripStart))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading trip start...", false);
                                pr.IncrementStep();

                                if ((success = m_protocol.ReadTripStart(out readBackTripStart)))
                                {
                                    success = tripStart.Equals(readBackTripStart);
                                }
                                if (success)
                                {
                                    args.TripStart = readBackTripStart;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New trip start written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Port of Load/Discharge

                /// <summary>
                /// Both ports come from one protocol call, so they are set in args together or not
                /// at all.
                /// </summary>
                private void ReqImplReadPortOfLoadDischarge(DevicePortOfLoadDischargeEventArgs args)
                {
                    int retryCount = 0;
                    string portOfLoad = string.Empty;
                    string portOfDischarge = string.Empty;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading port of load/discharge...", false);
                            pr.IncrementStep();
                            if (m_protocol.ReadPortOfLoadDischarge(out portOfLoad, out portOfDischarge))
                            {
                                args.PortOfLoad = portOfLoad;
                                args.PortOfDischarge = portOfDischarge;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Port of load/discharge read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Both port strings go through the write by ref, and both must match the read-back
                /// values for success. args then receives the read-back pair.
                /// </summary>
                private void ReqImplWritePortOfLoadDischarge(DevicePortOfLoadDischargeEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    string portOfLoad = args.PortOfLoad;
                    string portOfDischarge = args.PortOfDischarge;
                    string readBackPortOfLoad = string.Empty;
                    string readBackPortOfDischarge = string.Empty;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing port of load/discharge...", false);
                            pr.IncrementStep();

                            if (m_protocol.WritePortOfLoadDischarge(ref portOfLoad, ref portOfDischarge))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading port of load/discharge...", false);
                                pr.IncrementStep();

                                if ((success = m_protocol.ReadPortOfLoadDischarge(out readBackPortOfLoad, out readBackPortOfDischarge)))
                                {
                                    success = (portOfLoad.Equals(readBackPortOfLoad) && portOfDischarge.Equals(readBackPortOfDischarge));
                                }
                                if (success)
                                {
                                    args.PortOfLoad = readBackPortOfLoad;
                                    args.PortOfDischarge = readBackPortOfDischarge;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New port of load/discharge written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Reefer Unit Comment

                /// <summary>
                /// Along with the text, the protocol returns the maximum comment length, which is
                /// copied into args with the comment.
                /// </summary>
                private void ReqImplReadReeferUnitComment(DeviceReeferUnitCommentEventArgs args)
                {
                    int retryCount = 0;
                    string reeferUnitComment = string.Empty;
                    int maxReeferUnitCommentLength = 0;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading reefer unit comment...", false);
                            pr.IncrementStep();
                            if (m_protocol.ReadReeferUnitComment(out reeferUnitComment, out maxReeferUnitCommentLength))
                            {
                                args.ReeferUnitComment = reeferUnitComment;
                                args.MaxReeferUnitCommentLength = maxReeferUnitCommentLength;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Reefer unit comment read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Uses write-then-verify. The maximum length from the verifying read is returned
                /// along with the read-back comment.
                /// </summary>
                private void ReqImplWriteReeferUnitComment(DeviceReeferUnitCommentEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    string reeferUnitComment = args.ReeferUnitComment;
                    string readBackReeferUnitComment = string.Empty;
                    int maxReeferUnitCommentLength = 0;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing reefer unit comment...", false);
                            pr.IncrementStep();

                            if (m_protocol.WriteReeferUnitComment(ref reeferUnitComment))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading reefer unit comment...", false);
                                pr.IncrementStep();

                                if ((success = m_protocol.ReadReeferUnitComment(out readBackReeferUnitComment, out maxReeferUnitCommentLength)))
                                {
                                    // The comment as stored must come back from the controller.
                                    success = reeferUnitComment.Equals(readBackReeferUnitComment);
                                }
                                if (success)
                                {
                                    args.ReeferUnitComment = readBackReeferUnitComment;
                                    args.MaxReeferUnitCommentLength = maxReeferUnitCommentLength;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New reefer unit comment written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Correction Factor

                /// <summary>
                /// Follows the same retry pattern as the other reads; cfi is copied to args only on
                /// success.
                /// </summary>
                private void ReqImplReadCorrectionFactor(DeviceCorrectionFactorEventArgs args)
                {
                    int retryCount = 0;
                    CorrectionFactorInfo cfi;

                    using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Reading correction factors...", false);
                            pr.IncrementStep();
                            if (m_protocol.ReadCorrectionFactor(out cfi))
                            {
                                args.CorrectionFactorInfo = cfi;
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Correction factors read.");
                                break;
                            }
                        }
                    }
                }

                /// <summary>
                /// Uses write-then-verify for correction factors. readBackCFI starts as the
                /// requested value but is replaced by the out parameter before use. cfi.Equals
                /// decides the match, so the Equals of CorrectionFactorInfo defines what counts as
                /// the same.
                /// </summary>
                private void ReqImplWriteCorrectionFactor(DeviceCorrectionFactorEventArgs args)
                {
                    bool success = false;
                    int retryCount = 0;
                    CorrectionFactorInfo cfi = args.CorrectionFactorInfo;
                    CorrectionFactorInfo readBackCFI = args.CorrectionFactorInfo;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.StepCount = 3;

                            pr.SetMessage(retryCount, RETRY_COUNT, "Writing correction factors...", false);
                            pr.IncrementStep();

                            if (m_protocol.WriteCorrectionFactor(ref cfi))
                            {
                                pr.SetMessage(retryCount, RETRY_COUNT, "Reading correction factors...", false);
                                pr.IncrementStep();

                                if ((success = m_protocol.ReadCorrectionFactor(out readBackCFI)))
                                {
                                    success = cfi.Equals(readBackCFI);
                                }
                                if (success)
                                {
                                    args.CorrectionFactorInfo = readBackCFI;
                                    args.Result = DeviceResult.Success;
                                    pr.SetFinalMessage("New correction factors written.");
                                    break;
                                }
                            }
                        }
                    }
                }

            #endregion

            #region Probe Calibration

                /// <summary>
                /// Routes by calibration request type, and an unlisted type leaves Result
                /// unchanged. Of the three targets, only CalibrateProbes retries.
                /// </summary>
                private void ReqImplProbeCalibration(DeviceProbeCalibationEventArgs args)
                {
                    switch (args.ProbeCalibrationRequestType)
                    {
                        case ProbeCalibrationRequestType.ResetCalibration:
                            ReqImplResetCalibration(args);
                            break;
                        case ProbeCalibrationRequestType.ReadCalibrationInfo:
                            ReqImplReadProbeCalibrationInfo(args);
                            break;
                        case ProbeCalibrationRequestType.CalibrateProbes:
                            ReqImplCalibrateProbes(args);
                            break;
                    }
                }

                /// <summary>
                /// Makes a single attempt with no progress reporter, and reports Success only if
                /// the protocol says the reset worked.
                /// </summary>
                private void ReqImplResetCalibration(DeviceProbeCalibationEventArgs args)
                {
                    if (m_protocol.ResetCalibration())
                    {
                        args.Result = DeviceResult.Success;
                    }
                }

                /// <summary>
                /// Success depends only on the probe temperature and correction factor reads, which
                /// run in that order and stop at the first failure. The container ID and
                /// special-info reads that follow do not affect Result. A failed special-info read
                /// gives a null serial, and the container ID is passed on as the out parameter left
                /// it.
                /// </summary>
                private void ReqImplReadProbeCalibrationInfo(DeviceProbeCalibationEventArgs args)
                {
                    ProbeTemperatureInfo pti;
                    CorrectionFactorInfo cfi;
                    if (m_protocol.ReadProbeTemperatures(out pti) &&
                        m_protocol.ReadCorrectionFactor(out cfi))
                    {
                        string containerId;
                        m_protocol.ReadContainerID(out containerId);
                        byte[] data;
                        string UnitSerialNumber;
                        if (!m_protocol.ReadSpecialInfo(out data))
                        {
                            UnitSerialNumber = null;
                        }
                        else
                        {
                            // The serial is the first 10 bytes of the special info, decoded as
                            // ASCII with NUL characters trimmed from both ends. For example,
                            // "AB123" followed by five zero bytes gives "AB123".
                            UnitSerialNumber = Encoding.ASCII.GetString(data, 0, 10).Trim('\0');
                        }

                        args.ContainerId = containerId;
                        args.UnitSerial = UnitSerialNumber;
                        args.ProbeTemperatureInfo = pti;
                        args.ProbeCorrectionFactorInfo = cfi;
                        args.Result = DeviceResult.Success;
                    }
                }

                /// <summary>
                /// Makes up to RETRY_COUNT calibration attempts. The first success waits, re-reads
                /// and breaks, so the validation wait runs at most once and seconds never needs
                /// resetting.
                /// </summary>
                private void ReqImplCalibrateProbes(DeviceProbeCalibationEventArgs args)
                {
                    int retryCount = 0;
                    ProbeTemperatureInfo preValidationPTI;
                    CorrectionFactorInfo preValidationCFI;
                    ProbeTemperatureInfo postValidationPTI;
                    CorrectionFactorInfo postValidationCFI;
                    int seconds = 5;

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        while (retryCount++ < RETRY_COUNT)
                        {
                            pr.SetMessage(retryCount, RETRY_COUNT, "Calibrating probes...");
                            if (m_protocol.CalibrateProbes(pr, out preValidationPTI, out preValidationCFI))
                            {
                                // After a successful calibration the driver waits one second, then
                                // five more one-second steps shown on the bar, about six seconds
                                // in total before re-reading.
                                System.Threading.Thread.Sleep(1000);

                                pr.SetMessage(retryCount, RETRY_COUNT, "Validating calibration...");
                                pr.StepCount = seconds;
                                // The post-decrement means that with seconds = 5 the body runs for
                                // 5, 4, 3, 2 and 1, and stops when 0 is tested, giving five
                                // one-second steps.
                                while (seconds-- > 0)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    pr.IncrementStep();
                                }

                                // Values read after the wait are preferred. If either re-read
                                // fails, the values returned by CalibrateProbes are reported
                                // instead. Result is Success in both branches, because the
                                // calibration itself succeeded.
                                if (m_protocol.ReadProbeTemperatures(out postValidationPTI) &&
                                    m_protocol.ReadCorrectionFactor(out postValidationCFI))
                                {
                                    args.ProbeTemperatureInfo = postValidationPTI;
                                    args.ProbeCorrectionFactorInfo = postValidationCFI;
                                }
                                else
                                {
                                    args.ProbeTemperatureInfo = preValidationPTI;
                                    args.ProbeCorrectionFactorInfo = preValidationCFI;
                                }
                                args.Result = DeviceResult.Success;
                                pr.SetFinalMessage("Probes calibrated.");
                                break;
                            }
                        }
                    }
                }

            #endregion

            #region Load

                /// <summary>
                /// Runs the flash load with a temporary handler for EEPROM validation failures,
                /// which asks the caller through args.ContinueCallback whether to go on.
                /// </summary>
                private void ReqImplBeginFlashLoad(DeviceFlashLoadEventArgs args)
                {
                    EventHandler<JALBERIOFlashLoadProtocol.EEPROMValidateFailedEventArgs> epromhandler = (sender, ea) =>
                        {
                            // With no callback, the handler leaves ea.Validate as the protocol set
                            // it.
                            if (args.ContinueCallback != null)
                            {
                                // cont starts false, so a callback that does not set it declines
                                // to continue.
                                bool cont = false;
                                args.ContinueCallback.Invoke("EEPROM not compatible, continue anyway?", ref cont);
                                ea.Validate = cont;
                            }
                        };

                    using (ProgressReporter pr = new ProgressReporter())
                    {
                        try
                        {
                            // The handler is added inside try and removed in finally, so it is
                            // detached even if BeginFlashload throws. Because it captures this
                            // request's args, leaving it attached would make a later flash load
                            // also invoke an earlier request's callback.
                            m_flashLoadProtocol.EEPROMValidationFailed += epromhandler;
                            if (m_flashLoadProtocol.BeginFlashload(pr, args.Filename))
                            {
                                args.Result = DeviceResult.Success;
                            }
                        }
                        finally
                        {
                            m_flashLoadProtocol.EEPROMValidationFailed -= epromhandler;
                        }
                    }
                }
                #endregion
        #region Container Information

        /// <summary>
        /// Collects several values with one attempt each. A failed read stores a placeholder (null
        /// or DateTime.MinValue) instead of stopping, and Result is set to Success once all reads
        /// have run, whatever their outcome. Entries are added in a fixed order: ID, time, trip
        /// start, version, serial, unit id.
        /// </summary>
        private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
        {
            using (ProgressReporter pr = new ProgressReporter())
            {
                pr.SetMessage("Reading container ID...");
                pr.IncrementStep();
                string containerID;
                // On failure containerID is forced to null rather than keeping whatever the out
                // parameter held.
                if (!m_protocol.ReadContainerID(out containerID)) containerID = null;
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, containerID);

                pr.SetMessage("Reading container time...");
                pr.IncrementStep();
                DateTime containerDateTime;
                // A failed clock read is stored as DateTime.MinValue, and a failed trip start read
                // below is stored the same way.
                if (!m_protocol.ReadDateTime(out containerDateTime)) containerDateTime = DateTime.MinValue;
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, containerDateTime);

                pr.SetMessage("Reading tripstart time...");
                pr.IncrementStep();
                DateTime tripStart;
                if (!m_protocol.ReadTripStart(out tripStart)) tripStart = DateTime.MinValue;
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.Tripstart, tripStart);

                pr.SetMessage("Reading software version...");
                pr.IncrementStep();
                EEPromVersion epromVersion;
                // A failed version read stores null under SoftwareVersion.
                if (!m_protocol.ReadEEPromVersion(out epromVersion)) epromVersion = null;
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion, epromVersion);

                pr.SetMessage("Reading unit serial and id...");
                pr.IncrementStep();
                byte[] data;
                string serial, id;
                // Both serial and id are null when the special info cannot be read.
                if (!m_protocol.ReadSpecialInfo(out data))
                {
                    serial = null;
                    id = null;
                }
                else
                {
                    // The serial uses the same 10-byte, NUL-trimmed decoding as the probe
                    // calibration info.
                    serial = Encoding.ASCII.GetString(data, 0, 10).Trim('\0');
                    // The id is read only when the buffer reaches 106 bytes, which is 94 + 12, so
                    // the 12-byte slice from offset 94 fits. A shorter buffer gives null.
                    id = data.Length >= 106 ? Encoding.ASCII.GetString(data, 94, 12).Trim('\0') : null;
                }
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.TKSerialNumber, serial);
                // The 12-byte field from offset 94 is the unit id.
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.TKUnitId, id);
                args.Result = DeviceResult.Success;
                pr.SetFinalMessage("Container information read.");
            }
        }
        #endregion
        #endregion
    }
}
