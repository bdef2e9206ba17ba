/*
 * Drives an SGPlus genset controller over a single CP2P link. Each public read, write or reset
 * call packs its input into an event-args object and hands it, with the matching response delegate
 * and a RequestType, to the inherited AddRequest. Request later receives that RequestType and args
 * and switches to one ReqImpl method. That method talks to the device through SGPlusProtocol,
 * retries up to RETRY_COUNT times, and sets args.Result to Success only when the device answered
 * and, for writes, a read-back matches what was written. Initialize opens the shared link on
 * Channel and CleanUp closes it, and Connect identifies the unit by its product information before
 * date/time is read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CommRS232;

using CPComm;
using CPComm.Flashload;

using DDCore;

using Interfaces;

using Util;

namespace SolvaBex
{
    /// <summary>
    /// SGPlus device driver.
    /// </summary>
    public sealed class SGPlusDeviceDriver : DeviceDriver, IDeviceGensetID, IDeviceDateTime, IDeviceLog, IDeviceFlashLoad, IDeviceContainerInformation
    {
        #region Enum

        /// <summary>
        /// Names each kind of request. The value given to AddRequest comes back as the object
        /// argument of Request and is cast back to this enum there, so every value needs a case in
        /// Request; otherwise it falls into the empty default and the args keep their initial
        /// result.
        /// </summary>
        private enum RequestType
        {
            GensetID,
            DateTime,
            ReadAndSaveLog,
            FlashLoad,
            UnitSerial,
            ReadHourMeters,
            ResetHourMeterOne,
            ResetHourMeterTwo,
            /// <summary>
            /// FuelTankSize and LowFuelWarningLevel both route a read to
            /// ReqImplReadFuelInformation, so ReadFuelInformation can queue either value; only
            /// their write branches differ.
            /// </summary>
            FuelTankSize,
            LowFuelWarningLevel,
            Options,
            ReadContainerInformation
        } // RequestType

        #endregion // Enum
        #region Constants

        /// <summary>
        /// The number of retries for a given operation.
        /// </summary>
        private const int RETRY_COUNT = 2;

        /// <summary>
        /// The number of retries for reading the product information. This is high because the
        /// boot loader can take a local while to answer this request.
        /// </summary>
        internal const int READ_PRODUCT_INFORMATION_RETRIES = 20;

        #endregion // Constants
        #region Fields

        /// <summary>
        /// Logger for the concrete type; only Connect writes to it, dumping product information and
        /// logging failed probe attempts.
        /// </summary>
        private readonly Log m_log;
        /// <summary>
        /// The one link-layer object in the driver. Initialize opens it, CleanUp closes it, and
        /// both SGPlusProtocol and the per-request flash-load protocol are built on it, so all
        /// device traffic shares this connection.
        /// </summary>
        private readonly CP2P m_cp2p;
        /// <summary>
        /// Message-level protocol wrapping m_cp2p. Every ReqImpl method except the flash load goes
        /// through it, and its SystemProtocol supplies the product information used by Connect and
        /// the container summary.
        /// </summary>
        private readonly SGPlusProtocol m_sgPlusProtocol;

        #endregion // Fields
        #region Events

        /// <summary>
        /// Backing delegates for the response events. The public event and the explicit interface
        /// event add to the same field, so a handler subscribed through either lands in one
        /// invocation list. Each request method passes the field's current value to AddRequest;
        /// delegates are immutable, so handlers subscribed after that call are not in the value
        /// passed.
        /// </summary>
        private event EventHandler<DeviceGensetIDEventArgs> m_GensetIDEvent;
        private event EventHandler<DeviceDateTimeEventArgs> m_DateTimeEvent;
        private event EventHandler<DeviceLogEventArgs> m_LogEvent;
        private event EventHandler<DeviceFlashLoadEventArgs> m_FlashLoadEvent;
        private event EventHandler<SGPlusDeviceUnitSerialEventArgs> m_UnitSerialEvent;
        private event EventHandler<SGPlusDeviceHourMeterEventArgs> m_HourMeterEvent;
        private event EventHandler<SGPlusDeviceFuelEventArgs> m_FuelInformationEvent;
        private event EventHandler<SGPlusDeviceOptionsEventArgs> m_OptionsResponse;
        private event EventHandler<DeviceContainerInformationEventArgs> m_ContainerInformationEvent;

        #endregion // Events
        #region Constructor

        /// <summary>
        /// Create the driver with its logger, link layer and protocol.
        /// </summary>
        public SGPlusDeviceDriver()
        {
            // GetType returns the runtime type, which for this sealed class is always
            // SGPlusDeviceDriver, so log entries carry this class's name.
            m_log = LogManager.GetLogger(GetType());
            m_cp2p = new CP2P();
            // Built after m_cp2p so the protocol wraps the same link instance; the link is opened
            // later in Initialize, not here.
            m_sgPlusProtocol = new SGPlusProtocol(m_cp2p);
        }

        #endregion // Constructor
        #region Interface

        #region IGensetID Members

        /// <summary>
        /// An event that is raised when the result of a read or write request is available.
        /// </summary>
        public event EventHandler<DeviceGensetIDEventArgs> GensetIDResponse
        {
            add
            {
                m_GensetIDEvent += value;
            }
            remove
            {
                m_GensetIDEvent -= value;
            }
        }

        /// <summary>
        /// Explicit interface form of GensetIDResponse; it uses the same backing field as the
        /// public event, so subscribers through the interface and through the class are raised
        /// together.
        /// </summary>
        event EventHandler<DeviceGensetIDEventArgs> IDeviceGensetID.GensetIDResponse
        {
            add
            {
                m_GensetIDEvent += value;
            }
            remove
            {
                m_GensetIDEvent -= value;
            }
        }

        /// <summary>
        /// Start a read genset ID request.
        /// </summary>
        public bool ReadGensetID()
        {
            // The read args carry no ID yet; ReqImplReadGensetID fills GensetID and Result when
            // Request runs. The bool returned is whatever AddRequest returns, not the outcome of
            // the device read.
            return AddRequest(RequestType.GensetID,
                              m_GensetIDEvent,
                              new DeviceGensetIDEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Start a write genset ID request.
        /// </summary>
        /// <param name="gensetID">New gensetID</param>
        public bool WriteGensetID(string gensetID)
        {
            // The new ID travels in the args, so it must be stored before AddRequest;
            // ReqImplWriteGensetID writes it, reads it back and compares the two strings.
            DeviceGensetIDEventArgs args = new DeviceGensetIDEventArgs(DeviceRequestType.Write);
            args.GensetID = gensetID;
            return AddRequest(RequestType.GensetID,
                              m_GensetIDEvent,
                              args);
        }

        #endregion // IDeviceGensetID Members
        #region IDeviceDateTime Members

        /// <summary>
        /// An event that is raised when the result of a read or write request is available.
        /// </summary>
        public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse
        {
            add
            {
                m_DateTimeEvent += value;
            }
            remove
            {
                m_DateTimeEvent -= value;
            }
        }

        /// <summary>
        /// Explicit interface form sharing m_DateTimeEvent with the public DateTimeResponse.
        /// </summary>
        event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
        {
            add
            {
                m_DateTimeEvent += value;
            }
            remove
            {
                m_DateTimeEvent -= value;
            }
        }

        /// <summary>
        /// Start a read date/time request.
        /// </summary>
        public bool ReadDateTime()
        {
            // A read needs no input; the value read from the controller is stored in args.DateTime
            // by ReqImplReadDateTime.
            return AddRequest(RequestType.DateTime,
                              m_DateTimeEvent,
                              new DeviceDateTimeEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Start a write date/time request.
        /// </summary>
        /// <param name="dateTime"></param>
        public bool WriteDateTime(DateTime dateTime)
        {
            // Only the year, month, day and hour of this value are checked on read-back in
            // ReqImplWriteDateTime; minutes and seconds are written but not compared.
            DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
            args.DateTime = dateTime;
            return AddRequest(RequestType.DateTime,
                              m_DateTimeEvent,
                              args);
        }

        #endregion
        #region IDeviceLog

        /// <summary>
        /// An event that is raised when the result of a read and save log is available.
        /// </summary>
        public event EventHandler<DeviceLogEventArgs> LogResponse
        {
            add
            {
                m_LogEvent += value;
            }
            remove
            {
                m_LogEvent -= value;
            }
        }

        /// <summary>
        /// Explicit interface form sharing m_LogEvent with the public LogResponse.
        /// </summary>
        event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
        {
            add
            {
                m_LogEvent += value;
            }
            remove
            {
                m_LogEvent -= value;
            }
        }

        /// <summary>
        /// Return a list of supported log types for this device plugin.
        /// </summary>
        public IList<DeviceLogType> SupportedLogTypes
        {
            get
            {
                // A new one-element array is built on every get, so a caller changing it does not
                // affect later calls; EventLog is the only type ReqImplReadAndSaveLog acts on.
                DeviceLogType[] types = new DeviceLogType[1];
                types[0] = DeviceLogType.EventLog;
                return types;
            }
        }

        /// <summary>
        /// Start a read and save log request.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filter"></param>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            // Any log type can be queued; a type other than EventLog reaches
            // ReqImplReadAndSaveLog, does nothing there, and leaves the args result as
            // constructed.
            return AddRequest(RequestType.ReadAndSaveLog,
                              m_LogEvent,
                              new DeviceLogEventArgs(log, filter));
        }

        #endregion // IDeviceLog
        #region IDeviceFlashLoad

        /// <summary>
        /// An event that is raised when the a flash load finished
        /// </summary>
        public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse
        {
            add
            {
                m_FlashLoadEvent += value;
            }
            remove
            {
                m_FlashLoadEvent -= value;
            }
        }

        /// <summary>
        /// Start a flashload request.
        /// </summary>
        /// <param name="filename">The filename of the flashload file</param>
        /// <param name="callback"></param>
        public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
        {
            // The filename and callback travel in the args to ReqImplBeginFlashLoad, which builds
            // the flash file from Filename.
            DeviceFlashLoadEventArgs args = new DeviceFlashLoadEventArgs(DeviceRequestType.Read);
            args.ContinueCallback = callback;
            args.Filename = filename;

            return AddRequest(RequestType.FlashLoad, m_FlashLoadEvent, args);
        }

        /// <summary>
        /// A filter to be used when asking for the filename.
        /// </summary>
        public string FlashFileFilter
        {
            // Fixed wildcard pattern selecting files with the .flf extension.
            get { return "*.flf"; }
        }

        #endregion // IDeviceFlashLoad
        #region IDeviceContainerInformation Members

        /// <summary>
        /// Start a read container information request
        /// </summary>
        /// <returns></returns>
        public bool ReadContainerInformation()
        {
            // Container information has no write form; the args start as a read and
            // ReqImplReadContainerInformation fills args.Data with one entry per item.
            return AddRequest(RequestType.ReadContainerInformation, m_ContainerInformationEvent,
                new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Event to recieve the container information response on
        /// </summary>
        public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse
        {
            // Backed by m_ContainerInformationEvent, the delegate ReadContainerInformation passes
            // to AddRequest.
            add { m_ContainerInformationEvent += value; }
            remove { m_ContainerInformationEvent -= value; }
        }

        #endregion // IDeviceContainerInformation Members

        #endregion // Interface
        #region Public

        /// <summary>
        /// Start a read Unit Serial request
        /// </summary>
        public bool ReadUnitSerial()
        {
            // Read args carry no serial; ReqImplReadUnitSerial fills UnitSerial on success.
            return AddRequest(RequestType.UnitSerial, m_UnitSerialEvent,
                              new SGPlusDeviceUnitSerialEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Start a write Unit Serial request
        /// </summary>
        /// <param name="unitSerial"></param>
        public bool WriteUnitSerial(string unitSerial)
        {
            // The serial to write is stored in the args before queuing; ReqImplWriteUnitSerial
            // writes it and accepts only an equal read-back.
            SGPlusDeviceUnitSerialEventArgs args = new SGPlusDeviceUnitSerialEventArgs(DeviceRequestType.Write);
            args.UnitSerial = unitSerial;
            return AddRequest(RequestType.UnitSerial, m_UnitSerialEvent,
                              args);
        }

        /// <summary>
        /// An event that is raised when the result of a UnitSerial request is available.
        /// </summary>
        public event EventHandler<SGPlusDeviceUnitSerialEventArgs> UnitSerialResponse
        {
            add
            {
                m_UnitSerialEvent += value;
            }
            remove
            {
                m_UnitSerialEvent -= value;
            }
        }

        /// <summary>
        /// An event that is raised when the result of a UnitSerial request is available.
        /// </summary>
        private event EventHandler<SGPlusDeviceUnitSerialEventArgs> UnitSerialEvent
        {
            // Private accessor pair over the same backing field as UnitSerialResponse.
            add
            {
                m_UnitSerialEvent += value;
            }
            remove
            {
                m_UnitSerialEvent -= value;
            }
        }

        /// <summary>
        /// Start a Read Hour Meters request
        /// </summary>
        public bool ReadHourMeters()
        {
            // One request returns both meters; ReqImplReadHourMeters stores them in
            // HourMeter1Value and HourMeter2Value.
            return AddRequest(RequestType.ReadHourMeters, m_HourMeterEvent,
                new SGPlusDeviceHourMeterEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Start a ResetHourMeterOne request
        /// </summary>
        public bool ResetHourMeterOne()
        {
            // Reset requests are marked Write. The meter number is not stored in the args; it is
            // chosen by the RequestType, which Request maps to 1 here and to 2 for
            // ResetHourMeterTwo.
            return AddRequest(RequestType.ResetHourMeterOne, m_HourMeterEvent,
                new SGPlusDeviceHourMeterEventArgs(DeviceRequestType.Write));
        }

        /// <summary>
        /// Start a ResetHourMeterTwo request
        /// </summary>
        public bool ResetHourMeterTwo()
        {
            return AddRequest(RequestType.ResetHourMeterTwo, m_HourMeterEvent,
                new SGPlusDeviceHourMeterEventArgs(DeviceRequestType.Write));
        }

        /// <summary>
        /// An event that is raised when the result of a hour meter request is available.
        /// </summary>
        public event EventHandler<SGPlusDeviceHourMeterEventArgs> HourMeterResponse
        {
            add
            {
                m_HourMeterEvent += value;
            }
            remove
            {
                m_HourMeterEvent -= value;
            }
        }

        /// <summary>
        /// Start a Read Fuel Information request
        /// </summary>
        public bool ReadFuelInformation()
        {
            // Queued under LowFuelWarningLevel with read args; Request sends a read of either fuel
            // type to ReqImplReadFuelInformation, which fills tank size, sensor presence, current
            // level, sensor state and warning level together.
            return AddRequest(RequestType.LowFuelWarningLevel, m_FuelInformationEvent,
                              new SGPlusDeviceFuelEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// An event that is raised when the result of a fuel information request is available.
        /// </summary>
        public event EventHandler<SGPlusDeviceFuelEventArgs> FuelInformationResponse
        {
            add
            {
                m_FuelInformationEvent += value;
            }
            remove
            {
                m_FuelInformationEvent -= value;
            }
        }

        /// <summary>
        /// Gets the valid fuel tank sizes (setting up the driver for a new unit).
        /// </summary>
        public ushort[] FuelTankSizes
        {
            // A fresh array is returned on each get, so a caller editing it does not change later
            // results; WriteFuelTankSize itself does not check its argument against these values.
            get { return new ushort[] { 50, 75, 80, 125 }; }
        }

        /// <summary>
        /// Start a Write Fuel Tank Size request
        /// </summary>
        /// <param name="fuelTankSize"></param>
        public bool WriteFuelTankSize(ushort fuelTankSize)
        {
            SGPlusDeviceFuelEventArgs args = new SGPlusDeviceFuelEventArgs(DeviceRequestType.Write);
            // Only FuelTankSize is set here; ReqImplWriteFuelTankSize writes it and, on a matching
            // read-back, overwrites every fuel field in the args with the values read.
            args.FuelTankSize = fuelTankSize;
            return AddRequest(RequestType.FuelTankSize, m_FuelInformationEvent,
                              args);
        }

        /// <summary>
        /// Start a Write LowFuelWarningLevel request
        /// </summary>
        /// <param name="lowFuelWarningLevel"></param>
        public bool WriteLowFuelWarningLevel(ushort lowFuelWarningLevel)
        {
            SGPlusDeviceFuelEventArgs args = new SGPlusDeviceFuelEventArgs(DeviceRequestType.Write);
            // Only LowFuelWarningLevel is set; ReqImplWriteLowFuelWarningLevel writes it and, on a
            // matching read-back, fills the other fuel fields from the device.
            args.LowFuelWarningLevel = lowFuelWarningLevel;
            return AddRequest(RequestType.LowFuelWarningLevel, m_FuelInformationEvent,
                              args);
        }

        /// <summary>
        /// Options response event.
        /// </summary>
        public event EventHandler<SGPlusDeviceOptionsEventArgs> OptionsResponse
        {
            add
            {
                m_OptionsResponse += value;
            }
            remove
            {
                m_OptionsResponse -= value;
            }
        }

        /// <summary>
        /// Start read options request.
        /// </summary>
        public bool ReadOptions()
        {
            // The read fills both option flags from a single ReadOptions call.
            return AddRequest(RequestType.Options, m_OptionsResponse,
                              new SGPlusDeviceOptionsEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// Start write options request.
        /// </summary>
        /// <param name="fuelLevelSensorPresent"></param>
        /// <param name="throttleSolenoidPresent"></param>
        public bool WriteOptions(bool fuelLevelSensorPresent, bool throttleSolenoidPresent)
        {
            // Both flags are written together in one WriteOptions call, so a caller changing one
            // must pass the current value of the other, for example from a prior ReadOptions.
            SGPlusDeviceOptionsEventArgs args = new SGPlusDeviceOptionsEventArgs(DeviceRequestType.Write);
            args.FuelLevelSensorPresent = fuelLevelSensorPresent;
            args.ThrottleSolenoidPresent = throttleSolenoidPresent;
            return AddRequest(RequestType.Options, m_OptionsResponse,
                              args);
        }

        #endregion // Public
        #region Device driver callback overrides

        /// <summary>
        /// Return true if the application is a gensetcontroller (Replaces IDDGensetController marker interface).
        /// </summary>
        public override bool IsGensetController
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initialize the device driver, not much to do in this case.
        /// </summary>
        /// <returns>True if the device driver could be initialized, otherwise false.</returns>
        protected override bool Initialize()
        {
            // Opens the shared link on Channel before any request runs; CleanUp closes it again.
            // The numeric arguments are passed to CP2P as they stand, and the method reports true
            // once Open has been called.
            m_cp2p.Open(10, 1, Channel);

            return true;
        }

        /// <summary>
        /// Connect to the SGPlus. Start by reading product information, and thereafter try to read
        /// date/time. All these must go well in order to consider this an SGPlus.
        /// </summary>
        /// <param name="pr">The progress reporter.</param>
        /// <param name="status">An 'out' variable for the connection status.</param>
        /// <param name="message">An 'out' variable for a message.</param>
        protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
        {
            // Set proper baudrate and parameters for SGPlus communication (115.2kBaud, 1, None)
            RS232CommChannel rs232Channel = null;
            // Only an RS232 channel is reconfigured; any other channel type is used with its
            // existing settings. The settings are applied before the first product-information
            // read, so every probe attempt runs with them.
            if (Channel is RS232CommChannel)
            {
                rs232Channel = Channel as RS232CommChannel;
                // Fixed line settings: 115200 baud, no parity, one stop bit; data bits are left as
                // the channel has them.
                rs232Channel.BaudRate = 115200; // 115.2kBaud=115200
                rs232Channel.Parity = Parity.None;
                rs232Channel.StopBits = StopBits.One;
            }

            // One progress step per attempt: with 20 attempts, a unit that answers on the third
            // try leaves the reporter at 3 of 20 steps when Connect returns.
            pr.StepCount = READ_PRODUCT_INFORMATION_RETRIES;

            // Retry a couple of times...
            for (int i = 1; i <= READ_PRODUCT_INFORMATION_RETRIES; i++)
            {
                pr.IncrementStep();

                CPProductInformation productInformation;
                // A failed read only logs a warning and tries again. If all 20 attempts fail, the
                // loop ends and status and message are left exactly as the caller passed them.
                if (m_sgPlusProtocol.SystemProtocol.ReadProductInformation(out productInformation))
                {
                    // Dumps every product-information field at Info level; where an enum is shown,
                    // its byte form follows in hex.
                    m_log.Info("Connect", "#### PRODUCT INFORMATION INFO BEGIN ####");
                    m_log.Info("Connect", string.Format("Run mode.................: {0} (0x{1:X2})", productInformation.RunMode, productInformation.RunModeAsByte));
                    m_log.Info("Connect", string.Format("Hardware type............: {0} (0x{1:X2})", productInformation.HardwareType, productInformation.HardwareTypeAsByte));
                    m_log.Info("Connect", string.Format("Hardware serial..........: {0}", productInformation.HardwareSerial));
                    m_log.Info("Connect", string.Format("Hardware revision........: {0}", productInformation.HardwareRevision));
                    m_log.Info("Connect", string.Format("Boot loader release......: {0}", productInformation.BootLoaderRelease));
                    m_log.Info("Connect", string.Format("Boot loader compatibility: 0x{0:X2}", productInformation.BootLoaderCompatibility));
                    m_log.Info("Connect", string.Format("Application release......: {0}", productInformation.ApplicationRelease));
                    m_log.Info("Connect", string.Format("Application type.........: 0x{0:X2}", productInformation.ApplicationType));
                    m_log.Info("Connect", string.Format("Application status.......: 0x{0:X2}", productInformation.ApplicationStatus));
                    m_log.Info("Connect", "#### PRODUCT INFORMATION INFO END  ####");

                    // Ok, got the first response, let's try to read time and date.
                    if (productInformation.HardwareType == CPHardwareType.SGPlus)
                    {
                        // A controller answering from its boot loader has the right hardware but
                        // no running application, so it is reported as connected in flash-load
                        // mode and the retry loop is left at once.
                        if (productInformation.RunMode == CPRunMode.BootLoader) // Case 1: boot loader
                        {
                            status = ConnectionStatus.ConnectedFlashLoadMode;
                            return;
                        }

                        // Reached only for an SGPlus running its application. If this read fails,
                        // or if the hardware type was not SGPlus, the loop moves on to the next
                        // attempt, so a non-SGPlus unit is probed all 20 times before Connect
                        // gives up.
                        DateTime dateTime;
                        if (m_sgPlusProtocol.ReadDateTime(out dateTime))
                        {
                            // CheckConnectedControllerDateTime is not defined in this class; it
                            // turns the time read into the final status, and Connect returns that
                            // status at once. message is not set anywhere in this method.
                            status = CheckConnectedControllerDateTime(dateTime);
                            return;
                        } // Failure case 2
                        
                        // Failure case 3
                    }
                }
                else
                {
                    // i counts from 1, so the warnings read 1 / 20 through 20 / 20.
                    m_log.Warning("Connect", string.Format("Read product information failed, try {0} / {1}.", i, READ_PRODUCT_INFORMATION_RETRIES));
                }
            }
        }

        /// <summary>
        /// Dispatch the request to the matching request implementation.
        /// </summary>
        /// <param name="request">The request type.</param>
        /// <param name="args">The event argument.</param>
        protected override void Request(object request, DeviceEventArgs args)
        {
            // The cast holds because every request object this class gives to AddRequest is a
            // RequestType value.
            RequestType requestType = (RequestType)request;
            switch (requestType)
            {
                // Listed first but taken only for values without a case; it returns with args
                // untouched.
                default:
                    break;
                // args.IsRead picks the read or write implementation. The public method built the
                // args with DeviceRequestType.Read or Write and with the concrete type, so each
                // cast below matches what was queued.
                case RequestType.GensetID:
                    if (args.IsRead)
                    {
                        ReqImplReadGensetID((DeviceGensetIDEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteGensetID((DeviceGensetIDEventArgs)args);
                    }

                    break;

                case RequestType.DateTime:
                    if (args.IsRead)
                    {
                        ReqImplReadDateTime((DeviceDateTimeEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteDateTime((DeviceDateTimeEventArgs)args);
                    }

                    break;

                case RequestType.ReadAndSaveLog:
                    ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                    break;

                case RequestType.FlashLoad:
                    ReqImplBeginFlashLoad((DeviceFlashLoadEventArgs)args);
                    break;

                case RequestType.UnitSerial:
                    if (args.IsRead)
                    {
                        ReqImplReadUnitSerial((SGPlusDeviceUnitSerialEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteUnitSerial((SGPlusDeviceUnitSerialEventArgs)args);
                    }
                    break;

                case RequestType.ReadHourMeters:
                    ReqImplReadHourMeters((SGPlusDeviceHourMeterEventArgs)args);
                    break;

                // ResetHourMeterOne passes 1 and ResetHourMeterTwo passes 2, the only numbers
                // ReqImplResetHourMeter accepts.
                case RequestType.ResetHourMeterOne:
                    ReqImplResetHourMeter(1, (SGPlusDeviceHourMeterEventArgs)args);
                    break;

                case RequestType.ResetHourMeterTwo:
                    ReqImplResetHourMeter(2, (SGPlusDeviceHourMeterEventArgs)args);
                    break;

                // Reads queued under either fuel request type end in the same read implementation;
                // only the writes differ.
                case RequestType.FuelTankSize:
                    if (args.IsRead)
                    {
                        ReqImplReadFuelInformation((SGPlusDeviceFuelEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteFuelTankSize((SGPlusDeviceFuelEventArgs)args);
                    }
                    break;

                case RequestType.LowFuelWarningLevel:
                    if (args.IsRead)
                    {
                        ReqImplReadFuelInformation((SGPlusDeviceFuelEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteLowFuelWarningLevel((SGPlusDeviceFuelEventArgs)args);
                    }
                    break;

                case RequestType.Options:
                    if (args.IsRead)
                    {
                        ReqImplReadOptions((SGPlusDeviceOptionsEventArgs)args);
                    }
                    else
                    {
                        ReqImplWriteOptions((SGPlusDeviceOptionsEventArgs)args);
                    }
                    break;

                case RequestType.ReadContainerInformation:
                    ReqImplReadContainerInformation((DeviceContainerInformationEventArgs)args);
                    break;
            } // switch (requestType)
        }

        /// <summary>
        /// Cleanup after last use.
        /// </summary>
        protected override void CleanUp()
        {
            // Closes the link opened in Initialize, which every protocol object in this class
            // shares.
            m_cp2p.Close();
        }

        #endregion // Device driver callback overrides

        #region Request implementation

        /// <summary>
        /// Read genset ID request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadGensetID(DeviceGensetIDEventArgs args)
        {
            // Retry pattern used throughout: retries++ < RETRY_COUNT tests before incrementing, so
            // with RETRY_COUNT 2 it tests 0 and 1, makes two attempts shown as 1 and 2 in the
            // message, and exits when the test sees 2.
            int retries = 0;
            string gensetID = string.Empty;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading genset ID...", false);
                    pr.IncrementStep();

                    // On failure nothing is stored; if both attempts fail, args.Result keeps its
                    // initial value and args.GensetID stays as constructed.
                    if (m_sgPlusProtocol.ReadGensetID(out gensetID))
                    {
                        args.GensetID = gensetID;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Genset ID read.");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Write genset ID request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplWriteGensetID(DeviceGensetIDEventArgs args)
        {
            bool status = false;
            int retries = 0;
            string expectedGensetID = args.GensetID;
            string actualGensetID = string.Empty;

            // Created without a step count; StepCount is set to 3 at the top of each attempt,
            // before the write step and the read-back step advance it.
            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing genset ID...", false);
                    pr.IncrementStep();
                    // A failed write skips the read-back and goes straight to the next attempt.
                    status = m_sgPlusProtocol.WriteGensetID(expectedGensetID);

                    if (status)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading genset ID...", false);
                        pr.IncrementStep();

                        // The pause sits between the write and the read-back; the same call
                        // appears in the date/time, unit serial, hour meter and options writes.
                        m_sgPlusProtocol.SleepToGiveSGPlusAChance();

                        status = m_sgPlusProtocol.ReadGensetID(out actualGensetID);
                        // Success needs both a good read and an exact match. CompareTo uses the
                        // current culture and returns 0 when equal, so writing "G1" and reading
                        // "G1" passes, while reading "G10" fails and the write is repeated.
                        status &= actualGensetID.CompareTo(expectedGensetID) == 0;

                        if (status)
                        {
                            // Result is set only here, so a good write whose read-back fails on
                            // both attempts still leaves the request unsuccessful.
                            args.GensetID = expectedGensetID;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New genset ID written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read date/time request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
        {
            int retries = 0;
            DateTime dateTime = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...", false);
                    pr.IncrementStep();

                    // On success the time read and Success are stored; after two failures args
                    // keeps its initial values.
                    if (m_sgPlusProtocol.ReadDateTime(out dateTime))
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
        /// Write date/time request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
        {
            bool status = false;
            int retries = 0;
            DateTime expectedDateTime = args.DateTime;
            DateTime actualDateTime = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing date/time...", false);
                    pr.IncrementStep();

                    // If the write fails, the read-back and comparison are skipped for that
                    // attempt.
                    if (m_sgPlusProtocol.WriteDateTime(expectedDateTime))
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...", false);
                        pr.IncrementStep();

                        m_sgPlusProtocol.SleepToGiveSGPlusAChance();

                        status = m_sgPlusProtocol.ReadDateTime(out actualDateTime);

                        // The read result held in status is replaced by this comparison, which
                        // checks only down to the hour. Example: writing 10:15:30 and reading
                        // 10:15:31 passes; writing 10:59:59 and reading 11:00:00 fails because
                        // Hour differs, and the whole write is repeated.
                        if (actualDateTime.Year == expectedDateTime.Year
                            && actualDateTime.Month == expectedDateTime.Month
                            && actualDateTime.Day == expectedDateTime.Day
                            && actualDateTime.Hour == expectedDateTime.Hour)
                        {
                            status = true;
                        }
                        else
                        {
                            status = false;
                        }

                        if (status)
                        {
                            args.DateTime = expectedDateTime;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New date/time written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read and save log request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
        {
            // If log type is Event
            if (args.Log == DeviceLogType.EventLog)
            {
                // Only EventLog has an implementation; any other type returns without touching
                // args.
                ReqImplReadAndSaveEventLog(args);
            }
        }

        /// <summary>
        /// Read and save log request, specifically for Event Log.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadAndSaveEventLog(DeviceLogEventArgs args)
        {
            string gensetID;
            ProgressReporter pr = new ProgressReporter(); // Cannot be placed in using statement because of need to set final message.

            try
            {
                pr.SetMessage("Reading genset ID...");

                // The genset ID is read first because the event-log file object is created from
                // it; if this read fails, no file object is made and args.Result is not set.
                if (m_sgPlusProtocol.ReadGensetID(out gensetID))
                {
                    args.GensetID = gensetID;

                    pr.SetMessage("Transferring event log...");

                    // The using block disposes the file object whether or not the transfer
                    // succeeded; SetValid is called only after a successful transfer and before
                    // disposal.
                    using (SGPlusEventLogFile eventLogFile = new SGPlusEventLogFile(gensetID))
                    {
                        // The transfer gets the progress reporter and the protocol, so it advances
                        // the same progress display and talks to the device over the shared link.
                        if (eventLogFile.ReadAndWriteToFile(pr, m_sgPlusProtocol))
                        {
                            pr.SetFinalMessage("Event log transferred.");
                            args.Result = DeviceResult.Success;
                            // FileName is read while the file object is still alive inside the
                            // using block.
                            args.FileName = eventLogFile.FileName;

                            eventLogFile.SetValid();
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including an exception thrown during the transfer, so the
                // reporter is disposed either way.
                if (pr != null)
                {
                    pr.Dispose();
                }
            }
        }

        private void ReqImplBeginFlashLoad(DeviceFlashLoadEventArgs args)
        {
            // A new flash-load protocol is built per request over the same m_cp2p link that
            // SGPlusProtocol uses.
            CP2PFlashloadProtocol cp2PFlashloadProtocol = new CP2PFlashloadProtocol(m_cp2p);

            using (ProgressReporter pr = new ProgressReporter())
            {
                // The flash file is created from args.Filename and receives the same reporter that
                // StartFlashLoad gets.
                IFlashFile flashFile = new SGPlusFlashFileCP2P(pr, args.Filename);

                // Success only when StartFlashLoad returns true; a flash load has a single
                // attempt, with no retry loop.
                if (cp2PFlashloadProtocol.StartFlashLoad(pr, flashFile))
                {
                    args.Result = DeviceResult.Success;
                }
            }
        }

        private void ReqImplReadUnitSerial(SGPlusDeviceUnitSerialEventArgs args)
        {
            int retries = 0;
            string unitSerial = string.Empty;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading unit serial...", false);
                    pr.IncrementStep();

                    // Same two-attempt pattern as the genset ID read; the serial and Success are
                    // stored only when a read succeeds.
                    if (m_sgPlusProtocol.ReadUnitSerial(out unitSerial))
                    {
                        args.UnitSerial = unitSerial;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Unit serial read.");
                        break;
                    }
                }
            }
        }

        private void ReqImplWriteUnitSerial(SGPlusDeviceUnitSerialEventArgs args)
        {
            bool status = false;
            int retries = 0;
            string expectedUnitSerial = args.UnitSerial;
            string actualUnitSerial = string.Empty;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing unit serial...", false);
                    pr.IncrementStep();
                    // A failed write skips the read-back for that attempt.
                    status = m_sgPlusProtocol.WriteUnitSerial(expectedUnitSerial);

                    if (status)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading unit serial...", false);
                        pr.IncrementStep();

                        m_sgPlusProtocol.SleepToGiveSGPlusAChance();

                        status = m_sgPlusProtocol.ReadUnitSerial(out actualUnitSerial);
                        // Same match rule as the genset ID: the read-back must compare equal, in
                        // the current culture, to the serial written.
                        status &= actualUnitSerial.CompareTo(expectedUnitSerial) == 0;

                        if (status)
                        {
                            args.UnitSerial = expectedUnitSerial;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New unit serial written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read hour meter request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadHourMeters(SGPlusDeviceHourMeterEventArgs args)
        {
            int retries = 0;
            uint hourMeter1;
            uint hourMeter2;
            bool status = false;

            using (ProgressReporter pr = new ProgressReporter())
            {
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 2;
                    pr.SetMessage(retries, RETRY_COUNT, "Reading hour meters...");
                    pr.IncrementStep();
                    // Both meters come from one call; on success both values and Success are
                    // stored, and after two failures args keeps its initial values.
                    status = m_sgPlusProtocol.ReadHourMeters(out hourMeter1, out hourMeter2);

                    if (status)
                    {
                        args.HourMeter1Value = hourMeter1;
                        args.HourMeter2Value = hourMeter2;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Hour meters read.");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Start a ResetHourMeter request.
        /// </summary>
        /// <param name="hourMeterNo">The hour meter to reset</param>
        /// <param name="args">The SGPlusDeviceHourMeterEventArgs</param>
        private void ReqImplResetHourMeter(int hourMeterNo, SGPlusDeviceHourMeterEventArgs args)
        {
            bool status = false;
            int retries = 0;

            // Accepts only meter 1 or 2; Request passes only those, so this throws only for a new
            // caller passing something else. The throw happens before any progress reporter is
            // created.
            if (hourMeterNo < 1 || hourMeterNo > 2)
                throw new ArgumentOutOfRangeException("hourMeterNo", "Must be 1 or 2");

            uint hourMeter1 = 0;
            uint hourMeter2 = 0;

            using (ProgressReporter pr = new ProgressReporter())
            {
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, string.Format("Resetting hour meter {0}...", hourMeterNo), false);
                    pr.IncrementStep();
                    status = m_sgPlusProtocol.ResetHourMeter(hourMeterNo);

                    if (status)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, string.Format("Reading hour meters..."), false);
                        pr.IncrementStep();

                        m_sgPlusProtocol.SleepToGiveSGPlusAChance();

                        // Verification reads both meters and checks only the one reset. Example:
                        // resetting meter 2 and reading back 1234 and 0 succeeds; reading 1234 and
                        // 7 fails and the reset is sent again.
                        status = m_sgPlusProtocol.ReadHourMeters(out hourMeter1, out hourMeter2);
                        if (hourMeterNo == 1)
                        {
                            status &= hourMeter1 == 0;
                        }
                        else
                        {
                            status &= hourMeter2 == 0;
                        }
                        
                        if (status)
                        {
                            // Both values are reported, including the meter that was not reset, so
                            // the caller gets a current reading of each.
                            args.HourMeter1Value = hourMeter1;
                            args.HourMeter2Value = hourMeter2;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage(string.Format("Hour meter {0} reset.", hourMeterNo));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read fuel configuration request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadFuelInformation(SGPlusDeviceFuelEventArgs args)
        {
            int retries = 0;
            ushort fuelTankSize;
            bool fuelLevelSensorPresent;
            ushort currentFuelLevel;
            FuelLevelSensorStates currentFuelLevelSensorState;
            ushort lowFuelWarningLevel;

            // A count of 2 equals RETRY_COUNT, one step per attempt.
            using (ProgressReporter pr = new ProgressReporter(2))
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.SetMessage(retries, RETRY_COUNT, "Reading fuel configuration...", false);
                    pr.IncrementStep();

                    // All five values come from one read and are copied to args only when that
                    // read succeeds.
                    if (m_sgPlusProtocol.ReadFuelConfig(out fuelTankSize, out fuelLevelSensorPresent,
                                                        out currentFuelLevel,
                                                        out lowFuelWarningLevel,
                                                        out currentFuelLevelSensorState))
                    {
                        args.FuelTankSize = fuelTankSize;
                        args.FuelLevelSensorPresent = fuelLevelSensorPresent;
                        args.CurrentFuelLevel = currentFuelLevel;
                        args.CurrentFuelLevelSensorState = currentFuelLevelSensorState;
                        args.LowFuelWarningLevel = lowFuelWarningLevel;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Fuel configuration read.");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Write fuel tank size request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplWriteFuelTankSize(SGPlusDeviceFuelEventArgs args)
        {
            bool status = false;
            int retries = 0;

            ushort fuelTankSize;
            bool fuelLevelSensorPresent;
            ushort currentFuelLevel;
            FuelLevelSensorStates currentFuelLevelSensorState;
            ushort lowFuelWarningLevel;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    // Thirteen steps are set per attempt; the write, the ten waiting slices and
                    // the read-back each advance one.
                    pr.StepCount = 13;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing fuel tank size...", false);
                    pr.IncrementStep();
                    status = m_sgPlusProtocol.WriteFuelTankSize(args.FuelTankSize);

                    if (status)
                    {
                        // Waits about one second in ten 100 ms slices, advancing the progress each
                        // slice, instead of the SleepToGiveSGPlusAChance pause used by the other
                        // verified writes.
                        for (int i = 0; i < 10; i++)
                        {
                            pr.IncrementStep();
                            Thread.Sleep(100);
                        }

                        pr.SetMessage(retries, RETRY_COUNT, "Reading fuel tank size...", false);
                        pr.IncrementStep();
                        status = m_sgPlusProtocol.ReadFuelConfig(out fuelTankSize,
                                                                 out fuelLevelSensorPresent,
                                                                 out currentFuelLevel,
                                                                 out lowFuelWarningLevel,
                                                                 out currentFuelLevelSensorState);
                        // Only the tank size is compared; the other four values read back are
                        // stored as reported. Example: writing 80 and reading 80 passes; reading
                        // 75 fails and the write is repeated.
                        status &= fuelTankSize == args.FuelTankSize;

                        if (status)
                        {
                            args.FuelTankSize = fuelTankSize;
                            args.FuelLevelSensorPresent = fuelLevelSensorPresent;
                            args.CurrentFuelLevel = currentFuelLevel;
                            args.CurrentFuelLevelSensorState = currentFuelLevelSensorState;
                            args.LowFuelWarningLevel = lowFuelWarningLevel;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New fuel tank size written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write low fuel warning level request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplWriteLowFuelWarningLevel(SGPlusDeviceFuelEventArgs args)
        {
            bool status = false;
            int retries = 0;

            ushort fuelTankSize;
            bool fuelLevelSensorPresent;
            ushort currentFuelLevel;
            FuelLevelSensorStates currentFuelLevelSensorState;
            ushort lowFuelWarningLevel;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing low fuel warning level...", false);
                    pr.IncrementStep();
                    // This write is followed directly by the read-back, with no pause in between.
                    status = m_sgPlusProtocol.WriteFuelWarningLevel(args.LowFuelWarningLevel);

                    if (status)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading low fuel warning level...", false);
                        pr.IncrementStep();
                        status = m_sgPlusProtocol.ReadFuelConfig(out fuelTankSize, out fuelLevelSensorPresent,
                                                                 out currentFuelLevel,
                                                                 out lowFuelWarningLevel,
                                                                 out currentFuelLevelSensorState);
                        // The read-back warning level must equal the requested one; on success the
                        // whole fuel configuration read is copied into args, so FuelTankSize and
                        // the sensor fields reflect the device.
                        status &= lowFuelWarningLevel == args.LowFuelWarningLevel;

                        if (status)
                        {
                            args.FuelTankSize = fuelTankSize;
                            args.FuelLevelSensorPresent = fuelLevelSensorPresent;
                            args.CurrentFuelLevel = currentFuelLevel;
                            args.CurrentFuelLevelSensorState = currentFuelLevelSensorState;
                            args.LowFuelWarningLevel = lowFuelWarningLevel;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New low fuel warning level written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read options request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadOptions(SGPlusDeviceOptionsEventArgs args)
        {
            int retries = 0;
            bool fuelLevelSensorPresent;
            bool throttleSolenoidPresent;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Reading options...", false);
                    pr.IncrementStep();

                    // Both flags come from one call and are stored with Success only when it
                    // succeeds.
                    if (m_sgPlusProtocol.ReadOptions(out fuelLevelSensorPresent,
                                                     out throttleSolenoidPresent))
                    {
                        args.FuelLevelSensorPresent = fuelLevelSensorPresent;
                        args.ThrottleSolenoidPresent = throttleSolenoidPresent;
                        args.Result = DeviceResult.Success;

                        pr.SetFinalMessage("Options read.");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Write options request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplWriteOptions(SGPlusDeviceOptionsEventArgs args)
        {
            bool status = false;
            int retries = 0;
            bool fuelLevelSensorPresent;
            bool throttleSolenoidPresent;

            using (ProgressReporter pr = new ProgressReporter())
            {
                // Retry a couple of times...
                while (retries++ < RETRY_COUNT)
                {
                    pr.StepCount = 3;
                    pr.SetMessage(retries, RETRY_COUNT, "Writing options...", false);
                    pr.IncrementStep();
                    // Both flags are sent in one call, and both must read back equal; if either
                    // differs, the write is repeated.
                    status = m_sgPlusProtocol.WriteOptions(args.FuelLevelSensorPresent,
                                                           args.ThrottleSolenoidPresent);

                    if (status)
                    {
                        pr.SetMessage(retries, RETRY_COUNT, "Reading options...", false);
                        pr.IncrementStep();

                        m_sgPlusProtocol.SleepToGiveSGPlusAChance();

                        status = m_sgPlusProtocol.ReadOptions(out fuelLevelSensorPresent,
                                                              out throttleSolenoidPresent);
                        status &= fuelLevelSensorPresent == args.FuelLevelSensorPresent;
                        status &= throttleSolenoidPresent == args.ThrottleSolenoidPresent;

                        if (status)
                        {
                            args.FuelLevelSensorPresent = fuelLevelSensorPresent;
                            args.ThrottleSolenoidPresent = throttleSolenoidPresent;
                            args.Result = DeviceResult.Success;

                            pr.SetFinalMessage("New options written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read container information request.
        /// </summary>
        /// <param name="args"></param>
        private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
        {
            // Reads five items one after another with no retries. A failed read stores a
            // placeholder under its key instead of stopping (null for strings, DateTime.MinValue
            // for times), and Result is set to Success regardless, so consumers must check each
            // entry.
            using (ProgressReporter pr = new ProgressReporter())
            {
                // Read Genset ID
                pr.SetMessage("Reading genset ID...");
                pr.IncrementStep();
                string gensetID;
                if (!m_sgPlusProtocol.ReadGensetID(out gensetID))
                    gensetID = null;
                // On a failed read the genset ID entry is null rather than missing, so the key is
                // always present.
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.GensetId, gensetID);

                // Read container time
                pr.SetMessage("Reading container time...");
                pr.IncrementStep();
                DateTime dateTime;
                if (!m_sgPlusProtocol.ReadDateTime(out dateTime))
                    dateTime = DateTime.MinValue;
                // A failed read leaves DateTime.MinValue under ContainerTime.
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, dateTime);
                
                // Read "tripstart" time
                pr.SetMessage("Reading tripstart time...");
                pr.IncrementStep();
                uint hours;
                DateTime tripstartDateTime;
                // Derives a start time from the timer's hour count. Negating the uint promotes it
                // to long, so the count does not wrap. Example: 36 hours read at 12:00 gives 00:00
                // the day before. The result uses the PC's local clock, not the container time
                // read above, and is only as fine as whole hours.
                if (!m_sgPlusProtocol.ReadTimer(SGPlusProtocol.TIMER_NO_RUN_HOURS, out hours))
                    tripstartDateTime = DateTime.MinValue;
                else
                {
                    tripstartDateTime = DateTime.Now.AddHours(-hours);
                }
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.Tripstart, tripstartDateTime);

                // Read version of application
                pr.SetMessage("Reading production information...");
                pr.IncrementStep();
                CPProductInformation productInformation;
                string version;
                if (!m_sgPlusProtocol.SystemProtocol.ReadProductInformation(out productInformation))
                    version = null;
                else
                    version = productInformation.ApplicationRelease;
                // Only ApplicationRelease is kept from the product information; null marks a
                // failed read.
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion, version);

                // Read Unit Serial
                string unitSerial;
                // This read has no progress message or step of its own; a failure stores null.
                if (!m_sgPlusProtocol.ReadUnitSerial(out unitSerial))
                    unitSerial = null;
                // The unit serial is reported in the TKSerialNumber slot of the container summary.
                args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.TKSerialNumber, unitSerial);

                // Flag as success
                args.Result = DeviceResult.Success;
                // Reached on every path through this method, whatever the individual reads
                // returned.
                pr.SetFinalMessage("Container information read.");
            }
        }

        #endregion // Request implementation
    }
}
