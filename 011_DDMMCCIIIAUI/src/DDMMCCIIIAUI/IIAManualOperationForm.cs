/*
 * Shows a modal menu for manually operating the shared IIIAModule driver: one button opens the
 * container ID form, three each start a single-type log transfer through CommonUI forms, and Back
 * closes the dialog.
 */
using System;
using System.Windows.Forms;
using CommonUI;
using Resources;
using Interfaces;

namespace DDMMCCIIIAUI
{
	internal class IIAManualOperationForm : BaseForm
	{
		private System.ComponentModel.IContainer components;
		private CustomButtonCtrl btnContainerID;
		private CustomButtonCtrl btnRetrieveTemperatureLog;
		private CustomButtonCtrl btnRetrieveEventLog;
		private CustomButtonCtrl btnBack;
		private CustomButtonCtrl btnRetrievePTILog;

		public IIAManualOperationForm()
		{
			InitializeComponent();
		}

		private void btnContainerID_Click(object sender, EventArgs e)
		{
			Forms.ShowContainerIDForm(IIIAModule.DeviceDriver);
		}
		
		private void btnRetrieveTemperatureLog_Click(object sender, EventArgs e)
		{
			Forms.ShowTransferringLogsForm(IIIAModule.DeviceDriver, DeviceLogType.TemperatureLog);
		}
		
		private void btnRetrieveEventLog_Click(object sender, EventArgs e)
		{
			Forms.ShowTransferringLogsForm(IIIAModule.DeviceDriver, DeviceLogType.EventLog);
		}

		private void btnRetrievePTILog_Click(object sender, EventArgs e)
		{
			Forms.ShowTransferringLogsForm(IIIAModule.DeviceDriver, DeviceLogType.PTILog);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			// A form shown with ShowDialog is hidden, not disposed, on Close, so IIIAForms can
			// reopen its cached instance.
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
				
			base.Dispose(disposing);
		}

		/// <summary>
		/// Buttons are 40 pixels high and stacked 45 pixels apart, from y 40 down to Back at 220.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnContainerID = new CommonUI.CustomButtonCtrl();
			this.btnRetrieveTemperatureLog = new CommonUI.CustomButtonCtrl();
			this.btnRetrieveEventLog = new CommonUI.CustomButtonCtrl();
			this.btnBack = new CommonUI.CustomButtonCtrl();
			this.btnRetrievePTILog = new CommonUI.CustomButtonCtrl();
			this.SuspendLayout();
			// 
			// btnContainerID
			// 
			this.btnContainerID.Image = ButtonImages.Container_ID;
			this.btnContainerID.Location = new System.Drawing.Point(5, 40);
			this.btnContainerID.Name = "btnContainerID";
			this.btnContainerID.Shortcut = Shortcuts.A;
			this.btnContainerID.Size = new System.Drawing.Size(230, 40);
			this.btnContainerID.TabIndex = 2;
			this.btnContainerID.Text = "Container ID";
			this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);
			// 
			// btnRetrieveTemperatureLog
			// 
			this.btnRetrieveTemperatureLog.Image = ButtonImages.Temperature_Log;
			this.btnRetrieveTemperatureLog.Location = new System.Drawing.Point(5, 85);
			this.btnRetrieveTemperatureLog.Name = "btnRetrieveTemperatureLog";
			this.btnRetrieveTemperatureLog.Shortcut = Shortcuts.S;
			this.btnRetrieveTemperatureLog.Size = new System.Drawing.Size(230, 40);
			this.btnRetrieveTemperatureLog.TabIndex = 3;
			this.btnRetrieveTemperatureLog.Text = "Retrieve Temperature Log";
			this.btnRetrieveTemperatureLog.Click += new System.EventHandler(this.btnRetrieveTemperatureLog_Click);
			// 
			// btnRetrieveEventLog
			// 
			this.btnRetrieveEventLog.Image = ButtonImages.Event_Log;
			this.btnRetrieveEventLog.Location = new System.Drawing.Point(3, 130);
			this.btnRetrieveEventLog.Name = "btnRetrieveEventLog";
			this.btnRetrieveEventLog.Shortcut = Shortcuts.D;
			this.btnRetrieveEventLog.Size = new System.Drawing.Size(230, 40);
			this.btnRetrieveEventLog.TabIndex = 4;
			this.btnRetrieveEventLog.Text = "Retrieve Event Log";
			this.btnRetrieveEventLog.Click += new System.EventHandler(this.btnRetrieveEventLog_Click);
			// 
			// btnBack
			// 
			this.btnBack.Image = ButtonImages.Back;
			this.btnBack.Location = new System.Drawing.Point(5, 220);
			this.btnBack.Name = "btnBack";
			this.btnBack.Shortcut = Shortcuts.B;
			this.btnBack.Size = new System.Drawing.Size(230, 40);
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "Back to Main Menu";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnRetrievePTILog
			// 
			this.btnRetrievePTILog.Image = ButtonImages.PTI_Log;
			this.btnRetrievePTILog.Location = new System.Drawing.Point(5, 175);
			this.btnRetrievePTILog.Name = "btnRetrievePTILog";
			this.btnRetrievePTILog.Shortcut = Shortcuts.F;
			this.btnRetrievePTILog.Size = new System.Drawing.Size(230, 40);
			this.btnRetrievePTILog.TabIndex = 7;
			this.btnRetrievePTILog.Text = "Retrieve PTI Log";
			this.btnRetrievePTILog.Click += new System.EventHandler(this.btnRetrievePTILog_Click);
			// 
			// IIAManualOperationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Controls.Add(this.btnRetrievePTILog);
			this.Controls.Add(this.btnRetrieveEventLog);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnRetrieveTemperatureLog);
			this.Controls.Add(this.btnContainerID);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "IIAManualOperationForm";
			this.Text = "Manual Operation";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Controls.SetChildIndex(this.btnContainerID, 0);
			this.Controls.SetChildIndex(this.btnRetrieveTemperatureLog, 0);
			this.Controls.SetChildIndex(this.btnBack, 0);
			this.Controls.SetChildIndex(this.btnRetrieveEventLog, 0);
			this.Controls.SetChildIndex(this.btnRetrievePTILog, 0);
			this.ResumeLayout(false);
		}
		
	}
}
