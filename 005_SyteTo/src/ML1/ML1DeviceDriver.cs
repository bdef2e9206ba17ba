using System;
using System.Collections.Generic;
using CommCore;
using CommRS232;
using DDCore;
using Interfaces;
using Util;

namespace SyteTo.ML1
{
	/// <summary>
	/// This class implements the device driver for Carrier ML performance data CTD / DataCorder devices.
	/// </summary>
	public sealed class ML1DeviceDriver
		: DeviceDriver, IDeviceContainerID, IDeviceLog
	{
		#region Private constants

		//The connection request retry count.
		private const int RETRY_COUNT = 2;

		#endregion

		#region Nested Types

		/// <summary>
		/// Defines the request types of the class.
		/// </summary>
		private enum RequestType
		{
			/// <summary>
			/// Read/Write the container ID descriptor.
			/// </summary>
			ContainerId,

			/// <summary>
			/// Read/Write the date and time.
			/// </summary>
			DateTime,

			/// <summary>
			/// Read/Write the reefer unit comment.
			/// </summary>
			ReeferUnitComment,

			/// <summary>
			/// Read/Save a log provided by the device.
			/// </summary>
			ReadAndSaveLog,

			/// <summary>
			/// Read/Set temperature probe calibration offsets on the container.
			/// </summary>
			ProbeCalibration,

			/// <summary>
			/// Change the configuration of the device.
			/// </summary>
			ChangeConfiguration,
		}
		#endregion

		#region Fields

		/// <summary>
		/// Object used for logging.
		/// </summary>
		private readonly Log m_log;

		/// <summary>
		/// Object used for all protocol functions.
		/// </summary>
		private readonly ML1Protocol m_protocol;

		/// <summary>
		/// Holds info about the general configuration of the CCN devices.
		/// </summary>
		private MLXConfigInfo m_configInfo;

		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Create a new instance of the <see cref="ML1DeviceDriver"/>.
		/// </summary>
		public ML1DeviceDriver()
			: base()
		{
			m_log = LogManager.GetLogger(GetType());
			m_protocol = new ML1Protocol();
			m_configInfo = new MLXConfigInfo();
		}

		#endregion

		#region DeviceDriver overrides

		/// <summary>
		/// Gets a value indicating whether this device is a primary Genset controller.
		/// </summary>
		/// <value><c>true</c> if this device is a Genset controller; otherwise, <c>false</c>.</value>
		public override bool IsGensetController
		{
			get { return false; }
		}


		/// <summary>
		/// This method is called before the channel is opened and the worker thread started.
		/// This allows drivers to setup and change any of the channel properties before the channel is used.
		/// </summary>
		/// <returns><c>true</c> if the driver able to initialize itself successfully, <c>false</c> if not.</returns>
		protected override bool Initialize()
		{
			return m_protocol.Initialize(Channel);
		}

		/// <summary>
		/// Makes a connection with the device.
		/// </summary>
		/// <param name="pr">Object used for progress reporting.</param>
		/// <param name="status"><see cref="ConnectionStatus"/> .</param>
		/// <param name="message"><see cref="string"/> with status message.</param>
		protected override void Connect(ProgressReporter pr, ref ConnectionStatus status, ref string message)
		{
			var channel = Channel as RS232CommChannel;
			if (channel != null)
			{
				// Forces 2400 baud, no parity and one stop bit before the first request. Other
				// channel types keep their own settings.
				channel.BaudRate = 2400;			// ISO Trip start settings for the carrier
				channel.Parity	 = CommRS232.Parity.None;
				channel.StopBits = CommRS232.StopBits.One;
			}
			// A failed connection leaves the status NotConnected, as passed in.
			if (m_protocol.Connect())
			{
				status = ConnectionStatus.Connected;
			}
		}

		/// <summary>
		/// The background message loop for serving the requests.
		/// </summary>
		/// <param name="request"> The Request.</param>
		/// <param name="args">The request completed event.</param>
		protected override void Request(object request, DeviceEventArgs args)
		{
			// Requests not handled here are ignored, so their Result is never set by this driver.
			switch ((RequestType)request)
			{
				case RequestType.ContainerId:
					if (args.IsRead)
					{
						ReqImplReadContainerID((DeviceContainerIDEventArgs)args);
					}
					else
					{
						ReqImplWriteContainerID((DeviceContainerIDEventArgs)args);
					}
					break;
				case RequestType.ReadAndSaveLog:
					ReqImplReadAndSaveLog((DeviceLogEventArgs)args);
					break;
			}
		}

		/// <summary>
		/// Releases any resources held by the driver.
		/// </summary>
		protected override void CleanUp()
		{
		}

		#endregion

		#region Request implementations

		/// <summary>
		/// Implements the Request::Get Container ID.
		/// </summary>
		/// <param name="args"></param>
		private void ReqImplReadContainerID(DeviceContainerIDEventArgs args)
		{
			// Tries the read at most RETRY_COUNT times, which is 2, and stops at the first
			// success.
			int count = 0;
			string containerID = string.Empty;

			using (ProgressReporter pr = new ProgressReporter(RETRY_COUNT))
			{
				while (count++ < RETRY_COUNT)
				{
					pr.SetMessage(count, RETRY_COUNT, "Reading container ID...");
					pr.IncrementStep();

					// On failure, Result is left at its default and no ID is set.
					if (m_protocol.ReadContainerID(out containerID))
					{
						args.ContainerID = containerID;
						args.Result = DeviceResult.Success;
						pr.SetFinalMessage("Container ID read.");

						//... reply available.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Implements the Request::Set Container ID.
		/// </summary>
		/// <param name="args"></param>
		private void ReqImplWriteContainerID(DeviceContainerIDEventArgs args)
		{
			bool success = false;
			int count = 0;
			string containerID = args.ContainerID;
			string receivedContainer = string.Empty;

			using (ProgressReporter pr = new ProgressReporter())
			{
				while (count++ < RETRY_COUNT)
				{
					// Four steps per attempt: write, wait, read back, and one spare.
					pr.StepCount = 4;

					pr.SetMessage(count, RETRY_COUNT, "Writing container ID...");
					pr.IncrementStep();

					// A wrong-length ID throws here, and the exception leaves the retry loop.
					if (m_protocol.WriteContainerID(containerID))
					{
						pr.SetMessage(count, RETRY_COUNT, "Waiting...");
						pr.IncrementStep();
						// Gives the controller 500 ms to apply the write before it is read back.
						System.Threading.Thread.Sleep(500);
						pr.SetMessage(count, RETRY_COUNT, "Reading container ID...");
						pr.IncrementStep();
						success = m_protocol.ReadContainerID(out receivedContainer);
						// The write counts only if the read-back ID matches exactly, using an
						// ordinal, case-sensitive comparison.
						success &= (receivedContainer.Equals(containerID));

						if (success)
						{
							args.ContainerID = containerID;
							args.Result = DeviceResult.Success;
							pr.SetFinalMessage("New container ID written.");

							//... reply available.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Implements the Request::Read and Save Log.
		/// </summary>
		/// <param name="args"></param>
		private void ReqImplReadAndSaveLog(DeviceLogEventArgs args)
		{
			string containerID;
			using (ProgressReporter pr = new ProgressReporter())
			{
				pr.SetMessage("Reading container ID...");

				// The container ID is read first because it is used to create the log file.
				if (m_protocol.ReadContainerID(out containerID))
				{
					// Store the container ID.
					args.ContainerID = containerID;

					pr.SetMessage("Transferring all-in-one log...");
					// SetValid is reached only on success; otherwise the file is disposed without
					// being marked valid.
					using (ML1AllInOneLogFile file = new ML1AllInOneLogFile(containerID, args.Filter))
					{
						if (file.ReadAndWriteToFile(pr, m_protocol))
						{
							pr.SetFinalMessage("Log transferred.");

							args.Result = DeviceResult.Success;
							args.FileName = file.FileName;

							// Make file permanent.
							file.SetValid();
						}
					}
				}
			}
		}

		#endregion

		#region IDeviceContainerID Members

		/// <summary>
		/// The event generated upon the completion of the ReadContainerID request.
		/// </summary>
		public event EventHandler<DeviceContainerIDEventArgs> ContainerIDResponse;

		/// <summary>
		/// Reads the ID for the container.
		/// </summary>
		/// <remarks>
		/// Subscribe to the <see cref="ContainerIDResponse" /> event so the caller is notified when the operation
		/// has completed. The <see cref="DeviceContainerIDEventArgs.Result" /> property indicates the result.
		/// If the <see cref="DeviceContainerIDEventArgs.Result" /> property is <see cref="DeviceResult.Success" />,
		/// the container ID is available via the <see cref="DeviceContainerIDEventArgs.ContainerID" /> property.
		/// When the request cannot be added it will return <c>false</c>.
		/// </remarks>
		/// <returns><c>false</c> if the request cannot be added.</returns>
		public bool ReadContainerID()
		{
			// Queues the request for the worker; the result arrives through ContainerIDResponse.
			return AddRequest(RequestType.ContainerId,
				ContainerIDResponse, new DeviceContainerIDEventArgs(DeviceRequestType.Read));
		}

		/// <summary>
		/// Writes the ID for the container.
		/// </summary>
		/// <param name="containerID">The new container ID</param>
		/// <remarks>
		/// Subscribe to the <see cref="ContainerIDResponse" /> event so the caller is notified when the operation
		/// has completed. When the request cannot be added it will return <c>false</c>.
		/// When the operation has completed, the <see cref="DeviceContainerIDEventArgs.Result"/> property indicates
		/// the result.
		/// </remarks>
		/// <returns><c>false</c> if the request cannot be added.</returns>
		public bool WriteContainerID(String containerID)
		{
			var args = new DeviceContainerIDEventArgs(DeviceRequestType.Write);
			args.ContainerID = containerID;
			// The ID is not checked when queued; the length check happens on the worker thread.
			return AddRequest(RequestType.ContainerId, ContainerIDResponse, args);
		}

		#endregion

		#region IDeviceLog Members

		/// <summary>
		/// The event generated upon the completion of the ReadLog request.
		/// </summary>
		public event EventHandler<DeviceLogEventArgs> LogResponse;

		/// <summary>
		/// Gets the supported log types.
		/// </summary>
		public System.Collections.Generic.IList<DeviceLogType> SupportedLogTypes
		{
			get
			{
				// A new array is built on each get, so callers cannot change what the driver
				// reports.
				DeviceLogType[] typeCollection = new DeviceLogType[] {
					DeviceLogType.AllInOneLog
				};
				return typeCollection;
			}
		}

		/// <summary>
		/// Reads the header for specific log type and automatically saves it to a file.
		/// This call is asynchronous.
		/// </summary>
		/// <param name="log">Header type to read.</param>
		/// <param name="filter">The event filter to apply.</param>
		/// <remarks>
		/// Subscribe to the <see cref="LogResponse" /> event so the caller is notified when the operation
		/// has completed. When the request cannot be added it will return <c>false</c>.
		/// When the operation has completed, the <see cref="DeviceLogEventArgs.Result" /> property indicates
		/// the result.
		/// </remarks>
		/// <returns><c>false</c> if the request cannot be added.</returns>
		public bool ReadAndSaveLog(DeviceLogType log, DeviceLogFilter filter)
		{
			// The requested log type is not checked against SupportedLogTypes; the worker always
			// transfers the all-in-one log.
			return AddRequest(RequestType.ReadAndSaveLog,
				LogResponse, new DeviceLogEventArgs(log, filter));
		}

		#endregion
	}
}
