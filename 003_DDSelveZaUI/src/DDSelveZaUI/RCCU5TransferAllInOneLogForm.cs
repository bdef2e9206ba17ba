/*
 * A four-button dialog where the user chooses how much of the RCCU5 all-in-one log to transfer.
 * Each choice hands a one-entry log collection and the module's driver to the shared transferring
 * form. Back closes the dialog, which RCCU5Forms keeps and shows again later.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using CommonUI;
using Interfaces;

namespace DDSelveZaUI
{
	internal class RCCU5TransferAllInOneLogForm : BaseForm
	{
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
            this.btnFromTripStart = new CommonUI.CustomButtonCtrl();
            this.btnFromDate = new CommonUI.CustomButtonCtrl();
            this.btnAllData = new CommonUI.CustomButtonCtrl();
            this.btnClose = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnFromTripStart
            // 
            this.btnFromTripStart.Image = Resources.ButtonImages.DeliverLogsFromTripStart;
            this.btnFromTripStart.Location = new System.Drawing.Point(5, 40);
            this.btnFromTripStart.Name = "btnFromTripStart";
            this.btnFromTripStart.Shortcut = CommonUI.Shortcuts.F2;
            this.btnFromTripStart.Size = new System.Drawing.Size(230, 40);
            this.btnFromTripStart.TabIndex = 2;
            this.btnFromTripStart.Text = "From Trip Start";
            this.btnFromTripStart.Click += new System.EventHandler(this.btnFromTripStart_Click);
            // 
            // btnFromDate
            // 
            this.btnFromDate.Image = Resources.ButtonImages.DeliverLogsFromDate;
            this.btnFromDate.Location = new System.Drawing.Point(5, 85);
            this.btnFromDate.Name = "btnFromDate";
            this.btnFromDate.Shortcut = CommonUI.Shortcuts.F3;
            this.btnFromDate.Size = new System.Drawing.Size(230, 40);
            this.btnFromDate.TabIndex = 3;
            this.btnFromDate.Text = "From Date";
            this.btnFromDate.Click += new System.EventHandler(this.btnFromDate_Click);
            // 
            // btnAllData
            // 
            this.btnAllData.Image = Resources.ButtonImages.DeliverAll;
            this.btnAllData.Location = new System.Drawing.Point(5, 130);
            this.btnAllData.Name = "btnAllData";
            this.btnAllData.Shortcut = CommonUI.Shortcuts.F4;
            this.btnAllData.Size = new System.Drawing.Size(230, 40);
            this.btnAllData.TabIndex = 4;
            this.btnAllData.Text = "All Data";
            this.btnAllData.Click += new System.EventHandler(this.btnAllData_Click);
            // 
            // btnClose
            // 
            this.btnClose.Image = Resources.ButtonImages.Back;
            this.btnClose.Location = new System.Drawing.Point(5, 175);
            this.btnClose.Name = "btnClose";
            this.btnClose.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnClose.Size = new System.Drawing.Size(230, 40);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Back";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // RCCU5TransferAllInOneLogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnAllData);
            this.Controls.Add(this.btnFromDate);
            this.Controls.Add(this.btnFromTripStart);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "RCCU5TransferAllInOneLogForm";
            this.Text = "Select Transfer Options";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnFromTripStart, 0);
            this.Controls.SetChildIndex(this.btnFromDate, 0);
            this.Controls.SetChildIndex(this.btnAllData, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.ResumeLayout(false);

		}

		#region Event Handling

		/// <summary>
		/// All three transfers request the all-in-one log. They differ only in the filter: from trip
		/// start, from a chosen date, or Empty for all data.
		/// </summary>
		private void btnFromTripStart_Click(object sender, EventArgs e)
		{
			// A new collection is built on each click, so a repeated press never carries entries
			// over from an earlier transfer.
			DeviceLogCollection logs = new DeviceLogCollection();
			logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart);

			Forms.ShowTransferringLogsForm(RCCU5Module.DeviceDriver, logs);
		}

		private void btnFromDate_Click(object sender, EventArgs e)
		{
			DateTime date;
			// When ShowSelectDateForm returns false, nothing is built or transferred and the date
			// is left unused.
			if (Forms.ShowSelectDateForm("From date", out date))
			{
				DeviceLogCollection logs = new DeviceLogCollection();
				// The chosen date becomes the filter's starting point through GetFromDate.
				logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.GetFromDate(date));
				Forms.ShowTransferringLogsForm(RCCU5Module.DeviceDriver, logs);
			}
		}

		private void btnAllData_Click(object sender, EventArgs e)
		{
			DeviceLogCollection logs = new DeviceLogCollection();
			// DeviceLogFilter.Empty means no start limit, so the whole log is requested.
			logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.Empty);
			Forms.ShowTransferringLogsForm(RCCU5Module.DeviceDriver, logs);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			// Close only hides this modal dialog, so the cached instance can be shown again.
			Close();
		}

		#endregion Event Handling
		
		#region Construction

        public RCCU5TransferAllInOneLogForm()
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Fields

        private System.ComponentModel.IContainer components = null;
        private CustomButtonCtrl btnFromTripStart;
        private CustomButtonCtrl btnFromDate;
        private CustomButtonCtrl btnAllData;
        private CustomButtonCtrl btnClose;

		#endregion Fields
	}
}
