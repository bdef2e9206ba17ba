/*
 * A menu form that opens the probe-calibration and container-information forms for the driver held
 * by RCCU5Module, and closes on Back. It keeps no state of its own, and RCCU5Forms holds one
 * instance of it for reuse.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using CommonUI;
using Interfaces;

namespace DDSelveZaUI
{
	internal class RCCU5ContainerSetupForm : BaseForm
	{
        private System.ComponentModel.IContainer components = null;

        private CustomButtonCtrl btnClose;
        private CustomButtonCtrl btnProbeCalibration;
        private CustomButtonCtrl btnContainerInformation;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{

            this.btnClose = new CommonUI.CustomButtonCtrl();
            this.btnProbeCalibration = new CommonUI.CustomButtonCtrl();
            this.btnContainerInformation = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Image = Resources.ButtonImages.Back;
            this.btnClose.Location = new System.Drawing.Point(5, 132);
            this.btnClose.Name = "btnClose";
            this.btnClose.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnClose.Size = new System.Drawing.Size(230, 40);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Back";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnProbeCalibration
            // 
            this.btnProbeCalibration.Image = Resources.ButtonImages.Calibration;
            this.btnProbeCalibration.Location = new System.Drawing.Point(5, 40);
            this.btnProbeCalibration.Name = "btnProbeCalibration";
            this.btnProbeCalibration.Shortcut = CommonUI.Shortcuts.F2;
            this.btnProbeCalibration.Size = new System.Drawing.Size(230, 40);
            this.btnProbeCalibration.TabIndex = 2;
            this.btnProbeCalibration.Text = "Probe Calibration";
            this.btnProbeCalibration.Click += new System.EventHandler(this.btnProbeCalibration_Click);
            // 
            // btnContainerInformation
            // 
            this.btnContainerInformation.Image = Resources.ButtonImages.ContainerID;
            this.btnContainerInformation.Location = new System.Drawing.Point(5, 86);
            this.btnContainerInformation.Name = "btnContainerInformation";
            this.btnContainerInformation.Shortcut = CommonUI.Shortcuts.F3;
            this.btnContainerInformation.Size = new System.Drawing.Size(230, 40);
            this.btnContainerInformation.TabIndex = 2;
            this.btnContainerInformation.Text = "Container Information";
            this.btnContainerInformation.Click += new System.EventHandler(this.btnContainerInformation_Click);
            // 
            // RCCU5ContainerSetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnContainerInformation);
            this.Controls.Add(this.btnProbeCalibration);
            this.Controls.Add(this.btnClose);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "RCCU5ContainerSetupForm";
            this.Text = "Container Setup";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.btnProbeCalibration, 0);
            this.Controls.SetChildIndex(this.btnContainerInformation, 0);
            this.ResumeLayout(false);

		}

		#region Event Handling

		private void btnTripStart_Click(object sender, EventArgs e)
		{
			Forms.ShowTripStartForm(RCCU5Module.DeviceDriver);
		}


		private void btnProbeCalibration_Click(object sender, EventArgs e)
		{
			Forms.ShowProbeCalibrationForm(RCCU5Module.DeviceDriver);
		}

        private void btnContainerInformation_Click(object sender, EventArgs e)
        {
            Forms.ShowContainerInformationForm(RCCU5Module.DeviceDriver);
        }

		private void btnClose_Click(object sender, EventArgs e)
		{
			// The form is shown with ShowDialog, so Close only hides it and does not dispose it.
			// This lets RCCU5Forms show the same cached instance again on the next visit.
			Close();
		}

		#endregion Event Handling

		#region Construction

        public RCCU5ContainerSetupForm()
		{
			InitializeComponent();
		}

		#endregion Construction

	}
}
