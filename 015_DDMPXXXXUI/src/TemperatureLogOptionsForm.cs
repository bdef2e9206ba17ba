/*
 * Lets the user choose how much of the temperature log to transfer: each choice builds a one-entry
 * DeviceLogCollection pairing DeviceLogType.TemperatureLog with a filter and passes it, with
 * Module's driver, to the transferring-logs form.
 */
using System;

using CommonUI;
using Interfaces;

namespace DDMPXXXXUI {
	internal partial class TemperatureLogOptionsForm : BaseForm {
		public TemperatureLogOptionsForm() : base() { InitializeComponent(); }

		/// <summary>
		/// Runs on Load, so the first two buttons reflect what the driver reports it supports; All
		/// Data is never disabled here.
		/// </summary>
		private void TemperatureLogOptionsForm_Load(object sender, EventArgs e) {
			btnFromTripStart.Enabled = Module.DeviceDriver.CanTemperatureLogFromTripStart;
			btnFromDate.Enabled = Module.DeviceDriver.CanTemperatureLogFromDate;
		}

		private void btnFromTripStart_Click( object sender, EventArgs e ) {
			DeviceLogCollection deviceLogs = new DeviceLogCollection();
			deviceLogs.Add( DeviceLogType.TemperatureLog, DeviceLogFilter.FromTripStart );
			CommonUI.Forms.ShowTransferringLogsForm( Module.DeviceDriver, deviceLogs );
		}

		private void btnFromDate_Click( object sender, EventArgs e ) {
			DateTime fromDate;
			// The date form is titled with this button's text; when it returns false, nothing is
			// built or transferred.
			if ( CommonUI.Forms.ShowSelectDateForm( btnFromDate.Text, out fromDate ) ) {
				DeviceLogCollection deviceLogs = new DeviceLogCollection();
				deviceLogs.Add( DeviceLogType.TemperatureLog, DeviceLogFilter.GetFromDate( fromDate ) );
				CommonUI.Forms.ShowTransferringLogsForm( Module.DeviceDriver, deviceLogs );
			}
		}

		private void btnAllData_Click( object sender, EventArgs e ) {
			DeviceLogCollection deviceLogs = new DeviceLogCollection();
			// DeviceLogFilter.Empty is the filter used for the All Data choice.
			deviceLogs.Add( DeviceLogType.TemperatureLog, DeviceLogFilter.Empty );
			CommonUI.Forms.ShowTransferringLogsForm( Module.DeviceDriver, deviceLogs );
		}

		private void btnClose_Click( object sender, EventArgs e ) {
			Close();
		}
	}
}
