/*
 * Device driver for a controller reached over RS232, built on DeviceDriver. The public interface
 * methods only queue work through AddRequest with a RequestType and the matching response event.
 * Request later dispatches each item to a ReqImpl method, which runs UPAProtocol calls under a
 * ProgressReporter and sets Result and data on the event arguments. Connect scans baud rates until
 * the device accepts a switch to 4800 and answers a block 0 read at that rate. One
 * UPADDataProtocol is created here and handed to UPAProtocol, so both use the same channel and
 * buffers.
 */
using System;
using System.Collections.Generic;
using CommRS232;
using DDCore;
using Interfaces;
using Util;

namespace DDUPA
{
    public sealed class UPADeviceDriver : DeviceDriver, IDeviceLog, IDeviceContainerID, IDeviceDateTime, IDeviceContainerInformation
    {
        /// <summary>
        /// Number of attempts the ReqImpl methods make; the protocol calls inside each attempt also
        /// retry at frame level.
        /// </summary>
        const int RETRY_COUNT = 2;
        readonly Log m_log;
        readonly UPAProtocol m_protocol;
        readonly UPADDataProtocol m_dataProtocol;

        public UPADeviceDriver()
        {
            m_log = LogManager.GetLogger(GetType());
            m_dataProtocol = new UPADDataProtocol();
            m_protocol = new UPAProtocol(m_dataProtocol);
        }

        public override bool IsGensetController
        {
            get { return false; }
        }

        protected override bool Initialize()
        {
            return m_protocol.Initialize(Channel);
        }

        protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
        {
            // Candidate rates in try order; for example a device currently at 9600 answers only on
            // the third pass, after 110 and 4800 have failed.
            int[] baudRates = {110, 4800, 9600, 1200, 19200};

            RS232CommChannel channel = null;
            if (Channel is RS232CommChannel)
            {
                channel = Channel as RS232CommChannel;
                channel.Parity = Parity.None;
                channel.StopBits = StopBits.One;

                pr.StepCount = baudRates.Length + 1;
                foreach (int baudRate in baudRates)
                {
                    channel.BaudRate = baudRate;
                    pr.SetMessage(string.Format("Connecting {0}...", baudRate));
                    pr.IncrementStep();
                    m_log.Info("Connect", string.Format("Trying with baud rate {0}", channel.BaudRate));
                    System.Threading.Thread.Sleep(50);
                    // The switch command is sent once at the rate being tried. Only if the device
                    // replies is the channel moved to 4800 and block 0 read there as the
                    // connection check. If every rate fails, status is left as it was and no
                    // message is set.
                    if (m_protocol.ChangeBaudRateTo4800())
                    {
                        channel.BaudRate = 4800;
                        System.Threading.Thread.Sleep(50);
                        if (m_protocol.Connect())
                        {
                            status = ConnectionStatus.Connected;
                            return;
                        }
                    }
                }
            }
            else
                m_log.Catastrophic("Connect", "Driver only supports RS232");
        }

        /// <summary>
        /// Runs queued requests: request is the RequestType given to AddRequest, and args is cast
        /// to the type paired with it there. A value with no case, such as FlashLoad, does nothing.
        /// </summary>
        protected override void Request(object request, DeviceEventArgs args)
        {
            switch ((RequestType)request)
            {
                case RequestType.ReadAndSaveLog:
                    ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
                    break;
                    
                case RequestType.ContainerID:
                    if (args.IsRead)
                        ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
                    else
                        ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
                    break;

                case RequestType.DateTime:
                    if (args.IsRead)
                        ReqImplReadDateTime((DeviceDateTimeEventArgs)args);
                    else
                        ReqImplWriteDateTime((DeviceDateTimeEventArgs)args);
                    break;

                case RequestType.ReadContainerInformation:
                	ReqImplReadContainerInformation((DeviceContainerInformationEventArgs) args);
                	break;
            }
        }

        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Up to two attempts; args.Result is set only on success, so after two failures it stays
        /// as the arguments were created.
        /// </summary>
        void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
        {
            int count = 0;
            string containerID = string.Empty;
            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (count++ < RETRY_COUNT)
                {
                    pr.SetMessage(count, RETRY_COUNT, "Reading container ID...", false);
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
        /// Each pass writes the ID, waits about one second in ten 100 ms steps, then reads it back.
        /// Only the first 10 characters are compared, because the read-back ID ends with a check
        /// character computed locally rather than read from the device.
        /// </summary>
        void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
        {
            bool result = false;
            int count = 0;

            string writeContainerID = args.ContainerID;

            string readContainerID = string.Empty;


            using (ProgressReporter pr = new ProgressReporter())
            {
                while (count++ < RETRY_COUNT)
                {
                    pr.StepCount = 13;

                    // write new ContainerID 
                    pr.SetMessage(count, RETRY_COUNT, "Writing container ID...", false);
                    pr.IncrementStep();

                    if (m_protocol.WriteContainerID(writeContainerID))
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                            pr.IncrementStep();
                        }

                        pr.SetMessage(count, RETRY_COUNT, "Reading container ID...", false);
                        pr.IncrementStep();
                        result = m_protocol.ReadContainerID(out readContainerID);
                        // An ID that is not 11 characters long never gets here: WriteContainerID
                        // throws first, and the exception leaves this method.
                        if (result)
                            result = readContainerID.Substring(0, 10).Equals(writeContainerID.Substring(0, 10));

                        if (result)
                        {
                            args.ContainerID = writeContainerID;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("New container ID written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-attempt pattern as reading the container ID. The protocol reports success even
        /// when the stored date is invalid, and then DateTime.MinValue is returned as a successful
        /// result.
        /// </summary>
        void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
        {
            int count = 0;
            DateTime dateTime = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
            {
                while (count++ < RETRY_COUNT)
                {
                    pr.SetMessage(count, RETRY_COUNT, "Reading date/time...", false);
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
        /// The ref argument comes back truncated to whole minutes, for example 14:05:37 becomes
        /// 14:05:00, which makes the exact Equals check against the read-back time possible. If the
        /// device's minute changes between write and read, the comparison fails and the next pass
        /// writes the same value again.
        /// </summary>
        void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
        {
            bool result = false;
            int count = 0;
            DateTime writeDateTime = args.DateTime;

            DateTime readDateTime = DateTime.MinValue;

            using (ProgressReporter pr = new ProgressReporter())
            {
                while (count++ < RETRY_COUNT)
                {
                    pr.StepCount = 13;

                    // write new date/time
                    pr.SetMessage(count, RETRY_COUNT, "Writing date/time...", false);
                    pr.IncrementStep();

                    if (m_protocol.WriteDateTime(ref writeDateTime))
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            System.Threading.Thread.Sleep(100);
                            pr.IncrementStep();
                        }

                        pr.SetMessage(count, RETRY_COUNT, "Reading date/time...", false);
                        pr.IncrementStep();
                        result = m_protocol.ReadDateTime(out readDateTime);
                        result &= writeDateTime.Equals(readDateTime);

                        if (result)
                        {
                            args.DateTime = readDateTime;
                            args.Result = DeviceResult.Success;
                            pr.SetFinalMessage("New date/time written.");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the temperature log is handled; other log types leave args untouched.
        /// </summary>
        void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
        {
            switch (args.Log)
            {
                case DeviceLogType.TemperatureLog:
                    ReqImplReadAndSaveTemperatureLog(args);
                    break;
            }
        }

        /// <summary>
        /// The container ID is read first because it names the log file. FileName is copied and
        /// SetValid called only after the whole transfer succeeded; on any failure the file is
        /// disposed without SetValid.
        /// </summary>
        void ReqImplReadAndSaveTemperatureLog(DeviceLogEventArgs args)
        {
            string containerID;
            ProgressReporter pr = new ProgressReporter();

            try
            {
                // Read container ID
                pr.SetMessage("Reading container ID...");
                if (m_protocol.ReadContainerID(out containerID))
                {
                    args.ContainerID = containerID;

                    // Read temperature log
                    pr.SetMessage("Transferring temperature log...");
                    using (UPATemperatureLogFile logFile = new UPATemperatureLogFile(containerID))
                        if (logFile.ReadAndWriteToFile(pr, m_protocol))
                        {
                            pr.SetFinalMessage("Log transferred.");
                            args.Result = DeviceResult.Success;
                            args.FileName = logFile.FileName;
                            logFile.SetValid();
                        }
                }
            }
            finally
            {
                if (pr != null)
                    pr.Dispose();
            }
        }

		/// <summary>
		/// Unlike the other requests, this makes one try per value and always reports Success. A
		/// failed ID read is stored as null and a failed time read as DateTime.MinValue, so callers
		/// must check the values.
		/// </summary>
		private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
		{
			using (ProgressReporter pr = new ProgressReporter())
			{
				// Read container ID
				pr.SetMessage("Reading container ID...");
				pr.IncrementStep();
				string containerID;
				if (!m_protocol.ReadContainerID(out containerID))
					containerID = null;
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, containerID);

				// Read date/time
				pr.SetMessage("Reading container time...");
				pr.IncrementStep();
				DateTime containerDateTime;
				if (!m_protocol.ReadDateTime(out containerDateTime))
					containerDateTime = DateTime.MinValue;
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, containerDateTime);

				args.Result = DeviceResult.Success;
				pr.SetFinalMessage("Container information read.");
			}
		}


        enum RequestType
        {
            ReadAndSaveLog,
            ContainerID,
            DateTime,
            FlashLoad,
			ReadContainerInformation,
        }

        #region IDeviceLog Members

        public event EventHandler<DeviceLogEventArgs> LogResponse;

        /// <summary>
        /// A new array is built on each call, so a caller changing it does not affect later
        /// results.
        /// </summary>
        public IList<DeviceLogType> SupportedLogTypes
        {
            get
            {
                DeviceLogType[] types = new DeviceLogType[]
                {
                    DeviceLogType.TemperatureLog,
                };
                return types;
            }
        }

        /// <summary>
        /// Returns AddRequest's result; the outcome arrives later through LogResponse, with the
        /// args filled in by ReqImplReadAndSaveTemperatureLog.
        /// </summary>
        public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
        {
            return AddRequest(RequestType.ReadAndSaveLog, LogResponse, new DeviceLogEventArgs(log, filter));
        }

        #endregion

        #region IDeviceContainerID Members

        public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;

        public bool ReadContainerID()
        {
            return AddRequest(RequestType.ContainerID, ContainerIDResponse,
                              new DeviceContainerIDEventArgs(DeviceRequestType.Read));
        }

        /// <summary>
        /// The ID is not checked here; a wrong length only surfaces when the queued request runs,
        /// as an exception from UPAProtocol.WriteContainerID.
        /// </summary>
        public bool WriteContainerID(string containerID)
        {
            DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
            args.ContainerID = containerID;
            return AddRequest(RequestType.ContainerID, ContainerIDResponse, args);
        }

        #endregion

        #region IDeviceDateTime Members

        public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse;

        public bool ReadDateTime()
        {
            return AddRequest(RequestType.DateTime, DateTimeResponse, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
        }


        /// <summary>
        /// The time is queued as given; truncation to whole minutes happens when the request runs.
        /// </summary>
        public bool WriteDateTime(DateTime dateTime)
        {
            DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
            args.DateTime = dateTime;
            return AddRequest(RequestType.DateTime, DateTimeResponse, args);
        }

		#endregion

		#region IDeviceContainerInformation Members

		public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse;

		public bool ReadContainerInformation()
		{
			return AddRequest(RequestType.ReadContainerInformation, ContainerInformationResponse,
							  new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
		}

		#endregion

    }
}
