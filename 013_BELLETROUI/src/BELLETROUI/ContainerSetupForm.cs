/*
 * Builds a maximized menu of three action buttons plus Back, each with a function-key or
 * Left-arrow shortcut. Each action button passes the shared Module.DeviceDriver to a
 * CommonUI.Forms dialog, and Back closes this form so the caller's ShowDialog returns.
 */
namespace BELLETROUI {

	using CommonUI;
	using Definitions;
	using Interfaces;
	
	/// <summary>
	/// The container setup menu form.
	/// </summary>
	internal class ContainerSetupForm : CommonUI.BaseForm {

		private CommonUI.CustomButtonCtrl btnTripStart;
		private CommonUI.CustomButtonCtrl btnClose;
		private CommonUI.CustomButtonCtrl btnProbeCalibration;
		private CommonUI.CustomButtonCtrl btnContainerInformation;

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {

			// Managed components are released only on an explicit Dispose; on the finalizer path
			// only the base cleanup runs.
			if (disposing) {

				if (components != null) {
					components.Dispose();
				}
			}

			// Invoke the base class Dispose method.
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.btnTripStart = new CommonUI.CustomButtonCtrl();
			this.btnClose = new CommonUI.CustomButtonCtrl();
			this.btnProbeCalibration = new CommonUI.CustomButtonCtrl();
			this.btnContainerInformation = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();

			this.btnTripStart.Image = Resources.ButtonImages.TripStart;
			this.btnTripStart.Location = new System.Drawing.Point(5, 40);
			this.btnTripStart.Name = "btnTripStart";
			this.btnTripStart.Shortcut = CommonUI.Shortcuts.F2;
			this.btnTripStart.Size = new System.Drawing.Size(230, 40);
			this.btnTripStart.TabIndex = 1;
			this.btnTripStart.Text = "Trip Start";
			this.btnTripStart.Click += new System.EventHandler(this.btnTripStart_Click);
			
			this.btnClose.Image = Resources.ButtonImages.Back;
			this.btnClose.Location = new System.Drawing.Point(5, 177);
			this.btnClose.Name = "btnClose";
			this.btnClose.Shortcut = CommonUI.Shortcuts.Left;
			this.btnClose.Size = new System.Drawing.Size(230, 40);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "Back";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

			this.btnProbeCalibration.Image = Resources.ButtonImages.ProbeCalibration;
			this.btnProbeCalibration.Location = new System.Drawing.Point(5, 85);
			this.btnProbeCalibration.Name = "btnProbeCalibration";
			this.btnProbeCalibration.Shortcut = CommonUI.Shortcuts.F3;
			this.btnProbeCalibration.Size = new System.Drawing.Size(230, 40);
			this.btnProbeCalibration.TabIndex = 6;
			this.btnProbeCalibration.Text = "Probe Calibration";
			this.btnProbeCalibration.Click += new System.EventHandler(this.btnProbeCalibration_Click);

			this.btnContainerInformation.Image = Resources.ButtonImages.ContainerID;
			this.btnContainerInformation.Location = new System.Drawing.Point(5, 131);
			this.btnContainerInformation.Name = "btnContainerInformation";			
			this.btnContainerInformation.Shortcut = CommonUI.Shortcuts.F4;
			this.btnContainerInformation.Size = new System.Drawing.Size(230, 40);
			this.btnContainerInformation.TabIndex = 6;
            this.btnContainerInformation.Text = "Container Information";
            this.btnContainerInformation.Click += new System.EventHandler(this.btnContainerInformation_Click);

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.btnContainerInformation);
			this.Controls.Add(this.btnProbeCalibration);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnTripStart);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "ContainerSetupForm";
			this.Text = "Container Setup";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;

			this.Controls.SetChildIndex(this.btnTripStart, 0);
			this.Controls.SetChildIndex(this.btnClose, 0);
			this.Controls.SetChildIndex(this.btnProbeCalibration, 0);
			this.Controls.SetChildIndex(this.btnContainerInformation, 0);

			this.ResumeLayout(false);
		}
		#endregion
		#endregion

		public ContainerSetupForm() {
			//
			// Required for Windows Forms Designer support
			//
			InitializeComponent();
		}


		private void btnTripStart_Click(object sender, System.EventArgs e) {
			CommonUI.Forms.ShowActivateTripStartForm(Module.DeviceDriver);
		}

		private void btnProbeCalibration_Click(object sender, System.EventArgs e) {
			CommonUI.Forms.ShowProbeCalibrationForm(Module.DeviceDriver);
		}

		private void btnContainerInformation_Click(object sender, System.EventArgs e) {
			CommonUI.Forms.ShowContainerInformationForm(Module.DeviceDriver);
		}

		/// <summary>
		/// Closing hands control back to the menu that showed this dialog. Forms keeps the
		/// instance, so it can be shown again.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e) {
			this.Close();
		}	
	}
}
