/*
 * A manual-operation menu for the RCCU5 driver. Its container ID, time and flash-load buttons open
 * shared forms with RCCU5Module.DeviceDriver. Log transfer and container setup go through
 * RCCU5Forms, which reuses cached dialogs. Back closes this dialog, and each button has a
 * function-key or Escape shortcut.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CommonUI;
using Interfaces;
using Resources;

namespace DDSelveZaUI
{
	internal class RCCU5ManualOperationForm : BaseForm
	{
        #region Constants

        /// <summary>
        /// This text is passed to the flash-load form. The embedded newlines and leading spaces
        /// split it into lines, and the spaces indent the wrapped halves of the numbered steps.
        /// </summary>
        private const string FLASH_LOAD_INSTRUCTIONS = 
            "Ensure proper connection using the\n \"Cable-set for RCCU5 SELVEZA\"\n 1)Turn off controller before starting \n   flash loading. \n2)Turn on controller after entering\n   flash loading";

        #endregion Constants

		#region Event Handling

        private void btnContainerID_Click(object sender, EventArgs e)
        {
            Forms.ShowContainerIDForm(RCCU5Module.DeviceDriver);
        }

        private void btnTransferLogs_Click(object sender, EventArgs e)
        {
            RCCU5Forms.ShowTransferAllInOneLogForm();
        }

        private void btnContainerTime_Click(object sender, EventArgs e)
        {
            Forms.ShowDateTimeForm(RCCU5Module.DeviceDriver);
        }

        private void btnContainerSetup_Click(object sender, EventArgs e)
        {
            RCCU5Forms.ShowContainerSetupForm();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnFlashLoad_Click(object sender, EventArgs e)
        {
            // Only this form supplies the instructions, so changing the connection steps means
            // editing FLASH_LOAD_INSTRUCTIONS.
            Forms.ShowFlashLoadForm(RCCU5Module.DeviceDriver, FLASH_LOAD_INSTRUCTIONS);

        }
		#endregion Event Handling

		#region Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null)
                    components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The buttons sit every 45 pixels down from y=40 (40, 85, 130, 175, 220), with Back at
		/// 265. Each 40-pixel-high button leaves a 5-pixel gap, and all of it fits the 240x320
		/// client area.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnTransferLogs = new CommonUI.CustomButtonCtrl();
            this.btnContainerID = new CommonUI.CustomButtonCtrl();
            this.btnContainerTime = new CommonUI.CustomButtonCtrl();
            this.btnBack = new CommonUI.CustomButtonCtrl();
            this.btnContainerSetup = new CommonUI.CustomButtonCtrl();
            this.btnFlashLoad = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnTransferLogs
            // 
            this.btnTransferLogs.Image = ButtonImages.DeliverLogs;
            this.btnTransferLogs.Location = new System.Drawing.Point(5, 40);
            this.btnTransferLogs.Name = "btnTransferLogs";
            this.btnTransferLogs.Shortcut = CommonUI.Shortcuts.F2;
            this.btnTransferLogs.Size = new System.Drawing.Size(230, 40);
            this.btnTransferLogs.TabIndex = 1;
            this.btnTransferLogs.Text = "Transfer Logs";
            this.btnTransferLogs.Click += new System.EventHandler(this.btnTransferLogs_Click);
            // 
            // btnContainerID
            // 
            this.btnContainerID.Image = ButtonImages.ContainerID;
            this.btnContainerID.Location = new System.Drawing.Point(5, 85);
            this.btnContainerID.Name = "btnContainerID";
            this.btnContainerID.Shortcut = CommonUI.Shortcuts.F3;
            this.btnContainerID.Size = new System.Drawing.Size(230, 40);
            this.btnContainerID.TabIndex = 2;
            this.btnContainerID.Text = "Container ID";
            this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);
            // 
            // btnContainerTime
            // 
            this.btnContainerTime.Image = ButtonImages.ContainerTime;
            this.btnContainerTime.Location = new System.Drawing.Point(5, 130);
            this.btnContainerTime.Name = "btnContainerTime";
            this.btnContainerTime.Shortcut = CommonUI.Shortcuts.F4;
            this.btnContainerTime.Size = new System.Drawing.Size(230, 40);
            this.btnContainerTime.TabIndex = 3;
            this.btnContainerTime.Text = "Container Time";
            this.btnContainerTime.Click += new System.EventHandler(this.btnContainerTime_Click);
            // 
            // btnBack
            // 
            this.btnBack.Image = ButtonImages.BackToMainMenu;
            this.btnBack.Location = new System.Drawing.Point(5, 265);
            this.btnBack.Name = "btnBack";
            this.btnBack.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnBack.Size = new System.Drawing.Size(230, 40);
            this.btnBack.TabIndex = 5;
            this.btnBack.Text = "Back to Main Menu";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnContainerSetup
            // 
            this.btnContainerSetup.Image = ButtonImages.ContainerSetup;
            this.btnContainerSetup.Location = new System.Drawing.Point(5, 175);
            this.btnContainerSetup.Name = "btnContainerSetup";
            this.btnContainerSetup.Shortcut = CommonUI.Shortcuts.F5;
            this.btnContainerSetup.Size = new System.Drawing.Size(230, 40);
            this.btnContainerSetup.TabIndex = 6;
            this.btnContainerSetup.Text = "Container Setup";
            this.btnContainerSetup.Click += new System.EventHandler(this.btnContainerSetup_Click);
            // 
            // btnFlashLoad
            // 
            this.btnFlashLoad.Image = ButtonImages.FlashLoad;
            this.btnFlashLoad.Location = new System.Drawing.Point(5, 220);
            this.btnFlashLoad.Name = "btnFlashLoad";
            this.btnFlashLoad.Shortcut = CommonUI.Shortcuts.F6;
            this.btnFlashLoad.Size = new System.Drawing.Size(230, 40);
            this.btnFlashLoad.TabIndex = 9;
            this.btnFlashLoad.Text = "Flash Load";
            this.btnFlashLoad.Click += new System.EventHandler(this.btnFlashLoad_Click);
            // 
            // RCCU5ManualOperationForm
            // 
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
            this.Name = "RCCU5ManualOperationForm";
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

		#endregion Methods

		#region Fields

        private System.ComponentModel.IContainer components = null;
        private CustomButtonCtrl btnTransferLogs;
        private CustomButtonCtrl btnContainerID;
        private CustomButtonCtrl btnContainerTime;
        private CustomButtonCtrl btnBack;
        private CustomButtonCtrl btnContainerSetup;
        private CustomButtonCtrl btnFlashLoad;

		#endregion Fields

        #region Construction

         public RCCU5ManualOperationForm()
		{
			InitializeComponent();
		}

		#endregion Construction
	}
}
