/*
 * Drives an MP4000 controller over a CP2P link. Each public or interface method packs its client
 * call into a typed event-args object and passes it to the base class through AddRequest, together
 * with a RequestType tag and the matching response handler. Request receives that tag back as an
 * object, casts it and dispatches to a ReqImpl method, which talks to the device and sets
 * args.Result to Success only when the operation worked. All protocol objects send through one
 * CP2P instance, which Initialize opens and CleanUp closes. Connect reads product information
 * first and caches whether flash loading and the sequence log download apply.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using CommCore;
using CPComm;
using DDCore;
using BELLETRO;
using Interfaces;
using CommRS232;
using Util;



namespace BELLETRO
{
    /// <summary>
    /// This class provides an implementation of the DeviceDriver base class for the MP4000 hardware.
    /// The class provides support for CP connect communications prootocol. 
    /// </summary>
    /// 
    /// The following interfaces are supported:
    /// 
    /// IDeviceActivateTripStart
    /// IDeviceContainerID
    /// IDeviceDateTime
    /// IDeviceFlashLoad
    /// IDeviceLog
    /// IDeviceProbeCalibration
    /// IDeviceContainerInformation

    public sealed class MP4000DeviceDriver :
        DeviceDriver,
        IDeviceContainerID,
        IDeviceDateTime,
        IDeviceLog,
        IDeviceActivateTripStart,
        IDeviceProbeCalibration,
        IDeviceFlashLoad,
        IDeviceContainerInformation
    {
        /// <summary>
        /// Internal request type enumeration used to identify the request made by a client to a driver
        /// </summary>
        private enum RequestType
        {
            /// <summary>
            /// Each member selects one branch of Request. ContainerID, DateTime and
            /// ActivateTripStart cover both a read and a write and are split further by
            /// args.IsRead. ProbeCalibration is split by its calibration request type instead.
            /// </summary>
            ContainerID,

	        DateTime,

            ActivateTripStart, 

            ReadAndSaveLog,

            ProbeCalibration,

            FlashLoad,

            ReadContainerInformation
        }

        /// <summary>
        /// This counts attempts, not extra retries. A loop of the form while (retries++ &lt;
        /// RETRY_COUNT) runs with retries seen as 1 and then 2, and stops when 2 &lt; 2 fails, so a
        /// failing operation is tried exactly twice.
        /// </summary>
        private const int RETRY_COUNT = 2;

        private readonly Log m_log;
        /// <summary>
        /// Single link shared by the two wrappers below and by the clock and flash-load protocols
        /// created per request; it is opened in Initialize and closed in CleanUp.
        /// </summary>
        private readonly CP2P m_cp2p;
        private readonly CPSystemProtocol m_cp2pSystem;
        private readonly MP4000Protocol m_mp4000Protocol;
        /// <summary>
        /// Set in Connect from product information. It stays false until a product-information read
        /// succeeds and keeps its previous value if a later read fails.
        /// </summary>
        private bool m_supportFlashLoad;
        /// <summary>
        /// Chooses between the sequence and the single download in ReqImplReadAndSaveAllInOneLog;
        /// set in Connect from the application release string.
        /// </summary>
        private bool m_useAllInOneSequenceDownload;

        /// <summary>
        /// Constructor for the <see cref="MP4000DeviceDriver"/> class.
        /// </summary>
        public MP4000DeviceDriver() 
        {
            m_log = LogManager.GetLogger(this.GetType());
            m_cp2p = new CP2P();
            m_cp2pSystem = new CPSystemProtocol(m_cp2p);
            // Both wrappers are built on the same link, so every call they make depends on the
            // link having been opened in Initialize.
            m_mp4000Protocol = new MP4000Protocol(m_cp2p);
        }

        #region IDeviceContainerInformation Members

        /// <summary>
        /// Backing delegate for ContainerInformationResponse. It is passed by value to AddRequest,
        /// and because delegates are immutable, handlers added after a request is made are not part
        /// of the list handed over with that request.
        /// </summary>
        private EventHandler<DeviceContainerInformationEventArgs> m_containerInformationResponse;
        
        /// <summary>
        /// Request for container information from a device driver.
        /// </summary>
        /// <returns>
        /// True if the request is accepted, otherwise false.
        /// </returns>
        /// <exception cref="T:System.ArgumentException"></exception>
        public bool ReadContainerInformation()
        {
            // Container information is always a read; its handler fills args.Data with one entry
            // per item read.
            return AddRequest(RequestType.ReadContainerInformation, m_containerInformationResponse, new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// An event the device driver fires off after data is read from the MP4000 or when an error occurs.
        /// </summary>
        public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse
        {
            // Synchronized locks this instance around add and remove, so concurrent subscriptions
            // cannot lose a handler during the read-modify-write of the delegate field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_containerInformationResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_containerInformationResponse -= value;
            }
        }

        #endregion

        #region IDeviceFlashLoad Members

        /// <summary>
        /// An event the device driver fires off for progress.
        /// </summary>
        public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse
        {
            // Same locked accessor pattern as ContainerInformationResponse; this public event also
            // satisfies the flash-load interface, as there is no separate explicit implementation.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_flashLoadResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_flashLoadResponse -= value;
            }
        }

        private EventHandler<DeviceFlashLoadEventArgs> m_flashLoadResponse;

        /// <summary>
        /// Start the flash load.
        /// </summary>
        /// <param name="filename">Filename to load.</param>
        /// <param name="callback">The callback instance.</param>
        /// <returns>
        /// True if the request is accepted, otherwise false.
        /// </returns>
        /// <exception cref="T:System.ArgumentException"></exception>
        public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
        {
            // Flash load is queued as a read request; the continue callback and the file name
            // travel to the handler inside the args.
            DeviceFlashLoadEventArgs dargs = new DeviceFlashLoadEventArgs(DeviceRequestType.Read);
            dargs.ContinueCallback = callback;
            dargs.Filename = filename;
            return AddRequest(RequestType.FlashLoad, m_flashLoadResponse, dargs);
        }

        /// <summary>
        /// This property indicates the file filter applicable to FlashLoad.
        /// </summary>
        public string FlashFileFilter
        {
            // Two semicolon-separated wildcard patterns, one for .strip files and one for .sip
            // files.
            get { return "*.strip;*.sip;"; }
        }

        #endregion

        #region IDeviceProbeCalibration Members

        /// <summary>
        /// An event the device driver fires off after data is read from the MP4000 or when an error occurs.
        /// </summary>
        public event EventHandler<DeviceProbeCalibationEventArgs> ProbeCalibrationResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_probeCalibrationResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_probeCalibrationResponse -= value;
            }
        }

        /// <summary>
        /// Explicit interface implementation sharing m_probeCalibrationResponse with the public
        /// event, so a subscriber added through either path gets the same notifications. These
        /// accessors carry no Synchronized attribute and so take no lock.
        /// </summary>
        event EventHandler<DeviceProbeCalibationEventArgs> IDeviceProbeCalibration.ProbeCalibrationResponse
        {
            add
            {
                m_probeCalibrationResponse += value;
            }
            remove
            {
                m_probeCalibrationResponse -= value;
            }
        }

        private EventHandler<DeviceProbeCalibationEventArgs> m_probeCalibrationResponse;

        /// <summary>
        /// Reset is queued as a write; its handler calls ReleaseCalibration once, with no retry
        /// loop and no progress reporter.
        /// </summary>
        bool IDeviceProbeCalibration.ResetCalibration()
        {
            return AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Write, ProbeCalibrationRequestType.ResetCalibration));
        }

        bool IDeviceProbeCalibration.ReadCalibrationInfo()
        {
            return this.AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.ReadCalibrationInfo));
        }

        /// <summary>
        /// Request ignores IsRead for ProbeCalibration and branches on the calibration request
        /// type, so the read or write marking here does not choose the handler.
        /// </summary>
        bool IDeviceProbeCalibration.CalibrateProbes()
        {
            return this.AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
                new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.CalibrateProbes));
        }

        #endregion

        #region IDeviceLog Members

        public event EventHandler<DeviceLogEventArgs> LogResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_logResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_logResponse -= value;
            }
        }

        /// <summary>
        /// Shares m_logResponse with the public LogResponse event, without the lock the public
        /// accessors take.
        /// </summary>
        event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
        {
            add
            {
                m_logResponse += value;
            }
            remove
            {
                m_logResponse -= value;
            }
        }

        private EventHandler<DeviceLogEventArgs> m_logResponse;

        /// <inheritdoc></inheritdoc>
        public IList<DeviceLogType> SupportedLogTypes
        {
            // Only the all-in-one log is advertised, the one log the request handler acts on; any
            // other log type finishes without setting a result.
            get { return new[]{DeviceLogType.AllInOneLog}; }
        }

        /// <summary>
        /// Request to read and save a log from the controller, 
        /// the content fter the log has been read will be identifed through theLogResponse delegate
        /// </summary>
        /// <returns>
        /// True if the request is accepted, otherwise false.
        /// </returns>
        /// <exception cref="T:System.ArgumentException"></exception>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            // The filter travels in the args and is passed unchanged to whichever all-in-one
            // download method Connect selected.
            return AddRequest(RequestType.ReadAndSaveLog, m_logResponse, new DeviceLogEventArgs(log, filter));
        }

        #endregion

        #region IDeviceTripStart Members

        /// <summary>
        /// An event the device driver fires off after data is read from the MP4000 or when an error occurs.
        /// </summary>
        public event EventHandler<DeviceTripStartEventArgs> TripStartResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_tripStartResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_tripStartResponse -= value;
            }
        }

        event EventHandler<DeviceTripStartEventArgs> IDeviceActivateTripStart.TripStartResponse
        {
            add
            {
                m_tripStartResponse += value;
            }
            remove
            {
                m_tripStartResponse -= value;
            }
        }
        
        private EventHandler<DeviceTripStartEventArgs> m_tripStartResponse;

        bool IDeviceActivateTripStart.ReadTripStart()
        {
            return AddRequest(RequestType.ActivateTripStart, m_tripStartResponse, new DeviceTripStartEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Activation is queued as a write; its handler activates and then reads the trip start
        /// back, so the args end up carrying the device's value.
        /// </summary>
        bool IDeviceActivateTripStart.ActivateTripStart()
        {
            return AddRequest(RequestType.ActivateTripStart, m_tripStartResponse, new DeviceTripStartEventArgs(DeviceRequestType.Write));
        }

        #endregion

        #region IDeviceDateTime Members

        /// <summary>
        /// An event the device driver fires off after data is read from the MP4000 or when an error occurs.
        /// </summary>
        public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_dateTimeResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_dateTimeResponse -= value;
            }
        }

        event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
        {
            add
            {
                m_dateTimeResponse += value;
            }
            remove
            {
                m_dateTimeResponse -= value;
            }
        }
        
        private EventHandler<DeviceDateTimeEventArgs> m_dateTimeResponse;

        /// <summary>
        /// Request to read the Date and Time from the controller
        /// </summary>
        /// <returns>
        /// True if the request is accepted, otherwise false.
        /// </returns>
        public bool ReadDateTime()
        {
            return AddRequest(RequestType.DateTime, m_dateTimeResponse, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Request to write the Date and Time to the controller
        /// </summary>
        /// <returns>
        /// True if the request is accepted, otherwise false.
        /// </returns>
        public bool WriteDateTime(DateTime dateTime)
        {
            DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
            // The requested time is stored in the args; on success the handler returns this same
            // value, not the one read back.
            args.DateTime = dateTime;
            return AddRequest(RequestType.DateTime, m_dateTimeResponse, args);
        }

        #endregion

        #region IDeviceContainerID Members

        /// <summary>
        /// An event the device driver fires off after data is read from the MP4000 or when an error occurs.
        /// </summary>
        public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_containerIDResponse += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_containerIDResponse -= value;
            }
        }

        event EventHandler<DeviceContainerIDEventArgs> IDeviceContainerID.ContainerIDResponse
        {
            add
            {
                m_containerIDResponse += value;
            }
            remove
            {
                m_containerIDResponse -= value;
            }
        }

        private EventHandler<DeviceContainerIDEventArgs> m_containerIDResponse;

        bool IDeviceContainerID.ReadContainerID()
        {
            // Read args carry no ID; the handler fills ContainerID only when a read succeeds.
            return AddRequest(RequestType.ContainerID, m_containerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
        }

        bool IDeviceContainerID.WriteContainerID(string containerID)
        {
            DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
            // The requested ID is what the handler writes and then compares against the read-back
            // value.
            args.ContainerID = containerID;
            return AddRequest(RequestType.ContainerID, m_containerIDResponse, args);
        }

        #endregion

        #region IDeviceDriver Members

        protected override bool Initialize()
        {
            // Opens the shared CP2P link on the driver's channel; every protocol object in this
            // class sends through it.
            this.m_cp2p.Open(128, 255, this.Channel);
            return true;
        }

        protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
        {
            CommRS232.RS232CommChannel serial = null;
            // Serial settings are forced only when the channel is an RS232 channel; any other
            // channel type keeps the settings it already has.
            if(this.Channel is CommRS232.RS232CommChannel)
            {
                serial = this.Channel as CommRS232.RS232CommChannel;
                serial.BaudRate = 38400;
                serial.Parity = Parity.None;
                serial.StopBits = StopBits.One;
            }

            CPProductInformation cpProductInfo = default(CPProductInformation);
            DateTime dt = default(DateTime);

            // If product information cannot be read, status and message stay as the caller passed
            // them, and both capability flags keep their previous values.
            if (m_cp2pSystem.ReadProductInformation(out cpProductInfo) == true)
            {
                m_log.Info("Connect", "#### PRODUCT INFORMATION INFO BEGIN ####");
                m_log.Info("Connect", string.Format("Run mode.................: {0} (0x{1:X2})", cpProductInfo.RunMode, (byte)cpProductInfo.RunMode));
                m_log.Info("Connect", string.Format("Hardware type............: {0} (0x{1:X2})", cpProductInfo.HardwareType, (byte)cpProductInfo.HardwareType));
                m_log.Info("Connect", string.Format("Hardware serial..........: {0}", cpProductInfo.HardwareSerial ));
                m_log.Info("Connect", string.Format("Hardware revision........: {0}", cpProductInfo.HardwareRevision));
                m_log.Info("Connect", string.Format("Boot loader release......: {0}", cpProductInfo.BootLoaderRelease));
                m_log.Info("Connect", string.Format("Boot loader compatibility: 0x{0:X2}", cpProductInfo.BootLoaderCompatibility));
                m_log.Info("Connect", string.Format("Application release......: {0}", cpProductInfo.ApplicationRelease));
                m_log.Info("Connect", string.Format("Application type.........: 0x{0:X2}", cpProductInfo.ApplicationType));
                m_log.Info("Connect", string.Format("Application status.......: 0x{0:X2}", cpProductInfo.ApplicationStatus));
                m_log.Info("Connect", "#### PRODUCT INFORMATION INFO END  ####");

                // Both flags are computed before the hardware and run-mode checks, so they are set
                // even for a controller in bootloader mode.
                m_supportFlashLoad = MP4000FlashLoadProtocol.CheckCompatibility(cpProductInfo);
                // Text comparison against a fixed release string, using the current culture.
                // "10101900" gives a positive result and selects the sequence download, "10101800"
                // itself gives zero and does not, and a null release compares as less than any
                // string.
                m_useAllInOneSequenceDownload = string.Compare(cpProductInfo.ApplicationRelease, "10101800") > 0;

                // Only the MP4000 hardware type goes on to the mode and clock checks; any other
                // type leaves status unchanged.
                if (cpProductInfo.HardwareType == CPHardwareType.MP4000)
                {
                    // In bootloader mode the application cannot answer clock requests, so Connect
                    // returns early with the flash-load-mode status.
                    if (cpProductInfo.RunMode == CPRunMode.BootLoader)
                    {
                        status = ConnectionStatus.ConnectedFlashLoadMode;
                        return;
                    }
                    // A clock protocol is created for this one read on the shared link. Only a
                    // successful read changes status, which then comes from the base-class check
                    // on the controller's time.
                    CPRealTimeClockProtocol mp4000RTC = new CPRealTimeClockProtocol(m_cp2p);
                    if (mp4000RTC.ReadRealTimeClock(out dt) == true)
                    {
                        status = base.CheckConnectedControllerDateTime(dt);
                    }
                }
            }
        }

        protected override void Request(object request, DeviceEventArgs args)
        {
            // The request object must be a RequestType; a value that matches no case does nothing
            // and leaves args.Result as it was.
            switch ((RequestType)request)
            {
                case RequestType.ContainerID:
                    // Reads and writes share one RequestType and are told apart only by
                    // args.IsRead.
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

                case RequestType.ActivateTripStart:
                    if (args.IsRead)
                    {
                        this.ReqImplReadTripStart((DeviceTripStartEventArgs)args);
                    }
                    else
                    {
                        this.ReqImplActivateTripStart((DeviceTripStartEventArgs)args);
                    }
                    break;

                case RequestType.ReadAndSaveLog:
                    // Log, probe calibration, flash load and container information requests have
                    // no read/write split here; their handlers branch on fields of their own args
                    // where they need to.
                    ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                    break;

                case RequestType.ProbeCalibration:
                    ReqImplProbeCalibration((DeviceProbeCalibationEventArgs)args);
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
        /// Perform cleanup such as closing the comm port.
        /// </summary>
        protected override void CleanUp()
        {
            // Closes the link that Initialize opened and that all protocol objects share.
            m_cp2p.Close();
        }

        #endregion

        public bool SupportFlashLoad
        {
            // Reflects the last successful product-information read in Connect; false before any
            // such read.
            get { return m_supportFlashLoad; }
        }

        public override bool IsGensetController
        {
            // This driver always reports itself as not being a genset controller.
            get { return false; }
        }

        #region Implementation

        private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
        {
            int retries = 0;
            string containerID = string.Empty;
            // Progress is sized to two steps, one per attempt, and each pass reports its attempt
            // number, 1 and then 2. If both attempts fail, args.Result and ContainerID are left as
            // they were.
            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading container ID...", false);
                    pr.IncrementStep();
                    if (this.m_mp4000Protocol.ReadContainerID(out containerID))
                    {
                        args.ContainerID = containerID;
                        args.Result = DeviceResult.Success;
                        pr.SetFinalMessage("Container ID read.");
                        break;
                    }
                }
            }
        }

        private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
        {
            bool success = false;
            int retries = 0;
            string containerID = args.ContainerID;
            string readBackContainerID = string.Empty;
            using (ProgressReporter pr = new ProgressReporter())
            {
                while ((retries++ < RETRY_COUNT))
                {
                    // StepCount is set again on each pass. A pass advances once for the write, and
                    // once more for the read-back only if the write succeeded.
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing container ID...", false);
                    pr.IncrementStep();
                    success = this.m_mp4000Protocol.WriteContainerID(containerID);
                    if (success)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading container ID...", false);
                        pr.IncrementStep();
                        success = this.m_mp4000Protocol.ReadContainerID(out readBackContainerID);
                        // Success needs the read to work and the read-back to equal the written ID
                        // under a current-culture comparison. A mismatch counts as a failed
                        // attempt, and the loop writes again.
                        success &= (string.Compare(readBackContainerID, containerID, StringComparison.CurrentCulture) == 0);
                        if (success)
                        {
                            // The args keep the requested ID, which at this point equals the
                            // read-back value.
                            args.ContainerID = containerID;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("New container ID written.");
                            break;
                        }

                    }

                }
            }
        }

        private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
        {
            int retries = 0;
            DateTime dt = DateTime.MinValue;
            // One clock protocol object on the shared link serves both attempts.
            CPRealTimeClockProtocol mp4000RTC = new CPRealTimeClockProtocol(m_cp2p);
            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...", false);
                    pr.IncrementStep();
                    if (mp4000RTC.ReadRealTimeClock(out dt) == true)
                    {
                        args.DateTime = dt;
                        args.Result = DeviceResult.Success;
                        pr.SetFinalMessage("Date/time read.");
                        break;
                    }
                }
            }
        }

        private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
        {
            bool success = false;
            int retries = 0;
            DateTime dtWrite = args.DateTime;
            DateTime dtRead = DateTime.MinValue;
            CPRealTimeClockProtocol mp4000RTC = new CPRealTimeClockProtocol(m_cp2p);
            using (ProgressReporter pr = new ProgressReporter())
            {
                while ((retries++ < RETRY_COUNT))
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing date/time...", false);
                    pr.IncrementStep();
                    if (mp4000RTC.WriteRealTimeClock(dtWrite) == true)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...", false);
                        pr.IncrementStep();
                        // The read result goes into success first and is then replaced by the
                        // field comparison below; a failed read leaves success false, so the
                        // attempt is retried.
                        if ((success = mp4000RTC.ReadRealTimeClock(out dtRead)) == true)
                        {
                            // Only year, month, day and hour are compared, so minutes and seconds
                            // may differ. Writing 10:59:58 and reading back 10:59:59 passes, while
                            // reading back 11:00:01 fails the hour check and the loop writes
                            // again.
                            if ((dtRead.Year == dtWrite.Year) &&
                                (dtRead.Month == dtWrite.Month) &&
                                (dtRead.Day == dtWrite.Day) &&
                                (dtRead.Hour == dtWrite.Hour))
                            {
                                success = true;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        if (success)
                        {
                            // The requested time is returned, not the time read back.
                            args.DateTime = dtWrite;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("New date/time written.");
                            break;
                        }
                    }
                }
            }
        }


        private void ReqImplReadTripStart(DeviceTripStartEventArgs args)
        {
            int retries = 0;
            DateTime tripStart = DateTime.MinValue;
            // Same two-attempt read pattern as the container ID read: one progress step per
            // attempt, and the result is left unchanged if both attempts fail.
            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading trip start...", false);
                    pr.IncrementStep();
                    if (m_mp4000Protocol.ReadTripStart(out tripStart))
                    {
                        args.TripStart = tripStart;
                        args.Result = DeviceResult.Success;
                        pr.SetFinalMessage("Trip start read.");
                        break;
                    }
                }
            }
        }

        private void ReqImplActivateTripStart(DeviceTripStartEventArgs args)
        {
            int retries = 0;
            DateTime tripStart = DateTime.MinValue;
            using (ProgressReporter pr = new ProgressReporter())
            {
                while (retries++ < RETRY_COUNT)
                {
                    // Two steps per attempt: activate, then read back. The read runs only after a
                    // successful activation.
                    pr.StepCount = 2;
                    pr.SetMessage(retries, RETRY_COUNT, "Activating trip start...", false);
                    pr.IncrementStep();
                    if (m_mp4000Protocol.ActivateTripStart())
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading trip start...", false);
                        pr.IncrementStep();
                        // If activation succeeds but the read-back fails, the next attempt
                        // activates again rather than only re-reading.
                        if (m_mp4000Protocol.ReadTripStart(out tripStart))
                        {
                            args.TripStart = tripStart;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("Trip start activated.");
                            break;
                        }
                    }
                }
            }
        }

        private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
        {
            switch (args.Log)
            {
            // We only care about the all-in-one log.
            case DeviceLogType.AllInOneLog:
                ReqImplReadAndSaveAllInOneLog(args);
                break;
            }
        }

        private void ReqImplReadAndSaveAllInOneLog(DeviceLogEventArgs args)
        {
            string filename;

            using (var pr = new ProgressReporter())
            {
                pr.SetMessage("Transferring all-in-one log...");
                bool success;
                // The flag chosen in Connect from the application release picks the download
                // method. Both methods receive the same progress reporter and filter, and both
                // report the saved file name.
                if (m_useAllInOneSequenceDownload)
                {
                    success = m_mp4000Protocol.ReadAndSaveAllInOneLogSequence(pr, args.Filter, out filename);
                }
                else
                {
                    success = m_mp4000Protocol.ReadAndSaveAllInOneLog(pr, args.Filter, out filename);
                }

                if (success)
                {
                    pr.SetFinalMessage("Log transferred.");
                    args.Result = DeviceResult.Success;
                    // FileName is set only on success; on failure both the result and FileName are
                    // left as they were.
                    args.FileName = filename;
                }
            }
        }

        private void ReqImplProbeCalibration(DeviceProbeCalibationEventArgs args)
        {
            // A calibration request type that matches no case leaves the result unset.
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

        private void ReqImplResetCalibration(DeviceProbeCalibationEventArgs args)
        {
            if (m_mp4000Protocol.ReleaseCalibration())
            {
                args.Result = DeviceResult.Success;
            }
        }

        private void ReqImplReadProbeCalibrationInfo(DeviceProbeCalibationEventArgs args)
        {
            ProbeTemperatureInfo probeInfo;
            CorrectionFactorInfo cfInfo;

            // Success depends only on this probe and correction-factor read. The container ID and
            // unit serial reads that follow do not affect the result, and their out values are
            // stored as those calls leave them.
            if (m_mp4000Protocol.ReadProbeTemperaturesAndCorrectionFactors(out probeInfo, out cfInfo))
            {
                string containerId;
                m_mp4000Protocol.ReadContainerID(out containerId);

                string unitSerial;
                string unitId;

                m_mp4000Protocol.ReadUnitSerialAndUnitId(out unitSerial, out unitId);

                args.ContainerId = containerId;
                args.UnitSerial = unitSerial;

                args.ProbeTemperatureInfo = probeInfo;
                args.ProbeCorrectionFactorInfo = cfInfo;
                args.Result = DeviceResult.Success;
            }
        }

        private void ReqImplCalibrateProbes(DeviceProbeCalibationEventArgs args)
        {
            int retries = 0;
            ProbeTemperatureInfo probeInfo;
            CorrectionFactorInfo cfInfo;
            using (ProgressReporter pr = new ProgressReporter())
            {
                while (retries++ < RETRY_COUNT)
                {
                    // Only the attempt message is set here, with no step count; the same progress
                    // reporter is handed to CalibrateProbes.
                    pr.SetMessage(retries, RETRY_COUNT, "Calibrating probes...");
                    if (m_mp4000Protocol.CalibrateProbes(pr, out probeInfo, out cfInfo))
                    {
                        args.ProbeTemperatureInfo = probeInfo;
                        args.ProbeCorrectionFactorInfo = cfInfo;
                        args.Result = DeviceResult.Success;
                        pr.SetFinalMessage("Probes calibrated.");
                        break;
                    }
                }
            }
        }
        
        private void ReqImplBeginFlashLoad(DeviceFlashLoadEventArgs args)
        {
			// A new flash-load protocol is created for each request on the shared link. The result
			// is Success only if StartFlashLoad returns true, and there is no retry.
			MP4000FlashLoadProtocol mp4000FlashLoadProtocol = new MP4000FlashLoadProtocol(m_cp2p);

            using (ProgressReporter pr = new ProgressReporter())
            {
                if (mp4000FlashLoadProtocol.StartFlashLoad(pr, args.Filename))
                {
                    args.Result = DeviceResult.Success;
                }
            }
        }

        private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
        {
			// Five reads run in a fixed order, each advancing progress once. A failed read is
			// recorded rather than ending the request: strings become null and times become
			// DateTime.MinValue. The result is therefore Success even if every read fails, and
			// callers must check each entry.
			using (ProgressReporter pr = new ProgressReporter())
			{
				//
				// ContainerID
				//
				pr.SetMessage("Reading container ID...");
				pr.IncrementStep();
				string containerId;
				if (!m_mp4000Protocol.ReadContainerID(out containerId)) { containerId = null; }
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, containerId);

				//
				// ContainerTime
				//
				pr.SetMessage("Reading container time...");
				pr.IncrementStep();
				CPRealTimeClockProtocol mp4000RTC = new CPRealTimeClockProtocol(m_cp2p);
				DateTime containerTime = default(DateTime);
				// On failure DateTime.MinValue is stored, not whatever value the out parameter
				// held.
				if (!mp4000RTC.ReadRealTimeClock(out containerTime)) { containerTime = DateTime.MinValue; }
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, containerTime);

				//
				// TripStart
				//
				pr.SetMessage("Reading tripstart time...");
				pr.IncrementStep();
				DateTime tripStart;
				if (!m_mp4000Protocol.ReadTripStart(out tripStart)) { tripStart = DateTime.MinValue; }
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.Tripstart, tripStart);

				//
				// SerialAndApplicationRelease (PI)
				//
				pr.SetMessage("Reading product information...");
				pr.IncrementStep();
				CPProductInformation cpProductInfo = default(CPProductInformation);
				string serial;
				string release;
				// One product-information read supplies two entries, the hardware serial as
				// ControllerId and the application release as SoftwareVersion. Both are null if
				// the read fails.
				if (!m_cp2pSystem.ReadProductInformation(out cpProductInfo))
				{
					serial = null;
					release = null;
				}
				else
				{
					serial = cpProductInfo.HardwareSerial;
					release = cpProductInfo.ApplicationRelease;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ControllerId, serial);
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion, release);

				//
				// SerialAndUnitId
				//
				pr.SetMessage("Reading unit serial and id...");
				pr.IncrementStep();
				string unitId;
				string unitSerial;
				// unitSerial is stored under TKSerialNumber and unitId under TKUnitId; both are
				// null if the read fails.
				if (!m_mp4000Protocol.ReadUnitSerialAndUnitId(out unitSerial, out unitId))
				{
					unitId = null;
					unitSerial = null;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.TKSerialNumber, unitSerial);
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.TKUnitId, unitId);				

				//
				// Indicate done
				//
				args.Result = DeviceResult.Success;
				pr.SetFinalMessage("Container information read.");
			}
        }

		#endregion
    }
}
