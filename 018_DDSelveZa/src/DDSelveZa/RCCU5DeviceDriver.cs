/*
 * Implements a container-controller device driver that turns public calls into queued requests and
 * serves them against the controller link. Each public method builds an event-args object and
 * passes it to AddRequest, together with a RequestType value and the current response delegate.
 * Request switches on that RequestType and dispatches to a ReqImpl method. That method talks to
 * the controller through m_protocol and fills in the args, setting Result to Success only on the
 * success path. Writes follow a write, wait and read-back-compare pattern, retried up to
 * RETRY_COUNT times. Flash loading temporarily drives the same Channel through a second protocol
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using CommCore;
using DDCore;
using Interfaces;
using Util;

namespace DDSelveZa
{
	/// <summary>
	/// Implements seven device interfaces. Each has a private response delegate, a public event,
	/// and a ReqImpl method reached through Request.
	/// </summary>
	public sealed class RCCU5DeviceDriver : DeviceDriver
		, IDeviceLog
		, IDeviceContainerID
		, IDeviceDateTime
		, IDeviceTripStart
		, IDeviceProbeCalibration
		, IDeviceFlashLoad
		, IDeviceContainerInformation
	{
		#region Private members

		/// <summary>
		/// Each value has exactly one case in Request's switch. That switch has no default, so a
		/// new value without a matching case is silently ignored.
		/// </summary>
		private enum RequestType
		{
			ReadAndSaveLog,
			ContainerID,
			DateTime,
			TripStart,
			ProbeCalibration,
			FlashLoad,
			ReadContainerInformation,
		}

		/// <summary>
		/// Used as `while (retries++ &lt; RETRY_COUNT)`, which gives exactly two attempts: retries
		/// goes from 0 to 1, then 1 to 2, and the check 2 &lt; 2 stops the loop. Inside the body
		/// retries is therefore 1 or 2, which feeds the "attempt n of RETRY_COUNT" progress
		/// messages.
		/// </summary>
		private const int RETRY_COUNT = 2;

		private readonly Log m_log;
		/// <summary>
		/// Handles all normal controller traffic. It is bound to Channel in Initialize and bound
		/// again after a flash load.
		/// </summary>
		private readonly RCCU5Protocol m_protocol;
		/// <summary>
		/// Separate protocol used only while flashing. It is initialized on the same Channel just
		/// before the flash load starts.
		/// </summary>
		private readonly RCCU5FlashLoadProtocol m_flashLoadProtocol;

		#endregion

		#region Constructor & Initialization

		public RCCU5DeviceDriver()
		{
			m_log = LogManager.GetLogger(GetType());
			m_protocol = new RCCU5Protocol();
			m_flashLoadProtocol = new RCCU5FlashLoadProtocol();
		}

		public override bool IsGensetController
		{
			get { return false; }
		}

		/// <summary>
		/// Binds the normal protocol to the channel supplied by the base class and reports whether
		/// that succeeded.
		/// </summary>
		protected override bool Initialize()
		{
			return m_protocol.Initialize(Channel);
		}

		#endregion

		#region DeviceDriver implementation

		/// <summary>
		/// Changes status only when both the connect and the date/time read succeed. In every other
		/// case the status and message passed in by reference stay as the caller set them.
		/// </summary>
		protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
		{
			if ((m_protocol.Connect()))
			{
				DateTime dateTime;
				if (m_protocol.ReadDateTime(out dateTime))
				{
					status = CheckConnectedControllerDateTime(dateTime);
				}
			}
		}

		/// <summary>
		/// The args casts must match the args type queued for that RequestType. A mismatch throws
		/// InvalidCastException. For the three read/write requests, args.IsRead selects the
		/// direction.
		/// </summary>
		protected override void Request(object request, DeviceEventArgs args)
		{
			switch ((RequestType) request)
			{
				case RequestType.ReadAndSaveLog:
					ReqImplReadAndSaveLog((DeviceLogEventArgs) args);
					break;
				case RequestType.ContainerID:
					if (args.IsRead)
					{
						ReqImplReadContainerID((DeviceContainerIDEventArgs) args);
					}
					else
					{
						ReqImplWriteContainerID((DeviceContainerIDEventArgs) args);
					}
					break;
				case RequestType.DateTime:
					if (args.IsRead)
					{
						ReqImplReadDateTime((DeviceDateTimeEventArgs) args);
					}
					else
					{
						ReqImplWriteDateTime((DeviceDateTimeEventArgs) args);
					}
					break;
				case RequestType.TripStart:
					if (args.IsRead)
					{
						ReqImplReadTripStart((DeviceTripStartEventArgs) args);
					}
					else
					{
						ReqImplWriteTripStart((DeviceTripStartEventArgs) args);
					}
					break;
				case RequestType.ProbeCalibration:
					ReqImplProbeCalibration((DeviceProbeCalibationEventArgs) args);
					break;
				case RequestType.FlashLoad:
					ReqImplBeginFlashLoad((DeviceFlashLoadEventArgs) args);
					break;
				case RequestType.ReadContainerInformation:
					ReqImplReadContainerInformation((DeviceContainerInformationEventArgs) args);
					break;
			}
		}

		protected override void CleanUp()
		{
		}

		#endregion

		#region IDeviceLog implementation

		/// <summary>
		/// Backing delegate shared by the explicit interface event and the public event.
		/// Subscribers added through either one end up in the same invocation list.
		/// </summary>
		private EventHandler<DeviceLogEventArgs> m_logResponse;

		event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
		{
			add { m_logResponse += value; }
			remove { m_logResponse -= value; }
		}

		public event EventHandler<DeviceLogEventArgs> LogResponse
		{
			// Synchronized makes the accessor lock on the instance, so concurrent subscribe and
			// unsubscribe calls do not lose updates to the delegate field.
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
		/// Returns a new one-element array on each call. The single type listed matches the only
		/// case handled in ReqImplReadAndSaveLog.
		/// </summary>
		public IList<DeviceLogType> SupportedLogTypes
		{
			get
			{
				return new[] { DeviceLogType.AllInOneLog };
			}
		}

		public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
		{
			// Delegates are immutable, so this passes the handler list as it stands at this
			// moment. Handlers subscribed after the call are not part of the value handed to
			// AddRequest.
			return AddRequest(RequestType.ReadAndSaveLog, m_logResponse, new DeviceLogEventArgs(log, filter));
		}

		private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
		{
			// Any other log type matches no case, so Result is never set to Success.
			switch (args.Log)
			{
				case DeviceLogType.AllInOneLog:
					ReqImplReadAndSaveAllInOneLog(args);
					break;
			}
		}

		/// <summary>
		/// Reads the container ID first because the log file object is created from it. The
		/// transfer is skipped entirely if that read fails. SetValid is reached only after
		/// ReadAndWriteToFile succeeds, and it runs before the using block disposes the file.
		/// FileName is also published only on that path.
		/// </summary>
		private void ReqImplReadAndSaveAllInOneLog(DeviceLogEventArgs args)
		{
			using (ProgressReporter pr = new ProgressReporter())
			{
				pr.SetMessage("Reading container ID...");
				string containerID;
				if (m_protocol.ReadContainerID(out containerID))
				{
					args.ContainerID = containerID;

					pr.SetMessage("Transferring temperature log...");
					using (RCCU5AllInOneLogFile logFile = new RCCU5AllInOneLogFile(containerID, args.Filter))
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

		#endregion

		#region IDeviceContainerID implementation

		private EventHandler<DeviceContainerIDEventArgs> m_containerIDResponse;

		event EventHandler<DeviceContainerIDEventArgs> IDeviceContainerID.ContainerIDResponse
		{
			add { m_containerIDResponse += value; }
			remove { m_containerIDResponse -= value; }
		}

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


		public bool ReadContainerID()
		{
			return AddRequest(RequestType.ContainerID, m_containerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
		}

		public bool WriteContainerID(string containerID)
		{
			DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
			args.ContainerID = containerID;
			return AddRequest(RequestType.ContainerID, m_containerIDResponse, args);
		}

		private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
		{
			int retries = 0;
			string containerID = string.Empty;
			// Step count equals the number of attempts, and each attempt makes one IncrementStep
			// call.
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (retries++ < RETRY_COUNT)
				{
					pr.SetMessage(retries, RETRY_COUNT, "Reading container ID...");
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
		/// For each attempt: write the ID, pause 5 × 100 ms, read it back, and require an exact
		/// match. A successful write whose read-back differs counts as a failed attempt and is
		/// retried. The wait and read-back are skipped when the write itself fails.
		/// </summary>
		private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
		{
			bool containerIDWritten = false;
			int retries = 0;
			string newContainerID = args.ContainerID;
			string controllerContainerID = String.Empty;
			using (ProgressReporter pr = new ProgressReporter())
			{
				while (retries++ < RETRY_COUNT)
				{
					// Reset on every attempt. One attempt makes 1 (write) + 5 (wait) + 1 (read) =
					// 7 IncrementStep calls against this count of 8.
					pr.StepCount = 8;
					pr.SetMessage(retries, RETRY_COUNT, "Writing container ID...");
					pr.IncrementStep();
					if (m_protocol.WriteContainerID(newContainerID))
					{
						pr.SetMessage(retries, RETRY_COUNT, "Waiting...");
						for (int i = 0; i < 5; i++)
						{
							Thread.Sleep(100);
							pr.IncrementStep();
						}
						pr.SetMessage(retries, RETRY_COUNT, "Reading container ID...");
						pr.IncrementStep();
						containerIDWritten = m_protocol.ReadContainerID(out controllerContainerID);
						// string.Equals is an ordinal, case-sensitive comparison. For example,
						// writing "abc" and reading back "ABC" fails this attempt.
						containerIDWritten &= controllerContainerID.Equals(newContainerID);
						if (containerIDWritten)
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

		#endregion

		#region IDeviceDateTime implementation

		private EventHandler<DeviceDateTimeEventArgs> m_dateTimeResponse;

		event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
		{
			add { m_dateTimeResponse += value; }
			remove { m_dateTimeResponse -= value; }
		}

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


		public bool ReadDateTime()
		{
			return AddRequest(RequestType.DateTime, m_dateTimeResponse, new DeviceDateTimeEventArgs(DeviceRequestType.Read));
		}

		public bool WriteDateTime(DateTime dateTime)
		{
			DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
			args.DateTime = dateTime;
			return AddRequest(RequestType.DateTime, m_dateTimeResponse, args);
		}

		private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
		{
			int retries = 0;
			DateTime dateTime = DateTime.MinValue;
			// One progress step per attempt, as in the container ID read.
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (retries++ < RETRY_COUNT)
				{
					pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...");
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
		/// Same write, wait and verify pattern as the container ID write, with two attempts at
		/// most.
		/// </summary>
		private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
		{
			bool dtWritten = false;
			int retries = 0;
			DateTime newDateTime = args.DateTime;
			DateTime controllerDateTime = DateTime.MinValue;
			using (ProgressReporter pr = new ProgressReporter())
			{
				while (retries++ < RETRY_COUNT)
				{
					pr.StepCount = 8;
					pr.SetMessage(retries, RETRY_COUNT, "Writing date/time...");
					pr.IncrementStep();
					// newDateTime is passed by ref, so the protocol can alter it. The later
					// comparison and the value reported back both use the value left after this
					// call, not the one the caller requested.
					if (m_protocol.WriteDateTime(ref newDateTime))
					{
						pr.SetMessage(retries, RETRY_COUNT, "Waiting...");
						for (int i = 0; i < 5; i++)
						{
							Thread.Sleep(100);
							pr.IncrementStep();
						}
						pr.SetMessage(retries, RETRY_COUNT, "Reading date/time...");
						pr.IncrementStep();
						dtWritten = m_protocol.ReadDateTime(out controllerDateTime);
						// DateTime.Equals compares ticks only, ignoring Kind. The read-back must
						// match to the tick for the attempt to succeed.
						dtWritten &= newDateTime.Equals(controllerDateTime);
						if (dtWritten)
						{
							// Reports the controller's value, which equals newDateTime at this
							// point.
							args.DateTime = controllerDateTime;
							args.Result = DeviceResult.Success;
							pr.SetFinalMessage("New date/time written.");
							break;
						}
					}
				}
			}
		}

		#endregion

		#region IDeviceTripStart implementation

		private EventHandler<DeviceTripStartEventArgs> m_tripStartResponse;

		event EventHandler<DeviceTripStartEventArgs> IDeviceTripStart.TripStartResponse
		{
			add { m_tripStartResponse += value; }
			remove { m_tripStartResponse -= value; }
		}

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


		public bool ReadTripStart()
		{
			return AddRequest(RequestType.TripStart, m_tripStartResponse, new DeviceTripStartEventArgs(DeviceRequestType.Read));
		}

		public bool WriteTripStart(DateTime tripStart)
		{
			DeviceTripStartEventArgs args = new DeviceTripStartEventArgs(DeviceRequestType.Write);
			args.TripStart = tripStart;
			return AddRequest(RequestType.TripStart, m_tripStartResponse, args);
		}


		private void ReqImplReadTripStart(DeviceTripStartEventArgs args)
		{
			int retries = 0;
			DateTime tripStart = DateTime.MinValue;
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (retries++ < RETRY_COUNT)
				{
					pr.SetMessage(retries, RETRY_COUNT, "Reading trip start...");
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
		/// Same write, wait and verify pattern applied to the trip start value. tripStart is passed
		/// by ref to the write, so it may be altered before the comparison.
		/// </summary>
		private void ReqImplWriteTripStart(DeviceTripStartEventArgs args)
		{
			bool tsWritten = false;
			int retries = 0;
			DateTime tripStart = args.TripStart;
			DateTime controllertripStart = DateTime.MinValue;
			using (ProgressReporter pr = new ProgressReporter())
			{
				while (retries++ < RETRY_COUNT)
				{
					// Set to 13 on every attempt, although each attempt makes the same 7
					// IncrementStep calls as the other writes.
					pr.StepCount = 13;
					pr.SetMessage(retries, RETRY_COUNT, "Writing trip start...");
					pr.IncrementStep();
					if (m_protocol.WriteTripStart(ref tripStart))
					{
						pr.SetMessage(retries, RETRY_COUNT, "Waiting...");
						for (int i = 0; i < 5; i++)
						{
							Thread.Sleep(100);
							pr.IncrementStep();
						}
						pr.SetMessage(retries, RETRY_COUNT, "Reading trip start...");
						pr.IncrementStep();
						tsWritten = m_protocol.ReadTripStart(out controllertripStart);
						tsWritten &= tripStart.Equals(controllertripStart);
						if (tsWritten)
						{
							args.TripStart = controllertripStart;
							args.Result = DeviceResult.Success;
							pr.SetFinalMessage("New trip start written.");
							break;
						}
					}
				}
			}
		}

		#endregion

		#region IDeviceProbeCalibration implementation

		private EventHandler<DeviceProbeCalibationEventArgs> m_probeCalibrationResponse;

		event EventHandler<DeviceProbeCalibationEventArgs> IDeviceProbeCalibration.ProbeCalibrationResponse
		{
			add { m_probeCalibrationResponse += value; }
			remove { m_probeCalibrationResponse -= value; }
		}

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
		/// The only calibration request queued as a Write. Reading calibration info and calibrating
		/// are both queued as Read, and ReqImplProbeCalibration dispatches on
		/// ProbeCalibrationRequestType instead of the read/write flag.
		/// </summary>
		public bool ResetCalibration()
		{
			return AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Write, ProbeCalibrationRequestType.ResetCalibration));
		}

		public bool ReadCalibrationInfo()
		{
			return AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.ReadCalibrationInfo));
		}

		public bool CalibrateProbes()
		{
			return AddRequest(RequestType.ProbeCalibration, m_probeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.CalibrateProbes));
		}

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
		/// A single attempt with no progress reporting. Result stays unset if the protocol call
		/// fails.
		/// </summary>
		private void ReqImplResetCalibration(DeviceProbeCalibationEventArgs args)
		{
			if (m_protocol.ResetCalibration())
			{
				args.Result = DeviceResult.Success;
			}
		}

		private void ReqImplReadProbeCalibrationInfo(DeviceProbeCalibationEventArgs args)
		{
			ProbeTemperatureInfo probeTemperatureInfo;
			CorrectionFactorInfo probeCorrectionFactorInfo;
			// The && short-circuits, so correction factors are read only after the probe
			// temperatures succeed. Both reads must succeed for anything to be reported.
			if (m_protocol.ReadProbeTemperatures(out probeTemperatureInfo) &&
				m_protocol.ReadCorrectionFactor(out probeCorrectionFactorInfo))
			{
				string containerID;
				// The return value is ignored. ContainerId receives whatever the out parameter
				// holds, even when this read fails, and Result is still set to Success.
				m_protocol.ReadContainerID(out containerID);

				args.ContainerId = containerID;
				args.ProbeTemperatureInfo = probeTemperatureInfo;
				args.ProbeCorrectionFactorInfo = probeCorrectionFactorInfo;
				args.Result = DeviceResult.Success;
			}
		}

		/// <summary>
		/// Up to two attempts. The progress reporter is handed to CalibrateProbes, which does its
		/// own step reporting within each attempt.
		/// </summary>
		private void ReqImplCalibrateProbes(DeviceProbeCalibationEventArgs args)
		{
			int retries = 0;
			ProbeTemperatureInfo probeTemperatureInfo;
			CorrectionFactorInfo correctionFactor;

			using (ProgressReporter pr = new ProgressReporter())
			{
				while (retries++ < RETRY_COUNT)
				{
					pr.SetMessage(retries, RETRY_COUNT, "Calibrating probes...");
					if (m_protocol.CalibrateProbes(pr, out probeTemperatureInfo, out correctionFactor))
					{
						args.ProbeTemperatureInfo = probeTemperatureInfo;
						args.ProbeCorrectionFactorInfo = correctionFactor;
						args.Result = DeviceResult.Success;
						pr.SetFinalMessage("Probes calibrated.");
						break;
					}
				}
			}
		}

		#endregion

		#region IDeviceFlashLoad implementation

		private EventHandler<DeviceFlashLoadEventArgs> m_flashLoadResponse;

		public event EventHandler<DeviceFlashLoadEventArgs> FlashLoadResponse
		{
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

		/// <summary>
		/// Queued as a Read request. The file name and the continue callback travel to
		/// ReqImplBeginFlashLoad inside the args.
		/// </summary>
		public bool BeginFlashLoad(string filename, FlashLoadContinueCallback callback)
		{
			DeviceFlashLoadEventArgs args = new DeviceFlashLoadEventArgs(DeviceRequestType.Read);
			args.ContinueCallback = callback;
			args.Filename = filename;

			return
				AddRequest(RequestType.FlashLoad, m_flashLoadResponse, args);
		}

		/// <summary>
		/// File-dialog filter: only .bin files are offered as flash images.
		/// </summary>
		public string FlashFileFilter
		{
			get { return "*.bin"; }
		}

		/// <summary>
		/// Switches Channel to the flash protocol. If that initialization fails, nothing else runs
		/// and the normal protocol is left as it was.
		/// </summary>
		private void ReqImplBeginFlashLoad(DeviceFlashLoadEventArgs args)
		{
			if (m_flashLoadProtocol.Initialize(Channel))
			{
				using (ProgressReporter pr = new ProgressReporter())
				{
					if (m_flashLoadProtocol.StartFlashLoad(pr, args.Filename))
					{
						args.Result = DeviceResult.Success;
					}

					// Runs whether or not the flash succeeded, to put the channel back under the
					// normal protocol. A failure here is only logged and does not change Result.
					if (!m_protocol.Initialize(Channel))
					{
						m_log.Error("ReqImplBeginFlashLoad", "Couldn't set baudrate to default!");
					}
				}
			}
		}
		#endregion

		#region IDeviceContainerInformation implementation

		private EventHandler<DeviceContainerInformationEventArgs> m_containerInformationResponse;

		public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse
		{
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


		public bool ReadContainerInformation()
		{
			return AddRequest(RequestType.ReadContainerInformation, m_containerInformationResponse, new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
		}

		/// <summary>
		/// Reads five values in a fixed order, one progress step each. Each read is independent. A
		/// failed read stores null for strings or DateTime.MinValue for times under its key, and
		/// the remaining reads still run. Result is set to Success unconditionally, so consumers
		/// must check each value for null or MinValue to detect which reads failed.
		/// </summary>
		private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
		{
			using (ProgressReporter pr = new ProgressReporter())
			{
				pr.SetMessage("Reading container ID...");
				pr.IncrementStep();
				string containerID;
				if (!m_protocol.ReadContainerID(out containerID))
				{
					containerID = null;
				}
				// Adds under a fixed key for each item, so the method assumes it runs once on a
				// fresh args object. Each key is added exactly once here.
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId, containerID);

				pr.SetMessage("Reading container time...");
				pr.IncrementStep();
				DateTime containerTime;
				if (!m_protocol.ReadDateTime(out containerTime))
				{
					containerTime = DateTime.MinValue;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime, containerTime);

				pr.SetMessage("Reading tripstart time...");
				pr.IncrementStep();
				DateTime tripStart;
				if (!m_protocol.ReadTripStart(out tripStart))
				{
					tripStart = DateTime.MinValue;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.Tripstart, tripStart);

				pr.SetMessage("Reading controller ID...");
				pr.IncrementStep();
				string controllerID;
				if (!m_protocol.ReadControllerID(out controllerID))
				{
					controllerID = null;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ControllerId, controllerID);

				pr.SetMessage("Reading software version...");
				pr.IncrementStep();
				string version;
				if (!m_protocol.ReadSoftwareVersion(out version))
				{
					version = null;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion, version);

				// Reached on every path, even if all five reads failed.
				args.Result = DeviceResult.Success;
				pr.SetFinalMessage("Container information read.");
			}
		}
		#endregion
	}
}
