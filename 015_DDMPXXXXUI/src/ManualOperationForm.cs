/*
 * The manual operation menu: the container ID, date/time and flash-load buttons open CommonUI
 * forms with Module's device driver, while transfer logs and container setup open submenus through
 * the unqualified Forms helper without a driver argument.
 */
using System;
using System.Windows.Forms;

using CommonUI;
using Interfaces;

namespace DDMPXXXXUI {
	internal partial class ManualOperationForm : BaseForm {
		/// <summary>
		/// Handed unchanged to the flash-load form, so the steps the user sees come from here; the
		/// \r\n puts the expected display message on its own line.
		/// </summary>
		private const string FLASH_LOAD_INSTRUCTIONS = "Disconnect power from the controller. Connect LogMan II using the \"Cable-set for Thermo King and Carrier units\". Reconnect power again while pressing the “7” and the “ESC” button on the keyboard at the same time.\r\nThe display on the controller will show \"FLASH LOADING   0_\".";

		public ManualOperationForm() : base() {
			InitializeComponent();
		}

		private void btnContainerID_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowContainerIDForm(Module.DeviceDriver);
		}

		private void btnTransferLogs_Click(object sender, EventArgs e) {
			Forms.ShowTransferLogsForm();
		}

		private void btnContainerSetup_Click(object sender, EventArgs e) {
			Forms.ShowContainerSetupForm();
		}

		private void btnContainerTime_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowDateTimeForm(Module.DeviceDriver);
		}

		private void btnFlashLoad_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowFlashLoadForm(Module.DeviceDriver, FLASH_LOAD_INSTRUCTIONS);
		}

		private void btnBack_Click(object sender, EventArgs e) {
			Close();
		}
	}
}
