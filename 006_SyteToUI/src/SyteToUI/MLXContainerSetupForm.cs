/*
 * Container setup menu in which each visible button opens a shared dialog from Forms for the
 * single MLX device driver, and Back closes this menu. Escape, F3 and F4 are bound to Back, Probe
 * Calibration and Container Information.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SyteTo;
using Interfaces;
using CommonUI;
using Resources;

namespace SyteToUI
{
    /// <summary>
    /// Summary description for MLXContainerSetupForm.
    /// </summary>
    internal class MLXContainerSetupForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private CustomButtonCtrl btnClose;
        private CustomButtonCtrl btnProbeCalibration;
        /// <summary>
        /// This button is created with Visible set to false, so it is never shown or clicked in the
        /// running form.
        /// </summary>
        private CustomButtonCtrl btnChangeConfiguration;
        private CustomButtonCtrl btnContainerInformation;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnClose = new CommonUI.CustomButtonCtrl();
            this.btnProbeCalibration = new CommonUI.CustomButtonCtrl();
            this.btnChangeConfiguration = new CommonUI.CustomButtonCtrl();
            this.btnContainerInformation = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Image = ButtonImages.Back;
            this.btnClose.Location = new System.Drawing.Point(5, 131);
            this.btnClose.Name = "btnClose";
            this.btnClose.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnClose.Size = new System.Drawing.Size(230, 40);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Back";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnProbeCalibration
            // 
            this.btnProbeCalibration.Image = ButtonImages.ProbeCalibration;
            this.btnProbeCalibration.Location = new System.Drawing.Point(5, 40);
            this.btnProbeCalibration.Name = "btnProbeCalibration";
            this.btnProbeCalibration.Shortcut = CommonUI.Shortcuts.F3;
            this.btnProbeCalibration.Size = new System.Drawing.Size(230, 40);
            this.btnProbeCalibration.TabIndex = 2;
            this.btnProbeCalibration.Text = "Probe Calibration";
            this.btnProbeCalibration.Click += new System.EventHandler(this.btnProbeCalibration_Click);
            // 
            // btnChangeConfiguration
            // 
            this.btnChangeConfiguration.Image = ButtonImages.ChangeConfiguration;
            this.btnChangeConfiguration.Location = new System.Drawing.Point(5, 265);
            this.btnChangeConfiguration.Name = "btnChangeConfiguration";
            this.btnChangeConfiguration.Shortcut = CommonUI.Shortcuts.None;
            this.btnChangeConfiguration.Size = new System.Drawing.Size(230, 40);
            this.btnChangeConfiguration.TabIndex = 4;
            this.btnChangeConfiguration.Text = "Change Configuration (disabled)";
            this.btnChangeConfiguration.Visible = false;
            this.btnChangeConfiguration.Click += new System.EventHandler(this.btnChangeConfiguration_Click);
            // 
            // btnContainerInformation
            // 
            this.btnContainerInformation.Image = ButtonImages.ContainerID;
            this.btnContainerInformation.Location = new System.Drawing.Point(5, 85);
            this.btnContainerInformation.Name = "btnContainerInformation";
            this.btnContainerInformation.Shortcut = CommonUI.Shortcuts.F4;
            this.btnContainerInformation.Size = new System.Drawing.Size(230, 40);
            this.btnContainerInformation.TabIndex = 4;
            this.btnContainerInformation.Text = "Container Information";
            this.btnContainerInformation.Click += new System.EventHandler(this.btnContainerInformation_Click);
            // 
            // MLXContainerSetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnContainerInformation);
            this.Controls.Add(this.btnChangeConfiguration);
            this.Controls.Add(this.btnProbeCalibration);
            this.Controls.Add(this.btnClose);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "MLXContainerSetupForm";
            this.Text = "Container Setup";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.btnProbeCalibration, 0);
            this.Controls.SetChildIndex(this.btnChangeConfiguration, 0);
            this.Controls.SetChildIndex(this.btnContainerInformation, 0);
            this.ResumeLayout(false);

        }
        #endregion

        public MLXContainerSetupForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers pass MLXModule.DeviceDriver, so every dialog opened from this menu works on
        /// the same driver instance.
        /// </summary>
        private void btnProbeCalibration_Click(object sender, EventArgs e)
        {
            Forms.ShowProbeCalibrationForm(MLXModule.DeviceDriver);
        }

        private void btnChangeConfiguration_Click(object sender, System.EventArgs e)
        {
        }

        private void btnReeferUnitComment_Click(object sender, EventArgs e)
        {
            Forms.ShowReeferUnitCommentForm(MLXModule.DeviceDriver);
        }

        private void btnContainerInformation_Click(object sender, System.EventArgs e)
        {
            Forms.ShowContainerInformationForm(MLXModule.DeviceDriver);
        }

        /// <summary>
        /// Closing ends ShowDialog without disposing the form, which lets MLXForms show this same
        /// instance again later.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
