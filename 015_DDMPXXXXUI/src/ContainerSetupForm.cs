/*
 * A submenu of container setup actions: each button's Click handler opens one form from
 * CommonUI.Forms, handing it the single static device driver exposed by Module, and Back closes
 * this form.
 */
using System;
using System.Windows.Forms;

using CommonUI;
using Interfaces;

namespace DDMPXXXXUI {
	internal partial class ContainerSetupForm : BaseForm {
		public ContainerSetupForm() : base() {
			InitializeComponent();
		}

		/// <summary>
		/// Every handler here passes that same static driver object, so all forms opened from this
		/// menu work against one driver instance.
		/// </summary>
		private void btnTripStart_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowTripStartForm( Module.DeviceDriver );
		}
		
		private void btnPortOfLoadDischarge_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowPortOfLoadDischargeForm( Module.DeviceDriver );
		}

		private void btnReeferUnitComments_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowReeferUnitCommentForm(Module.DeviceDriver);
		}

		private void btnCorrectionFactor_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowCorrectionFactorForm( Module.DeviceDriver );
		}
		
		private void btnProbeCalibration_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowProbeCalibrationForm(Module.DeviceDriver);
		}

		private void btnContainerInformation_Click(object sender, EventArgs e) {
			CommonUI.Forms.ShowContainerInformationForm(Module.DeviceDriver);
		}
		/// <summary>
		/// Close only dismisses this form; no driver state is touched here.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e) {
			Close();
		}
	}
}
