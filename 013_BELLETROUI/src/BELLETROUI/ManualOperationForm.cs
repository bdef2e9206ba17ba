/*
 * Builds the maximized manual-operation menu, whose buttons run device tasks against the shared
 * Module.DeviceDriver. Container ID and Container Time open CommonUI dialogs, Transfer Logs and
 * Container Setup go through this assembly's Forms helper, and Flash Load first checks whether the
 * driver supports flash loading. Back closes the dialog so ShowManualOperationForm returns.
 */
namespace BELLETROUI {

	using System;
	using CommonUI;
    using Interfaces;
	
	/// <summary>
	/// The manual operation menu form.
	/// </summary>
	internal class ManualOperationForm : CommonUI.BaseForm {

		/// <summary>
		/// Shown by the flash-load dialog. Module.ShowFlashLoadForm passes the same text, so both
		/// flash-load paths give identical instructions.
		/// </summary>
		public const string FlashLoadInstructions = "The controller will automatically update the firmware and restart once the transfer has completed.";

		private CommonUI.CustomButtonCtrl btnTransferLogs;
		private CommonUI.CustomButtonCtrl btnContainerID;
		private CommonUI.CustomButtonCtrl btnContainerTime;
		private CommonUI.CustomButtonCtrl btnContainerSetup;
		private CommonUI.CustomButtonCtrl btnBack;
		private CommonUI.CustomButtonCtrl btnFlashLoad;

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {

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
			this.btnTransferLogs = new CommonUI.CustomButtonCtrl();
            this.btnContainerID = new CommonUI.CustomButtonCtrl();
			this.btnContainerTime = new CommonUI.CustomButtonCtrl();
			this.btnContainerSetup = new CommonUI.CustomButtonCtrl();
			this.btnBack = new CommonUI.CustomButtonCtrl();
			this.btnFlashLoad = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();

			this.btnTransferLogs.Image = Resources.ButtonImages.TransferLogs;
			this.btnTransferLogs.Location = new System.Drawing.Point(5, 40);
			this.btnTransferLogs.Name = "btnTransferLogs";
			this.btnTransferLogs.Shortcut = CommonUI.Shortcuts.F2;
			this.btnTransferLogs.Size = new System.Drawing.Size(230, 40);
			this.btnTransferLogs.TabIndex = 1;
			this.btnTransferLogs.Text = "Transfer Logs";
			this.btnTransferLogs.Click += new System.EventHandler(this.btnTransferLogs_Click);

            this.btnContainerID.Image = Resources.ButtonImages.ContainerID;
            this.btnContainerID.Location = new System.Drawing.Point(5, 85);
            this.btnContainerID.Name = "btnContainerID";
            this.btnContainerID.Shortcut = CommonUI.Shortcuts.F3;
            this.btnContainerID.Size = new System.Drawing.Size(230, 40);
            this.btnContainerID.TabIndex = 2;
            this.btnContainerID.Text = "Container ID";
            this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);

			this.btnContainerTime.Image = Resources.ButtonImages.ContainerTime;
			this.btnContainerTime.Location = new System.Drawing.Point(5, 130);
			this.btnContainerTime.Name = "btnContainerTime";
			this.btnContainerTime.Shortcut = CommonUI.Shortcuts.F4;
			this.btnContainerTime.Size = new System.Drawing.Size(230, 40);
			this.btnContainerTime.TabIndex = 3;
			this.btnContainerTime.Text = "Container Time";
			this.btnContainerTime.Click += new System.EventHandler(this.btnContainerTime_Click);

			this.btnContainerSetup.Image = Resources.ButtonImages.ContainerSetup;
			this.btnContainerSetup.Location = new System.Drawing.Point(5, 175);
			this.btnContainerSetup.Name = "btnContainerSetup";
			this.btnContainerSetup.Shortcut = CommonUI.Shortcuts.F5;
			this.btnContainerSetup.Size = new System.Drawing.Size(230, 40);
			this.btnContainerSetup.TabIndex = 4;
			this.btnContainerSetup.Text = "Container Setup";
			this.btnContainerSetup.Click += new System.EventHandler(this.btnContainerSetup_Click);

			this.btnBack.Image = Resources.ButtonImages.MainMenu;
			this.btnBack.Location = new System.Drawing.Point(5, 265);
			this.btnBack.Name = "btnBack";
			this.btnBack.Shortcut = CommonUI.Shortcuts.Left;
			this.btnBack.Size = new System.Drawing.Size(230, 40);
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "Back to Main Menu";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);

			this.btnFlashLoad.Image = Resources.ButtonImages.FlashLoad;
			this.btnFlashLoad.Location = new System.Drawing.Point(5, 220);
			this.btnFlashLoad.Name = "btnFlashLoad";
			this.btnFlashLoad.Shortcut = CommonUI.Shortcuts.F6;
			this.btnFlashLoad.Size = new System.Drawing.Size(230, 40);
			this.btnFlashLoad.TabIndex = 6;
			this.btnFlashLoad.Text = "Flash Load";
			this.btnFlashLoad.Click += new System.EventHandler(this.btnFlashLoad_Click);

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.btnFlashLoad);
			this.Controls.Add(this.btnContainerSetup);
			this.Controls.Add(this.btnTransferLogs);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnContainerTime);
            this.Controls.Add(this.btnContainerID);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "ManualOperationForm";
			this.Text = "Manual Operation";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;

			this.Controls.SetChildIndex(this.btnContainerID, 0);
			this.Controls.SetChildIndex(this.btnContainerTime, 0);
			this.Controls.SetChildIndex(this.btnBack, 0);
			this.Controls.SetChildIndex(this.btnTransferLogs, 0);
			this.Controls.SetChildIndex(this.btnContainerSetup, 0);
			this.Controls.SetChildIndex(this.btnFlashLoad, 0);

			this.ResumeLayout(false);
		}
		#endregion
		#endregion

		public ManualOperationForm() {
			//
			// Required for Windows Forms Designer support
			//
			InitializeComponent();
		}


        private void btnContainerID_Click(object sender, EventArgs e) {
            CommonUI.Forms.ShowContainerIDForm(Module.DeviceDriver);
        }

		/// <summary>
		/// Opens the transfer of the all-in-one log from trip start, the same path as automatic operation.
		/// </summary>
		private void btnTransferLogs_Click(object sender, System.EventArgs e) {
			Forms.ShowAutomaticOperationForm();
		}

		private void btnContainerSetup_Click(object sender, System.EventArgs e) {
			// Opens the cached container setup menu as a nested modal dialog. This menu stays open
			// beneath it until Back is pressed there.
			Forms.ShowContainerSetupForm();
		}

		private void btnContainerTime_Click(object sender, System.EventArgs e) {
            CommonUI.Forms.ShowDateTimeForm(Module.DeviceDriver);
		}

		private void btnFlashLoad_Click(object sender, System.EventArgs e) {
			// If the driver does not support flash loading, an error pointing to the SD card is
			// shown instead of the transfer dialog.
			if (Module.DeviceDriver.SupportFlashLoad) {
				CommonUI.Forms.ShowFlashLoadForm(Module.DeviceDriver, ManualOperationForm.FlashLoadInstructions);
			} else {
                Util.MsgBox.Error("This controller does not support flash load. Use SD card to update.");
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
