/*
 * Drives a reefer controller through a shared MLXProtocol object by queueing typed requests with
 * the base class's AddRequest and running them later in Request. Each public method builds event
 * args, tags them with a RequestType and passes them to AddRequest together with the current
 * delegate of the matching response event. Request casts the tag and args back and dispatches to
 * one ReqImpl method per operation. Each ReqImpl method talks to the device only through
 * m_protocol, which Initialize binds to Channel, and sets args.Result to Success only when its
 * protocol calls (and, for writes, a read-back check) succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Runtime.CompilerServices;

using Util;
using CommCore;
using CommRS232;

using Interfaces;
using DDCore;

namespace SyteTo
{
	/// <summary>
	/// Implements six device-facing interfaces, and also exposes a configuration-change request
	/// that none of them declares.
	/// </summary>
	public sealed class MLXDeviceDriver : DeviceDriver,
		IDeviceContainerID,
		IDeviceDateTime,
		IDeviceReeferUnitComment,
		IDeviceLog,
		IDeviceProbeCalibration,
		IDeviceContainerInformation
	{
		#region Fields

		/// <summary>
		/// Tag stored with each queued request and switched on in Request; a value with no case
		/// there is accepted by AddRequest but then does nothing when run.
		/// </summary>
		private enum RequestType
		{
			ContainerId,
			DateTime,
			ReeferUnitComment,
			ReadAndSaveLog,
			ProbeCalibration,
			ChangeConfiguration,
			ReadContainerInformation,
		}

		/// <summary>
		/// With the `while (i++ &lt; RETRY_COUNT)` loops used below, the body runs for i = 1 and i
		/// = 2, so an operation gets at most two attempts.
		/// </summary>
		private const int RETRY_COUNT = 2;
		private readonly Log m_log;
		/// <summary>
		/// Single protocol instance used by Connect and by every request implementation; it is
		/// bound to the channel in Initialize.
		/// </summary>
		private readonly MLXProtocol m_protocol;
		/// <summary>
		/// Created once in the constructor and handed out unchanged by MLXConfigurations.
		/// </summary>
		private MLXConfigInfo m_configInfo;

		#endregion

		#region Construction

		public MLXDeviceDriver()
		{
			this.m_log = LogManager.GetLogger(this.GetType());
			this.m_protocol = new MLXProtocol();
			this.m_configInfo = new MLXConfigInfo();
		}

		#endregion

        #region DeviceDriver

        public override bool IsGensetController
        {
            // Fixed answer: this driver never reports a genset controller.
            get { return false; }
        }

		protected override bool Initialize()
		{
			// Binds the protocol to the base class's channel; the result of this call is the
			// initialization result.
			return this.m_protocol.Initialize(this.Channel);
		}

		protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
		{
			// Set driver-specific channel properties.
			if (this.Channel is RS232CommChannel)
			{
				// Only baud rate, parity and stop bits are forced here; other serial settings keep
				// whatever values the channel already has.
				RS232CommChannel rs232 = this.Channel as RS232CommChannel;
				rs232.BaudRate = 9600;
				rs232.Parity = Parity.None;
				rs232.StopBits = StopBits.One;
			}

			// status is updated only when both the protocol connect and a date/time read succeed;
			// otherwise status and message stay as the caller passed them.
			if (this.m_protocol.Connect() == true)
			{
				DateTime time;
				if (this.m_protocol.ReadDateTime(out time) == true)
					status = this.CheckConnectedControllerDateTime(time);
			}
		}

		protected override void Request(object request, DeviceEventArgs args)
		{
			// The args are cast to the concrete type each branch expects, so a request queued with
			// a mismatched args type throws InvalidCastException here.
			switch ((RequestType)request)
			{
				case RequestType.ContainerId:
					// IsRead on the args selects between the read and write paths for the
					// operations that support both.
					if (args.IsRead)
						this.ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
					else
						this.ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
					break;
				case RequestType.DateTime:
					if (args.IsRead)
						this.ReqImplReadDateTime((DeviceDateTimeEventArgs)args);
					else
						this.ReqImplWriteDateTime((DeviceDateTimeEventArgs)args);
					break;
				case RequestType.ReeferUnitComment:
					if (args.IsRead)
						this.ReqImplReadReeferUnitComment((DeviceReeferUnitCommentEventArgs)args);
					else
						this.ReqImplWriteReeferUnitComment((DeviceReeferUnitCommentEventArgs)args);
					break;
				case RequestType.ReadAndSaveLog:
					this.ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
					break;
				case RequestType.ProbeCalibration:
					this.ReqImplProbeCalibration((DeviceProbeCalibationEventArgs)args);
					break;
				case RequestType.ChangeConfiguration:
					// This is the only request whose args type is specific to this driver.
					this.ReqImplWriteChangeConfiguration((MLXDeviceChangeConfigurationEventArgs)args);
					break;
				case RequestType.ReadContainerInformation:
					this.ReqImplReadContainerInformation((DeviceContainerInformationEventArgs)args);
					break;
			}
		}

		protected override void CleanUp()
		{
			// No resources to release.
		}

		#endregion

		#region Request implementations

		/// <summary>
		/// Progress has one step per attempt (RETRY_COUNT steps); the first successful read fills
		/// args and stops, and if both attempts fail args is left untouched.
		/// </summary>
		private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
		{
			int i = 0;
			string id = string.Empty;
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (i++ < RETRY_COUNT)
				{
					pr.SetMessage(i, RETRY_COUNT, "Reading container ID...", false);
					pr.IncrementStep();
					if (this.m_protocol.ReadContainerID(out id) == true)
					{
						// Store read container ID
						args.ContainerID = id;

						// Set success
						args.Result = DeviceResult.Success;

						// Inform user
						pr.SetFinalMessage("Container ID read.");

						// All done!
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each attempt writes the ID, pauses, then reads it back; the attempt succeeds only when
		/// the read-back ID equals the requested one.
		/// </summary>
		private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
		{
			bool result = false;
			int i = 0;
			string containerId = args.ContainerID;
			string rc = string.Empty;

			using (ProgressReporter pr = new ProgressReporter())
			{
				while (i++ < RETRY_COUNT)
				{
					// Step count is reset to 4 at the start of every attempt, so progress restarts
					// for each retry.
					pr.StepCount = 4;
					pr.SetMessage(i, RETRY_COUNT, "Writing container ID...", false);
					pr.IncrementStep();
					if (this.m_protocol.WriteContainerID(containerId) == true)
					{
						// Wait before reading container ID
						pr.SetMessage(i, RETRY_COUNT, "Waiting...", false);
						pr.IncrementStep();
						// Per-attempt pause before the read-back, so two failed attempts spend at
						// least one second sleeping.
						Thread.Sleep(500);

						// Read written container ID to verify successful write
						pr.SetMessage(i, RETRY_COUNT, "Reading container ID...", false);
						pr.IncrementStep();
						result = this.m_protocol.ReadContainerID(out rc);
						// A read that succeeds but returns a different ID still fails the attempt,
						// which leads to another write.
						result &= rc.Equals(containerId);

						if (result == true)
						{
							// Store read container ID
							args.ContainerID = containerId;

							// Set success
							args.Result = DeviceResult.Success;

							// Inform user
							pr.SetFinalMessage("New container ID written.");

							// All done!
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same retry pattern as the container ID read: first successful read is stored in args,
		/// otherwise args keeps its incoming values.
		/// </summary>
		private void ReqImplReadDateTime(DeviceDateTimeEventArgs args)
		{
			int i = 0;
			DateTime time = DateTime.MinValue;
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (i++ < RETRY_COUNT)
				{
					pr.SetMessage(i, RETRY_COUNT, "Reading date/time...", false);
					pr.IncrementStep();
					if (this.m_protocol.ReadDateTime(out time) == true)
					{
						// Store read date/time
						args.DateTime = time;

						// Set success
						args.Result = DeviceResult.Success;

						// Inform user
						pr.SetFinalMessage("Date/time read.");

						// All done!
						break;
					}
				}
			}
		}

		/// <summary>
		/// Write-then-verify like the container ID write, but the time is passed by reference, so
		/// the protocol may change wTime before it is compared.
		/// </summary>
		private void ReqImplWriteDateTime(DeviceDateTimeEventArgs args)
		{
			bool result = false;
			int i = 0;
			DateTime wTime = args.DateTime;
			DateTime rTime = DateTime.MinValue;

			using (ProgressReporter pr = new ProgressReporter())
			{
				while (i++ < RETRY_COUNT)
				{
					pr.StepCount = 4;
					pr.SetMessage(i, RETRY_COUNT, "Writing date/time...", false);
					pr.IncrementStep();
					if (this.m_protocol.WriteDateTime(ref wTime) == true)
					{
						// Wait before reading date/time
						pr.SetMessage(i, RETRY_COUNT, "Waiting...", false);
						pr.IncrementStep();
						Thread.Sleep(500);

						// Read written date/time to verify successful write
						pr.SetMessage(i, RETRY_COUNT, "Reading date/time...", false);
						pr.IncrementStep();
						result = this.m_protocol.ReadDateTime(out rTime);
						// DateTime.Equals compares ticks only, so the read-back must match the
						// (possibly protocol-adjusted) written value to the tick; Kind is ignored.
						result &= wTime.Equals(rTime);

						if (result == true)
						{
							// Store read date/time
							args.DateTime = rTime;

							// Set success
							args.Result = DeviceResult.Success;

							// Set information to the user
							pr.SetFinalMessage("New date/time written.");

							// Yess!
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the comment together with its maximum length; both are copied to args only on a
		/// successful read.
		/// </summary>
		private void ReqImplReadReeferUnitComment(DeviceReeferUnitCommentEventArgs args)
		{
			int retries = 0;
			string isoTripComment = string.Empty;
			int maxLength = 0;
			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (retries < RETRY_COUNT)
				{
					retries++;
					pr.SetMessage(retries, RETRY_COUNT, "Reading reefer unit comment...", false);
					pr.IncrementStep();
					if (this.m_protocol.ReadISOTripComment(out isoTripComment, out maxLength) == true)
					{
						// Store read reefer unit comment and its max length
						args.ReeferUnitComment = isoTripComment;
						args.MaxReeferUnitCommentLength = maxLength;

						// Set success
						args.Result = DeviceResult.Success;

						// Inform user
						pr.SetFinalMessage("Reefer unit comment read.");

						// All done!
						break;
					}
				}
			}
		}

		/// <summary>
		/// Write-then-verify for the comment; the text is passed by reference, so the comparison
		/// uses whatever the protocol left in wReeferUnitComment.
		/// </summary>
		private void ReqImplWriteReeferUnitComment(DeviceReeferUnitCommentEventArgs args)
		{
			bool result = false;
			int i = 0;
			string wReeferUnitComment = args.ReeferUnitComment;
			string rIsoTripComment = string.Empty;
			int rMaxLength = 0;

			using (ProgressReporter pr = new ProgressReporter())
			{
				while (i++ < RETRY_COUNT)
				{
					pr.StepCount = 4;
					pr.SetMessage(i, RETRY_COUNT, "Writing reefer unit comment...", false);
					pr.IncrementStep();
					// Unlike the other write paths, the write result is kept in result before the
					// check, but the read-back below overwrites it.
					result = this.m_protocol.WriteISOTripComment(ref wReeferUnitComment);
					if (result == true)
					{
						// Wait before reading reefer unit comment
						pr.SetMessage(i, RETRY_COUNT, "Waiting...", false);
						pr.IncrementStep();
						Thread.Sleep(500);

						// Read written reefer unit comment
						pr.SetMessage(i, RETRY_COUNT, "Reading reefer unit comment...", false);
						pr.IncrementStep();
						result = this.m_protocol.ReadISOTripComment(out rIsoTripComment, out rMaxLength);
						// The write counts only when the comment read back equals the one written.
						result &= wReeferUnitComment.Equals(rIsoTripComment);

						if (result == true)
						{
							// Store read reefer unit comment
							args.ReeferUnitComment = rIsoTripComment;

							// Store max length of comment for optional user information.
							args.MaxReeferUnitCommentLength = rMaxLength;

							// Set success
							args.Result = DeviceResult.Success;

							// Inform user
							pr.SetFinalMessage("New reefer unit comment written.");

							// Weeha!
							break;
						}
					}
					// Reached at the end of every failed attempt, whether the write or the
					// verification failed; a successful attempt breaks out before it.
					pr.IncrementStep();
				}
			}
		}

		/// <summary>
		/// Runs once with no retries: reads the container ID, then transfers the all-in-one log
		/// into a file object created with that ID and the caller's filter.
		/// </summary>
		private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
		{
			string containerID;

			// Disposed in the finally block rather than by a using statement; the null check there
			// cannot fail because the reporter is created before the try.
			ProgressReporter pr = new ProgressReporter();

			try
			{
				// Container ID is used as filename.
				pr.SetMessage("Reading container ID...");

				// If the ID read fails, nothing else is attempted and args keeps its incoming
				// Result and file name.
				if (this.m_protocol.ReadContainerID(out containerID) == true)
				{
					// The ID is stored in args before the transfer, so it is reported even when
					// the transfer fails.
					args.ContainerID = containerID;

					// Read and save all-in-one log.
					pr.SetMessage("Transferring all-in-one log...");
					using (MLXAllInOneLogFile logFile = new MLXAllInOneLogFile(containerID, args.Filter))
					{
						if (logFile.ReadAndWriteToFile(pr, this.m_protocol) == true)
						{
							pr.SetFinalMessage("Log transferred.");
							// Set success.
							args.Result = DeviceResult.Success;
							args.FileName = logFile.FileName;
							// Called only after a complete transfer, before the using block
							// disposes the file object.
							logFile.SetValid();
						}
						else
						{
							// On a failed transfer, passes on the protocol's
							// LogDataFromDateNotFound flag as left by the ReadAndWriteToFile call
							// just made.
							args.LogDataFromDateNotFound = m_protocol.LogDataFromDateNotFound;
						}
					}
				}
			}
			finally
			{
				if (pr != null)
					pr.Dispose();
			}
		}

		private void ReqImplProbeCalibration(DeviceProbeCalibationEventArgs args)
		{
			// Chooses the calibration operation from the args; the read/write flag is not
			// consulted, and a value without a case leaves args unchanged.
			switch (args.ProbeCalibrationRequestType)
			{
				case ProbeCalibrationRequestType.ResetCalibration:
					this.ReqImplResetCalibration(args);
					break;
				case ProbeCalibrationRequestType.ReadCalibrationInfo:
					this.ReqImplReadProbeCalibrationInfo(args);
					break;
				case ProbeCalibrationRequestType.CalibrateProbes:
					this.ReqImplCalibrateProbes(args);
					break;
			}
		}

		/// <summary>
		/// Up to two reset attempts with no progress reporting; the first success sets Result and
		/// returns.
		/// </summary>
		private void ReqImplResetCalibration(DeviceProbeCalibationEventArgs args)
		{
			int i = 0;
			while (i++ < RETRY_COUNT)
			{
				if (this.m_protocol.ResetCalibration() == true)
				{
					args.Result = DeviceResult.Success;
					return;
				}
			}
		}

		/// <summary>
		/// Both reads must succeed in the same attempt; because of &amp;&amp;, the correction
		/// factor is read only after the temperatures were read.
		/// </summary>
		private void ReqImplReadProbeCalibrationInfo(DeviceProbeCalibationEventArgs args)
		{
			int i = 0;
			while (i++ < RETRY_COUNT)
			{
				ProbeTemperatureInfo info;
				CorrectionFactorInfo cfInfo;
				// Assume container ID is the same for all info:s.
				if (this.m_protocol.ReadProbeTemperatures(out info) == true
					&& this.m_protocol.ReadCorrectionFactor(out cfInfo) == true)
				{
					string containerID;
					// The result of this read is ignored, so ContainerId receives whatever the out
					// parameter holds even when the read fails.
					this.m_protocol.ReadContainerID(out containerID);

					args.ContainerId = containerID;
					args.ProbeTemperatureInfo = info;
					args.ProbeCorrectionFactorInfo = cfInfo;
					args.Result = DeviceResult.Success;
					return;
				}
			}
		}

		/// <summary>
		/// The reporter is handed to the protocol so the calibration itself can report progress
		/// within each of up to two attempts.
		/// </summary>
		private void ReqImplCalibrateProbes(DeviceProbeCalibationEventArgs args)
		{
			int i = 0;
			ProbeTemperatureInfo info;
			CorrectionFactorInfo cfInfo;
			ProgressReporter pr = new ProgressReporter();

			try
			{
				while (i++ < RETRY_COUNT)
				{
					pr.SetMessage(i, RETRY_COUNT, "Calibrating probes...");
					if (this.m_protocol.CalibrateProbes(pr, out info, out cfInfo) == true)
					{
						args.ProbeTemperatureInfo = info;
						args.ProbeCorrectionFactorInfo = cfInfo;
						args.Result = DeviceResult.Success;
						pr.SetFinalMessage("Probes calibrated.");
						break;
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
		/// Progress has 4 steps because each attempt advances twice, once before the write and once
		/// after it whether it failed or not: 2 attempts × 2 = 4.
		/// </summary>
		private void ReqImplWriteChangeConfiguration(MLXDeviceChangeConfigurationEventArgs args)
		{
			int i = 0;
			MLXConfigItem configItem = args.ConfigItem;

			using (ProgressReporter pr = new ProgressReporter(4))
			{
				while (i < RETRY_COUNT)
				{
					i++;
					pr.SetMessage(i, RETRY_COUNT, "Writing configuration...", false);
					pr.IncrementStep();
					// configItem is passed by reference, but args.ConfigItem is not reassigned
					// from it afterwards.
					if (this.m_protocol.WriteChangeConfiguration(ref configItem) == true)
					{
						pr.IncrementStep();
						args.Result = DeviceResult.Success;
						pr.SetFinalMessage("Configuration written.");
						break;
					}
					pr.IncrementStep();
				}
			}
		}

		/// <summary>
		/// Reads four items in sequence with no retries; a failed read stores a placeholder (null
		/// or DateTime.MinValue) instead of stopping, and Result is set to Success regardless.
		/// </summary>
		private void ReqImplReadContainerInformation(DeviceContainerInformationEventArgs args)
		{
			using (ProgressReporter pr = new ProgressReporter())
			{
				pr.SetMessage("Reading container ID...");
				pr.IncrementStep();
				string containerId;
				if (!m_protocol.ReadContainerID(out containerId))
				{
					containerId = null;
				}

				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerId,
					containerId);

				pr.SetMessage("Reading container time...");
				pr.IncrementStep();
				DateTime containerTime;
				if (!m_protocol.ReadDateTime(out containerTime))
				{
					containerTime = DateTime.MinValue;
				}

				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ContainerTime,
					containerTime);

				pr.SetMessage("Reading tripstart time...");
				pr.IncrementStep();
				TripStartInfo tripStartInfo;
				DateTime tripStartTime;
				if (!m_protocol.ReadTripStart(out tripStartInfo))
				{
					tripStartTime = DateTime.MinValue;
				}
				else
				{
					// Only the trip begin date is taken from the trip start record.
					tripStartTime = tripStartInfo.TripBeginDate;
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.Tripstart,
					tripStartTime);

				pr.SetMessage("Reading device info...");
				pr.IncrementStep();
				DeviceInfo deviceInfo;
				string controllerSerialNo;
				string controllerVersion;
				if (!m_protocol.ReadDeviceInfo(out deviceInfo))
				{
					controllerSerialNo = null;
					controllerVersion = null;
				}
				else
				{
					controllerSerialNo = deviceInfo.ControllerSerialNumber;
					// BitConverter.ToString renders the revision bytes as hyphen-separated hex
					// pairs, e.g. bytes 1, 2, 0x1A become "01-02-1A".
					controllerVersion = BitConverter.ToString(deviceInfo.ControllerSWRev);
				}
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.ControllerId,
					controllerSerialNo);
				args.Data.Add(DeviceContainerInformationEventArgs.ContainerInformation.SoftwareVersion,
					controllerVersion);
				args.Result = DeviceResult.Success;
				pr.SetFinalMessage("Container information read.");
			}
		}

		#endregion

		#region IDeviceContainerID

		/// <summary>
		/// MethodImplOptions.Synchronized on the event makes its compiler-generated add and remove
		/// run under a lock on this instance.
		/// </summary>
		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;
		/// <summary>
		/// The explicit interface event forwards to the public one, so subscribers through either
		/// route share one invocation list.
		/// </summary>
		event EventHandler<DeviceContainerIDEventArgs> IDeviceContainerID.ContainerIDResponse
		{
			add { this.ContainerIDResponse += value; }
			remove { this.ContainerIDResponse -= value; }
		}

		public bool ReadContainerID()
		{
			// The delegate is read from the event now, so handlers added after queueing are not in
			// the delegate passed along with this request.
			return this.AddRequest(
				RequestType.ContainerId,
				this.ContainerIDResponse,
				new DeviceContainerIDEventArgs(DeviceRequestType.Read));
		}

		public bool WriteContainerID(string containerID)
		{
			// Returns only whether AddRequest accepted the request; the outcome arrives later
			// through ContainerIDResponse.
			DeviceContainerIDEventArgs args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
			args.ContainerID = containerID;
			return this.AddRequest(RequestType.ContainerId, this.ContainerIDResponse, args);
		}

		#endregion

		#region IDeviceDateTime

		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceDateTimeEventArgs> DateTimeResponse;
		event EventHandler<DeviceDateTimeEventArgs> IDeviceDateTime.DateTimeResponse
		{
			add { this.DateTimeResponse += value; }
			remove { this.DateTimeResponse -= value; }
		}

		public bool ReadDateTime()
		{
			return this.AddRequest(
				RequestType.DateTime,
				this.DateTimeResponse,
				new DeviceDateTimeEventArgs(DeviceRequestType.Read));
		}

		public bool WriteDateTime(DateTime dateTime)
		{
			DeviceDateTimeEventArgs args = new DeviceDateTimeEventArgs(DeviceRequestType.Write);
			args.DateTime = dateTime;
			return this.AddRequest(RequestType.DateTime, this.DateTimeResponse, args);
		}

		#endregion

		#region IDeviceReeferUnitComment

		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceReeferUnitCommentEventArgs> ReeferUnitCommentResponse;
		event EventHandler<DeviceReeferUnitCommentEventArgs> IDeviceReeferUnitComment.ReeferUnitCommentResponse
		{
			add { this.ReeferUnitCommentResponse += value; }
			remove { this.ReeferUnitCommentResponse -= value; }
		}

		public bool ReadReeferUnitComment()
		{
			return this.AddRequest(
				RequestType.ReeferUnitComment,
				this.ReeferUnitCommentResponse,
				new DeviceReeferUnitCommentEventArgs(DeviceRequestType.Read));
		}

		public bool WriteReeferUnitComment(string reeferUnitComment)
		{
			DeviceReeferUnitCommentEventArgs args = new DeviceReeferUnitCommentEventArgs(DeviceRequestType.Write);
			args.ReeferUnitComment = reeferUnitComment;
			return this.AddRequest(RequestType.ReeferUnitComment, this.ReeferUnitCommentResponse, args);
		}

		#endregion

		#region IDeviceLog

		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceLogEventArgs> LogResponse;
		event EventHandler<DeviceLogEventArgs> IDeviceLog.LogResponse
		{
			add { this.LogResponse += value; }
			remove { this.LogResponse -= value; }
		}

		public IList<DeviceLogType> SupportedLogTypes
		{
			get
			{
				// A new one-element array is built on every call; as an IList it is fixed-size, so
				// Add or Remove throws NotSupportedException.
				DeviceLogType[] types = {
					DeviceLogType.AllInOneLog
				};
				return types;
			}
		}

		public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
		{
			// The requested log type is only carried in the args; the request implementation
			// always transfers the all-in-one log.
			return this.AddRequest(RequestType.ReadAndSaveLog, this.LogResponse, new DeviceLogEventArgs(log, filter));
		}

		#endregion

		#region IDeviceProbeCalibration

		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceProbeCalibationEventArgs> ProbeCalibrationResponse;
		event EventHandler<DeviceProbeCalibationEventArgs> IDeviceProbeCalibration.ProbeCalibrationResponse
		{
			add { this.ProbeCalibrationResponse += value; }
			remove { this.ProbeCalibrationResponse -= value; }
		}

		public bool ResetCalibration()
		{
			// Reset is tagged as a write and calibration as a read, but Request routes all three
			// calibration calls by their calibration request type only.
			return this.AddRequest(
				RequestType.ProbeCalibration, this.ProbeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Write, ProbeCalibrationRequestType.ResetCalibration));
		}

		public bool ReadCalibrationInfo()
		{
			return this.AddRequest(
				RequestType.ProbeCalibration, this.ProbeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.ReadCalibrationInfo));
		}

		public bool CalibrateProbes()
		{
			return this.AddRequest(
				RequestType.ProbeCalibration, this.ProbeCalibrationResponse,
				new DeviceProbeCalibationEventArgs(DeviceRequestType.Read, ProbeCalibrationRequestType.CalibrateProbes));
		}

		#endregion

		#region IDeviceChangeConfigurationDevice

		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<MLXDeviceChangeConfigurationEventArgs> ChangeConfigurationResponse;
		/// <summary>
		/// Private event that forwards to ChangeConfigurationResponse; it is not part of any
		/// interface this class implements.
		/// </summary>
		private event EventHandler<MLXDeviceChangeConfigurationEventArgs> ChangeConfigurationEvent
		{
			add { this.ChangeConfigurationResponse += value; }
			remove { this.ChangeConfigurationResponse -= value; }
		}

		public bool WriteChangeConfiguration(MLXConfigItem configItem)
		{
			MLXDeviceChangeConfigurationEventArgs args = new MLXDeviceChangeConfigurationEventArgs(DeviceRequestType.Write);
			args.ConfigItem = configItem;
			return this.AddRequest(RequestType.ChangeConfiguration, this.ChangeConfigurationResponse, args);
		}

		public MLXConfigInfo MLXConfigurations
		{
			get
			{
				// Returns the same instance on every call, so callers share and can modify one
				// configuration object.
				return this.m_configInfo;
			}
		}
		#endregion

		#region IDeviceContainerInformation

		/// <summary>
		/// Unlike the other response events, this one has no explicit interface forwarder; the
		/// public event is used directly.
		/// </summary>
		[SuppressMessage("Microsoft.Synchronization", "CA1666:UsePublicObjectForSynchronization",
			Justification = "Access to events must be locked to obtain thread safety.")]
		[method: MethodImpl(MethodImplOptions.Synchronized)]
		public event EventHandler<DeviceContainerInformationEventArgs> ContainerInformationResponse;

		public bool ReadContainerInformation()
		{
			return this.AddRequest(
				RequestType.ReadContainerInformation,
				this.ContainerInformationResponse,
				new DeviceContainerInformationEventArgs(DeviceRequestType.Read));
		}

		#endregion
	}
}
