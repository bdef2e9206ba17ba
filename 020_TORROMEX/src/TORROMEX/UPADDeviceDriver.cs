using System;
using System.Collections.Generic;

namespace TORROMEX
{
    /// <summary>
    /// The device driver for the UPA controllers.
    /// </summary>
    public sealed class UPADDeviceDriver : DDCore.DeviceDriver, Interfaces.IDeviceLog, Interfaces.IDeviceContainerID, Interfaces.IDeviceDateTime, Interfaces.IDeviceFlashLoad, Interfaces.IDeviceContainerInformation
    {
		/// <summary>
		/// Request type.
		/// </summary>
		private enum RequestType
		{
			ReadAndSaveLog, ContainerID, DateTime, FlashLoad, ReadContainerInformation
		};

		/// <summary>
		/// Number of retries for each communication with the controller.
		/// </summary>
		private const int RETRY_COUNT = 2;

		#region Members
		private readonly Util.Log m_log;
        private readonly UPADProtocol m_protocol;
        private readonly UPADDataProtocol m_dataProtocol;
        private readonly UPADFlashLoadProtocol m_flashLoadProtocol;
		/// <summary>
		/// Read flash flile filter.
		/// </summary>
		private string m_flashFileFilter = "*.M20";
		#endregion

		public UPADDeviceDriver()
		{
			m_log = Util.LogManager.GetLogger(GetType());
			m_dataProtocol = new UPADDataProtocol();
			m_protocol = new UPADProtocol(m_dataProtocol);
			m_flashLoadProtocol = new UPADFlashLoadProtocol(m_dataProtocol);
		}

		#region Overridden methods from DDCore.DeviceDriver
		/// <summary>
		/// Gets whether the device driver connects to a genset controller.
		/// </summary>
		public override bool IsGensetController
		{
			get { return false; }
		}

		protected override bool Initialize()
		{
            return m_dataProtocol.Initialize(Channel);
		}

		/// <summary>
		/// Probes each baud rate in turn; 9600 comes first, so a controller already at that rate
		/// answers on the first pass.
		/// </summary>
		protected override void Connect(Util.ProgressReporter pr, ref DDCore.ConnectionStatus status, ref string message)
		{
			// Setup the list of baud rate to try to connect with.
			int[] baudRates = { 9600, 110, 1200, 4800, 19200 };

			// This protocol is designed for serial communication only.
			var comm = Channel as CommRS232.RS232CommChannel;
			// The driver works only over RS232; on any other channel it returns with the status
			// left as it was.
			if (comm == null)
			{
				m_log.Catastrophic("Connect", "Driver only supports RS232");
				return;
			}

			// Configure the fixed RS232 settings.
			comm.Parity = CommRS232.Parity.None;
			comm.StopBits = CommRS232.StopBits.One;

			// Prepare the progress reporter.
			pr.StepCount = baudRates.Length + 1;

			// Update the file filter.
			m_flashFileFilter = "*.HEX;*.M20";

			// Iterate through each suggested baud rate.
			foreach (int baudRate in baudRates)
			{
				// Try to connect with this baud rate.
				comm.BaudRate = baudRate;
				pr.SetMessage(String.Format("Connecting {0}...", baudRate));
				pr.IncrementStep();
				m_log.Info("Connect", String.Format("Trying with baud rate {0}", comm.BaudRate));
				// A short pause after changing the port speed, before the first request at the new
				// rate.
				System.Threading.Thread.Sleep(50);

				// Change the baud rate to 9600.
				if (!m_protocol.ChangeBaudRateTo9600())
					continue;
				// Once the controller has accepted the switch, the port must follow to 9600 or
				// every later request would be sent at the old rate.
				comm.BaudRate = 9600;
				System.Threading.Thread.Sleep(50);

				// Verify that we are connected to an UPA Plus.
				if (!m_protocol.Connect())
				{
					// A controller that took the baud change but then fails the check ends the
					// search; the remaining rates are not tried.
					status = DDCore.ConnectionStatus.NotConnected;
					return;
				}

				// Change the flash file filter based on the controller type.
				switch (m_flashLoadProtocol.ReadControllerType())
				{
					case UPADControllerType.UPAPlus: m_flashFileFilter = "*.HEX"; break;
					case UPADControllerType.UPD: m_flashFileFilter = "*.M20"; break;
					default: m_flashFileFilter = "*.HEX;*.M20"; break;
				}

				// Try to read the date and time from the controller.
                DateTime dateTime;
				// A failed clock read moves on to the next rate, even though the controller has
				// already been asked to switch to 9600.
				if (!m_protocol.ReadDateTime(out dateTime))
					continue;

				// The connection was successful.
				// Check the correct date and time.
				status = CheckConnectedControllerDateTime(dateTime);
				// Only the first rate that passes every step is used.
				return;
			}
		}

		protected override void Request(object request, Interfaces.DeviceEventArgs args)
		{
			// The request object is always one of the RequestType values queued by the public
			// methods below.
			switch ((RequestType)request)
			{
				case RequestType.ContainerID:
					if (args.IsRead)
						ReqImplReadContainerID((Interfaces.DeviceContainerIDEventArgs)args);
					else
						ReqImplWriteContainerID((Interfaces.DeviceContainerIDEventArgs)args);
					break;
				case RequestType.DateTime:
					if (args.IsRead)
						ReqImplReadDateTime((Interfaces.DeviceDateTimeEventArgs)args);
					else
						ReqImplWriteDateTime((Interfaces.DeviceDateTimeEventArgs)args);
					break;
				case RequestType.ReadAndSaveLog:
					ReqImplReadAndSaveLog((Interfaces.DeviceLogEventArgs)args);
					break;
				case RequestType.FlashLoad:
					ReqImplBeginFlashLoad((Interfaces.DeviceFlashLoadEventArgs)args);
					break;
				case RequestType.ReadContainerInformation:
					ReqImplReadContainerInformation((Interfaces.DeviceContainerInformationEventArgs)args);
					break;
			}
		}

		protected override void CleanUp()
		{
		}
		#endregion

		#region Container ID
		private void ReqImplReadContainerID(Interfaces.DeviceContainerIDEventArgs args)
		{
			// Prepare the progress reporter.
			using (Util.ProgressReporter pr = new Util.ProgressReporter(RETRY_COUNT))
			{
                string id = string.Empty;
				// The counter runs 1..RETRY_COUNT, so i is the 1-based attempt number shown in the
				// message.
				for (int i = 0; i++ < RETRY_COUNT; )
				{
					pr.SetMessage(i, RETRY_COUNT, "Reading container ID...");
					pr.IncrementStep();
					if (m_protocol.ReadContainerID(out id))
					{
						// If every attempt fails, args.Result is left as it was and ContainerID is
						// not set.
						args.ContainerID = id;
						args.Result = Interfaces.DeviceResult.Success;
						pr.SetFinalMessage("Container ID read.");
						break;
					}
				}
			}
		}

		private void ReqImplWriteContainerID(Interfaces.DeviceContainerIDEventArgs args)
		{
            bool result = false;
            var newID = args.ContainerID;
            string readID = string.Empty;

            // Prepare the progress dialog.
            using (var pr = new Util.ProgressReporter())
            {
                for (int i = 0; i++ < RETRY_COUNT; )
                {
                    // Reset on every attempt: 1 write step, 10 wait steps of 100 ms, 1 verify
                    // step, plus one to spare (13).
                    pr.StepCount = 13;	/* We will wait around 1 second for the controller reboot. */
                    pr.SetMessage(i, RETRY_COUNT, "Writing container ID...");
                    pr.IncrementStep();

                    // Write the new ID to the controller.
                    if (m_protocol.WriteContainerID(newID))
                    {
                        // About one second for the controller to restart before the ID is read
                        // back.
                        for (int x = 0; x < 10; ++x)
                        {
                            System.Threading.Thread.Sleep(100);
                            pr.IncrementStep();
                        }

                        // Indicated we are verifying the ID just written.
                        pr.SetMessage(i, RETRY_COUNT, "Reading container ID...");
                        pr.IncrementStep();

                        // Read the ID back and check that it equals the one we set above.
                        result = m_protocol.ReadContainerID(out readID);
                        // Only the first 10 characters of the read-back and requested IDs are
                        // compared.
                        if (result)
                            result &= readID.Substring(0, 10).Equals(newID.Substring(0, 10));

                        if (result)
                        {
                            // Reports the requested ID, not the one read back.
                            args.ContainerID = newID;
                            args.Result = Interfaces.DeviceResult.Success;
                            pr.SetFinalMessage("New container ID written.");
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Controller Date/Time
        private void ReqImplReadDateTime(Interfaces.DeviceDateTimeEventArgs args)
		{
			// Prepare the progress reporter.
			using (Util.ProgressReporter pr = new Util.ProgressReporter(RETRY_COUNT))
			{
                DateTime dateTime = DateTime.MinValue;
				for (int i = 0; i++ < RETRY_COUNT; )
				{
					pr.SetMessage(i, RETRY_COUNT, "Reading date/time...");
					pr.IncrementStep();
					if (m_protocol.ReadDateTime(out dateTime))
					{
						args.DateTime = dateTime;
						args.Result = Interfaces.DeviceResult.Success;
						pr.SetFinalMessage("Date/time read.");
						break;
					}
				}
			}
		}

		private void ReqImplWriteDateTime(Interfaces.DeviceDateTimeEventArgs args)
		{
            bool result = false;
            var newDateTime = args.DateTime;
            DateTime readDateTime = DateTime.MinValue;

            // Prepare the progress dialog.
            using (var pr = new Util.ProgressReporter())
            {
                for (int i = 0; i++ < RETRY_COUNT; )
                {
                    // The same 13-step layout as the container ID write.
                    pr.StepCount = 13;	/* We will wait around 1 second for the controller reboot. */
                    pr.SetMessage(i, RETRY_COUNT, "Writing date/time...");
                    pr.IncrementStep();

                    // Write the new date/time to the controller.
                    if (m_protocol.WriteDateTime(ref newDateTime))
                    {
                        for (int x = 0; x < 10; ++x)
                        {
                            System.Threading.Thread.Sleep(100);
                            pr.IncrementStep();
                        }

                        // Indicated we are verifying the date/time just written.
                        pr.SetMessage(i, RETRY_COUNT, "Reading date/time...");
                        pr.IncrementStep();

                        // Read the date/time back and check that it equals the one we set above.
                        result = m_protocol.ReadDateTime(out readDateTime);
                        // Exact equality is needed; any difference counts as a failed attempt and
                        // the write is retried.
                        result &= newDateTime.Equals(readDateTime);

                        if (result)
                        {
                            // Reports the clock as read back from the controller.
                            args.DateTime = readDateTime;
                            args.Result = Interfaces.DeviceResult.Success;
                            pr.SetFinalMessage("New date/time written.");
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Read log
        /// <summary>
        /// Requests for any other log type fall through with args.Result unchanged.
        /// </summary>
        private void ReqImplReadAndSaveLog(Interfaces.DeviceLogEventArgs args)
		{
			// This controller contains no other logs than the temperature log.
			switch (args.Log)
			{
				case Interfaces.DeviceLogType.TemperatureLog:
					ReqImplReadAndSaveTemperatureLog(args);
					break;
			}
		}

		private void ReqImplReadAndSaveTemperatureLog(Interfaces.DeviceLogEventArgs args)
		{
            // The container ID is read first because it names the log file.
            string id;
			using (Util.ProgressReporter pr = new Util.ProgressReporter())
			{
				pr.SetMessage("Reading container ID...");
				if (m_protocol.ReadContainerID(out id))
				{
					args.ContainerID = id;

					// Read the core modules log.
					pr.SetMessage("Transferring temperature log...");
					// The file is created before the transfer, and it is marked valid only once
					// the whole log has been read.
					using (UPADTemperatureLogFile file = new UPADTemperatureLogFile(id))
					{
						if (file.ReadAndWriteToFile(pr, m_protocol))
						{
							// Log transferred ok.
							pr.SetFinalMessage("Log transferred.");
							args.Result = Interfaces.DeviceResult.Success;
							args.FileName = file.FileName;
							// Called only on success; a failed transfer leaves the file unmarked.
							file.SetValid();
						}
					}
				}
			}
		}
		#endregion

		#region Flash load
		private void ReqImplBeginFlashLoad(Interfaces.DeviceFlashLoadEventArgs args)
		{
			using (Util.ProgressReporter pr = new Util.ProgressReporter())
			{
				// StartFlashLoad does the whole load and reports progress through pr; a failure
				// leaves args.Result unchanged.
				if (m_flashLoadProtocol.StartFlashLoad(pr, args.Filename))
				{
					// Load was successful.
					args.Result = Interfaces.DeviceResult.Success;
				}
			}
		}
		#endregion

		#region Container information
		/// <summary>
		/// Both readings are attempted whatever the outcome, and the request always reports
		/// success.
		/// </summary>
		private void ReqImplReadContainerInformation(Interfaces.DeviceContainerInformationEventArgs args)
		{
			using (Util.ProgressReporter pr = new Util.ProgressReporter())
			{
				// Read the container ID.
				pr.SetMessage("Reading container ID...");
				pr.IncrementStep();
                string ID;
				// A failed read is stored as null rather than skipping the entry.
				if (!m_protocol.ReadContainerID(out ID))
					ID = null;
				args.Data.Add(Interfaces.DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, ID);

				// Read the device time.
				pr.SetMessage("Reading container time...");
				pr.IncrementStep();
                DateTime deviceTime;
				// A failed read is stored as DateTime.MinValue, which marks the value as unread.
				if (!m_protocol.ReadDateTime(out deviceTime))
					deviceTime = DateTime.MinValue;
				args.Data.Add(Interfaces.DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, deviceTime);

				// Indicate success.
				args.Result = Interfaces.DeviceResult.Success;
				pr.SetFinalMessage("Container information read.");
			}
		}
		#endregion

		#region IDeviceLog Members
		/// <summary>
		/// Occurs when a log has finished request.
		/// </summary>
		public event EventHandler<Interfaces.DeviceLogEventArgs> LogResponse;

		/// <summary>
		/// The interface event forwards to the public event, so subscribers of either one are held
		/// in the same list.
		/// </summary>
		event EventHandler<Interfaces.DeviceLogEventArgs> Interfaces.IDeviceLog.LogResponse
		{
			add { LogResponse += value; }
			remove { LogResponse -= value; }
		}

		/// <summary>
		/// Gets a list of supported logs.
		/// </summary>
		public IList<Interfaces.DeviceLogType> SupportedLogTypes
		{
			get
			{
				// A new array on each call, so callers cannot change the driver's list.
				return new Interfaces.DeviceLogType[] { Interfaces.DeviceLogType.TemperatureLog };
			}
		}

		/// <summary>
		/// Read the specified log.
		/// </summary>
		public bool ReadAndSaveLog(Interfaces.DeviceLogType log, Interfaces.DeviceLogFilter filter)
		{
			// Queued for later processing; the return value only says whether the request was
			// queued, and the outcome arrives through LogResponse.
			return AddRequest(RequestType.ReadAndSaveLog, LogResponse, new Interfaces.DeviceLogEventArgs(log, filter));
		}
		#endregion

		#region IDeviceContainerID Members
		/// <summary>
		/// Occurs when a device container ID has a response.
		/// </summary>
		public event EventHandler<Interfaces.DeviceContainerIDEventArgs> ContainerIDResponse;

		/// <summary>
		/// The interface event forwards to the public event, so subscribers of either one are held
		/// in the same list.
		/// </summary>
		event EventHandler<Interfaces.DeviceContainerIDEventArgs> Interfaces.IDeviceContainerID.ContainerIDResponse
		{
			add { ContainerIDResponse += value; }
			remove { ContainerIDResponse -= value; }
		}

		/// <summary>
		/// Reads the container ID of the connected device.
		/// </summary>
		public bool ReadContainerID()
		{
			// Queued; the ID arrives through ContainerIDResponse.
			return AddRequest(RequestType.ContainerID, ContainerIDResponse, new Interfaces.DeviceContainerIDEventArgs(Interfaces.DeviceRequestType.Read));
		}

		/// <summary>
		/// Writes a new container ID to the connected device.
		/// </summary>
		public bool WriteContainerID(string containerID)
		{
			// Read or write is chosen in Request from args.IsRead, so the Write type here makes
			// the ContainerID request a write.
			var args = new Interfaces.DeviceContainerIDEventArgs(Interfaces.DeviceRequestType.Write);
			args.ContainerID = containerID;
			return AddRequest(RequestType.ContainerID, ContainerIDResponse, args);
		}
		#endregion

		#region IDeviceDateTime Members
		/// <summary>
		/// Occurs when a device date/time request has a result.
		/// </summary>
		public event EventHandler<Interfaces.DeviceDateTimeEventArgs> DateTimeResponse;

		/// <summary>
		/// The interface event forwards to the public event, so subscribers of either one are held
		/// in the same list.
		/// </summary>
		event EventHandler<Interfaces.DeviceDateTimeEventArgs> Interfaces.IDeviceDateTime.DateTimeResponse
		{
			add { DateTimeResponse += value; }
			remove { DateTimeResponse -= value; }
		}

		/// <summary>
		/// Reads the date/time from the connected device.
		/// </summary>
		public bool ReadDateTime()
		{
			return AddRequest(RequestType.DateTime, DateTimeResponse, new Interfaces.DeviceDateTimeEventArgs(Interfaces.DeviceRequestType.Read));
		}

		/// <summary>
		/// Writes a new date/time to the connected device.
		/// </summary>
		public bool WriteDateTime(DateTime dateTime)
		{
			// The Write request type makes Request take the write branch for this date/time
			// request.
			var args = new Interfaces.DeviceDateTimeEventArgs(Interfaces.DeviceRequestType.Write);
			args.DateTime = dateTime;
			return AddRequest(RequestType.DateTime, DateTimeResponse, args);
		}
		#endregion

		#region IDeviceFlashLoad Members
		/// <summary>
		/// Occurs when a device flash load has a response.
		/// </summary>
		public event EventHandler<Interfaces.DeviceFlashLoadEventArgs> FlashLoadResponse;

		/// <summary>
		/// Begins a flash load to the connected device using the specified flash file.
		/// </summary>
		public bool BeginFlashLoad(string filename, Interfaces.FlashLoadContinueCallback callback)
		{
			// The filename is only stored here; the file is opened when the queued request runs.
			var args = new Interfaces.DeviceFlashLoadEventArgs(Interfaces.DeviceRequestType.Read);
			args.ContinueCallback = callback;
			args.Filename = filename;
			return AddRequest(RequestType.FlashLoad, FlashLoadResponse, args);
		}

		/// <summary>
		/// Gets the file flash file filter.
		/// </summary>
		public string FlashFileFilter
		{
			// Depends on the last Connect: the controller type picks the file types, and before
			// any connection only "*.M20" is offered.
			get { return m_flashFileFilter; }
		}
		#endregion

		#region IDeviceContainerInformation Members
		/// <summary>
		/// Occurs on a container information response.
		/// </summary>
		public event EventHandler<Interfaces.DeviceContainerInformationEventArgs> ContainerInformationResponse;

		/// <summary>
		/// Reads container information from the device.
		/// </summary>
		public bool ReadContainerInformation()
		{
			// Queued; the data arrives through ContainerInformationResponse.
			return AddRequest(RequestType.ReadContainerInformation, ContainerInformationResponse,
				new Interfaces.DeviceContainerInformationEventArgs(Interfaces.DeviceRequestType.Read));
		}
		#endregion
	}
}
