/*
 * Drives a DECOS III family controller over an RS232 channel for the host's DeviceDriver
 * framework, offering log transfer, container ID, clock, probe calibration, flash load and
 * container information operations. Each public operation builds an event-args object and queues
 * it through AddRequest together with its response event. The queued RequestType later comes back
 * into Request, which casts the args and routes them to a private ReqImpl handler that talks to
 * the device and fills in the result. All handlers share one DECOSProtocol, which sits on a
 * DECOSDataProtocol bound to the channel in Initialize; flash loading goes through a
 * DECOSFlashLoadProtocol layered on that same protocol. Connect probes baud rates and records the
 * controller type that GetControllerTypeText reports, and CleanUp resets that type.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CommRS232;

using DDCore;

using Interfaces;
using Util;

namespace DDDorritor
{
    /// <summary>
    /// DECOS device driver.
    /// </summary>
    public sealed class DECOSDeviceDriver : DeviceDriver, IDeviceLog, IDeviceContainerID, IDeviceDateTime, IDeviceProbeCalibration, IDeviceFlashLoad, IDeviceContainerInformation
    {
        /// <summary>
        /// Keys passed to AddRequest. Request casts the queued key back to this enum, so each
        /// public operation and its dispatch case must use the same value.
        /// </summary>
        private enum RequestType
        {
            ReadAndSaveLog,
            ContainerID,
            DateTime,
            ProbeCalibration,
            FlashLoad,
            ReadContainerInformation
        }

        /// <summary>
        /// Number of attempts made by the container ID and date/time read and write handlers. With
        /// 2, the condition tries++ &lt; RETRY_COUNT runs the body with tries equal to 1 and then
        /// 2, and stops at the third check.
        /// </summary>
        private const int RETRY_COUNT = 2;
        
        /// <summary>
        /// Logger.
        /// </summary>
        private readonly Log m_log;

        /// <summary>
        /// Protocol handler.
        /// </summary>
        private readonly DECOSProtocol m_protocol;

        /// <summary>
        /// Data protocol handler.
        /// </summary>
        private readonly DECOSDataProtocol m_dataProtocol;

        /// <summary>
        /// Flash load protocol handler.
        /// </summary>
        private readonly DECOSFlashLoadProtocol m_flashLoadProtocol;

        /// <summary>
        /// Detected controller type.
        /// </summary>
        private DorritorControllerType m_controllerType;

        /// <summary>
        /// Initialize a new instance of the DECOSDeviceDriver class.
        /// </summary>
        public DECOSDeviceDriver()
            : base()
        {
            // The construction order is required: DECOSProtocol takes the data protocol, and the
            // flash-load protocol takes DECOSProtocol, so all three share one data layer. The
            // controller type starts as Unknown until Connect runs.
            m_log = LogManager.GetLogger(this.GetType());
            m_dataProtocol = new DECOSDataProtocol();
            m_protocol = new DECOSProtocol(m_dataProtocol);
            m_flashLoadProtocol = new DECOSFlashLoadProtocol(m_protocol);
            m_controllerType = DorritorControllerType.Unknown;
        }

        /// <summary>
        /// Always false, telling the base driver that this device is not a genset controller.
        /// </summary>
        public override bool IsGensetController
        {
            get { return false; }
        }

        /// <summary>
        /// Initialize the data protocol handler on the communication channel.
        /// </summary>
        protected override bool Initialize()
        {
            // Binds the shared data protocol to the base class channel and passes its boolean
            // straight back as the initialization result; every later protocol call depends on
            // this binding.
            return m_dataProtocol.Initialize(this.Channel);
        }

        /// <summary>
        /// Connect async.
        /// </summary>
        /// <param name="pr">Progress reporter.</param>
        /// <param name="status">Returned connection status.</param>
        /// <param name="message">Returned message if any.</param>
        protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
        {
            // Baud rates are tried in this order, 9600 first, and both connection phases walk the
            // same array. The channel is cast to RS232CommChannel and set to no parity and one
            // stop bit once, before any attempt, since the loops never change these settings.
            int[] baudRates = { 9600, 38400 };
            RS232CommChannel rs232 = Channel as RS232CommChannel;
            rs232.Parity = Parity.None;
            rs232.StopBits = StopBits.One;

            // Try normal connection
            // Try baud rates between 9600 and 38400 bps
            foreach (int b in baudRates)
            {
                // Normal mode: the handshake writes the detected controller type into
                // m_controllerType through the out parameter, so every call overwrites that field,
                // even a failing one.
                m_log.Info("Connect", string.Format("Trying to connect to DECOS III with baud rate {0}", b));
                rs232.BaudRate = b;
                pr.IndicateProgress();
                if (m_protocol.Connect(out m_controllerType))
                {
                    pr.IndicateProgress();
                    m_log.Info("Connect", string.Format("Connected to DECOS III using baud rate {0}", b));
                    DateTime deviceDateTime;
                    // The connection counts only if the clock can also be read. The status then
                    // comes from CheckConnectedControllerDateTime, and the method returns without
                    // trying flash load mode. If the handshake succeeded but the clock read
                    // failed, the loop moves to the next baud rate and skips the pause below.
                    if (m_protocol.ReadDateTime(out deviceDateTime))
                    {
                        status = CheckConnectedControllerDateTime(deviceDateTime);

                        return;
                    }
                    
                    //continue trying different baudrates...
                    continue;
                }
                // After a failed handshake, pause 20 × 100 ms = 2 s before the next rate while
                // keeping the progress indicator alive; two failed rates therefore cost about 4 s
                // of waiting plus protocol time.
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(100);
                    pr.IndicateProgress();
                }
            }

            // Try flash load connection
            // Try baud rate 9600 first and 38400 second
            foreach (int b in baudRates)
            {
                // Reached only when no baud rate gave both a handshake and a clock read. The
                // device is then probed for flash load mode at the same rates, and the first rate
                // that answers sets ConnectedFlashLoadMode and leaves the loop.
                m_log.Info("Connect", string.Format("Trying to connect to DECOS III flash load mode with baud rate {0}", b));
                pr.IndicateProgress();
                rs232.BaudRate = b;
                if (m_flashLoadProtocol.IsConnected())
                {
                    m_log.Info("Connect", string.Format("Connected to DECOS III in flash load mode using baud rate {0}", b));
                    status = ConnectionStatus.ConnectedFlashLoadMode;
                    break;
                }
                // Same 2 s pause between flash-load probes. If no rate answers, status keeps the
                // value the caller passed in, since nothing assigns it on that path.
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(100);
                    pr.IndicateProgress();
                }
            }
        }
        
        /// <summary>
        /// Handle device requests.
        /// </summary>
        /// <param name="request">Device request.</param>
        /// <param name="args">Device main event arguments.</param>
        protected override void Request(object request, DeviceEventArgs args)
        {
            // The request object is the RequestType given to AddRequest, and args is the object
            // built by the matching public method, so each cast relies on the two agreeing.
            // ContainerID and DateTime each share one key for read and write and are split by
            // args.IsRead. Unknown keys are ignored and leave the args untouched.
            switch ((RequestType)request)
            {
                case RequestType.ReadAndSaveLog:
                    this.ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                    break;
                case RequestType.ContainerID:
                    if (args.IsRead)
                    {
                        this.ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
                    }
                    else
                    {
                        this.ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
                    }
                    break;
                case RequestType.DateTime:
                    if (args.IsRead)
                    {
                        this.ReqImplReadDateTime((DeviceDateTimeEventArgs)args);
                    }
                    else
                    {
                        this.ReqImplWriteDateTime((DeviceDateTimeEventArgs)args);
                    }
                    break;
                case RequestType.ProbeCalibration:
                    this.ReqImplProbeCalibration((DeviceProbeCalibationEventArgs)args);
                    break;
                case RequestType.FlashLoad:
                    this.ReqImplBeginFlashLoad((DeviceFlashLoadEventArgs)args);
                    break;
                case RequestType.ReadContainerInformation:
                    this.ReqImplReadContainerInformation((DeviceContainerInformationEventArgs)args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            // Forgets the detected controller, so GetControllerTypeText reports Unknown until
            // Connect runs again.
            m_controllerType = DorritorControllerType.Unknown;
        }

        #region IDeviceLog Members

        /// <summary>
        /// Event for read and save log response.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> LogResponse;

        /// <summary>
        /// Explicit interface event that forwards to the public LogResponse, so handlers added
        /// through either path land on the same delegate that ReadAndSaveLog passes to AddRequest.
        /// </summary>
        event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
        {
            add { LogResponse += value; }
            remove { LogResponse -= value; }
        }

        /// <summary>
        /// Get a list over supported log types.
        /// </summary>
        public IList<DeviceLogType> SupportedLogTypes
        {
            // Returns a new one-element array on each call; AllInOneLog is the only type the
            // request handler acts on.
            get { return new DeviceLogType[] { DeviceLogType.AllInOneLog }; }
        }

        /// <summary>
        /// Read and save a log async.
        /// </summary>
        /// <param name="log">Log type.</param>
        /// <param name="filter">Flags defining what log entries to read.</param>
        /// <returns>True if async operation successfully started.</returns>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            // Only queues the request, and the return value tells whether queuing worked. The args
            // filled in later by ReqImplReadAndSaveAllInOneLog go with the LogResponse event
            // handed over here.
            return this.AddRequest(RequestType.ReadAndSaveLog, LogResponse, new DeviceLogEventArgs(log, filter));
        }

        /// <summary>
        /// Handle log request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
        {
            DeviceLogType log = args.Log;

            // Any log type other than AllInOneLog falls to the default case, so nothing is read
            // and Result is left as the args had it.
            switch (log)
            {
                case DeviceLogType.AllInOneLog:
                    this.ReqImplReadAndSaveAllInOneLog(args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle read and save all-in-one log request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadAndSaveAllInOneLog(DeviceLogEventArgs args)
        {
            // The container ID is read first because the log file needs it, and it is stored in
            // args even if the transfer later fails. If this read fails, nothing else happens and
            // Result stays unchanged.
            string containerID;

            ProgressReporter pr = new ProgressReporter();
            try
            {
                pr.SetMessage("Reading container ID...");
                if (m_protocol.ReadContainerID(out containerID))
                {
                    args.ContainerID = containerID;

                    pr.SetMessage("Transferring all-in-one log...");
                    // The log file is built from the container ID and the caller's filter, and
                    // pulls the data through m_protocol while reporting to pr. Result, FileName
                    // and SetValid are set only when the whole transfer succeeds. On failure or an
                    // exception, the using block disposes the file without SetValid having been
                    // called.
                    using (DECOSAllInOneLogFile logFile = new DECOSAllInOneLogFile(containerID, args.Filter))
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
            finally
            {
                // Disposes the reporter on every path, including exceptions thrown by the protocol
                // or the log file.
                if (pr != null) pr.Dispose();
            }
        }

        #endregion

        #region IDeviceContainerID Members

        /// <summary>
        /// Event for container ID response.
        /// </summary>
        public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;

        /// <summary>
        /// Forwards to the public ContainerIDResponse, the same event that both read and write
        /// requests use.
        /// </summary>
        event EventHandler<DeviceContainerIDEventArgs> IDeviceContainerID.ContainerIDResponse
        {
            add { ContainerIDResponse += value; }
            remove { ContainerIDResponse -= value; }
        }

        /// <summary>
        /// Read container ID async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool ReadContainerID()
        {
            // Queues a read; ReqImplReadContainerID fills ContainerID and Result later.
            return AddRequest(RequestType.ContainerID, ContainerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Write container ID async.
        /// </summary>
        /// <param name="containerID">Container ID to write.</param>
        /// <returns>True if async operation successfully started.</returns>
        public bool WriteContainerID(string containerID)
        {
            // The ID to write travels in the args object, and ReqImplWriteContainerID takes it
            // from there.
            DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
            args.ContainerID = containerID;

            return AddRequest(RequestType.ContainerID, ContainerIDResponse, args);
        }

        /// <summary>
        /// Handle read container ID request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
        {
            // Up to RETRY_COUNT attempts. The first successful read stores the ID, marks Success
            // and leaves the loop. If both attempts fail, args keep their original ContainerID and
            // Result, and the local empty string is discarded.
            int tries = 0;
            string containerID = string.Empty;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (tries++ < RETRY_COUNT)
                {
                    pr.SetMessage(tries, RETRY_COUNT, "Reading container ID...");
                    pr.IncrementStep();
                    if (m_protocol.ReadContainerID(out containerID))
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
        /// Handle write container ID request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
        {
            // Each attempt writes the ID, waits 10 × 100 ms = 1 s, then reads it back. Success
            // needs both a good read and an exact, case-sensitive ordinal string match with the
            // requested ID.
            bool operationSuccess = false;
            int tries = 0;
            string containerID = args.ContainerID;
            string deviceContainerID = string.Empty;

            using (ProgressReporter pr = new ProgressReporter())
            {
                while (tries++ < RETRY_COUNT)
                {
                    // One write step, ten wait steps and one read step make 12 increments per
                    // attempt, within the step count of 13. That count is set again at the start
                    // of each attempt.
                    pr.StepCount = 13;
                    pr.SetMessage(tries, RETRY_COUNT, "Writing container ID...");
                    pr.IncrementStep();
                    if (m_protocol.WriteContainerID(containerID))
                    {
                        pr.SetMessage(tries, RETRY_COUNT, "Waiting...");
                        for (int i = 0; i < 10; i++)
                        {
                            Thread.Sleep(100);
                            pr.IncrementStep();
                        }
                        pr.SetMessage(tries, RETRY_COUNT, "Reading container ID...");
                        pr.IncrementStep();
                        operationSuccess = m_protocol.ReadContainerID(out deviceContainerID);
                        // &= keeps a failed read as a failure even if the out value happens to
                        // match. When the write call itself fails, the attempt ends without any
                        // read-back.
                        operationSuccess &= deviceContainerID.Equals(containerID);
                        if (operationSuccess)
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

        #region IDeviceDateTime Members

        /// <summary>
        /// Event for date time response.
        /// </summary>
        public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse;

        /// <summary>
        /// Forwards to the public DateTimeResponse, shared by the read and write date/time
        /// requests.
        /// </summary>
        event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
        {
            add { DateTimeResponse += value; }
            remove { DateTimeResponse -= value; }
        }

        /// <summary>
        /// Read date time settings from DECOS async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool ReadDateTime()
        {
            return AddRequest(RequestType.DateTime, DateTimeResponse, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Write date time settings to DECOS async.
        /// </summary>
        /// <param name="dateTime">Date time value to write.</param>
        /// <returns>True if async operation successfully started.</returns>
        public bool WriteDateTime(DateTime dateTime)
        {
            // The value to write rides in the args and is taken from there by
            // ReqImplWriteDateTime.
            DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
            args.DateTime = dateTime;

            return AddRequest(RequestType.DateTime, DateTimeResponse, args);
        }

        /// <summary>
        /// Handle read date time request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
        {
            // Same two-attempt pattern as reading the container ID. If every attempt fails,
            // args.DateTime is left as passed and Result is not set to Success.
            int tries = 0;
            DateTime dateTime = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (tries++ < RETRY_COUNT)
                {
                    pr.SetMessage(tries, RETRY_COUNT, "Reading date/time...");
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
        /// Handle write date time request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
        {
            // Write, wait 1 s, then read back and compare, up to RETRY_COUNT times, as for the
            // container ID.
            bool operationSuccess = false;
            int tries = 0;
            DateTime now = args.DateTime;
            DateTime deviceNow = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter())
            {
                while (tries++ < RETRY_COUNT)
                {
                    pr.StepCount = 13;
                    pr.SetMessage(tries, RETRY_COUNT, "Writing date/time...");
                    pr.IncrementStep();
                    // now is passed by ref, so the protocol may replace it with another value, and
                    // the comparison below uses that possibly changed value. DateTime.Equals
                    // compares ticks exactly, so the read-back must match to the tick.
                    if (m_protocol.WriteDateTime(ref now))
                    {
                        pr.SetMessage(tries, RETRY_COUNT, "Waiting...");
                        for (int i = 0; i < 10; i++)
                        {
                            Thread.Sleep(100);
                            pr.IncrementStep();
                        }
                        pr.SetMessage(tries, RETRY_COUNT, "Reading date/time...");
                        pr.IncrementStep();
                        operationSuccess = m_protocol.ReadDateTime(out deviceNow);
                        operationSuccess &= now.Equals(deviceNow);
                        if (operationSuccess)
                        {
                            // The response carries the value read from the device, which equals
                            // now at this point.
                            args.DateTime = deviceNow;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("New date/time written.");
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region IDeviceProbeCalibration Members

        /// <summary>
        /// Event for probe calibration response.
        /// </summary>
        public event EventHandler<DeviceProbeCalibationEventArgs> ProbeCalibrationResponse;

        /// <summary>
        /// Forwards to the public ProbeCalibrationResponse, used by all three calibration requests.
        /// </summary>
        event EventHandler<DeviceProbeCalibationEventArgs> IDeviceProbeCalibration.ProbeCalibrationResponse
        {
            add { ProbeCalibrationResponse += value; }
            remove { ProbeCalibrationResponse -= value; }
        }

        /// <summary>
        /// Reset calibration of probes responses async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool ResetCalibration()
        {
            // All three calibration operations share one RequestType; the
            // ProbeCalibrationRequestType in the args picks the handler in
            // ReqImplProbeCalibration.
            return AddRequest(RequestType.ProbeCalibration, ProbeCalibrationResponse, new DeviceProbeCalibationEventArgs(DeviceRequestType.Write, ProbeCalibrationRequestType.ResetCalibration));
        }

        /// <summary>
        /// Read calibration information async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool ReadCalibrationInfo()
        {
            return AddRequest(RequestType.ProbeCalibration, ProbeCalibrationResponse, new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.ReadCalibrationInfo));
        }

        /// <summary>
        /// Calibrate probes async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool CalibrateProbes()
        {
            return AddRequest(RequestType.ProbeCalibration, ProbeCalibrationResponse, new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.CalibrateProbes));
        }

        /// <summary>
        /// Handle probe calibration requests.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplProbeCalibration(DeviceProbeCalibationEventArgs args)
        {
            // Unknown calibration kinds are ignored, leaving Result untouched.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle reset calibration request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplResetCalibration(DeviceProbeCalibationEventArgs args)
        {
            // Makes a single attempt with no progress reporter; Result becomes Success only if the
            // protocol reports that the reset worked.
            if (m_protocol.ResetCalibration())
            {
                args.Result = DeviceResult.Success; 
            }
        }

        /// <summary>
        /// Handle read calibration info request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadProbeCalibrationInfo(DeviceProbeCalibationEventArgs args)
        {
            ProbeTemperatureInfo probeTemperatureInfo;
            CorrectionFactorInfo correctionFactorInfo;

            // && short-circuits, so the correction factor is read only after the temperatures were
            // read, and both reads must succeed.
            if (m_protocol.ReadProbeTemperatures(out probeTemperatureInfo) &&
                m_protocol.ReadCorrectionFactor(out correctionFactorInfo))
            {
                string containerId;

                // This read's boolean result does not affect Result; args.ContainerId takes
                // whatever the out parameter returned.
                m_protocol.ReadContainerID(out containerId);

                args.ContainerId = containerId;
                args.ProbeTemperatureInfo = probeTemperatureInfo;
                args.ProbeCorrectionFactorInfo = correctionFactorInfo;
                args.Result = DeviceResult.Success;
            }
        }

        /// <summary>
        /// Handle calibrate probes request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplCalibrateProbes(DeviceProbeCalibationEventArgs args)
        {
            ProbeTemperatureInfo probeTemperatureInfo;
            CorrectionFactorInfo correctionFactorInfo;
            
            ProgressReporter pr = new ProgressReporter();
            try
            {
                pr.SetMessage("Calibrating probes...");
                
                // The protocol receives the reporter so the calibration can report its own
                // progress. Temperatures and correction factors are copied to args only when it
                // returns true.
                if (m_protocol.CalibrateProbes(pr, out probeTemperatureInfo, out correctionFactorInfo))
                {
                    args.ProbeTemperatureInfo = probeTemperatureInfo;
                    args.ProbeCorrectionFactorInfo = correctionFactorInfo;
                    args.Result = DeviceResult.Success;

                    pr.SetFinalMessage("Probes calibrated.");
                }
            }
            finally
            {
                if (pr != null) pr.Dispose();
            }
        }
        #endregion

        #region IDeviceFlashLoad Members

        /// <summary>
        /// Event for flash load response.
        /// </summary>
        public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse;

        /// <summary>
        /// Start flash load async.
        /// </summary>
        /// <param name="filename">Flash file to transfer.</param>
        /// <param name="callback">Callback for asking to continue flash load before runtime is started.</param>
        /// <returns>True if async operation successfully started.</returns>
        public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
        {
            // Flash load is queued with DeviceRequestType.Read, and the file name and continue
            // callback travel in the args.
            DeviceFlashLoadEventArgs args = new DeviceFlashLoadEventArgs(DeviceRequestType.Read);
            args.ContinueCallback = callback;
            args.Filename = filename;

            return AddRequest(RequestType.FlashLoad, FlashLoadResponse, args);
        }

        /// <summary>
        /// Handle begin flash load request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplBeginFlashLoad(DeviceFlashLoadEventArgs args)
        {
            // StartFlashLoad gets the reporter and the file name; Success is set only when it
            // returns true.
            using (ProgressReporter pr = new ProgressReporter())
            {
                if (m_flashLoadProtocol.StartFlashLoad(pr, args.Filename))
                {
                    args.Result = DeviceResult.Success;
                }
            }
        }

        /// <summary>
        /// Get flash file extension filter.
        /// </summary>
        public string FlashFileFilter
        {
            // Wildcard pattern for the flash files this driver offers, matching the .prg
            // extension.
            get { return "*.prg"; }
        }

        #endregion

        #region IDeviceContainerInformation Members

        /// <summary>
        /// Event handler for container information response.
        /// </summary>
        public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse;

        /// <summary>
        /// Read container information async.
        /// </summary>
        /// <returns>True if async operation successfully started.</returns>
        public bool ReadContainerInformation()
        {
            // Queues a read that ReqImplReadContainerInformation answers with a container ID and a
            // clock value.
            return this.AddRequest(RequestType.ReadContainerInformation, ContainerInformationResponse, new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Handle read container information request.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
        {
            // Each read gets one attempt, and a failure is stored as a marker instead of stopping
            // the request: a null container ID, or DateTime.MinValue for the time. Result is
            // Success even when both reads fail, so consumers must check for those markers.
            using (ProgressReporter pr = new ProgressReporter())
            {
                string containerId;
                pr.SetMessage("Reading container ID...");
                pr.IncrementStep();
                if (!m_protocol.ReadContainerID(out containerId))
                {
                    containerId = null;
                }
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, containerId);

                DateTime dateTime;
                pr.SetMessage("Reading container time...");
                pr.IncrementStep();
                if (!m_protocol.ReadDateTime(out dateTime))
                {
                    dateTime = DateTime.MinValue;
                }
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, dateTime);

                args.Result = DeviceResult.Success;

                pr.SetFinalMessage("Container information read.");
            }
        }
        #endregion

        /// <summary>
        /// Get current controller type as text.
        /// </summary>
        /// <returns>Typ as text.</returns>
        public string GetControllerTypeText()
        {
            // Maps the type detected by Connect to display text. Any value without its own case,
            // such as DECOS_III_g or Unknown, yields "Unknown".
            switch (m_controllerType)
            {
                case DorritorControllerType.DECOS_III:
                    return "Dorritor DECOS III";
                case DorritorControllerType.DECOS_III_a:
                    return "Dorritor DECOS IIIa";
                case DorritorControllerType.DECOS_III_b:
                    return "Dorritor DECOS IIIb";
                case DorritorControllerType.DECOS_III_c:
                    return "Dorritor DECOS IIIc";
                case DorritorControllerType.DECOS_III_d:
                    return "Dorritor DECOS IIId";
                case DorritorControllerType.DECOS_III_e:
                    return "Dorritor DECOS IIIe";
                case DorritorControllerType.DECOS_III_f:
                    return "Dorritor DECOS IIIf";
                case DorritorControllerType.DECOS_V:
                    return "Dorritor DECOS V";
                default:
                    return "Unknown";
            }
        }
    }
    /// <summary>
    /// Values stored in m_controllerType; the constructor and CleanUp set Unknown.
    /// </summary>
    public enum DorritorControllerType { DECOS_III, DECOS_III_a, DECOS_III_b, DECOS_III_c, DECOS_III_d, DECOS_III_e, DECOS_III_f, DECOS_III_g, DECOS_V, Unknown }
}
