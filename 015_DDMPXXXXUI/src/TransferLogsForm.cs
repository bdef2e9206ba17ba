/*
 * The transfer-logs menu: temperature logs go to the options submenu for filtering, while event
 * and PTI logs transfer at once.
 */
using System;
using System.Windows.Forms;

using CommonUI;
using Interfaces;

namespace DDMPXXXXUI {
	internal partial class TransferLogsForm : BaseForm {
		public TransferLogsForm() : base() {
			InitializeComponent();
		}

		private void btnTemperatureLog_Click(object sender, EventArgs e) {
			Forms.ShowTemperatureLogOptionsForm();
		}
		
		/// <summary>
		/// This overload takes a bare DeviceLogType, so no filter is chosen for event or PTI logs.
		/// </summary>
		private void btnEventLog_Click( object sender, EventArgs e ) {
			CommonUI.Forms.ShowTransferringLogsForm( Module.DeviceDriver, DeviceLogType.EventLog );
		}

		private void btnPTIlog_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowTransferringLogsForm(Module.DeviceDriver, DeviceLogType.PTILog);
		}

		private void btnClose_Click( object sender, EventArgs e ) {
			Close();
		}
	}
}
