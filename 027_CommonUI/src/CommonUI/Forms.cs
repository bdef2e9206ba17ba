using System;
using System.Windows.Forms;
using Interfaces;

namespace CommonUI
{
	/// <summary>
	/// Opens the shared dialogs, each driving the device interface it is handed, modally.
	/// </summary>
	public static class Forms
	{
		/// <summary>
		/// Show disposes the form when the dialog closes.
		/// </summary>
		public static void ShowTransferringLogsForm(IDeviceLog device, DeviceLogCollection logs)
		{
			Show(new TransferringLogsForm(device, logs));
		}

		/// <summary>
		/// Wraps one log type in a collection. Add is given no filter here.
		/// </summary>
		public static void ShowTransferringLogsForm(IDeviceLog device, DeviceLogType logType)
		{
			DeviceLogCollection logs = new DeviceLogCollection();
			logs.Add(logType);
			ShowTransferringLogsForm(device, logs);
		}

		/// <returns>True if the user confirmed a date.</returns>
		public static bool ShowSelectDateForm(string title, out DateTime date)
		{
			using (SelectDateForm form = new SelectDateForm(title))
			{
				bool confirmed = form.ShowDialog() == DialogResult.OK;
				// The out value is always assigned, DateTime.MinValue on cancel, so callers must
				// test the return value and not the date.
				date = confirmed ? form.Date : DateTime.MinValue;
				return confirmed;
			}
		}

		public static void ShowContainerIDForm(IDeviceContainerID device)
		{
			// The last argument reads a length limit from the response. Container ID and Genset ID
			// pass none, while the reeferunit comment passes MaxReeferUnitCommentLength.
			Show(new TextValueForm<DeviceContainerIDEventArgs>("Container ID", h => device.ContainerIDResponse += h, h => device.ContainerIDResponse -= h,
				device.ReadContainerID, e => e.ContainerID, device.WriteContainerID, null));
		}

		public static void ShowGensetIDForm(IDeviceGensetID device)
		{
			Show(new TextValueForm<DeviceGensetIDEventArgs>("Genset ID", h => device.GensetIDResponse += h, h => device.GensetIDResponse -= h,
				device.ReadGensetID, e => e.GensetID, device.WriteGensetID, null));
		}

		public static void ShowReeferUnitCommentForm(IDeviceReeferUnitComment device)
		{
			Show(new TextValueForm<DeviceReeferUnitCommentEventArgs>("Reefer Unit Comment", h => device.ReeferUnitCommentResponse += h, h => device.ReeferUnitCommentResponse -= h,
				device.ReadReeferUnitComment, e => e.ReeferUnitComment, device.WriteReeferUnitComment, e => e.MaxReeferUnitCommentLength));
		}

		/// <summary>
		/// The controller clock ("Genset Time" or "Container Time"); Set writes the system clock
		/// in UTC, the time the controllers keep.
		/// </summary>
		public static void ShowDateTimeForm(IDeviceDateTime device)
		{
			// DateTime.UtcNow is read on each Set click, not when the form opens.
			Show(new TimeValueForm<DeviceDateTimeEventArgs>(device.IsGensetController ? "Genset Time" : "Container Time", "Set",
				h => device.DateTimeResponse += h, h => device.DateTimeResponse -= h, device.ReadDateTime,
				e => e.DateTime, () => device.WriteDateTime(DateTime.UtcNow),
				"Set sets the controller clock to the System Clock (UTC)."));
		}

		public static void ShowTripStartForm(IDeviceTripStart device)
		{
			Show(new TimeValueForm<DeviceTripStartEventArgs>("Trip Start", "Set",
				h => device.TripStartResponse += h, h => device.TripStartResponse -= h, device.ReadTripStart,
				e => e.TripStart, () => device.WriteTripStart(DateTime.UtcNow),
				"Set starts a new trip now (System Clock, UTC)."));
		}

		public static void ShowActivateTripStartForm(IDeviceActivateTripStart device)
		{
			// Activate sends no time from here. The time shown is what the response carries.
			Show(new TimeValueForm<DeviceTripStartEventArgs>("Trip Start", "Activate",
				h => device.TripStartResponse += h, h => device.TripStartResponse -= h, device.ReadTripStart,
				e => e.TripStart, device.ActivateTripStart,
				"Activate starts a new trip in the controller."));
		}

		public static void ShowPortOfLoadDischargeForm(IDevicePortOfLoadDischarge device)
		{
			Show(new PortOfLoadDischargeForm(device));
		}

		public static void ShowContainerInformationForm(IDeviceContainerInformation device)
		{
			Show(new ContainerInformationForm(device));
		}

		public static void ShowProbeCalibrationForm(IDeviceProbeCalibration device)
		{
			Show(new ProbeCalibrationForm(device));
		}

		public static void ShowCorrectionFactorForm(IDeviceCorrectionFactor device)
		{
			Show(new CorrectionFactorForm(device));
		}

		public static void ShowFlashLoadForm(IDeviceFlashLoad device, string instructions)
		{
			Show(new FlashLoadForm(device, instructions));
		}

		private static void Show(Form form)
		{
			// A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
			// disposed here.
			using (form)
			{
				form.ShowDialog();
			}
		}
	}
}
