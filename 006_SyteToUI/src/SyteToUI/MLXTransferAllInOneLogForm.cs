/*
 * Lets the user choose how much of the all-in-one log to transfer from the MLX controller. Each
 * option builds a DeviceLogCollection with a single AllInOneLog entry and differs only in its
 * filter: from trip start, from a date the user picks, or DeviceLogFilter.Empty for all data. The
 * collection then goes to the shared transferring-logs form together with the module's driver.
 * Back closes this dialog without transferring anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using SyteTo;
using Interfaces;
using Resources;

namespace SyteToUI
{
    /// <summary>
    /// Summary description for MLXTransferAllInOneLogForm.
    /// </summary>
    internal class MLXTransferAllInOneLogForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private CustomButtonCtrl btnFromTripStart;
        private CustomButtonCtrl btnFromDate;
        private CustomButtonCtrl btnAllData;
        private CustomButtonCtrl btnClose;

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
            this.btnFromTripStart = new CommonUI.CustomButtonCtrl();
            this.btnFromDate = new CommonUI.CustomButtonCtrl();
            this.btnAllData = new CommonUI.CustomButtonCtrl();
            this.btnClose = new CommonUI.CustomButtonCtrl();
            this.SuspendLayout();
            // 
            // btnFromTripStart
            // 
            this.btnFromTripStart.Image = ButtonImages.TripStart;
            this.btnFromTripStart.Location = new System.Drawing.Point(5, 40);
            this.btnFromTripStart.Name = "btnFromTripStart";
            this.btnFromTripStart.Shortcut = CommonUI.Shortcuts.F3;
            this.btnFromTripStart.Size = new System.Drawing.Size(230, 40);
            this.btnFromTripStart.TabIndex = 2;
            this.btnFromTripStart.Text = "From Trip Start";
            this.btnFromTripStart.Click += new System.EventHandler(this.btnFromTripStart_Click);
            // 
            // btnFromDate
            // 
            this.btnFromDate.Image = ButtonImages.FromDate;
            this.btnFromDate.Location = new System.Drawing.Point(5, 85);
            this.btnFromDate.Name = "btnFromDate";
            this.btnFromDate.Shortcut = CommonUI.Shortcuts.F4;
            this.btnFromDate.Size = new System.Drawing.Size(230, 40);
            this.btnFromDate.TabIndex = 3;
            this.btnFromDate.Text = "From Date";
            this.btnFromDate.Click += new System.EventHandler(this.btnFromDate_Click);
            // 
            // btnAllData
            // 
            this.btnAllData.Image = ButtonImages.AllData;
            this.btnAllData.Location = new System.Drawing.Point(5, 130);
            this.btnAllData.Name = "btnAllData";
            this.btnAllData.Shortcut = CommonUI.Shortcuts.F5;
            this.btnAllData.Size = new System.Drawing.Size(230, 40);
            this.btnAllData.TabIndex = 4;
            this.btnAllData.Text = "All Data";
            this.btnAllData.Click += new System.EventHandler(this.btnAllData_Click);
            // 
            // btnClose
            // 
            this.btnClose.Image = ButtonImages.Back;
            this.btnClose.Location = new System.Drawing.Point(5, 175);
            this.btnClose.Name = "btnClose";
            this.btnClose.Shortcut = CommonUI.Shortcuts.Escape;
            this.btnClose.Size = new System.Drawing.Size(230, 40);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Back";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // MLXTransferAllInOneLogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnAllData);
            this.Controls.Add(this.btnFromDate);
            this.Controls.Add(this.btnFromTripStart);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "MLXTransferAllInOneLogForm";
            this.Text = "Select Transfer Options";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.SetChildIndex(this.btnFromTripStart, 0);
            this.Controls.SetChildIndex(this.btnFromDate, 0);
            this.Controls.SetChildIndex(this.btnAllData, 0);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.ResumeLayout(false);

        }
        #endregion

        public MLXTransferAllInOneLogForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the same request as MLXForms.ShowAutomaticOperationForm, but starts it from
        /// inside manual operation.
        /// </summary>
        private void btnFromTripStart_Click(object sender, EventArgs e)
        {
            DeviceLogCollection logs = new DeviceLogCollection();
            logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.FromTripStart);
            Forms.ShowTransferringLogsForm(MLXModule.DeviceDriver, logs);
        }

        private void btnFromDate_Click(object sender, EventArgs e)
        {
            // The chosen date is used only when the dialog returns true; cancelling transfers
            // nothing.
            DateTime date;

            if (Forms.ShowSelectDateForm("From date", out date))
            {
                DeviceLogCollection logs = new DeviceLogCollection();
                logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.GetFromDate(date));
                Forms.ShowTransferringLogsForm(MLXModule.DeviceDriver, logs);
            }
        }

        /// <summary>
        /// Uses DeviceLogFilter.Empty, which this form pairs with the All Data option instead of a
        /// trip-start or date start point.
        /// </summary>
        private void btnAllData_Click(object sender, EventArgs e)
        {
            DeviceLogCollection logs = new DeviceLogCollection();
            logs.Add(DeviceLogType.AllInOneLog, DeviceLogFilter.Empty);
            Forms.ShowTransferringLogsForm(MLXModule.DeviceDriver, logs);
        }

        /// <summary>
        /// Only closes this dialog; MLXForms keeps the instance for the next time this menu is
        /// opened.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
